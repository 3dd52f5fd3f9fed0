/*
 * Awaits a task but throws TimeoutException if a delay of the given length finishes first.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Lanrotor.Common.Extensions
{
    public static class TaskExtension
    {
        public static async Task<TResult> TimeoutAfter<TResult>(this Task<TResult> task, TimeSpan timeout)
        {
            using (var timeoutCancellationTokenSource = new CancellationTokenSource())
            {
                var completedTask = await Task.WhenAny(task, Task.Delay(timeout, timeoutCancellationTokenSource.Token));
                if (completedTask == task)
                {
                    // Cancelling stops the pending delay timer once the task has won.
                    timeoutCancellationTokenSource.Cancel();
                    return await task;
                }

                // The original task is not cancelled and keeps running.
                throw new TimeoutException($"The operation has timed out after {timeout}");
            }
        }
    }
}
