/*
 * Runs the dispatcher loop on a dedicated thread that exists only while the reference count is
 * above zero. StartOverride creates the thread; StopOverride and JoinOverride clear the running
 * flag and wait for the thread to drain the queue and exit. IsInvokeRequired is a swapped delegate
 * that compares thread ids while running and throws ObjectDisposedException while stopped.
 */
using System;
using System.Threading;

namespace Lanrotor.Common.Threading
{
    public sealed class AgentTaskDispatcherWithThread : AgentTaskDispatcher
    {
        private delegate bool IsInvokedRequiredDelegate();

        private readonly object _sync = new object();
        private readonly bool _joinWhenStopped;
        private readonly ManualResetEventSlim _stoppedEvent;
        private volatile bool _running;
        private Thread _thread;
        private IsInvokedRequiredDelegate _isInvokedRequired;

        public AgentTaskDispatcherWithThread(TaskExecutionStrategy strategy)
            : this(strategy, false)
        {
        }

        /// <summary>
        /// The reference count starts at 0, so the first Acquire creates the thread. With
        /// joinWhenStopped set, the Release that reaches zero also calls Join, which disposes the
        /// dispatcher.
        /// </summary>
        internal AgentTaskDispatcherWithThread(TaskExecutionStrategy strategy, bool joinWhenStopped)
            : base(strategy, 0)
        {
            _joinWhenStopped = joinWhenStopped;
            // Starts set because no thread is running; Start resets it and the thread sets it
            // after its final drain.
            _stoppedEvent = new ManualResetEventSlim(true);
            _isInvokedRequired = IsInvokeRequiredWithStoppedState;
            _thread = null;
        }

        public override bool IsInvokeRequired => _isInvokedRequired();

        protected override void JoinOverride()
        {
            Stop();
        }

        protected override void StopOverride()
        {
            Stop();

            if (_joinWhenStopped)
                Join();
        }

        protected override void StartOverride()
        {
            Start();
        }

        private bool IsInvokeRequiredWithRunningState()
        {
            var invocationThreadId = _thread.ManagedThreadId;
            var currentThreadId = Thread.CurrentThread.ManagedThreadId;
            return invocationThreadId != currentThreadId;
        }

        private bool IsInvokeRequiredWithStoppedState()
        {
            throw new ObjectDisposedException(nameof(AgentTaskDispatcherWithThread));
        }

        private void Start()
        {
            // A previous thread is stopped and joined first, so it is not left running beside the
            // new one.
            Stop();

            lock (_sync)
            {
                _stoppedEvent.Reset();
                _running = true;
                _isInvokedRequired = IsInvokeRequiredWithRunningState;
                _thread = new Thread(ThreadEntryPoint);
                _thread.Start();
            }
        }

        private void Stop()
        {
            lock (_sync)
            {
                // Already stopped: repeated calls, such as from Dispose after the last Release, do
                // nothing.
                if (_thread == null)
                    return;

                _isInvokedRequired = IsInvokeRequiredWithStoppedState;
                _running = false;
                _thread.Join();
                _stoppedEvent.Wait();
                _thread = null;
            }
        }

        private void ThreadEntryPoint()
        {
            // The strategy is read once. After _running is cleared, the inner loop keeps running
            // tasks until a pass finds none, and timers no longer fire.
            if (Strategy == TaskExecutionStrategy.ContinueOnUnhandledExceptions)
            {
                while (_running)
                {
                    // Timers are checked, and the thread sleeps 1 ms, only when a pass found no
                    // tasks, so a queue that never empties delays timer firings.
                    if (ExecuteEnqueuedTasksWithExceptionHandling() == 0)
                    {
                        ExecutePendingTimers();
                        Thread.Sleep(1);
                    }
                }

                while (ExecuteEnqueuedTasksWithExceptionHandling() > 0);
            }
            else
            {
                while (_running)
                {
                    if (ExecuteEnqueuedTasksWithoutExceptionHandling() == 0)
                    {
                        ExecutePendingTimers();
                        Thread.Sleep(1);
                    }
                }

                while (ExecuteEnqueuedTasksWithoutExceptionHandling() > 0) ;
            }

            _stoppedEvent.Set();
        }
    }
}
