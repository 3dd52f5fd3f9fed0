/*
 * Internal factory producing IMessageDecoder instances for a state and message type.
 */
namespace Lanrotor.Protocol
{
    internal interface IMessageDecoderFactory<TState, TDecodedMessage>
        where TDecodedMessage : DecodedMessage
    {
        IMessageDecoder<TState, TDecodedMessage> Create();        
    }
}
