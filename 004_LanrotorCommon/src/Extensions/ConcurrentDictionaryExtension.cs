using System.Collections.Concurrent;

namespace Lanrotor.Common.Extensions
{
    public static class ConcurrentDictionaryExtension
    {
        /// <summary>
        /// Removes the key, discarding its value; returns false when the key was not there.
        /// </summary>
        public static bool TryRemove<TKey, TValue>(this ConcurrentDictionary<TKey, TValue> dictionary, TKey key)
        {
            TValue value;
            return dictionary.TryRemove(key, out value);
        }
    }
}
