/*
 * Encodes and decodes one T at an offset, reporting byte counts.
 */
namespace Lanrotor.Common.Encoding
{
    public interface ITypeCodec<T>
    {
        int EncodedLength(T item);

        int Encode(T item, byte[] data, int offset);

        T Decode(byte[] data, int offset, out int encodedLength);
    }
}
