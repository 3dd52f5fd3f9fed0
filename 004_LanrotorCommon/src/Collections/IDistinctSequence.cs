using System.Collections;
using System.Collections.Generic;

namespace Lanrotor.Common.Collections
{
    /// <summary>
    /// Represents a sequence of distinct items.
    /// </summary>
    public interface IDistinctSequence<T> : IEnumerable<T>
    {
        /// <summary>
        /// Determines the total count.
        /// </summary>
        int Count { get; }

        /// <summary>
        /// Gets the left part of the computation, the except part.
        /// </summary>
        IEnumerable<T> LeftExcept { get; }

        /// <summary>
        /// Gets the right part of the computation, the except part.
        /// </summary>
        IEnumerable<T> RightExcept { get; }

        /// <summary>
        /// Gets the intersection between both parts.
        /// </summary>
        IEnumerable<T> Intersection { get; }
    }
}
