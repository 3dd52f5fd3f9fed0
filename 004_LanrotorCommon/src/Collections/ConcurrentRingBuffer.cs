using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace Lanrotor.Common.Collections
{
    /// <summary>
    /// The <see cref="ConcurrentRingBuffer{T}"/> is a ring buffer base structure.
    /// </summary>
    [Serializable]
    public sealed class ConcurrentRingBuffer<T> : IRingBuffer<T>
    {
        private readonly T[] _items;
        private readonly int _count;
        private int _cursor;

        /// <summary>
        /// Initializes a new instance of the <see cref="ConcurrentRingBuffer{T}"/>.
        /// </summary>
        /// <param name="source">The array is copied to a internal array.</param>
        public ConcurrentRingBuffer(IEnumerable<T> source)
        {
            Validation.Contract.ArgumentNotNull(source, "source");

            // A snapshot is taken here, so later changes to source are not seen and Count never
            // changes.
            _items = source.ToArray();
            _count = _items.Length;
        }

        private int CursorAtomic
        {
            get
            {
                // A compare-exchange that never changes _cursor serves as an atomic read. The
                // modulo keeps the result in [0, Count), for example cursor 7 with Count 5 gives 2.
                // An empty buffer yields 0, so Peek then throws IndexOutOfRangeException.
                return _count <= 0 ? 0 : Interlocked.CompareExchange(ref _cursor, 0, 0) % _count;
            }
        }

        /// <summary>
        /// Gets the current item.
        /// </summary>
        public T Peek
        {
            get
            {
                return _items[CursorAtomic];
            }
        }

        /// <summary>
        /// Determines how many items have been copied to the internal array.
        /// </summary>
        public int Count
        {
            get
            {
                return _count;
            }
        }

        /// <summary>
        /// Determines the currently position.
        /// </summary>
        public int Cursor
        {
            get
            {
                return CursorAtomic;
            }
        }

        /// <summary>
        /// Advances to the current <see cref="ConcurrentRingBuffer{T}"/>.
        /// </summary>
        public void Move()
        {
            // An empty buffer makes Move a no-op, which also avoids a modulo by zero.
            if (_count <= 0)
            {
                return;
            }

            // The stored cursor is the incremented value wrapped, for example Count 3 with cursor
            // 2 increments to 3 and stores 0.
            Interlocked.Exchange(ref _cursor, Interlocked.Increment(ref _cursor) % _count);
        }

        /// <summary>
        /// Returns an enumerator that iterates through the internal array.
        /// </summary>
        public IEnumerator<T> GetEnumerator()
        {
            return new ArrayEnumerator<T>(_items);
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return new ArrayEnumerator<T>(_items);
        }
    }
}
