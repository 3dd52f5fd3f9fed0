using System.Collections.Generic;

namespace Lanrotor.Common.Collections
{
    /// <summary>
    /// Represents a ring buffer.
    /// </summary>
    public interface IRingBuffer<out T> : IEnumerable<T>
    {
        /// <summary>
        /// Gets the current item.
        /// </summary>
        T Peek { get; }

        /// <summary>
        /// Determines the number of items.
        /// </summary>
        int Count { get; }

        /// <summary>
        /// Determines the current position.
        /// </summary>
        int Cursor { get; }

        /// <summary>
        /// Advances to the next item.
        /// </summary>
        void Move();
    }
}
