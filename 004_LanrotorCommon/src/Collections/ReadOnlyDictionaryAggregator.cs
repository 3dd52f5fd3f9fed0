using System.Collections.Generic;

namespace Lanrotor.Common.Collections
{
    /// <summary>
    /// Encapuslates <see cref="ReadOnlyDictionaryAggregator{TKey,TValue}"/> in a simple static method to rely
    /// to the .NET compiler type inferring.
    /// </summary>
    public struct ReadOnlyDictionaryAggregator
    {
        /// <summary>
        /// Encapuslates <see cref="ReadOnlyDictionaryAggregator{TKey,TValue}"/> in a simple static method
        /// to rely to the .NET compiler type inferring.
        /// </summary>
        public static ReadOnlyDictionaryAggregator<TKey, TValue> Create<TKey, TValue>(
            IDictionary<TKey, TValue> source)
        {
            // A static generic method lets the compiler infer TKey and TValue from source, which a
            // constructor call cannot do.
            return new ReadOnlyDictionaryAggregator<TKey, TValue>(source);
        }
    }
}
