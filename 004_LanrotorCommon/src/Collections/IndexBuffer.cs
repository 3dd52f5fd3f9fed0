using System.Collections.Generic;
using System.Linq;
using Lanrotor.Common.Validation;

namespace Lanrotor.Common.Collections
{
    /// <summary>
    /// Buffer class based on List, with optimized remove ability.
    /// Typically this class is well-suited when to work with engines call it API using index
    /// </summary>
    /// <remarks>
    /// The class features:
    /// 1) Lookup an item by provided Index
    /// 2) Rent a new index 
    /// 3) Return a held index
    /// </remarks>
    public sealed class IndexBuffer<T> : IReadOnlyList<System.Tuple<int,T>>  , ICloneable<IndexBuffer<T>>
    {
        /// <summary>
        /// Slots are zero-based, so -1 cannot collide with a real index.
        /// </summary>
        public const int ValueNotFoundIndex = -1;

        private readonly List<T> _values;

        /// <summary>
        /// Maps each value to its slot; a value added twice keeps only the latest slot here, while
        /// the older slot stays filled in _values.
        /// </summary>
        private readonly Dictionary<T, int> _lookup;

        /// <summary>
        /// No slot below this one is free. It equals _values.Count when there are no holes.
        /// </summary>
        private int _nextFreeIndex;

        public IndexBuffer()
        {
            _lookup = new Dictionary<T, int>();
            _values = new List<T>();
        }

        public IndexBuffer(IEqualityComparer<T> comparer)
        {
            Contract.ArgumentNotNull(comparer, nameof(comparer));
            _lookup = new Dictionary<T, int>(comparer);
            _values = new List<T>();
        }
        
        /// <summary>
        /// Number of elements in the buffer
        /// </summary>
        public int Count => _lookup.Count;

        /// <summary>
        /// Lookup for an element by index
        /// </summary>
        public T this[int index] => _values[index];

        /// <summary>
        /// Enumerable containing the the indices of all elements in the buffer.
        /// </summary>
        public IEnumerable<int> Indices => _lookup.Values;

        /// <summary>
        /// Add a new element to the collection. The element will be allocated an index
        /// </summary>
        /// <param name="value">the value which you want to hold </param>
        /// <returns> The index of the asserted object in the collection </returns>
        public int Add( T value)
        {
            // For example, with slots 0..3 filled and slot 1 removed, the next value lands in slot
            // 1.
            var index = _nextFreeIndex;

            //are there any not filled indexes?
            if (_values.Count <= _nextFreeIndex)
            {
                _values.Add(value);
                _lookup[value] = index;
                _nextFreeIndex++;
            }
            else //we have a hole in the buffer
            {
                _values[index] = value;
                _lookup[value] = index;
                // Moves past filled slots to the next hole or to the end. A default value stored
                // for a value type reads as filled here, because it is not null.
                while (_nextFreeIndex < _values.Count)
                {
                    var v = _values[_nextFreeIndex];
                    if (v == null)
                    {
                        break;
                    }
                    _nextFreeIndex++;
                }
            }

            return index;
        }

        /// <summary>
        /// Add a new element to the collection using value factory. The factory produces the value by it's previously assigned index.
        /// </summary>
        /// <param name="valueFactory">a factory generator for the element. Provide here a lambda expression for the register value via it's provided index.</param>
        /// <returns> The index of the asserted object in the collection </returns>
        public int Add( System.Func<int,T> valueFactory)
        {
            Contract.ArgumentNotNull(valueFactory, nameof(valueFactory));

            var index = _nextFreeIndex;
            // The factory sees its index before the slot is written; it must not add to or remove
            // from this buffer, or that index may be taken.
            var element = valueFactory(index);

            //are there any not filled indexes?
            if (_values.Count <= _nextFreeIndex)
            {
                _values.Add(element);
                _lookup[element] = index;
                _nextFreeIndex++;
            }
            else //we have a hole in the buffer
            {
                _values[index] = element;
                _lookup[element] = index;
                while (_nextFreeIndex < _values.Count)
                {
                    var v = _values[_nextFreeIndex];
                    if (v == null)
                    {
                        break;
                    }
                    _nextFreeIndex++;
                }
            }

            return index;
        }

        /// <summary>
        /// Simmilar to <see cref="Add(T)"/>, but ingest the values as an <see cref="IEnumerable{T}"/> of <see cref="T"/> and produce an
        /// <see cref="IEnumerable{Int32}"/> of allocated indices in the collection
        /// </summary>
        /// <param name="values">Collection of <see cref="T"/> values to add. </param>
        /// <returns> An <see cref="IEnumerable{Int32}"/> of allocated indices corresponding to the provided <paramref name="values"/> collection argument</returns>
        public IEnumerable<int> AddRange( IEnumerable<T> values )
        {
            Contract.ArgumentNotNull(values, nameof(values));

            // Lazy: no value is added until the result is enumerated, and each enumeration adds
            // again.
            foreach (var element in values)
            {
                yield return Add(element);
            }
        }

        /// <summary>
        /// Remove an element from the collection by it's corresspondng index.
        /// The element removed will not be disposed.
        /// </summary>
        /// <param name="index"> The index corresspongin to a previously added element. </param>
        public void Remove(int index)
        {
            // An index that was already freed holds default(T), and that value is then removed
            // from _lookup.
            var element = _values[index];
            // The slot is cleared rather than removed from the list, so the indices of other
            // elements stay stable.
            _values[index] = default(T);
            _lookup.Remove(element);

            // Keeps the lowest free slot so the next Add fills the earliest hole first.
            if (this._nextFreeIndex > index)
            {
                _nextFreeIndex = index;
            }
        }

        /// <summary>
        /// Looks up the index allocated to an element by it's value
        /// </summary>
        /// <param name="value">Value of the element to look up</param>
        /// <param name="valueNotFoundIndex">The index returned when the value is not in the collection</param>
        /// <returns>Index that was allocated to the value, or <paramref name="valueNotFoundIndex"/> if not found</returns>
        public int IndexOfOrDefault(T value, int valueNotFoundIndex = ValueNotFoundIndex)
        {
            var index = valueNotFoundIndex;
            // TryGetValue overwrites index on a miss, so the fallback is returned explicitly.
            if (_lookup.TryGetValue(value, out index))
            {
                return index;
            }
            return valueNotFoundIndex;
        }

        /// <summary>
        /// Get an element by index if exists, otherwise at the default <paramref name="default"/> value.
        /// </summary>
        /// <param name="index">the intergal Index of the element you wish to retrive.</param>
        /// <param name="default"> the default value in case of element not found </param>
        /// <returns>The element with the provided index if exists or <paramref name="default"/> value if not found.</returns>
        public T ElementOrDefault(int index, T @default = default(T))
        {
            // check if index is anywhere near list's capacity
            if (index< 0 || index >= _values.Count)
                return @default;

            // Freed slots hold default(T), so reference types read as missing; a default value
            // type is returned as-is.
            var value = _values[index];
            // check if the return value is null or default(T)
            if (value == null)
                return @default;

            return value;
        }

        /// <summary>
        /// Remove all values from collection. 
        /// No value will be disposed from this operation 
        /// </summary>
        public void Clear()
        {
            _lookup.Clear();
            _values.Clear();
            // Indices restart at 0, so indices handed out earlier no longer refer to anything.
            _nextFreeIndex = 0;
        }

        private IndexBuffer(IndexBuffer<T> other)
        {
            // Shallow copy: the clone shares the element instances but not the slot layout.
            _values = new List<T>(other._values);
            _lookup = new Dictionary<T, int>(other._lookup, other._lookup.Comparer);
            _nextFreeIndex = other._nextFreeIndex;
        }

        /// <summary>
        /// Unlike the enumerator, this walks slots, so a freed slot yields default(T) and the range
        /// follows _values, not Count.
        /// </summary>
        System.Tuple<int, T> IReadOnlyList<System.Tuple<int, T>>.this[int index] => System.Tuple.Create(index, _values[index]);

        int System.Collections.Generic.IReadOnlyCollection<System.Tuple<int, T>>.Count => _lookup.Count;

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();

        System.Collections.Generic.IEnumerator<System.Tuple<int, T>> System.Collections.Generic.IEnumerable<System.Tuple<int, T>>.GetEnumerator() => GetEnumerator();

        private System.Collections.Generic.IEnumerator<System.Tuple<int, T>> GetEnumerator()
        {
            // Only live entries are yielded, as (index, value), in the dictionary's order rather
            // than by index.
            return _lookup.Select(tuple => System.Tuple.Create(tuple.Value, tuple.Key)).GetEnumerator();
        }

        public IndexBuffer<T> Clone()
        {
            return new IndexBuffer<T>(this);
        }
    }
}
