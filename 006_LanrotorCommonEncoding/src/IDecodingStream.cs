/*
 * Describes a reader that takes values from an encoded byte sequence in order. Each Decode
 * overload is selected by the type of its @default argument, while Pad skips bytes and View opens
 * a sub-range, both returning a stream so calls can chain.
 */
namespace Lanrotor.Common.Encoding
{
    using System.Runtime.CompilerServices;

    public interface IDecodingStream
    {
        int Length { get; }

        /// <summary>
        /// Reports the length a view would have from the given origin and offset.
        /// </summary>
        int ViewLength(ViewOrigin origin, int offset);

        IDecodingStream View(ViewOrigin origin, int offset, int length);

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        IDecodingStream Pad(int count);

        /// <summary>
        /// Reads a long stored in encodedLength bytes rather than its full width.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        long Decode(long @default, int encodedLength);

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        byte Decode(byte @default);

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        char Decode(char @default);

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        ushort Decode(ushort @default);

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        short Decode(short @default);

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        uint Decode(uint @default);

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        int Decode(int @default);

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        ulong Decode(ulong @default);

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        long Decode(long @default);

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        float Decode(float @default);

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        double Decode(double @default);

        /// <summary>
        /// Copies up to length bytes into target at offset and returns an int count.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        int Decode(byte[] target, int offset, int length);
    }
}
