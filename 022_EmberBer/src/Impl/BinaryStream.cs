/*
 * A growable byte buffer that is written at the back and read from the front: Write appends at
 * _last and Read consumes from _first, so Count is the number of unread bytes. Discard resets both
 * indices, which drops unread data but keeps the buffer.
 */
using System;

namespace Ember.Ber.Impl
{
    internal sealed class BinaryStream : IStreamReader
    {
        private byte[] _buffer;
        private int _first;
        private int _last;

        public BinaryStream(int capacity)
        {
            _buffer = new byte[capacity];
        }

        public int Count
        {
            get { return _last - _first; }
        }

        public int Capacity
        {
            get { return _buffer.Length; }
        }

        public void Discard()
        {
            _last  = 0;
            _first = 0;
        }

        public void Write(byte input)
        {
            int capacity = _buffer.Length;
            // When the back is full, the buffer doubles in size and the unread bytes move to the
            // front. For example, capacity 4 with _first 2 and _last 4 becomes an 8-byte buffer
            // with _first 0 and _last 2.
            if (_last >= capacity)
            {
                byte[] buffer = new byte[capacity << 1];
                int    count  = Count;

                Buffer.BlockCopy(_buffer, _first, buffer, 0, count);

                _first   = 0;
                _last    = count;
                _buffer  = buffer;
            }

            _buffer[_last++] = input;
        }

        byte IStreamReader.Read()
        {
            // Reading past the written bytes throws StreamReaderException instead of returning a
            // value.
            if (_first >= _last)
            {
                throw new StreamReaderException(string.Format("{0}.{1} failed. The buffer is empty.",
                    nameof(IStreamReader), nameof(IStreamReader.Read)), null);
            }
            return _buffer[_first++];
        }
    }
}
