using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Lanrotor.Common.Extensions;
using Lanrotor.Common.Validation;

namespace Lanrotor.Common.Collections
{
    /// <summary>
    /// A HashSet class with thread-safe adds
    /// </summary>
    /// <typeparam name="T"> the type of this collection </typeparam>
    [SuppressMessage("ReSharper", "CompareNonConstrainedGenericWithNull")]
    public sealed class ConcurrentHashSetSlim<T> : IEnumerable<T>, ICollection<T>, IReadOnlyCollection<T>
    {
        /// <summary>
        /// The dictionary keys are the set; every value is Unit.Ignore and is never read.
        /// </summary>
        private readonly ConcurrentDictionary<T, Unit> _innerHash;

        public ConcurrentHashSetSlim()
        {
            _innerHash = new ConcurrentDictionary<T, Unit>();
        }
        public ConcurrentHashSetSlim(IEqualityComparer<T> comparer )
        {
            Contract.ArgumentNotNull(comparer, nameof(comparer));
            _innerHash = new ConcurrentDictionary<T, Unit>(comparer);
        }

        public ConcurrentHashSetSlim(IEnumerable<T> collection )
        {
            Contract.ArgumentNotNull(collection, nameof(collection));
            // A duplicate in the source collection keeps a single entry, with no exception raised.
            _innerHash = new ConcurrentDictionary<T, Unit>(Transform(collection.Distinct()));
        }

        public ConcurrentHashSetSlim( IEqualityComparer<T> comparer, IEnumerable<T> collection )
        {
            Contract.ArgumentNotNull(comparer, nameof(comparer));
            Contract.ArgumentNotNull(collection, nameof(collection));
            // The comparer governs duplicate detection both for the initial items and for later
            // lookups.
            _innerHash = new ConcurrentDictionary<T, Unit>(Transform(collection.Distinct(comparer)), comparer);
        }
        
        /// <summary>
        /// Returns the number of elements in the <see cref="ConcurrentHashSetSlim{T}"/>.
        /// </summary>
        /// <returns> The number of elements in the <see cref="ConcurrentHashSetSlim{T}"/>. </returns>
        public int Count => _innerHash.Count;

        /// <summary>
        /// Adds an element to the current ConcurrentHashSet if it is not present yet.
        /// </summary>
        /// <param name="item"> The element to be added. </param>
        /// <returns>True if The element is added successfully; false if the element is already present. </returns>
        /// <remarks>
        /// This method is actually equals to TryAdd(item);
        /// </remarks>
        public bool Add(T item)
        {
            // we have to decide how do we calc IsNew, based on some flag initilized to true
            bool isNew = true;

            // The update delegate runs only when the key already exists, so clearing isNew there
            // marks the item as a duplicate.
            _innerHash.AddOrUpdate(item, Unit.Ignore,
                (_1, _2) => {  isNew = false; return Unit.Ignore; });

            // The delegate may run more than once under contention, but it only ever writes false,
            // so the result is the same.
            return isNew;
        }

        /// <summary>
        /// Determines whether the current set contains the specific item.
        /// </summary>
        /// <param name="item">The item to locate.</param>
        public bool Contains(T item)
        {
            return _innerHash.ContainsKey(item);
        }

        /// <summary>
        /// Remove the specific item from ConcurrentHashSet
        /// </summary>
        /// <param name="item">The item to remove.</param>
        /// <returns>true if removed successfully; false if the item can't be removed, or the ConcurrentHashSet doesn't contain.</returns>
        /// <remarks>
        /// This Method is actually equals to TryRemove(item);
        /// </remarks>
        public bool Remove(T item)
        {
            // TryRemove(key) with one argument is not part of ConcurrentDictionary itself;
            // Lanrotor.Common.Extensions is imported for this call.
            return _innerHash.TryRemove(item);
        }

        /// <summary>
        /// Removes all items in the ConcurrentHashSet
        /// </summary>
        public void Clear()
        {
            _innerHash.Clear();
        }

        /// <summary>
        /// Returns an enumerator that iterates through the ConcurrentHashSet
        /// </summary>
        /// <returns>
        /// An enumerator that iterates through the ConcurrentHashSet.
        /// </returns>
        /// <remarks>
        /// The Items enumerator returns a copy of the ConcurrentHashSet's elements, therefore, it has redundancies by nature. Use with care.
        /// </remarks>
        public IEnumerator<T> GetEnumerator()
        {
            // we create a new enumerable class to prevent boxing when replacing System.Collections.IEnumerator class.
            return new ArrayEnumerator<T>(_innerHash.Keys.ToArray());
        }

        /// <summary>
        /// Pairs every item with Unit.Ignore so the ConcurrentDictionary constructors can take the
        /// input as key/value pairs.
        /// </summary>
        private static IEnumerable<KeyValuePair<T, Unit>> Transform(IEnumerable<T> source)
        {
            return source.Select(i => KeyValuePair.Create(i, Unit.Ignore));
        }

        int IReadOnlyCollection<T>.Count => _innerHash.Count;

        int ICollection<T>.Count => _innerHash.Count;

        bool ICollection<T>.IsReadOnly => false;

        void ICollection<T>.Add(T item)
        {
            // The indexer overwrites an existing key instead of failing, so adding a duplicate
            // through ICollection is a silent no-op.
            _innerHash[item] = Unit.Ignore;
        }

        void ICollection<T>.Clear()
        {
            _innerHash.Clear();
        }

        bool ICollection<T>.Contains(T item)
        {
            return _innerHash.ContainsKey(item);
        }

        void ICollection<T>.CopyTo(T[] array, int arrayIndex)
        {
            // Copies a snapshot of the keys; the array must have room for Count items from
            // arrayIndex on.
            _innerHash.Keys.CopyTo(array, arrayIndex);
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        IEnumerator<T> IEnumerable<T>.GetEnumerator()
        {
            return GetEnumerator();
        }

        bool ICollection<T>.Remove(T item)
        {
            return _innerHash.TryRemove(item);
        }
    }
}
