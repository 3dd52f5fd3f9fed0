namespace Lanrotor.Protocol.Scheduling
{
    using Lanrotor.Common.Extensions;
    using Lanrotor.Common.Io;
    using Lanrotor.Common.Threading;
    using Lanrotor.Common.Validation;
    using System;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// Implementation of <see cref="DeferredMessageScheduler"/>
    /// using an synchronous pattern where any frame sent
    /// will be dispatched in sequence and the console will
    /// synchronizing with the each frame response using a timeout that
    /// is controlled by <see cref="DeferredMessageScheduler.TransferDelay"/>  property.
    /// </summary>
    public sealed class DeferredSynchronizedMessageScheduler : DeferredMessageScheduler
    {
        private readonly Queue<IEncodableMessage> _commands = new Queue<IEncodableMessage>();

        private bool _isOperationPending;

        private DateTime _stamp;

        /// <summary>
        /// Initializes a new instance of the <see cref="DeferredSynchronizedMessageScheduler"/> class.
        /// </summary>
        /// <param name="dispatcher">The dispatcher.</param>
        /// <param name="stream">The output stream.</param>
        internal DeferredSynchronizedMessageScheduler(Agent dispatcher, IStreamWriter stream)
            : base(dispatcher, stream)
        {
            this.MessageTimeout = TimeSpan.FromSeconds(5);

            _isOperationPending = false;
            _stamp = DateTime.UtcNow;
        }

        /// <summary>
        /// Gets or sets the timeout to response an synchronized message.
        /// </summary>
        /// <value>The timeout.</value>
        public TimeSpan MessageTimeout { get; set; }

        /// <summary>
        /// Enqueues the specified message.
        /// </summary>
        /// <param name="message">The message.</param>
        protected override void Enqueue(IEncodableMessage message)
        {
            Contract.ArgumentNotNull(message, nameof(message));

            // A message is sent at once only if no reply is awaited, no older message is queued
            // and the transfer delay has passed since the last send or reply.
            if (_isOperationPending || _commands.Count > 0 || !_stamp.Expired(TransferDelay))
            {
                _commands.Enqueue(message);
            }
            else
            {
                // Set before dispatch, so a reentrant Enqueue during the write is queued instead
                // of sent.
                _isOperationPending = true;

                _stamp = DateTime.UtcNow;

                DispatchCommand(message);
            }
        }

        /// <summary>
        /// Handles the accepting of a message.
        /// </summary>
        /// <param name="message">The message.</param>
        protected override void AcceptOverride(DecodedMessage message)
        {
            if (message.IsSynchronizedResponse)
            {
                // Only immediate mode sends the next message on reply; otherwise the pending flag
                // clears and the timer sends it after the delay.
                _isOperationPending = CanDispatchImmediately && _commands.Count > 0;

                // Restarts both the timeout and the spacing from the reply time.
                _stamp = DateTime.UtcNow;

                if (_isOperationPending)
                {
                    DispatchCommand(_commands.Dequeue());
                }
            }
        }

        /// <summary>
        /// Defines the actions taken when the console buffer is reset.
        /// </summary>
        protected override void DiscardOverride()
        {
            _commands.Clear();

            _isOperationPending = false;
        }

        /// <summary>
        /// Called per frame call to handle asynchronous operations.
        /// </summary>
        /// <param name="now">The tick.</param>
        protected override void OnTimer(DateTime now)
        {
            // Any wait longer than MessageTimeout ends the pending state. A timeout is reported
            // only if a reply was actually awaited.
            if (_stamp.Expired(now, MessageTimeout))
            {
                if (_isOperationPending)
                {
                    NotifyTimeout();
                }

                _isOperationPending = false;
            }

            // Checks the flag again, because the timeout block above may just have cleared it.
            if (!_isOperationPending)
            {
                // After a reply or timeout, the next send still waits one transfer delay from the
                // last stamp.
                if (_stamp.Expired(now, this.TransferDelay))
                {
                    if (_commands.Any())
                    {
                        _stamp = now;

                        _isOperationPending = true;

                        DispatchCommand(_commands.Dequeue());
                    }
                }
            }
        }

        protected override void OnTransferDelayChanged()
        {
            _stamp = DateTime.UtcNow;
        }
    }
}
