namespace Lanrotor.Protocol
{
    /// <summary>
    /// Context passed with a subscription request; Empty carries no extra data.
    /// </summary>
    public sealed class SubscriptionContext
    {
        public static readonly SubscriptionContext Empty = new SubscriptionContext();

        private SubscriptionContext()
        {
        }
    }
}
