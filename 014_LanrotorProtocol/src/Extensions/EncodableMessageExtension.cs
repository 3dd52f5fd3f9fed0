/*
 * Encodes a message and writes the encoded result to a stream writer, rejecting a null writer.
 */
namespace Lanrotor.Protocol.Extensions
{
    using Lanrotor.Common.Io;
    using Lanrotor.Common.Validation;

    public static class EncodableMessageExtension
    {
        public static void Dispatch(this IEncodableMessage t, IStreamWriter stream)
        {
            Contract.ArgumentNotNull(stream, nameof(stream));

            stream.Write(t.Encode());
        }
    }
}
