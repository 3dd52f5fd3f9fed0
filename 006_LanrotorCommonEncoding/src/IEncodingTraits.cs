/*
 * Sets out the per-type encoding rules that the extension methods rely on. Every Encode writes a
 * value into target at offset and returns the byte count written, which lets a caller step through
 * a buffer. The Decode methods read from data at offset and are picked by the type of @default.
 * The long overloads that take encodedLength support integers stored in fewer than eight bytes,
 * which is how the Variant extension encodes Int32 and Int64 values.
 */
namespace Lanrotor.Common.Encoding
{
    using System;
    using System.Runtime.CompilerServices;

    public interface IEncodingTraits
    {
        /// <summary>
        /// Returns the width of type T without a value; T must be a value type implementing
        /// IConvertible.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        int EncodedLength<T>() where T : struct, IConvertible;

        /// <summary>
        /// Returns the width for a given value, under the same constraint on T.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        int EncodedLength<T>(T value) where T : struct, IConvertible;

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        int Encode(float value, byte[] target, int offset);

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        int Encode(double value, byte[] target, int offset);

        /// <summary>
        /// Encodes value in encodedLength bytes and returns the count written.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        int Encode(long value, int encodedLength, byte[] target, int offset);

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        int Encode(long value, byte[] target, int offset);

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        int Encode(ulong value, byte[] target, int offset);

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        int Encode(int value, byte[] target, int offset);

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        int Encode(uint value, byte[] target, int offset);

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        int Encode(short value, byte[] target, int offset);

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        int Encode(ushort value, byte[] target, int offset);

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        int Encode(char value, byte[] target, int offset);

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        int Encode(byte value, byte[] target, int offset);

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        byte Decode(byte[] data, int offset, byte @default);

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        char Decode(byte[] data, int offset, char @default);

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        short Decode(byte[] data, int offset, short @default);

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        ushort Decode(byte[] data, int offset, ushort @default);

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        int Decode(byte[] data, int offset, int @default);

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        uint Decode(byte[] data, int offset, uint @default);

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        long Decode(byte[] data, int offset, long @default);

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        ulong Decode(byte[] data, int offset, ulong @default);

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        float Decode(byte[] data, int offset, float @default);

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        double Decode(byte[] data, int offset, double @default);

        /// <summary>
        /// Reads a long of encodedLength bytes; the length is passed by ref so an implementation
        /// can report the count it consumed, which the by-value extension wrapper discards.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        long Decode(byte[] data, int offset, ref int encodedLength, long @default);
    }
}
