/*
 * Describes a range of a byte array by offset and length; the array and offset are internal, so
 * code outside the assembly sees only Length.
 */
using System;

using Lanrotor.Common.Memory;

namespace Lanrotor.Common.Io
{
    public struct StreamBuffer
    {
        public StreamBuffer(byte[] buffer, int offset, int length)
        {
            Buffer = buffer;
            Offset = offset;
            Length = length;
        }

        public StreamBuffer(byte[] buffer)
        {
            Buffer = buffer;
            Offset = 0;
            // Covers the whole array; a null buffer throws NullReferenceException here.
            Length = buffer.Length;
        }

        public static StreamBuffer From(byte[] source, int offset, int length)
        {
            return new StreamBuffer(Segment.CopyToNewArray(source, offset, length), 0, length);
        }

        public Int32 Length { get; }
        internal byte[] Buffer { get; }
        internal Int32 Offset { get; }
    }
}
