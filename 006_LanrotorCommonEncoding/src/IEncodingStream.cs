/*
 * Describes a writer that appends encoded values in order. Each Encode and Pad returns an
 * IEncodingStream so calls can chain. Length gives the current encoded size, and ToArray yields
 * the accumulated bytes once writing is done.
 */
namespace Lanrotor.Common.Encoding
{
    using System.Runtime.CompilerServices;

    public interface IEncodingStream
    {
        int Length { get; }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        IEncodingStream Pad(int count);

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        IEncodingStream Encode(float value);

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        IEncodingStream Encode(double value);

        /// <summary>
        /// Writes a long in encodedLength bytes instead of its full eight.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        IEncodingStream Encode(long value, int encodedLength);

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        IEncodingStream Encode(long value);

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        IEncodingStream Encode(ulong value);

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        IEncodingStream Encode(int value);

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        IEncodingStream Encode(uint value);

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        IEncodingStream Encode(short value);

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        IEncodingStream Encode(ushort value);

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        IEncodingStream Encode(char value);

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        IEncodingStream Encode(byte value);

        /// <summary>
        /// Appends length bytes of value starting at offset.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        IEncodingStream Encode(byte[] value, int offset, int length);

        byte[] ToArray();
    }
}
