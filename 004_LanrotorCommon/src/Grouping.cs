namespace Lanrotor.Common
{
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// Provides support for creating groupings.
    /// </summary>
    public static class Grouping
    {
        /// <summary>
        /// Creates a new grouping.
        /// </summary>
        /// <typeparam name="TKey">The type of the grouping key.</typeparam>
        /// <typeparam name="TElement">The element type.</typeparam>
        /// <param name="key">The grouping key.</param>
        /// <param name="elements">Thr elements of the grouping.</param>
        /// <returns>The grouping.</returns>
        public static IGrouping<TKey, TElement> Create<TKey, TElement>(TKey key, IEnumerable<TElement> elements)
        {
            // Elements are copied into an array by the constructor, so later changes to the source
            // sequence are not reflected.
            return new Grouping<TKey, TElement>(key, elements);
        }
    }
}
