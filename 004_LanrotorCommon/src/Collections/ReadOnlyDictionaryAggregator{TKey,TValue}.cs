/*
 * Presents a mutable IDictionary as an IReadOnlyDictionary. Every member forwards straight to the
 * wrapped dictionary, so later changes to the source are visible at once and nothing is cached.
 */
using System.Collections;
using System.Collections.Generic;
using Lanrotor.Common.Validation;

namespace Lanrotor.Common.Collections
{
    /// <summary>
    /// A read-only view of a dictionary: reads go to the source, which stays the only writer.
    /// </summary>
    public sealed class ReadOnlyDictionaryAggregator<TKey, TValue> : IReadOnlyDictionary<TKey, TValue>
    {
        /// <summary>
        /// The dictionary is held by reference, not copied, and it is never written through this
        /// wrapper.
        /// </summary>
        private readonly IDictionary<TKey, TValue> _source;

        public ReadOnlyDictionaryAggregator(IDictionary<TKey, TValue> source)
        {
            // The source must not be null; Contract.ArgumentNotNull checks this before the
            // reference is stored.
            Contract.ArgumentNotNull(source, nameof(source));
            _source = source;
        }

        public int Count => _source.Count;

        public TValue this[TKey key] => _source[key];

        public IEnumerable<TKey> Keys => _source.Keys;

        public IEnumerable<TValue> Values => _source.Values;

        public bool ContainsKey(TKey key) => _source.ContainsKey(key);

        public bool TryGetValue(TKey key, out TValue value) => _source.TryGetValue(key, out value);

        /// <summary>
        /// Enumeration uses the source's enumerator, so the source's rules about changes made while
        /// enumerating apply here too.
        /// </summary>
        public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator() => _source.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
