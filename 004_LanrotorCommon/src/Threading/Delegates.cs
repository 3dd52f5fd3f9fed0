using System;

namespace Lanrotor.Common.Threading
{
    /// <summary>
    /// Represents a method to be called within the agents internal timer.
    /// </summary>
    /// <param name="now">The current <see cref="DateTime"/>.</param>
    public delegate void AgentTimerDelegate(DateTime now);
}
