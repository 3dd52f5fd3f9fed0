using System;
using System.Runtime.CompilerServices;
using System.Threading;

namespace Lanrotor.Common.Threading {
  /// <summary>
  /// An async task that will be dispatched within an <see cref="Agent" />.
  /// </summary>
  /// 
  /// <remarks>
  /// All Agent invocations are asynchronous meaning that the caller will not be waiting on the
  /// result and only be notified when the task has completed. Inside each Agent, there is an
  /// internal task queue where the tasks are stored and dispatched sequentially in serial.
  /// 
  /// While task queuing adds more complexity, it provides advantages such as not having to check if
  /// the Agent is running and confusing the API.
  /// </remarks>
  internal sealed class AgentTask : IAsyncResult {
    #region Constructor

    /// <summary>
    /// The wait event is not created here; it is made lazily only when a waiter asks for it.
    /// </summary>
    public AgentTask(Action task, Agent agent) {
      _isCompleted = false;
      _agent = agent;
      _task = task;
    }

    #endregion

    #region Finalizer

    /// <summary>
    /// Disposes the event only if it was ever created, to avoid forcing allocation during
    /// finalization.
    /// </summary>
    ~AgentTask() {
      if (_waitHandle.IsValueCreated) {
        _waitHandle.Value.Dispose();
      }
    }

    #endregion

    #region Private Fields

    private readonly Agent _agent;
    private readonly Action _task;
    private bool _isCompleted;

    /// <summary>
    /// Thread-safe lazy creation, so concurrent waiters and the worker share a single event.
    /// </summary>
    private readonly Lazy<ManualResetEventSlim> _waitHandle = new Lazy<ManualResetEventSlim>(() => new ManualResetEventSlim(false), true);

    #endregion

    #region Public Properties

    /// <summary>
    /// Determines whether the task can be run synchronously right away (we can run the task
    /// immediately instead of queuing it for the next dispatch cycle).
    /// </summary>
    public bool CanCompleteSynchronously {
      // True when the caller is already on the agent's thread, so the task could run inline.
      get { return !_agent.IsInvokeRequired; }
    }

    public IAsyncResult AsyncResult {
      get { return this; }
    }

    #endregion

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public void ExecuteWithinAgentContext() {
      try {
        _task();
      }
      finally {
        // The flag is set in finally, so waiters are released even if the task throws; the
        // exception itself propagates to the agent.
        _isCompleted = true;
        Thread.MemoryBarrier();

        // If the event was never created nobody is waiting; the handle getter covers a late
        // request.
        if (_waitHandle.IsValueCreated) {
          _waitHandle.Value.Set();
        }
      }
    }

    #region IAsyncResult Members

    object IAsyncResult.AsyncState {
      get { return null; }
    }

    /// <summary>
    /// If the task has already completed before the wait handle was first requested, the newly
    /// created event is signaled right away so that waiters do not block.
    /// </summary>
    WaitHandle IAsyncResult.AsyncWaitHandle {
      get {
        // The handle is created before the flag is read, so either this getter or the worker
        // sets it and waiting on it after completion returns at once.
        ManualResetEventSlim handle = _waitHandle.Value;
        Thread.MemoryBarrier();
        if (_isCompleted) {
          handle.Set();
        }

        return _waitHandle.Value.WaitHandle;
      }
    }

    bool IAsyncResult.CompletedSynchronously {
      // Reports whether the current caller could run inline, which is decided at query time rather
      // than at dispatch time.
      get { return CanCompleteSynchronously; }
    }

    bool IAsyncResult.IsCompleted {
      get { return _isCompleted; }
    }

    #endregion
  }
}
