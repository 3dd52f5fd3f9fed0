namespace Lanrotor.Protocol.Scheduling
{
    using Lanrotor.Common.Io;
    using Lanrotor.Common.Threading;

    /// <summary>
    /// <see cref="IMessageSchedulerFactory"/> that creates schedulers of one type through
    /// <see cref="MessageSchedulerFactory"/>.
    /// </summary>
    /// <typeparam name="TScheduler">The type of the scheduler instances.</typeparam>
    public sealed class MessageSchedulerFactory<TScheduler> : IMessageSchedulerFactory
        where TScheduler : IMessageScheduler
    {
        public IMessageScheduler Create(Agent dispatcher, IStreamWriter stream)
        {
            return MessageSchedulerFactory.Create<TScheduler>(dispatcher, stream);
        }

        public IMessageScheduler Create<T>(Agent dispatcher, IStreamWriter stream, T state)
        {
            return MessageSchedulerFactory.Create<TScheduler, T>(dispatcher, stream, state);
        }
    }
}
