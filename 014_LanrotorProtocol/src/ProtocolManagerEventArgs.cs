/*
 * Carries the protocol that was registered or unregistered. Only this assembly constructs it.
 */
using System;

namespace Lanrotor.Protocol
{
    public sealed class ProtocolManagerEventArgs : EventArgs
    {
        internal ProtocolManagerEventArgs(IProtocol protocol)
        {
            Protocol = protocol;
        }

        public IProtocol Protocol { get; private set; }
    }
}
