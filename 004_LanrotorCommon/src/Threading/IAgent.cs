using System;
using Lanrotor.Common.Validation;

namespace Lanrotor.Common.Threading
{
    /// <summary>
    /// Tasks run on the agent's internal thread, and IsInvokeRequired is true on any other thread.
    /// InvokeAsyncWithWaitHandle returns an IAsyncResult whose wait handle lets a caller wait on
    /// the queued task.
    /// </summary>
    public interface IAgent
    {
        /// <summary>
        /// Determines whether the current running <see cref="Thread"/> is not the internal <see cref="Thread"/>.
        /// </summary>
        bool IsInvokeRequired { get; }

        /// <summary>
        /// Enques a <see cref="Action"/>.
        /// </summary>
        /// <exception cref="ArgumentNullException">Task</exception>
        void InvokeAsync(Action task);

        /// <summary>
        /// Returns a asynchronous operation with wait handle.
        /// </summary>
        IAsyncResult InvokeAsyncWithWaitHandle(Action task);
    }

    /// <summary>
    /// Represents a direct way to access to a <see cref="AgentTaskDispatcher"/>.
    /// </summary>
    public interface IDispatcherProvider
    {
        /// <summary>
        /// Acquires the <see cref="AgentTaskDispatcher"/>.
        /// </summary>
        AgentTaskDispatcher AcquireDispatcher();
    }
}
