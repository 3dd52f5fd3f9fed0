namespace Lanrotor.Protocol.Scheduling
{
    using Lanrotor.Common.Io;
    using Lanrotor.Common.Threading;
    using System;

    public abstract class DeferredMessageScheduler : MessageScheduler
    {
        private readonly AgentTimer _timer;

        private bool _immediate;

        /// <summary>
        /// Default spacing of 5 ms. The timer built in the constructor keeps its own 2 ms period
        /// until TransferDelay is first changed.
        /// </summary>
        private TimeSpan _delay = TimeSpan.FromMilliseconds(5d);

        /// <summary>
        /// Initializes a new instance of the <see cref="DeferredMessageScheduler"/> class.
        /// </summary>
        /// <param name="dispatcher">The dispatcher.</param>
        /// <param name="stream">The output stream.</param>
        protected DeferredMessageScheduler(Agent dispatcher, IStreamWriter stream)
            : base(dispatcher, stream)
        {
            // The first tick comes after one second, and then every 2 ms.
            _timer = new AgentTimer(dispatcher, ".Timer",  TimeSpan.FromSeconds(1d), TimeSpan.FromMilliseconds(2d), OnTimer);
        }

        /// <summary>
        /// Gets or sets the transfer delay in milliseconds.
        /// </summary>
        /// <value>The transfer delay in milliseconds.</value>
        public TimeSpan TransferDelay
        {
            get => _delay;

            set
            {
                // Setting the same value does nothing, so the timer is not rescheduled and
                // subclasses are not notified.
                if (value != _delay)
                {
                    // Negative delays are clamped to zero, which switches to immediate dispatch.
                    if (value.TotalMilliseconds < 0)
                    {
                        value = TimeSpan.FromMilliseconds(0);
                    }

                    _delay = value;

                    _immediate = _delay.TotalMilliseconds == 0;

                    if (_immediate)
                    {
                        // In immediate mode the timer only needs to tick slowly, once a second.
                        _timer.Change(dueTime: TimeSpan.FromMilliseconds(5), period: TimeSpan.FromMilliseconds(1000));
                    }
                    else
                    {
                        // Ticking at about half the delay keeps the send jitter under half a
                        // delay. Example: 10 ms gives a period of 10/2+1 = 6 ms; 1 ms gives 1.5
                        // ms.
                        _timer.Change(dueTime: TimeSpan.FromMilliseconds(5), period: TimeSpan.FromMilliseconds((_delay.TotalMilliseconds / 2) + 1));
                    }

                    // Called after the timer and the immediate flag are updated, so overrides see
                    // the new state.
                    OnTransferDelayChanged();
                }
            }
        }

        /// <summary>
        /// True only when TransferDelay was set to zero or below; the default 5 ms delay gives
        /// false.
        /// </summary>
        protected bool CanDispatchImmediately => _immediate;

        /// <summary>
        /// Called per frame call to handle asynchronous operations.
        /// </summary>
        /// <param name="now">The time.</param>
        protected abstract void OnTimer(DateTime now);

        protected virtual void OnTransferDelayChanged()
        {
        }

        protected sealed override void DisposeOverride()
        {
            _timer.Dispose();
        }
    }
}
