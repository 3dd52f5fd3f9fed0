/*
 * Gathers array segments and joins them into one new array on demand. Each Add records a chunk
 * (array, offset, length) and adds its length to a running total. ToArray then allocates the exact
 * result size once and copies the chunks in the order they were added. The array-and-range
 * overload stores the caller's array itself, so changes made to it before ToArray appear in the
 * result.
 */
using System;
using System.Collections.Generic;

using Lanrotor.Common.Extensions;

namespace Lanrotor.Common.Collections
{
    public sealed class ArrayBuilder<T>
    {
        #region Association

        private struct Chunk
        {
            #region CTor

            public Chunk(T[] buffer, int offset, int length)
            {
                Buffer = buffer;
                Offset = offset;
                Length = length;
            }
            #endregion
            #region Properties

            public T[] Buffer { get; }

            public int Offset { get; }

            public int Length { get; }

            #endregion
        }
        #endregion

        #region Declarations

        /// <summary>
        /// _joinedLength is always the sum of the chunk lengths, so Clear resets both fields
        /// together.
        /// </summary>
        private readonly List<Chunk> _sections = new List<Chunk>();
        private int _joinedLength;

        #endregion

        #region CTor

        #endregion

        #region Properties

        /// <summary>
        /// This counts chunks, not elements; JoinedLength gives the element total.
        /// </summary>
        public int Count => _sections.Count;

        public int JoinedLength => _joinedLength;

        #endregion

        #region Methods

        public void Add(IEnumerable<T> buffer)
        {
            var chunk = buffer.AsArray();
            _sections.Add(new Chunk(chunk, 0, chunk.Length));
            _joinedLength += chunk.Length;
        }

        /// <summary>
        /// Offset and length are not checked here, so an invalid range only fails later, inside
        /// Array.Copy in ToArray.
        /// </summary>
        public void Add(T[] buffer, int offset, int length)
        {
            _sections.Add(new Chunk(buffer, offset, length));
            _joinedLength += length;
        }

        /// <summary>
        /// For example, chunks of lengths 3 and 2 give a 5-element result, with the second chunk
        /// copied to indexes 3 and 4.
        /// </summary>
        public T[] ToArray()
        {
            var location = 0;
            var result = new T[_joinedLength];

            foreach (var buffer in _sections)
            {
                Array.Copy(buffer.Buffer, buffer.Offset, result, location, buffer.Length);
                location += buffer.Length;
            }
            return result;
        }

        public void Clear()
        {
            _joinedLength = 0;
            _sections.Clear();
        }
        #endregion
    }
}
