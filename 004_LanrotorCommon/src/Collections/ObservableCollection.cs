/*
 * Exposes a read-only, transformed view over a source sequence that is fetched anew from a
 * delegate each time it is enumerated or counted, and lets callers announce additions and removals
 * as events. Add and Remove store nothing; they only transform the element and raise the matching
 * event, so keeping the source in step is up to the caller.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using Lanrotor.Common.Extensions;

using static Lanrotor.Common.Validation.Contract;

namespace Lanrotor.Common.Collections
{
    public interface IObservableCollection<T> : IReadOnlyCollection<T>
    {
        event EventHandler<ObservableCollectionEventArgs<T>> ElementAdded;

        event EventHandler<ObservableCollectionEventArgs<T>> ElementRemoved;
    }


    public sealed class VirtualObservableCollection<TSource, TTarget> : IObservableCollection<TTarget>
    {
        /// <summary>
        /// Called on every enumeration and, with the first constructor, on every Count read, so
        /// each pass sees the source as it is at that moment.
        /// </summary>
        private readonly Func<IEnumerable<TSource>> _getSourceCollection;
        private readonly Func<TSource, TTarget> _transform;
        private readonly Func<int> _getCount;

        /// <summary>
        /// Without a count delegate, Count enumerates the whole source each time it is read.
        /// </summary>
        public VirtualObservableCollection(Func<IEnumerable<TSource>> getSourceCollection, Func<TSource, TTarget> transform)
            : this(getSourceCollection, () => getSourceCollection().Count(), transform)
        { }

        public VirtualObservableCollection(Func<IEnumerable<TSource>> getSourceCollection, Func<int> getCount, Func<TSource, TTarget> transform)
        {
            ArgumentNotNull(getSourceCollection, nameof(getSourceCollection));
            ArgumentNotNull(getCount, nameof(getCount));
            ArgumentNotNull(transform, nameof(transform));

            this._getSourceCollection = getSourceCollection;
            this._transform = transform;
            this._getCount = getCount;
        }

        /// <summary>
        /// Calls the count delegate on every read; nothing is cached.
        /// </summary>
        public int Count => this._getCount();

        public event EventHandler<ObservableCollectionEventArgs<TTarget>> ElementAdded;

        public event EventHandler<ObservableCollectionEventArgs<TTarget>> ElementRemoved;

        /// <summary>
        /// Raises ElementAdded with the transformed element; this collection is passed both as
        /// sender and in the event args.
        /// </summary>
        public void Add(TSource element)
        {
            this.ElementAdded.Raise(this, new ObservableCollectionEventArgs<TTarget>(this, this._transform(element)));
        }
        public void Remove(TSource element)
        {
            this.ElementRemoved.Raise(this, new ObservableCollectionEventArgs<TTarget>(this, this._transform(element)));
        }

        #region CollectionView Enumerator


        private sealed class Enumerator : IEnumerator<TTarget>
        {
            private readonly IEnumerator<TSource> _source;
            private readonly Func<TSource, TTarget> _transform;

            public Enumerator(IEnumerator<TSource> source, Func<TSource, TTarget> transform)
            {
                this._source = source;
                this._transform = transform;
            }

            /// <summary>
            /// Transforms on every read, so reading Current twice runs the transform twice and can
            /// yield different objects.
            /// </summary>
            public TTarget Current => this._transform(this._source.Current);

            object IEnumerator.Current => this._transform(this._source.Current);

            public void Dispose() { }

            /// <summary>
            /// Moves strictly in step with the source enumerator; nothing is buffered.
            /// </summary>
            public bool MoveNext() => this._source.MoveNext();

            public void Reset() => this._source.Reset();
        }

        #endregion CollectionView Enumerator

        int IReadOnlyCollection<TTarget>.Count => this.Count;

        /// <summary>
        /// The explicit interface events forward to the public ones, so subscribers through either
        /// route share one invocation list.
        /// </summary>
        event EventHandler<ObservableCollectionEventArgs<TTarget>> IObservableCollection<TTarget>.ElementAdded
        {
            add { this.ElementAdded += value; }
            remove { this.ElementAdded -= value; }
        }

        event EventHandler<ObservableCollectionEventArgs<TTarget>> IObservableCollection<TTarget>.ElementRemoved
        {
            add { this.ElementRemoved += value; }
            remove { this.ElementRemoved -= value; }
        }

        /// <summary>
        /// Each enumeration fetches a fresh source sequence and wraps its enumerator.
        /// </summary>
        IEnumerator IEnumerable.GetEnumerator()
            => new Enumerator(this._getSourceCollection().GetEnumerator(), this._transform);

        IEnumerator<TTarget> IEnumerable<TTarget>.GetEnumerator()
            => new Enumerator(this._getSourceCollection().GetEnumerator(), this._transform);
    }

    /// <summary>
    /// Defines mettadata about an ObservableCollection callback event.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public sealed class ObservableCollectionEventArgs<T> : EventArgs
    {
        /// <summary>
        /// Initializes a new instances of this type with the given collection and element.
        /// </summary>
        /// <param name="collection">The collection whose elements were changed.</param>
        /// <param name="element">The element that was added or removed.</param>
        public ObservableCollectionEventArgs(IObservableCollection<T> collection, T element)
        {
            this.Collection = collection;
            this.Element = element;
        }

        /// <summary>
        /// Gets the collection whose elements were added or removed.
        /// </summary>
        public IObservableCollection<T> Collection { get; }

        /// <summary>
        /// Gets the element that was added or removed.
        /// </summary>
        public T Element { get; }
    }
}
