/*
 * Create supplies a decoder that does nothing. Its Parse ignores the bytes and the state and never
 * calls the handler, so no message is ever produced. Discard has nothing to clear.
 */
using System;
using Lanrotor.Common.Validation;

namespace Lanrotor.Protocol
{
    public static class Decoder
    {
        /// <summary>
        /// Each call returns a new instance. It holds no state.
        /// </summary>
        public static IMessageDecoder<TState, TDecodedMessage> Create<TState, TDecodedMessage>() where TDecodedMessage : DecodedMessage
        {
            return new DecoderImpl<TState, TDecodedMessage>();
        }

        private sealed class DecoderImpl<TState, TResponse> : IMessageDecoder<TState, TResponse> where TResponse : DecodedMessage
        {
            public override string ToString()
            {
                // Prints "Void" followed by the state and message type names.
                return string.Format("Decoder<Void, {0}, {1}>", typeof(TState), typeof(TResponse));
            }

            void IMessageDecoder<TState, TResponse>.Parse(byte[] input, Int32 offset, Int32 length, TState state, IMessageHandler<TState, TResponse> handler)
            {
            }

            void IMessageDecoder<TState, TResponse>.Discard()
            {
            }
        }
    }
}
