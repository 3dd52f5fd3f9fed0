/*
 * A protocol instance identified by a Guid handle that exposes its dispatcher, description,
 * version and settings, and is queryable and disposable.
 */
using System;

using Lanrotor.Common;
using Lanrotor.Common.Io;
using Lanrotor.Common.Threading;

namespace Lanrotor.Protocol
{
    public interface IProtocol: IQueryable<IProtocol>, IOperationStateProvider, ISettingsProvider, IDisposable
    {
        Guid Handle {get;}

        Agent Dispatcher {get;}

        ProtocolDescription Description {get;}

        Version Version {get;}
    }
}
