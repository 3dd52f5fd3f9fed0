/*
 * Encodes and decodes the tests' numbers in a fixed little-endian layout for IEncodingTraits
 * callers. Each Encode overload writes into the caller's array from an offset and returns the
 * count of bytes it wrote, so a caller can advance its offset by the result. Each Decode overload
 * reads the same layout back from an offset. Fixed-width types go through BinaryPrimitives, which
 * throws when fewer bytes remain than the type needs. The long overloads that take encodedLength
 * move only that many low bytes instead, and decoding them sign-extends. The class has no fields.
 */
using System;
using System.Buffers.Binary;
using System.Runtime.CompilerServices;
using Lanrotor.Common.Encoding;

namespace Tests.LanrotorCommonEncoding
{
    // Callers hand in the traits; this one writes little-endian values and chars as one byte.
    internal sealed class LittleEndianTraits : IEncodingTraits
    {
        /// <summary>
        /// Gives the in-memory size of T, e.g. 4 for int and 8 for double; the overload that takes
        /// a value ignores it, so both report the same width.
        /// </summary>
        public int EncodedLength<T>() where T : struct, IConvertible => Unsafe.SizeOf<T>();

        public int EncodedLength<T>(T value) where T : struct, IConvertible => Unsafe.SizeOf<T>();

        public int Encode(float value, byte[] target, int offset) { BinaryPrimitives.WriteSingleLittleEndian(target.AsSpan(offset), value); return 4; }

        public int Encode(double value, byte[] target, int offset) { BinaryPrimitives.WriteDoubleLittleEndian(target.AsSpan(offset), value); return 8; }

        public int Encode(long value, int encodedLength, byte[] target, int offset)
        {
            for (var i = 0; i < encodedLength; i++)
            {
                // Byte i takes bits 8i to 8i+7, least significant first: 0x1234 with encodedLength
                // 2 becomes 0x34, 0x12, and the higher bytes of value are dropped.
                target[offset + i] = (byte)(value >> (8 * i));
            }

            return encodedLength;
        }

        public int Encode(long value, byte[] target, int offset) { BinaryPrimitives.WriteInt64LittleEndian(target.AsSpan(offset), value); return 8; }

        public int Encode(ulong value, byte[] target, int offset) { BinaryPrimitives.WriteUInt64LittleEndian(target.AsSpan(offset), value); return 8; }

        public int Encode(int value, byte[] target, int offset) { BinaryPrimitives.WriteInt32LittleEndian(target.AsSpan(offset), value); return 4; }

        public int Encode(uint value, byte[] target, int offset) { BinaryPrimitives.WriteUInt32LittleEndian(target.AsSpan(offset), value); return 4; }

        public int Encode(short value, byte[] target, int offset) { BinaryPrimitives.WriteInt16LittleEndian(target.AsSpan(offset), value); return 2; }

        public int Encode(ushort value, byte[] target, int offset) { BinaryPrimitives.WriteUInt16LittleEndian(target.AsSpan(offset), value); return 2; }

        /// <summary>
        /// The cast keeps only the low 8 bits of the char, so 'A' (65) is written as 65.
        /// </summary>
        public int Encode(char value, byte[] target, int offset) { target[offset] = (byte)value; return 1; }

        public int Encode(byte value, byte[] target, int offset) { target[offset] = value; return 1; }

        public byte Decode(byte[] data, int offset, byte @default) => data[offset];

        public char Decode(byte[] data, int offset, char @default) => (char)data[offset];

        public short Decode(byte[] data, int offset, short @default) => BinaryPrimitives.ReadInt16LittleEndian(data.AsSpan(offset));

        public ushort Decode(byte[] data, int offset, ushort @default) => BinaryPrimitives.ReadUInt16LittleEndian(data.AsSpan(offset));

        public int Decode(byte[] data, int offset, int @default) => BinaryPrimitives.ReadInt32LittleEndian(data.AsSpan(offset));

        public uint Decode(byte[] data, int offset, uint @default) => BinaryPrimitives.ReadUInt32LittleEndian(data.AsSpan(offset));

        public long Decode(byte[] data, int offset, long @default) => BinaryPrimitives.ReadInt64LittleEndian(data.AsSpan(offset));

        public ulong Decode(byte[] data, int offset, ulong @default) => BinaryPrimitives.ReadUInt64LittleEndian(data.AsSpan(offset));

        public float Decode(byte[] data, int offset, float @default) => BinaryPrimitives.ReadSingleLittleEndian(data.AsSpan(offset));

        public double Decode(byte[] data, int offset, double @default) => BinaryPrimitives.ReadDoubleLittleEndian(data.AsSpan(offset));

        // Sign-extends the encodedLength low bytes.
        public long Decode(byte[] data, int offset, ref int encodedLength, long @default)
        {
            long value = 0;
            for (var i = 0; i < encodedLength; i++)
            {
                value |= (long)data[offset + i] << (8 * i);
            }

            // Shifting the assembled bytes to the top and back with an arithmetic shift copies
            // their highest bit downward: bytes 0xFE, 0xFF with encodedLength 2 give 0xFFFE,
            // unused is 48, and the result is -2.
            var unused = 64 - 8 * encodedLength;
            return (value << unused) >> unused;
        }
    }
}
