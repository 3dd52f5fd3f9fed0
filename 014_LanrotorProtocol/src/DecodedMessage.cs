using System.Collections.Generic;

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
        }

        public bool IsSynchronizedResponse { get; private set; }
    }
}
