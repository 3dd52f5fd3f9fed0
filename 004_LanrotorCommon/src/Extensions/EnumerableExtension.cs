using System;
using System.Collections;
using System.Collections.Generic;
using Lanrotor.Common.Collections;
using Lanrotor.Common.Validation;
using System.Diagnostics.CodeAnalysis;
using System.Linq;

namespace Lanrotor.Common.Extensions {
    /// <summary>
    /// Several methods enumerate their input more than once. ForEach returns its source unbuffered,
    /// so chaining enumerates it again.
    /// </summary>
    [SuppressMessage("ReSharper", "PossibleMultipleEnumeration")]
    public static class EnumerableExtension {
        /// <summary>
        /// Iterates each components and calls the callback with it.
        /// </summary>
        /// <typeparam name="T">The type of element, which inside the enumerable.</typeparam>
        /// <param name="enumerable">The enumerable instance.</param>
        /// <param name="callback">The callback for each element.</param>
        /// <returns>It is preferred to chain another method call, however this returns the instance chain source.</returns>
        public static IEnumerable<T> ForEach<T>(this IEnumerable<T> enumerable, Action<T> callback) {
            foreach (var element in enumerable) {
                callback(element);
            }

            return enumerable;
        }

        /// <summary>
        /// Iterates each item in a collection and calls the callback with an enumerated iterator index.
        /// </summary>
        /// <typeparam name="T">The component type of the enumerable.</typeparam>
        /// <param name="enumerable">The enumerable instance.</param>
        /// <param name="callback">There iteration callback with an enumerated index.</param>
        /// <returns>It is preferred to chain another method call, however this returns the instance chain source.</returns>
        public static IEnumerable<T> ForEach<T>(this IEnumerable<T> enumerable, Action<T, int> callback) {
            var index = 0;

            foreach (var element in enumerable) {
                callback(element, index++);
            }

            return enumerable;
        }

        /// <summary>
        /// Checks if a <see cref="IEnumerable{T}"/> is has any elements or is empty.
        /// </summary>
        /// <typeparam name="T">The type of element, which inside the enumerable.</typeparam>
        /// <param name="enumerable">The enumerable instance.</param>
        /// <returns>True, if the enumerable has any elements, false otherwise.</returns>
        /// <remarks>This ignores null value objects.</remarks>
        public static bool IsNullOrEmpty<T>(this IEnumerable<T> enumerable) {
            if (enumerable == null) {
                return true;
            }

            // Any() starts an enumeration, so a one-pass source is advanced by this check.
            return !enumerable.Any();
        }

        /// <summary>
        /// Groups the elements in this enumerable into chunks of the given size. If the enumerable length is not evenly
        /// divisible by the
        /// given chunk size, the last chunk of the returned enumerable will contain fewer elements.
        /// </summary>
        /// <typeparam name="T">The type of the elements in the enumerable.</typeparam>
        /// <param name="enumerable"></param>
        /// <param name="chunkSize">The number of elements to include in each chunk.</param>
        /// <returns>An enumerable of chunks.</returns>
        public static IEnumerable<T[]> ChunksOf<T>(this IEnumerable<T> enumerable, int chunkSize) {
            // Because of yield, nothing runs until the first MoveNext, including the List capacity
            // check on a negative chunkSize. With chunkSize 0, Count never matches after an Add,
            // so all elements come out in the final chunk.
            var buffer = new List<T>(chunkSize);

            foreach (var element in enumerable) {
                buffer.Add(element);
                if (buffer.Count == chunkSize) {
                    // ToArray copies, so clearing the buffer leaves chunks already yielded intact.
                    // For example, 5 elements with chunkSize 2 give chunks of 2, 2 and 1.
                    yield return buffer.ToArray();
                    buffer.Clear();
                }
            }

            if (buffer.Count > 0) {
                yield return buffer.ToArray();
            }
        }

        public static T[] ToArrayAtomic<T>(this IEnumerable<T> enumerable, object sync) {
            T[] source = null;

            // The snapshot is atomic only against writers that lock the same sync object.
            lock (sync) {
                source = enumerable.ToArray();
            }

            return source;
        }

        public static bool UnorderedSequenceEqual<T>(this IEnumerable<T> lhs, IEnumerable<T> rhs) {
            return lhs.UnorderedSequenceEqual(
                rhs,
                new EqualityComparer<T>(
                    (x, y) => x.Equals(y),
                    x => x.GetHashCode()));
        }

        public static bool UnorderedSequenceEqual<T>(this IEnumerable<T> lhs, IEnumerable<T> rhs, IEqualityComparer<T> comparer) {
            // Duplicates in lhs collapse into one entry. Every rhs item must already be in the
            // set, and the rhs length must equal the number of distinct lhs items. For example,
            // {1, 2, 2} against {2, 1} gives count 2, then 0, so the result is true.
            var hashSet = new HashSet<T>(lhs, comparer);
            var count = hashSet.Count;

            foreach (var item in rhs) {
                if (hashSet.Remove(item)) {
                    count -= 1;
                    continue;
                }

                // This rhs item is not in lhs, or it repeats an item that was already matched.
                return false;
            }

            return count == 0;
        }

        public static IEnumerable<T> OrderBy<T>(this IEnumerable<T> enumerable, Func<T, T, int> compare) {
            // The comparison is used with the element itself as the key, through the stable LINQ
            // OrderBy.
            return enumerable.OrderBy(e => e, new Comparer<T>(compare));
        }

        public static int IndexOfOrDefault<T>(this IEnumerable<T> enumerable, T key, IEqualityComparer<T> comparer, int keyNotFoundIndex = -1) {
            var count = 0;
            // Returns the zero-based position of the first match. An empty or non-matching
            // sequence yields keyNotFoundIndex.
            foreach (var item in enumerable) {
                if (comparer.Equals(key, item)) {
                    return count;
                }

                count += 1;
            }

            return keyNotFoundIndex;
        }

        public static int IndexOfOrDefault<T>(this IEnumerable<T> enumerable, T key, int keyNotFoundIndex = -1) {
            return enumerable.IndexOfOrDefault(
                key,
                new EqualityComparer<T>((x, y) => x.Equals(y)),
                keyNotFoundIndex);
        }

        public static int IndexOfOrDefault<T>(
            this IEnumerable<T> enumerable,
            T key,
            Func<T, T, bool> equals,
            int keyNotFoundIndex = -1) {
            return enumerable.IndexOfOrDefault(key, new EqualityComparer<T>(equals), keyNotFoundIndex);
        }

        public static int IndexOfOrDefault<T>(
            this IEnumerable<T> enumerable,
            Predicate<T> predicate,
            int keyNotFoundIndex = -1) {
            var count = 0;
            foreach (var item in enumerable) {
                if (predicate(item)) {
                    return count;
                }

                count += 1;
            }

            return keyNotFoundIndex;
        }

        public static T[] AsArray<T>(this IEnumerable<T> enumerable) {
            // An existing array is returned as the same instance, so writes to it affect the
            // caller. Any other sequence is copied.
            var array = enumerable as T[];
            if (array != null) {
                return array;
            }

            return enumerable.ToArray();
        }

        public static IDistinctSequence<T> ToDistinctSequence<T>(
            this IEnumerable<T> lhs,
            IEnumerable<T> rhs) {
            Contract.ArgumentNotNull(lhs, nameof(lhs));
            Contract.ArgumentNotNull(rhs, nameof(rhs));

            return new DistinctSequence<T>(lhs, rhs);
        }

        public static IDistinctSequence<T> ToDistinctSequence<T>(
            this IEnumerable<T> lhs,
            IEnumerable<T> rhs,
            IEqualityComparer<T> comparer) {
            Contract.ArgumentNotNull(lhs, nameof(lhs));
            Contract.ArgumentNotNull(rhs, nameof(rhs));
            Contract.ArgumentNotNull(comparer, nameof(comparer));

            return new DistinctSequence<T>(lhs, rhs, comparer);
        }

        public static IEnumerable<T> ExceptNull<T>(this IEnumerable<T> enumerable) {
            // An unconstrained T can be compared with null directly. Non-nullable value types are
            // never removed.
            return enumerable.Where(element => element != null);
        }
    }
}
