/*
 * Adds a typed read of a queue's current message and Enqueue overloads that wrap raw bytes in an
 * EncodableMessage before queuing.
 */
namespace Lanrotor.Protocol.Extensions
{
    using Lanrotor.Common.Validation;
    using System.Collections.Generic;
    using System.Runtime.CompilerServices;

    public static class MessageQueueExtension
    {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static TMessage GetMessage<TMessage>(this IMessageQueue t)
            where TMessage : class, IEncodableMessage<TMessage>
        {
            // The as-cast yields null both when no message is held and when it is of another type.
            return t.Message as TMessage;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void Enqueue(this IMessageQueue t, EncodableMessage message)
        {
            // The interface's own Enqueue is an instance method, so it is chosen over this
            // extension and the call does not recurse.
            t.Enqueue(message);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void Enqueue(this IMessageQueue t, IEnumerable<byte> message)
        {
            // Null is rejected here, so an EncodableMessage is never built from a null sequence.
            Contract.ArgumentNotNull(message, nameof(message));

            t.Enqueue(new EncodableMessage(message));
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void Enqueue(this IMessageQueue t, byte[] message)
        {
            Contract.ArgumentNotNull(message, nameof(message));

            t.Enqueue(new EncodableMessage(message));
        }
    }
}
