/*
 * A message queue that also handles decoded messages with Unit state, and has a dispatcher Agent
 * and Timeout and Declassified events.
 */
using System;

using Lanrotor.Common;
using Lanrotor.Common.Threading;

namespace Lanrotor.Protocol
{
    public interface IMessageScheduler: IMessageQueue, IDisposable, IMessageHandler<Unit, DecodedMessage>
    {
        Agent Dispatcher {get;}

        event EventHandler<EventArgs> Timeout;

        event EventHandler<EventArgs> Declassified;

        void Declassify();
    }
}
