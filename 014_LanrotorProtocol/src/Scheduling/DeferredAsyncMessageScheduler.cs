namespace Lanrotor.Protocol.Scheduling
{
    using Lanrotor.Common.Extensions;
    using Lanrotor.Common.Io;
    using Lanrotor.Common.Threading;
    using Lanrotor.Common.Validation;
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Implementation of <see cref="DeferredMessageScheduler"/>
    /// using an asynchronous pattern where any frame sent
    /// will be dispatched on a time span.
    /// </summary>
    public sealed class DeferredAsyncMessageScheduler : DeferredMessageScheduler
    {
        /// <summary>
        /// Holds messages only while a nonzero transfer delay is set; with zero delay, Enqueue
        /// sends straight away.
        /// </summary>
        private readonly Queue<IEncodableMessage> _commands = new Queue<IEncodableMessage>();

        /// <summary>
        /// Starts at construction time, so the first queued message waits one full delay before it
        /// is sent.
        /// </summary>
        private DateTime _stamp = DateTime.UtcNow;

        /// <summary>
        /// Initializes a new instance of the <see cref="DeferredAsyncMessageScheduler"/> class.
        /// </summary>
        /// <param name="dispatcher">The dispatcher.</param>
        /// <param name="stream">The output stream.</param>
        internal DeferredAsyncMessageScheduler(Agent dispatcher, IStreamWriter stream)
            : base(dispatcher, stream)
        {
        }

        #region DeferredMessageScheduler : Overrides

        /// <summary>
        /// Enqueues the specified message.
        /// </summary>
        /// <param name="message">The message.</param>
        protected override void Enqueue(IEncodableMessage message)
        {
            Contract.ArgumentNotNull(message, nameof(message));

            // With zero delay the queue is bypassed. Anything already queued before the delay
            // changed stays queued and is still drained by the timer.
            if (CanDispatchImmediately)
            {
                DispatchCommand(message);
            }
            else
            {
                _commands.Enqueue(message);
            }
        }

        /// <summary>
        /// Accepts the next command.
        /// </summary>
        /// <param name="message">The message.</param>
        protected override void AcceptOverride(DecodedMessage message)
        {
        }

        /// <summary>
        /// Defines the actions taken when the console buffer is reset.
        /// </summary>
        protected override void DiscardOverride()
        {
            _commands.Clear();
        }

        /// <summary>
        /// Called per frame call to handle asynchronous operations.
        /// </summary>
        /// <param name="now">The time.</param>
        protected override void OnTimer(DateTime now)
        {
            // Sends at most one message per tick, and only once a full delay has passed since the
            // last send. Example: with a 10 ms delay the timer ticks every 6 ms, so sends are
            // spaced about 10 to 12 ms apart.
            if (_stamp.Expired(now, TransferDelay) && _commands.Count > 0)
            {
                // The tick time is used rather than a fresh clock read, so spacing is measured
                // from when the timer fired.
                _stamp = now;

                DispatchCommand(_commands.Dequeue());
            }
        }

        protected override void OnTransferDelayChanged()
        {
            // Restarts the spacing window so the new delay applies from now rather than from the
            // last send.
            _stamp = DateTime.UtcNow;
        }

        #endregion
    }
}
