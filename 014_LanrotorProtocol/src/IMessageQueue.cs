/*
 * Queue of IEncodableMessage values with a current Message property and Discard.
 */
namespace Lanrotor.Protocol
{
    public interface IMessageQueue
    {
        IEncodableMessage Message {get;}

        void Enqueue(IEncodableMessage message);

        void Discard();
    }
}
