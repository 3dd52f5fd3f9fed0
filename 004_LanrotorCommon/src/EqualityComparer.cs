namespace Lanrotor.Common
{
    using System;
    using System.Collections.Generic;
    using Lanrotor.Common.Validation;

    /// <summary>
    /// Provides an implementation of <see cref="IEqualityComparer{T}"/>.
    /// </summary>
    /// <typeparam name="T">The type to compare.</typeparam>
    public sealed class EqualityComparer<T> : IEqualityComparer<T>
    {
        /// <summary>
        /// Defines the comparer to use while comparing.
        /// </summary>
        private readonly Func<T, T, bool> _comparer;

        /// <summary>
        /// Defines the function to use while computing hash codes.
        /// </summary>
        private readonly Func<T, int> _hashCode;


        /// <summary>
        /// Initializes a new instance of the <see cref="EqualityComparer{T}"/> class.
        /// </summary>
        /// <param name="comparer">Defines the function to use while comparing.</param>
        /// <param name="hashCode">Defines the function to use while computing hash codes.</param>
        /// <exception cref="ArgumentNullException">comparer or hashCode is null.</exception>
        public EqualityComparer(Func<T, T, bool> comparer, Func<T, int> hashCode)
        {
            // Both delegates are required; the one-argument constructor supplies a hash function
            // so this check still passes.
            Contract.ArgumentNotNull(comparer, nameof(comparer));
            Contract.ArgumentNotNull(hashCode, nameof(hashCode));
            _comparer = comparer;
            _hashCode = hashCode;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="EqualityComparer{T}"/> class.
        /// </summary>
        /// <param name="comparer">Defines the function to use while comparing.</param>
        /// <exception cref="ArgumentNullException">comparer is null.</exception>
        public EqualityComparer(Func<T, T, bool> comparer) : this(comparer, obj => obj.GetHashCode()) { }


        /// <summary>
        /// Checks if x and y have the same value.
        /// </summary>
        /// <param name="x">The first value.</param>
        /// <param name="y">The second value.</param>
        /// <returns>true, if both have the same value.</returns>
        public bool Equals(T x, T y)
        {
            return _comparer.Invoke(x, y);
        }

        /// <summary>
        /// Returns the hash code of the specified object.
        /// </summary>
        /// <param name="obj">The object to get the hash code for.</param>
        /// <returns>The hash code.</returns>
        /// <exception cref="ArgumentNullException">obj is null.</exception>
        public int GetHashCode(T obj)
        {
            // Null is rejected before the delegate runs, which matches the IEqualityComparer
            // contract and means a custom hash function never sees null.
            if (obj == null)
            {
                throw new ArgumentNullException(nameof(obj));
            }

            return _hashCode.Invoke(obj);
        }


        /// <summary>
        /// Checks if x and y have the same value.
        /// </summary>
        /// <param name="x">The first value.</param>
        /// <param name="y">The second value.</param>
        /// <returns>true, if both have the same value.</returns>
        bool IEqualityComparer<T>.Equals(T x, T y)
        {
            return Equals(x, y);
        }

        /// <summary>
        /// Returns the hash code of the specified object.
        /// </summary>
        /// <param name="obj">The object to get the hash code for.</param>
        /// <returns>The hash code.</returns>
        /// <exception cref="ArgumentNullException">obj is null.</exception>
        int IEqualityComparer<T>.GetHashCode(T obj)
        {
            // Goes through the public method so the null check also applies to callers using the
            // interface.
            return GetHashCode(obj);
        }
    }
}
