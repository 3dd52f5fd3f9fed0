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
    /// Implementation of <see cref="MessageScheduler"/>
    /// using an synchronous pattern where any frame sent
    /// will be dispatched in sequence and the console will
    /// synchronizing with the each frame response using a timeout that
    /// is controlled by <see cref="MessageTimeout"/> property.
    /// </summary>
    public sealed class SynchronizedMessageScheduler : MessageScheduler
    {
        private readonly Queue<IEncodableMessage> _commands;

        private readonly AgentTimer _timer;

        private DateTime _stamp;

        private bool _isOperationPending;

        /// <summary>
        /// Initializes a new instance of the <see cref="SynchronizedMessageScheduler"/> class.
        /// </summary>
        /// <param name="dispatcher">The dispatcher.</param>
        /// <param name="stream">The output stream.</param>
        internal SynchronizedMessageScheduler(Agent dispatcher, IStreamWriter stream)
            : base(dispatcher, stream)
        {
            // Default wait for a reply before the queue moves on.
            this.MessageTimeout = TimeSpan.FromSeconds(5);

            _isOperationPending = false;
            _stamp = DateTime.UtcNow;

            _commands = new Queue<IEncodableMessage>();

            // Ticks every 5 ms after a 2 s start. On timeout, the next queued message is sent as
            // if a reply had arrived.
            _timer = new AgentTimer(this.Dispatcher, ".Timer", TimeSpan.FromSeconds(2), TimeSpan.FromMilliseconds(5), now =>
            {
                if (_stamp.Expired(now, this.MessageTimeout))
                {
                    if (_isOperationPending)
                    {
                        NotifyTimeout();
                    }

                    // Runs even with nothing pending, which only refreshes the stamp and keeps the
                    // timeout window rolling.
                    AcceptNext(true);
                }
            });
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

            // Strictly one message in flight: later messages wait for a reply or a timeout, with
            // no spacing delay.
            if (_isOperationPending)
            {
                _commands.Enqueue(message);
            }
            else
            {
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
            // Messages that are not synchronized responses leave the pending state untouched.
            AcceptNext(message.IsSynchronizedResponse);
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
        /// Disposes object when finalize.
        /// </summary>
        protected override void DisposeOverride()
        {
            _timer.Dispose();
        }

        /// <summary>
        /// Accepts the next command.
        /// </summary>
        /// <param name="isSynchronizedResponse">Indicates if a synchronized response
        /// has been arrived for the latest command.</param>
        private void AcceptNext(bool isSynchronizedResponse)
        {
            if (isSynchronizedResponse)
            {
                // Stays pending only if there is another message to send; an empty queue makes the
                // next Enqueue dispatch directly.
                _isOperationPending = _commands.Any();

                _stamp = DateTime.UtcNow;

                if (_isOperationPending)
                {
                    DispatchCommand(_commands.Dequeue());
                }
            }
        }
    }
}
