/*
 * A device model: its root node and a queued unsubscribe request.
 */
namespace Lanrotor.Protocol.Drivers
{
    public interface IDeviceModel
    {
        INode Root { get; }
        void RequestUnsubscribe(ISubscriber subscriber, IMessageQueue queue);
    }
}
