/*
 * Base class for protocols whose accepted messages also pass through a message scheduler. The
 * scheduler is built by a factory during construction. Accept runs the subclass handler first and
 * then hands the message to the scheduler. A scheduler timeout calls OnSchedulerTimeout and then
 * sets the state to Idle. A Declassified event calls Declassify. Disposal disposes the scheduler
 * and unhooks both events.
 */
using System;
using Lanrotor.Common;
using Lanrotor.Common.Io;
using Lanrotor.Common.Validation;

namespace Lanrotor.Protocol
{
    public abstract class ProtocolWithScheduler<TDecodedMessage> : Protocol<TDecodedMessage> where TDecodedMessage : DecodedMessage
    {
        private readonly IMessageScheduler _scheduler;

        protected ProtocolWithScheduler(CreateContext context, IMessageSchedulerFactory factory)
            : base(context)
        {
            Contract.ArgumentNotNull(factory, "factory");
            // Dispatcher is already set here, because the base constructor has run.
            _scheduler = factory.Create(Dispatcher, this);
            _scheduler.Timeout += Scheduler_Timeout;
            _scheduler.Declassified += Scheduler_Declassified;
        }

        protected IMessageScheduler Scheduler
        {
            get { return _scheduler; }
        }

        protected T GetScheduler<T>() where T : class, IMessageScheduler
        {
            // Returns null when the scheduler is not of type T.
            return _scheduler as T;
        }

        protected virtual void OnSchedulerTimeout()
        {
        }

        protected sealed override void OnAccept(CodecStream stream, TDecodedMessage message)
        {
            OnAcceptOverride(stream, message);
            // The subclass sees the message before the scheduler does.
            Scheduler.Accept(message, Unit.Ignore);
        }

        protected abstract void OnAcceptOverride(CodecStream stream, TDecodedMessage message);

        protected override void DisposeWithinContext()
        {
            // The scheduler is disposed before its events are unhooked.
            _scheduler.Dispose();
            _scheduler.Timeout -= Scheduler_Timeout;
            _scheduler.Declassified -= Scheduler_Declassified;   
        }

        private void Scheduler_Declassified(object sender, EventArgs e)
        {
            Declassify();
        }

        private void Scheduler_Timeout(object sender, EventArgs e)
        {
            // The override runs before the state changes to Idle: the stream is up, but the peer
            // does not answer.
            OnSchedulerTimeout();
            SetOperationState(OperationState.Idle);
        }
    }
}
