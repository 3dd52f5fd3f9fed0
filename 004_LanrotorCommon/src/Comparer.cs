namespace Lanrotor.Common
{
    using System;
    using System.Collections.Generic;
    using Lanrotor.Common.Validation;

    /// <summary>
    /// Provides an implementation of <see cref="IComparer{T}"/>.
    /// </summary>
    /// <typeparam name="T">The type to compare.</typeparam>
    public sealed class Comparer<T> : IComparer<T>
    {
        /// <summary>
        /// Defines the comparer to use while comparing.
        /// </summary>
        private readonly Func<T, T, int> _compare;


        /// <summary>
        /// Initializes a new instance of the <see cref="Comparer{T}"/> class.
        /// </summary>
        /// <param name="compare">Defines the function to use while comparing.</param>
        /// <exception cref="ArgumentNullException">compare is null.</exception>
        public Comparer(Func<T, T, int> compare)
        {
            // Rejected up front so a bad argument fails at construction rather than on the first
            // Compare.
            Contract.ArgumentNotNull(compare, nameof(compare));
            _compare = compare;
        }


        /// <summary>
        /// Compares x and y.
        /// </summary>
        /// <param name="x">The first value.</param>
        /// <param name="y">The second value.</param>
        /// <returns>
        /// negative integer if x is less than y; zero if x equals y and
        /// positive integer if x is greater than y.
        /// </returns>
        public int Compare(T x, T y)
        {
            // The result is passed through unchanged, so a comparer that is not antisymmetric will
            // give unstable sort orders.
            return _compare.Invoke(x, y);
        }


        /// <summary>
        /// Compares x and y.
        /// </summary>
        /// <param name="x">The first value.</param>
        /// <param name="y">The second value.</param>
        /// <returns>
        /// negative integer if x is less than y; zero if x equals y and
        /// positive integer if x is greater than y.
        /// </returns>
        int IComparer<T>.Compare(T x, T y)
        {
            // The explicit interface member forwards to the public method so both paths share one
            // behaviour.
            return Compare(x, y);
        }
    }
}
