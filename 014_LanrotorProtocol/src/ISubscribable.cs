/*
 * Subscription requests pair a message queue, a subscriber and a SubscriptionContext.
 */
namespace Lanrotor.Protocol
{
    public interface ISubscribable
    {
        bool IsSubscribed {get;}

        void RequestSubscribe(IMessageQueue queue, ISubscriber subscriber, SubscriptionContext context);

        void RequestUnsubscribe(IMessageQueue queue, ISubscriber subscriber, SubscriptionContext context);
    }
}
