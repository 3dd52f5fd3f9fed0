/*
 * Keeps the items in Comparer order by choosing each insert position itself with a binary search
 * of the inner list, whether the item comes through Add or AddWithoutNotification. A new comparer
 * re-sorts that list and raises a single Reset, which restores the order the search relies on.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;

namespace EmberPlusView.Model
{
    /// <summary>
    /// An observable collection that keeps its items sorted by Comparer (when one is set) and can
    /// take items without raising a change notification.
    /// </summary>
    internal sealed class ObservableCollectionEx<T> : ObservableCollection<T>
    {
        private IComparer<T> _comparer;

        public int Capacity
        {
            get { return ((List<T>)Items).Capacity; }
            set { ((List<T>)Items).Capacity = value; }
        }

        public IComparer<T> Comparer
        {
            get { return _comparer; }
            set
            {
                _comparer = value;

                if (value != null)
                {
                    ((List<T>)Items).Sort(value);
                    NotifyCollectionChanged();
                }
            }
        }

        public void AddWithoutNotification(T item)
        {
            Items.Insert(IndexFor(item), item);
        }

        public void NotifyCollectionChanged()
        {
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        protected override void InsertItem(int index, T item)
        {
            base.InsertItem(_comparer != null ? IndexFor(item) : index, item);
        }

        private int IndexFor(T item)
        {
            if (_comparer == null)
            {
                return Items.Count;
            }

            var index = ((List<T>)Items).BinarySearch(item, _comparer);
            // A negative result is the complement of the insertion point, and a match inserts
            // after the equal item found; e.g. in [1, 3, 5], adding 4 gives ~(-3) = 2, and adding
            // 3 gives 1 + 1 = 2.
            return index < 0 ? ~index : index + 1;
        }
    }
}
