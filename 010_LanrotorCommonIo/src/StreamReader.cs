using System;
using System.IO;
using Lanrotor.Common.Validation;


namespace Lanrotor.Common.Io
{
    /// <summary>
    /// Reads bytes from a stream buffer.
    /// </summary>
    public sealed class StreamReader : IStreamReader
    {
        private readonly StreamBuffer _buffer;

        private Int32 _first;
        private Int32 _last;

        /// <summary>
        /// constructor
        /// </summary>
        public StreamReader(StreamBuffer buffer)
        {
            // Offset must be strictly below the array length, so an empty array is rejected even
            // with zero length.
            Contract.ArgumentNotNull(buffer.Buffer, "Buffer");
            Contract.Argument(buffer.Offset >= 0 && buffer.Offset < buffer.Buffer.Length, "Offset", "offset is out of bounds");
            Contract.Argument(buffer.Length >= 0 && buffer.Length + buffer.Offset <= buffer.Buffer.Length, "Length", "length is out of bounds");

            _buffer = buffer;
            _first = _buffer.Offset;
            // _last is exclusive. For offset 2 and length 5, bytes 2..6 are readable and _last is
            // 7.
            _last = _buffer.Offset + _buffer.Length;
        }

        /// <summary>
        /// constructor
        /// </summary>
        public StreamReader(Byte[] data, Int32 offset, Int32 length)
            : this (new StreamBuffer(data, offset, length))
        {
        }


        /// <summary>
        /// Peeks the current byte, does not advance the index.
        /// </summary>
        public Byte Peek
        {
            get
            {
                if (_first < _last)
                {
                    return _buffer.Buffer[_first];
                }
                // Reading past the end throws, while Read(byte[]) and Skip clamp instead.
                throw new IOException("End of stream reached.");
            }
        }

        /// <summary>
        /// Returns a flag to see if the internal buffer is empty.
        /// </summary>
        public Boolean IsEndOfStream { get { return (_first >= _last); } }

        /// <summary>
        /// Returns the remaining length of bytes.
        /// </summary>
        public Int32 RemainingLength { get { return System.Math.Max(0, _last - _first); } }


        /// <summary>
        /// Reads a byte.
        /// </summary>
        public Byte Read()
        {
            Byte value = Peek;
            _first++;
            return value;
        }

        /// <summary>
        /// Reads items from a buffer into a target buffer.
        /// </summary>
        public Int32 Read(Byte[] target, Int32 offset, Int32 length)
        {
            Int32 rest = RemainingLength;
            if (length >= rest)
            {
                // The request is clamped to what remains, so the return value can be smaller than
                // asked and is zero at the end.
                length = rest;
            }
            // The target range is not checked here; Array.Copy throws when target, offset or
            // length do not fit.
            Array.Copy(_buffer.Buffer, _first, target, offset, length);
            _first += length;
            return length;
        }

        /// <summary>
        /// Skips a given number of bytes.
        /// </summary>
        /// <returns>The number of bytes skipped.</returns>
        public Int32 Skip(Int32 bytesToSkip)
        {
            Int32 rest = RemainingLength;
            // A negative count is not clamped and would move the read position backwards.
            if (bytesToSkip >= rest)
            {
                bytesToSkip = rest;
            }

            _first += bytesToSkip;
            return bytesToSkip;
        }
    }
}
