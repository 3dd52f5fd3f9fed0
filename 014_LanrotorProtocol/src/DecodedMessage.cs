using System.Collections.Generic;
using System.Linq;

namespace Lanrotor.Protocol
{
    /// <summary>
    /// Base of every message a decoder passes to its handler; a synchronized response answers the
    /// command a synchronized scheduler is waiting for.
    /// </summary>
    public abstract class DecodedMessage
    {
        protected DecodedMessage(bool isSynchronizedResponse, IEnumerable<byte> raw)
        {
            IsSynchronizedResponse = isSynchronizedResponse;
            // A copy is kept, so the decoder may reuse its buffer.
            Raw = raw != null ? raw.ToArray() : new byte[0];
        }

        public bool IsSynchronizedResponse { get; private set; }

        public byte[] Raw { get; private set; }
    }
}
