/*
 * Read access to registered protocols by Guid handle, with events for registration and
 * unregistration.
 */
using System;
using System.Collections.Generic;

namespace Lanrotor.Protocol
{
    public interface IProtocolManager
    {
        IEnumerable<IProtocol> Protocols {get;}

        event EventHandler<ProtocolManagerEventArgs> Registered;

        event EventHandler<ProtocolManagerEventArgs> Unregistered;

        IProtocol GetProtocol(Guid handle);

        bool TryGetProtocol(Guid handle, out IProtocol protocol);
    }
}
