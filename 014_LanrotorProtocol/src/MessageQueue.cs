/*
 * Default is the single instance of a queue that holds nothing. Message always returns null, and
 * Enqueue and Discard ignore their calls.
 */
namespace Lanrotor.Protocol
{
    public sealed class MessageQueue : IMessageQueue
    {
        public static readonly IMessageQueue Default = new MessageQueue();

        private MessageQueue()
        {
        }

        IEncodableMessage IMessageQueue.Message
        {
            get { return null; }
        }

        void IMessageQueue.Discard()
        {
        }

        void IMessageQueue.Enqueue(IEncodableMessage message)
        {
        }
    }
}
