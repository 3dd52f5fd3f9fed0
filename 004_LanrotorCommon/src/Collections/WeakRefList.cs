using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Lanrotor.Common.Validation;

namespace Lanrotor.Common.Collections
{
    /// <summary>
    /// Represents a conventional <see cref="IList{T}"/> of <see cref="WeakReference{T}"/>.
    /// </summary>
    public sealed class WeakRefList<T> : IList<T> where T : class
    {
        /// <summary>
        /// Each entry keeps a weak reference, so items can be collected while still listed. Dead
        /// entries stay, and count towards Count and indexes, until Shrink, RemoveAt or Clear
        /// removes them.
        /// </summary>
        private readonly List<WeakReference<T>> _list;
        private readonly IEqualityComparer<T> _comparer;

        /// <summary>
        /// Initialises a new instance of the <see cref="WeakRefList{T}"/> using a default comparer.
        /// </summary>
        public WeakRefList()
            : this(CreateDefaultComparer())
        {
        }

        /// <summary>
        /// Initialises a new instance of the <see cref="WeakRefList{T}"/> using the specified <paramref name="collection"/>
        /// and a default comparer.
        /// </summary>
        /// <exception cref="ArgumentNullException">ArgumentNullException. The collection is null.</exception>
        public WeakRefList(IEnumerable<T> collection) 
            : this(collection, CreateDefaultComparer())
        {
        }

        /// <summary>
        /// Initialises a new instance of the <see cref="WeakRefList{T}"/> using the specified comparer.
        /// </summary>
        /// <exception cref="ArgumentNullException">ArgumentNullException. The equality comparer is null.</exception>
        public WeakRefList(IEqualityComparer<T> comparer)
            : this(Enumerable.Empty<T>(), comparer)
        {
        }

        /// <summary>
        /// Initialises a new instance of the <see cref="WeakRefList{T}"/> using the specified <paramref name="collection"/>
        /// and the specified comparer.
        /// </summary>
        /// <exception cref="ArgumentNullException">ArgumentNullException. The collection is null.</exception>
        /// <exception cref="ArgumentNullException">ArgumentNullException. The comparer is null.</exception>
        public WeakRefList(IEnumerable<T> collection, IEqualityComparer<T> comparer)
        {
            Contract.ArgumentNotNull(collection, "collection");
            Contract.ArgumentNotNull(comparer, "comparer");

            // Every item is wrapped as given, so a null item becomes an entry whose Target is null
            // and is treated as dead from the start.
            _list = new List<WeakReference<T>>(
                from item in collection
                select new WeakReference<T>(item));

            _comparer = comparer;
        }

        /// <summary>
        /// Determines the number of references, including references whose items have been collected.
        /// </summary>
        public int Count
        {
            get
            {
                return this._list.Count;
            }
        }

        /// <summary>
        /// Gets or sets the target of the reference specified by <paramref name="index"/>.
        /// </summary>
        public T this[int index]
        {
            get
            {
                // Returns null for an entry whose target has been collected, because indexes also
                // cover dead entries.
                return this._list[index].Target;
            }
            set
            {
                // Replaces the target in place, so the index stays valid. Setting null makes the
                // entry dead, and the next Shrink removes it.
                this._list[index].Target = value;
            }
        }

        /// <summary>
        /// Shrinks the set by removing all dead references.
        /// </summary>
        /// <returns>
        /// Returns the number of references removed.
        /// </returns>
        public int Shrink()
        {
            // Surviving entries keep their relative order, so indexes of live items only shift
            // down.
            return _list.RemoveAll(item => item.Target == null);
        }

        /// <summary>
        /// Shrinks the set by removing all dead references and returns all
        /// alive objects.
        /// </summary>
        /// <returns>
        /// Returns the number of references removed.
        /// </returns>
        public int Shrink(out T[] objects)
        {
            var alive = new List<T>();
            int count = 0;

            // i advances only when an entry is kept, because RemoveAt moves the next entry into
            // slot i. Example: [a, dead, b] keeps a at 0, removes slot 1, then finds b at 1.
            for (int i = 0; i < _list.Count;)
            {
                // The target is read once into a local, which holds a strong reference, so the
                // item cannot be collected between the null check and Add.
                var item = _list[i].Target;
                if (item != null)
                {
                    alive.Add(item);
                    ++i;
                }
                else
                {
                    ++count;
                    _list.RemoveAt(i);
                }
            }

            objects = alive.ToArray();
            return count;
        }

        /// <summary>
        /// Determines the index of a specific item in the <see cref="WeakRefList{T}"/>.
        /// </summary>
        /// <param name="predicate">The predicate.</param>
        /// <param name="offset">The index in which the search should begin.</param>
        /// <param name="count">The count of items iterated after the offset.</param>
        /// <exception cref="ArgumentOutOfRangeException"><paramref name="offset"/> is out of range.</exception>
        /// <exception cref="ArgumentOutOfRangeException"><paramref name="count"/> is negative or count + offset is greater than <see cref="Count"/>.</exception>
        public int IndexOf(Predicate<T> predicate, int offset, int count)
        {
            // The offset check is skipped when count is 0, so a search over an empty list with (0,
            // 0) passes and returns -1.
            Contract.Argument(
                count == 0 || (offset >= 0 && offset < Count),
                "offset");

            // The searched range [offset, offset + count) must lie within Count. Example: Count 5,
            // offset 3, count 2 is allowed; count 3 is not.
            Contract.Argument(count >= 0 && !(count + offset > Count),
                "count");

            for (int i = 0; i < count; i++)
            {
                var idx = offset + i;
                var item = _list[idx].Target;

                // Dead entries are skipped before the predicate runs, so the predicate never
                // receives null.
                if (item != null && predicate(item))
                {
                    return idx;
                }
            }

            return -1;
        }

        /// <summary>
        /// Searches the specified <see cref="Predicate{T}"/> and returns the zero-based index
        /// of the first occurence within the range of elements in the <see cref="WeakRefList{T}"/>
        /// that extends from the first element to the last element.
        /// </summary>
        public int IndexOf(Predicate<T> predicate)
        {
            return IndexOf(predicate, 0, Count);
        }

        /// <summary>
        /// Determines the index of a specific item in the <see cref="WeakRefList{T}"/>.
        /// </summary>
        /// <param name="item">The object to locate in the <see cref="WeakRefList{T}"/>. The value can be null for reference types.</param>
        /// <param name="offset">The index in which the search should begin.</param>
        /// <param name="count">The count of items iterated after the offset.</param>
        /// <exception cref="ArgumentOutOfRangeException"><paramref name="offset"/> is out of range.</exception>
        /// <exception cref="ArgumentOutOfRangeException"><paramref name="count"/> is negative or count + offset is greater than <see cref="Count"/>.</exception>
        public int IndexOf(T item, int offset, int count)
        {
            Contract.Argument(
                count == 0 || (offset >= 0 && offset < Count),
                "offset");

            Contract.Argument(count >= 0 && !(count + offset > Count),
                "count");

            for (int i = 0; i < count; i++)
            {
                var idx = offset + i;
                var current = _list[idx].Target;

                // Entries with a null or collected target never match, so searching for a null
                // item always returns -1.
                if (current != null && _comparer.Equals(item, current))
                {
                    return idx;
                }
            }

            return -1;
        }

        /// <summary>
        /// Searches the specified <paramref name="item"/> and returns the zero-based index
        /// of the first occurence within the range of elements in the <see cref="WeakRefList{T}"/>
        /// that extends from the first element to the last element.
        /// </summary>
        public int IndexOf(T item)
        {
            return IndexOf(item, 0, Count);
        }

        /// <summary>
        /// Determines whether an element is in the <see cref="WeakRefList{T}"/>.
        /// </summary>
        /// <param name="item">The object to locate in the <see cref="WeakRefList{T}"/>. The value can be null for reference types.</param>
        public bool Contains(T item)
        {
            return IndexOf(item) > -1;
        }

        /// <summary>
        /// Determines whether an element is in the <see cref="WeakRefList{T}"/>.
        /// </summary>
        /// <param name="predicate">The predicate.</param>
        public bool Contains(Predicate<T> predicate)
        {
            return IndexOf(predicate) > -1;
        }

        /// <summary>
        /// Inserts an item to the <see cref="WeakRefList{T}"/> at the specified <paramref name="index"/>.
        /// </summary>
        /// <param name="index">The zero-based index at which <paramref name="item"/> should be inserted.</param>
        /// <param name="item">The object to insert into the <see cref="WeakRefList{T}"/>. The value can be null for reference types.</param>
        /// <exception cref="ArgumentOutOfRangeException"><paramref name="index"/> is not a valid index in the <see cref="WeakRefList{T}"/>.</exception>
        public void Insert(int index, T item)
        {
            // A null item is stored as an entry that is already dead.
            _list.Insert(index, new WeakReference<T>(item));
        }

        /// <summary>
        /// Inserts an item to the <see cref="WeakRefList{T}"/>.
        /// </summary>
        /// <param name="item">The object to insert into the <see cref="WeakRefList{T}"/>. The value can be null for reference types.</param>
        public void Insert(T item)
        {
            _list.Add(new WeakReference<T>(item));
        }

        /// <summary>
        /// Removes the <see cref="WeakRefList{T}"/> item at the specified <paramref name="index"/>.
        /// </summary>
        /// <param name="index">The zero-based index of the item to remove.</param>
        /// <exception cref="ArgumentOutOfRangeException"><paramref name="index"/> is not a valid index in the <see cref="WeakRefList{T}"/>.</exception>
        public void RemoveAt(int index)
        {
            _list.RemoveAt(index);
        }

        /// <summary>
        /// Removes all items from the <see cref="WeakRefList{T}"/>.
        /// </summary>
        public void Clear()
        {
            _list.Clear();
        }

        private static IEqualityComparer<T> CreateDefaultComparer()
        {
            // Two non-null items are equal by Equals or by reference. Otherwise they are equal
            // only when both are null. Example: (a, null) is unequal and (null, null) is equal.
            return new EqualityComparer<T>(
                (x, y) => x != null && y != null ? x.Equals(y) || x == y : x == y);
        }

        /// <summary>
        /// The enumerator reads the live backing list, so changes made during enumeration are seen
        /// rather than rejected.
        /// </summary>
        private WeakRefListEnumerator<T> GetEnumerator()
        {
            return new WeakRefListEnumerator<T>(_list);
        }

        #region Implementation of IList<T>

        int IList<T>.IndexOf(T item)
        {
            return IndexOf(item);
        }

        void IList<T>.Insert(int index, T item)
        {
            Insert(index, item);
        }

        void IList<T>.RemoveAt(int index)
        {
            RemoveAt(index);
        }

        T IList<T>.this[int index]
        {
            get
            {
                return this[index];
            }
            set
            {
                this[index] = value;
            }
        }

        #endregion

        #region Implementation of ICollection<T>

        void ICollection<T>.Add(T item)
        {
            Insert(item);
        }

        void ICollection<T>.Clear()
        {
            Clear();
        }

        bool ICollection<T>.Contains(T item)
        {
            return Contains(item);
        }

        void ICollection<T>.CopyTo(T[] array, int arrayIndex)
        {
            Contract.ArgumentWithinRange(array, arrayIndex, Count);

            var ucount = Count;
            for (int i = 0; i < ucount; i++)
            {
                var item = _list[i].Target;
                // A dead entry leaves its array slot unchanged.
                if (item != null)
                {
                    array[arrayIndex + i] = item;
                }
            }
        }

        int ICollection<T>.Count
        {
            get
            {
                return Count;
            }
        }

        bool ICollection<T>.IsReadOnly
        {
            get
            {
                return false;
            }
        }

        bool ICollection<T>.Remove(T item)
        {
            // Only the first live match, found with the comparer, is removed.
            var idx = IndexOf(item);
            if (idx > -1)
            {
                RemoveAt(idx);
                return true;
            }

            return false;
        }

        #endregion

        #region Implementation of IEnumerable

        IEnumerator<T> IEnumerable<T>.GetEnumerator()
        {
            return GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        #endregion
    }
}
