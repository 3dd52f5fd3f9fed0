/*
 * Describes a named timer for an agent with a due time and period; the constructor registers it
 * with the agent, whose dispatcher then calls the callback. Change updates the times and raises
 * TimerChanged so the dispatcher reschedules from that moment. Dispose, or the finalizer,
 * unregisters it once.
 */
using System;
using Lanrotor.Common.Extensions;
using Lanrotor.Common.Validation;

namespace Lanrotor.Common.Threading
{
    public sealed class AgentTimer : IDisposable
    {
        private readonly AgentTimerDelegate _callback;
        private readonly Agent _agent;
        private bool _disposed;

        public AgentTimer(Agent agent, string name, TimeSpan dueTime, TimeSpan period, AgentTimerDelegate callback)
        {
            Contract.ArgumentNotNull(agent, nameof(agent));
            Contract.ArgumentNotNull(name, nameof(name));
            Contract.ArgumentNotNull(callback, nameof(callback));

            Name = name;
            DueTime = dueTime;
            Period = period;
            _callback = callback;
            _agent = agent;

            _agent.RegisterTimer(this, _callback);
        }

        ~AgentTimer()
        {
            Dispose(false);
        }

        public string Name { get; }

        public TimeSpan DueTime { get; private set; }

        public TimeSpan Period { get; private set; }

        public void Change(TimeSpan dueTime, TimeSpan period)
        {
            Contract.NotDisposed(_disposed, this);

            DueTime = dueTime;
            Period = period;

            TimerChanged.Raise(this, EventArgs.Empty);
        }

        internal event EventHandler<EventArgs> TimerChanged;

        /// <summary>
        /// _disposed is set before unregistering, so a second call returns early even if
        /// UnregisterTimer throws; an ObjectDisposedException from it is swallowed.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (_disposed)
                return;

            try
            {
                _disposed = true;
                _agent?.UnregisterTimer(this);
            }
            catch (ObjectDisposedException)
            { }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
