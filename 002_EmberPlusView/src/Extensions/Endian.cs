using System.Buffers.Binary;

namespace EmberPlusView.Extensions
{
    /// <summary>
    /// Reverses the byte order of unsigned integers.
    /// </summary>
    internal static class Endian
    {
        public static ushort Swap(ushort value) => BinaryPrimitives.ReverseEndianness(value);

        public static uint Swap(uint value) => BinaryPrimitives.ReverseEndianness(value);

        public static ulong Swap(ulong value) => BinaryPrimitives.ReverseEndianness(value);
    }
}
