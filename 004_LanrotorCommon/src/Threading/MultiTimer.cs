/*
 * Calls one callback for every registered item on a shared System.Threading.Timer, either one item
 * at a time or through Parallel.ForEach. The timer is one-shot and re-armed after each round of
 * callbacks, so rounds never overlap and each gap is measured from the end of the previous round.
 * It stops re-arming once a tick finds no items, and Register restarts it.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Lanrotor.Common.Extensions;
using Lanrotor.Common.Validation;

namespace Lanrotor.Common.Threading
{
    public sealed class MultiTimer<T> : IDisposable
        where T : class
    {
        public delegate void TimerCallback(T item, DateTime now);

        public enum CallbackInvocationMode
        {
            Sequential,
            Parallel
        }

        public static TimeSpan MinimumTickPeriod { get; } = TimeSpan.FromMilliseconds(1);

        private readonly object _sync = new object();
        private readonly TimerCallback _callback;
        private readonly CallbackInvocationMode _mode;
        private readonly Timer _timer;
        /// <summary>
        /// Items are matched by reference, so equal but distinct objects are separate entries.
        /// </summary>
        private readonly HashSet<T> _items = new HashSet<T>(new EqualityComparer<T>((x, y) => ReferenceEquals(x, y)));
        private TimeSpan _period;
        private bool _disposed;

        public MultiTimer(TimerCallback callback, CallbackInvocationMode mode)
        {
            Contract.ArgumentNotNull(callback, nameof(callback));

            _mode = mode;
            _period = TimeSpan.FromMilliseconds(10);
            _callback = callback;
            // Created disarmed; -1 ms disables both the due time and the period.
            _timer = new Timer(Tick, null, TimeSpan.FromMilliseconds(-1), TimeSpan.FromMilliseconds(-1));
        }

        ~MultiTimer()
        {
            Dispose(false);
        }

        public TimeSpan Period
        {
            get { return _period; }
            // Values at or below 1 ms become 1 ms, e.g. zero or a negative span gives 1 ms; the
            // new value applies the next time the timer is armed.
            set { _period = (value > MinimumTickPeriod) ? value : MinimumTickPeriod; }
        }

        public void Register(T item)
        {
            Contract.NotDisposed(_disposed, this);
            Contract.ArgumentNotNull(item, nameof(item));

            lock (_sync)
            {
                _items.Add(item);
                // Arms the timer whenever the set holds exactly one item after the add, which
                // covers going from empty to one.
                if (_items.Count == 1)
                    _timer.Change(_period, TimeSpan.FromMilliseconds(-1));
            }
        }

        public void Unregister(T item)
        {
            Contract.NotDisposed(_disposed, this);
            Contract.ArgumentNotNull(item, nameof(item));

            lock (_sync)
            {
                _items.Remove(item);
            }
        }

        private void Dispose(bool disposing)
        {
            if (_disposed)
                return;

            _disposed = true;
            _timer?.Dispose();

            lock (_sync)
            {
                _items.Clear();
            }
        }

        private void Tick(object state)
        {
            var now = DateTime.UtcNow;
            // Copied under _sync so Register and Unregister can run during callbacks; items added
            // now wait for the next tick.
            var snapshot = _items.ToArrayAtomic(_sync);

            if (snapshot.Length > 0)
            {
                if (_mode == CallbackInvocationMode.Sequential)
                    snapshot.ForEach(item => _callback(item, now));
                else
                    Parallel.ForEach(snapshot, item => _callback(item, now));

                try
                {
                    // Re-armed only after all callbacks return; a tick that finds no items leaves
                    // the timer stopped. If disposal races with this tick, Change throws
                    // ObjectDisposedException, which is ignored.
                    _timer.Change(_period, TimeSpan.FromMilliseconds(-1));
                }
                catch (ObjectDisposedException)
                { }
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
