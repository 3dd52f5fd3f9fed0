using System;
using System.Threading;
using Lanrotor.Common.Validation;

namespace Lanrotor.Common.Threading {
  /// <summary>
  /// A <see cref="SynchronizationContext" /> implementation that works in conjuction with a <see
  /// cref="Threading.Agent" />. Code subsequently run inside the associated Agent, no longer needs
  /// to check which context it is running on using the <see
  /// cref="Agent.IsInvokeRequired" /> property, because the code is always
  /// guaranteed to be inside the correct Agent. The synchronous Send() method is only ever invoked
  /// on a different Agent, so it can never fail. However, the Post() method could fail to queue
  /// the outgoing delegate if the Agent is already gone (this can happen when you try to "silence"
  /// secondary/background threads, such as a database thread, that is already shutting down).
  /// </summary>
  /// <remarks>More reading on SynchronizationContext - http://goo.gl/j7uzx7</remarks>
  public sealed class SynchronizationContextWithAgent : SynchronizationContext {
    #region Construction

    /// <summary>
    /// A null agent is rejected here, so Dispatcher is never null.
    /// </summary>
    public SynchronizationContextWithAgent(Agent agent) {
      Contract.ArgumentNotNull(agent, "agent");
      Dispatcher = agent;
    }

    #endregion

    #region Public Methods

    /// <summary>
    /// Returns the <see cref="Agent" /> on which this
    /// SynchronizationContextWithAgent represents.
    /// </summary>
    public Agent Dispatcher { get; }

    #endregion

    /// <summary>
    /// Unlike the override below, this does not catch ObjectDisposedException, so queuing onto a
    /// terminated agent throws to the caller.
    /// </summary>
    public void Post(Action task) {
      Dispatcher.InvokeAsync(task);
    }

    public override void Post(SendOrPostCallback d, object state) {
      try {
        // The callback is wrapped in a closure so that state is passed along when the agent runs
        // it.
        Dispatcher.InvokeAsync(() => {
                                 d(state);
                               });
      }
      catch (ObjectDisposedException) {
        // The dispatcher thread has been terminated, which can happen if it's a
        // secondary/background thread (e.g. database thread). For now, the task just
        // gets discarded.
      }
    }

    public override void Send(SendOrPostCallback d, object state) {
      try {
        // Blocks the calling thread until the agent signals completion. If called from the agent's
        // own thread, this relies on the agent running the task inline or the wait never ends.
        Dispatcher.InvokeAsyncWithWaitHandle(() => {
                                               d(state);
                                             })
                  .AsyncWaitHandle
                  .WaitOne();
      }
      catch (ObjectDisposedException) {
        // The dispatcher thread has been terminated, which can happen if it's a
        // secondary/background thread (e.g. database thread). For now, the task just
        // gets discarded.
      }
    }
  }
}
