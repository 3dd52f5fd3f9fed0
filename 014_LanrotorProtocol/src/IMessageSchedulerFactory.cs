/*
 * Creates schedulers bound to a dispatcher and stream writer, optionally carrying typed state.
 */
using Lanrotor.Common.Io;
using Lanrotor.Common.Threading;

namespace Lanrotor.Protocol
{
    public interface IMessageSchedulerFactory
    {
        IMessageScheduler Create(Agent dispatcher, IStreamWriter stream);

        IMessageScheduler Create<T>(Agent dispatcher, IStreamWriter stream, T state);
    }
}
