using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Lanrotor.Common.Collections
{
    /// <summary>
    /// Splits two sequences into three disjoint parts under one comparer: only in x, only in y, and
    /// in both.
    /// </summary>
    public sealed class DistinctSequence<T> : IDistinctSequence<T>
    {
        private readonly T[] _leftExcept;
        private readonly T[] _rightExcept;
        private readonly T[] _intersection;
        private readonly int _count;

        /// <summary>
        /// Initialises a new <see cref="DistinctSequence{T}"/> instance.
        /// </summary>
        /// <param name="x">The first <see cref="IEnumerable{T}"/>.</param>
        /// <param name="y">The second <see cref="IEnumerable{T}"/>.</param>
        /// <param name="comparer">The equality comparer.</param>
        public DistinctSequence(
            IEnumerable<T> x,
            IEnumerable<T> y,
            IEqualityComparer<T> comparer)
        {
            Validation.Contract.ArgumentNotNull(x, "x");
            Validation.Contract.ArgumentNotNull(y, "y");
            Validation.Contract.ArgumentNotNull(comparer, "comparer");

            // Except and Intersect are set operations, so duplicates are dropped and
            // first-occurrence order is kept. Each of x and y is enumerated three times and must
            // yield the same items each time. Example: x {1,2,2,3}, y {3,4} gives LeftExcept
            // {1,2}, RightExcept {4}, Intersection {3}.
            _leftExcept = x.Except(y, comparer).ToArray();
            _rightExcept = y.Except(x, comparer).ToArray();
            _intersection = x.Intersect(y, comparer).ToArray();

            // The parts are disjoint under the comparer, so no item is counted twice. With the
            // example above the total is 4.
            _count = _leftExcept.Length + _rightExcept.Length + _intersection.Length;
        }

        /// <summary>
        /// Initialises a new <see cref="DistinctSequence{T}"/> instance.
        /// </summary>
        /// <param name="x">The first <see cref="IEnumerable{T}"/>.</param>
        /// <param name="y">The second <see cref="IEnumerable{T}"/>.</param>
        public DistinctSequence(
            IEnumerable<T> x,
            IEnumerable<T> y)
            : this(x, y, new EqualityComparer<T>((l, r) => l.Equals(r)))
        {
        }

        private IEnumerator<T> GetEnumerator()
        {
            // The enumeration order is fixed as left part, common part, right part.
            IEnumerable<T> e =
                _leftExcept.Concat(_intersection).Concat(_rightExcept);

            return e.GetEnumerator();
        }

        /// <summary>
        /// Determines the total count.
        /// </summary>
        public int Count
        {
            get
            {
                return _count;
            }
        }

        /// <summary>
        /// Gets the left part of the computation, the items of 'x' that are not in 'y'.
        /// </summary>
        public IEnumerable<T> LeftExcept
        {
            get
            {
                return _leftExcept;
            }
        }

        /// <summary>
        /// Gets the right part of the computation, the items of 'y' that are not in 'x'.
        /// </summary>
        public IEnumerable<T> RightExcept
        {
            get
            {
                return _rightExcept;
            }
        }

        /// <summary>
        /// Gets the intersection part of both 'x' and 'y'.
        /// </summary>
        public IEnumerable<T> Intersection
        {
            get
            {
                return _intersection;
            }
        }

        #region Implementation of IEnumerable

        IEnumerator<T> IEnumerable<T>.GetEnumerator()
        {
            return this.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }

        #endregion
    }
}
