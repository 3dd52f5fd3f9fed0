namespace Lanrotor.Common
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Provides support for System.Comparison.
    /// </summary>
    public static class Comparison
    {
        /// <summary>
        /// Creates a new IComparer{T} given with the specific System.Comparison.
        /// </summary>
        /// <param name="comparison">The comparison to use whiile comparing.</param>
        /// <returns>The new IComparer instance.</returns>
        /// <exception cref="ArgumentNullException">comparison is null.</exception>
        public static IComparer<T> CreateComparer<T>(this Comparison<T> comparison)
        {
            if (comparison == null)
            {
                // The exception carries no parameter name, unlike the Contract checks used
                // elsewhere in this library.
                throw new ArgumentNullException();
            }

            // The delegate is held as given, so every Compare call on the result runs it; nothing
            // is cached or copied.
            return new Comparer<T>(comparison);
        }

        /// <summary>
        /// Provides a basic <see cref="IComparer{T}"/> implementation using a comparison method.
        /// </summary>
        /// <typeparam name="T">The type of the things to compare.</typeparam>
        private sealed class Comparer<T> : IComparer<T>
        {
            /// <summary>
            /// The comparison to use while comparing.
            /// </summary>
            private readonly Comparison<T> _comparison;


            /// <summary>
            /// Initializes a new instance of the <see cref="Comparer{T}"/> class.
            /// </summary>
            /// <param name="comparison">The comparison method.</param>
            public Comparer(Comparison<T> comparison)
            {
                // No null check here because CreateComparer is the only caller and it has already
                // rejected null.
                _comparison = comparison;
            }

            /// <summary>
            /// Compares two values.
            /// </summary>
            /// <param name="x">The first value to compare.</param>
            /// <param name="y">The second value to compare.</param>
            /// <returns>
            /// negative integer if x is less than y; zero if x equals y and
            /// positive integer if x is greater than y.
            /// </returns>
            public int Compare(T x, T y)
            {
                // Sign and consistency rules of the result are whatever the supplied comparison
                // returns; sorting needs it to be a consistent total order.
                return _comparison.Invoke(x, y);
            }
        }
    }
}
