using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace Lanrotor.Common.Collections.Extensions
{
    /// <summary>
    /// Represents <see cref="ICollection{T}"/> extensions.
    /// </summary>
    public static class CollectionExtensions
    {
        /// <summary>
        /// Adds the <paramref name="item"/> and returns it.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static T AddAndGet<T>(
            this ICollection<T> collection, T item)
        {
            // Returns the same item, so it can be used inline. A null collection throws
            // NullReferenceException here.
            collection.Add(item);
            return item;
        }
    }
}
