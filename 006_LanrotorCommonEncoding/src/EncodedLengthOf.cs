/*
 * Holds the encoded byte width of each fixed-size primitive, taken from sizeof: 1 for byte and
 * sbyte, 2, 4 and 8 for the 16-, 32- and 64-bit integers, 4 for Single and 8 for Double.
 */
namespace Lanrotor.Common.Encoding
{
    public struct EncodedLengthOf
    {
        public const int Unsigned8 = sizeof(byte);
        public const int Signed8 = sizeof(sbyte);
        public const int Unsigned16 = sizeof(ushort);
        public const int Signed16 = sizeof(short);
        public const int Unsigned32 = sizeof(uint);
        public const int Signed32 = sizeof(int);
        public const int Unsigned64 = sizeof(ulong);
        public const int Signed64 = sizeof(long);
        public const int Single = sizeof(float);
        public const int Double = sizeof(double);
    }
}
