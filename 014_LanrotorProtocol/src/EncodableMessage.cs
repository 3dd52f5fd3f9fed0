/*
 * Wraps bytes that are already in wire form as an IEncodableMessage. Every other constructor calls
 * the three-argument one, which rejects a null array, and Encode returns a StreamBuffer over the
 * stored segment.
 */
using System.Collections.Generic;
using System.Linq;
using Lanrotor.Common.Io;
using Lanrotor.Common.Validation;

namespace Lanrotor.Protocol
{
    /// <summary>
    /// A message that is already encoded; Encode returns the bytes given at construction.
    /// </summary>
    public sealed class EncodableMessage : IEncodableMessage
    {
        private readonly byte[] _buffer;
        private readonly int _offset;
        private readonly int _length;

        public EncodableMessage(byte[] buffer)
            : this(buffer, 0, buffer != null ? buffer.Length : 0)
        {
        }

        /// <summary>
        /// ToArray copies the sequence; a null sequence is passed on so that the main constructor
        /// rejects it.
        /// </summary>
        public EncodableMessage(IEnumerable<byte> buffer)
            : this(buffer != null ? buffer.ToArray() : null)
        {
        }

        public EncodableMessage(byte[] buffer, int offset, int length)
        {
            Contract.ArgumentNotNull(buffer, nameof(buffer));
            // The array is kept by reference, so later changes to it show in each later Encode.
            _buffer = buffer;
            _offset = offset;
            _length = length;
        }

        StreamBuffer IEncodableMessage.Encode()
        {
            return new StreamBuffer(_buffer, _offset, _length);
        }
    }
}
