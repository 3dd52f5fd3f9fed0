/*
 * Sends each enqueued message straight away through the base class, which records it as pending
 * and writes it to the stream; no extra state is kept, so the hooks are empty.
 */
using System.Runtime.CompilerServices;
using Lanrotor.Common.Io;
using Lanrotor.Common.Threading;
using Lanrotor.Common.Validation;

namespace Lanrotor.Protocol.Scheduling
{
    public sealed class AsyncMessageScheduler : MessageScheduler
    {
        internal AsyncMessageScheduler(Agent dispatcher, IStreamWriter stream) : base(dispatcher, stream)
        {
        }

        protected override void Enqueue(IEncodableMessage message)
        {
            Contract.ArgumentNotNull(message, nameof(message));
            DispatchCommand(message);
        }

        /// <summary>
        /// The base class then clears the answered pending message.
        /// </summary>
        protected override void AcceptOverride(DecodedMessage message)
        {
        }

        protected override void DiscardOverride()
        {
        }

        protected override void DisposeOverride()
        {
        }
    }
}
