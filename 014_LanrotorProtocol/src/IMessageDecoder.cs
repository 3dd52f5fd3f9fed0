/*
 * Parses a byte slice given by offset and length, handing TDecodedMessage results and state to an
 * IMessageHandler.
 */
namespace Lanrotor.Protocol
{
    public interface IMessageDecoder<TState, TDecodedMessage>
        where TDecodedMessage : DecodedMessage
    {
        void Parse(byte[] input, int offset, int length, TState state, IMessageHandler<TState, TDecodedMessage> handler);

        void Discard();
    }
}
