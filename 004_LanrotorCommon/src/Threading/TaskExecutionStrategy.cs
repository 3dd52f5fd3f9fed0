using System;

namespace Lanrotor.Common.Threading
{
    /// <summary>
    /// Specifies the task execution strategy.
    /// </summary>
    public enum TaskExecutionStrategy
    {
        /// <summary>
        /// Default has the value 0, so default(TaskExecutionStrategy) and unset fields get it.
        /// ContinueOnUnhandledExceptions is 1.
        /// </summary>
        Default = 0,
        /// <summary>
        /// Any unhandled <see cref="Exception"/> should be handled and should be expected as first or desireable
        /// event. This is common when multiple tasks (commands) should be executed and a single failing
        /// task should have no impact on the next to-be-executed task.
        /// </summary>
        ContinueOnUnhandledExceptions
    }
}
