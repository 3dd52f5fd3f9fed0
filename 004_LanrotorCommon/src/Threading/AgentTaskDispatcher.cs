/*
 * Runs queued actions and registered timers for an agent, on whatever thread a subclass drives by
 * calling the protected execute methods from its own loop. Callers add work with EnqueueTask
 * through a ThreadPipe, and the loop drains it in chunks. Timers live in a copy-on-write array
 * that the loop reads without locking. A reference count starts and stops the subclass: the
 * Acquire that raises it to one calls StartOverride, and the Release that brings it to zero calls
 * StopOverride. Dispose and Join raise Disposing once, call JoinOverride, then mark the instance
 * disposed for the Contract.NotDisposed checks.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading;

using Lanrotor.Common.Extensions;
using Lanrotor.Common.Validation;

namespace Lanrotor.Common.Threading
{
    public abstract class AgentTaskDispatcher : IDisposable
    {
        private readonly ThreadPipe<Action> _pipe = new ThreadPipe<Action>(1024, 4);
        private readonly TaskExecutionStrategy _strategy;
        /// <summary>
        /// Replaced as a whole array on each change under _timersLock and never modified in place,
        /// so the volatile read in ExecutePendingTimers sees a complete array without taking the
        /// lock.
        /// </summary>
        private volatile TimerLogic[] _timers = new TimerLogic[0];
        private readonly object _timersLock = new object();
        private bool _disposed;
        /// <summary>
        /// Count of Acquire calls minus Release calls, starting from the constructor's value; a
        /// nonzero count is what IsRunning reports.
        /// </summary>
        private int _references;

        protected AgentTaskDispatcher(TaskExecutionStrategy strategy, int references)
        {
            _strategy = strategy;
            _references = references;
        }

        public abstract bool IsInvokeRequired { get; }
        /// <summary>
        /// CompareExchange with equal values serves as an atomic read of the count.
        /// </summary>
        public bool IsRunning => Interlocked.CompareExchange(ref _references, 0, 0) != 0;
        public int ReferenceCount => Interlocked.CompareExchange(ref _references, 0, 0);
        public TaskExecutionStrategy Strategy => _strategy;

        public event EventHandler<UnhandledExceptionEventArgs> UnhandledException;

        public void Join()
        {
            // Takes the same path as Dispose, but without GC.SuppressFinalize.
            Dispose(true);
        }

        protected abstract void JoinOverride();
        protected abstract void StopOverride();
        protected abstract void StartOverride();

        protected bool HasEnqueuedTasks => _pipe.HasElements;

        /// <summary>
        /// Takes everything currently queued as a linked list of chunks starting at r1, runs each
        /// action in order, and returns how many slots were run, or 0 when nothing was queued. Each
        /// slot is cleared after it runs so recycled chunks hold no delegate references. Recycle
        /// happens before the stored exception is reported, so chunks go back to the pipe even when
        /// the call ends by throwing.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        protected int ExecuteEnqueuedTasksWithExceptionHandling()
        {
            var invocationCount = 0;
            ThreadPipeChunk<Action> r1, r2;
            if (_pipe.ReceiveOrDefault(out r1, out r2))
            {
                var chunk = r1;
                Exception exception = null;
                while (chunk != null)
                {
                    var length = chunk._length;
                    var buffer = chunk._buffer;

                    for (var index = 0; index < length; ++index)
                    {
                        try
                        {
                            buffer[index]();
                        }
                        catch (Exception e)
                        {
                            // A throw does not stop the rest of the chunk or later chunks; only
                            // the last exception caught is kept.
                            exception = e;
                        }
                        buffer[index] = null;
                    }

                    chunk = chunk._next;
                    // Counts every slot in the chunk, including ones that threw.
                    invocationCount += length;
                }

                _pipe.Recycle(r1, r2);

                // With ContinueOnUnhandledExceptions the exception goes to UnhandledException
                // subscribers with the terminating flag false; any other strategy rethrows it to
                // the loop that called this method.
                if (exception != null)
                {
                    if (_strategy == TaskExecutionStrategy.ContinueOnUnhandledExceptions)
                        UnhandledException.Raise(this, new UnhandledExceptionEventArgs(exception, default(bool)));
                    else
                        throw exception;
                }
            }

            return invocationCount;
        }

        /// <summary>
        /// Drains the same way as the method above, but an exception escapes at once from the
        /// failing action, so later actions in the batch are not run and Recycle is not reached.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        protected int ExecuteEnqueuedTasksWithoutExceptionHandling()
        {
            var invocationCount = 0;
            ThreadPipeChunk<Action> r1, r2;
            if (_pipe.ReceiveOrDefault(out r1, out r2))
            {
                var chunk = r1;

                while (chunk != null)
                {
                    var length = chunk._length;
                    var buffer = chunk._buffer;

                    for (var index = 0; index < length; ++index)
                    {
                        buffer[index]();
                        buffer[index] = null;
                    }

                    chunk = chunk._next;
                    invocationCount += length;
                }

                _pipe.Recycle(r1, r2);
            }

            return invocationCount;
        }

        /// <summary>
        /// Fires every timer whose time has come, using one UtcNow for the whole pass, and returns
        /// how many fired; _timers is read once, so a timer registered during the pass waits for
        /// the next call.
        /// </summary>
        protected int ExecutePendingTimers()
        {
            var timers = _timers;
            var timerCount = timers.Length;
            if (timerCount > 0)
            {
                var now = DateTime.UtcNow;
                var invocationCount = 0;

                for (var index = 0; index < timerCount; index++)
                    timers[index].Tick(now, ref invocationCount);

                return invocationCount;
            }

            return 0;
        }

        /// <summary>
        /// Example: from 0, the first Acquire returns 1, starts the subclass and raises Started; a
        /// second returns 2 and does neither.
        /// </summary>
        internal int Acquire()
        {
            AssertNotDisposed();

            var references = Interlocked.Increment(ref _references);
            if (references == 1)
            {
                StartOverride();
                Started.Raise(this, new DispatcherEventArgs(this));
            }

            return references;
        }

        /// <summary>
        /// Mirrors Acquire: only the call that brings the count to 0 stops the subclass and raises
        /// Stopped; a count that goes negative stays decremented and an InvalidOperationException
        /// is thrown.
        /// </summary>
        internal int Release()
        {
            AssertNotDisposed();

            var references = Interlocked.Decrement(ref _references);
            if (references == 0)
            {
                StopOverride();
                Stopped.Raise(this, new DispatcherEventArgs(this));
            }
            else if (references < 0)
                throw new InvalidOperationException("Reference count less than zero");

            return references;
        }

        /// <summary>
        /// Builds a new array one longer with the new entry last, e.g. two timers become a
        /// three-element array while a reader already looping over the old one is unaffected.
        /// Creating TimerLogic schedules the first firing from the current time.
        /// </summary>
        internal void RegisterTimer(AgentTimer timer, AgentTimerDelegate timerDelegate)
        {
            AssertNotDisposed();

            lock (_timersLock)
            {
                var existsingTimers = _timers;
                var entry = new TimerLogic(timer, timerDelegate);
                var newTimers = new TimerLogic[existsingTimers.Length + 1];

                existsingTimers.CopyTo(newTimers, 0);
                newTimers[existsingTimers.Length] = entry;

                _timers = newTimers;
            }
        }

        internal void UnregisterTimer(AgentTimer timer)
        {
            lock (_timersLock)
            {
                var existsingTimers = _timers;
                var length = existsingTimers.Length;
                // Sized for exactly one match; the removed timer's TimerLogic is disposed so it
                // stops listening to TimerChanged.
                var remainingTimers = new TimerLogic[length - 1];
                var remainingTimerCount = 0;

                for (var i = 0; i < length; ++i)
                {
                    var timerLogic = existsingTimers[i];
                    if (timerLogic.Timer != timer)
                    {
                        remainingTimers[remainingTimerCount] = timerLogic;
                        ++remainingTimerCount;
                    }
                    else
                        timerLogic.Dispose();
                }

                _timers = remainingTimers;
            }
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal void EnqueueTask(Action task)
        {
            _pipe.Send(task);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private void AssertNotDisposed()
        {
            Contract.NotDisposed(_disposed, this);
        }

        /// <summary>
        /// Disposing is raised only by the first call with disposing set, while JoinOverride runs
        /// on every call, so the subclass has to tolerate being joined more than once.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (disposing && !_disposed)
                Disposing.Raise(this, new DispatcherEventArgs(this));

            JoinOverride();

            if (!_disposed)
                _disposed = true;
        }

        public event EventHandler<DispatcherEventArgs> Disposing;
        public event EventHandler<DispatcherEventArgs> Stopped;
        public event EventHandler<DispatcherEventArgs> Started;

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        public sealed class DispatcherEventArgs : EventArgs
        {
            internal DispatcherEventArgs(AgentTaskDispatcher dispatcher)
            {
                Dispatcher = dispatcher;
            }

            public AgentTaskDispatcher Dispatcher { get; }
        }

        /// <summary>
        /// Per-timer schedule: _invocationTime holds the next UTC time to fire, and
        /// DateTime.MaxValue means never.
        /// </summary>
        private sealed class TimerLogic : IDisposable
        {
            private DateTime _invocationTime;
            private readonly AgentTimer _timer;
            private readonly AgentTimerDelegate _timerDelegate;

            internal TimerLogic(AgentTimer timer, AgentTimerDelegate timerDelegate)
            {
                _timer = timer;
                _timer.TimerChanged += Timer_TimerChanged;
                _timerDelegate = timerDelegate;
                _invocationTime = DateTime.MaxValue;
                ChangeInvocationTime(DateTime.UtcNow);
            }

            ~TimerLogic()
            {
                Dispose(false);
            }

            public AgentTimer Timer => _timer;

            /// <summary>
            /// A negative DueTime disables the timer; otherwise the next firing is now plus
            /// DueTime, e.g. DueTime 100 ms set at time T fires at the first tick at or after T+100
            /// ms.
            /// </summary>
            internal void ChangeInvocationTime(DateTime now)
            {
                if (_timer.DueTime.TotalMilliseconds < 0)
                    _invocationTime = DateTime.MaxValue;
                else
                    _invocationTime = now + _timer.DueTime;
            }

            internal void Tick(DateTime now, ref int invocationCount)
            {
                if (_invocationTime > now)
                    return;

                // Runs on the dispatcher's thread; if it throws, the schedule is not advanced and
                // invocationCount is not incremented.
                _timerDelegate(now);

                // The next time counts from this tick's now, not the scheduled time, so lateness
                // carries forward: due at 100 ms, ticked at 103 ms with Period 50 ms, it next
                // fires at 153 ms. A negative Period makes the timer one-shot; a zero Period fires
                // on every tick.
                if (_timer.Period.TotalMilliseconds < 0)
                    _invocationTime = DateTime.MaxValue;
                else
                    _invocationTime = now + _timer.Period;
                ++invocationCount;
            }

            private void Dispose(bool disposing)
            {
                _timer.TimerChanged -= Timer_TimerChanged;
            }

            /// <summary>
            /// Raised by AgentTimer.Change on the caller's thread; it reschedules from the current
            /// time using the new DueTime.
            /// </summary>
            private void Timer_TimerChanged(object sender, EventArgs e)
            {
                ChangeInvocationTime(DateTime.UtcNow);
            }

            public void Dispose()
            {
                Dispose(true);
                GC.SuppressFinalize(this);
            }
        }
    }
}
