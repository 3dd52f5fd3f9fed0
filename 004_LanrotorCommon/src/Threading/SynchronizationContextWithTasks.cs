/*
 * Runs posted and sent callbacks as tasks started on the given TaskFactory instead of on one
 * dedicated thread.
 */
using System.Threading;
using System.Threading.Tasks;
using Lanrotor.Common.Validation;

namespace Lanrotor.Common.Threading
{
    public sealed class SynchronizationContextWithTasks : SynchronizationContext
    {
        private readonly TaskFactory _factory;

        public SynchronizationContextWithTasks() : this(Task.Factory)
        {
        }

        public SynchronizationContextWithTasks(TaskFactory factory)
        {
            Contract.ArgumentNotNull(factory, nameof(factory));

            _factory = factory;
        }

        public override void Post(SendOrPostCallback d, object state)
        {
            // Returns as soon as the task starts; an exception thrown by the callback stays on the
            // task and never reaches the caller.
            _factory.StartNew(() => d.Invoke(state));
        }

        public override void Send(SendOrPostCallback d, object state)
        {
            // Blocks until the callback's task finishes; an exception from the callback surfaces
            // from Wait wrapped in an AggregateException.
            _factory
                .StartNew(() => d.Invoke(state))
                .Wait();
        }        
    }
}
