using System.Collections.Generic;

namespace Lanrotor.Common.Extensions
{
    public static class KeyValuePairExtension
    {
        /// <summary>
        /// Returns the pair with key and value swapped.
        /// </summary>
        public static KeyValuePair<TValue, TKey> Reverse<TKey, TValue>(this KeyValuePair<TKey, TValue> pair)
        {
            return new KeyValuePair<TValue, TKey>(pair.Value, pair.Key);
        }
    }
}
