/*
 * Callback receiving each message together with the caller's state value.
 */
namespace Lanrotor.Protocol
{
    public interface IMessageHandler<TState, TDecodedMessage>
    {
        void Accept(TDecodedMessage message, TState state);
    }
}
