/*
 * Selects which subscription event a factory's callback is attached to.
 */
namespace Lanrotor.Protocol.Framework.Gadgets.Model
{
    public enum CallbackType
    {
        Subscribed,
        Unsubscribed
    }
}
