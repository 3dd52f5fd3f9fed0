/*
 * Names the default value of each primitive type as a compile-time constant, giving a typed zero
 * where an overload is chosen by the type of a default argument, as in the Decode methods.
 */
namespace Lanrotor.Common.Encoding
{
    public struct Constant
    {
        public const byte Unsigned8 = default(byte);
        public const ushort Unsigned16 = default(ushort);
        public const uint Unsigned32 = default(uint);
        public const ulong Unsigned64 = default(ulong);
        public const short Signed16 = default(short);
        public const int Signed32 = default(int);
        public const long Signed64 = default(long);
        public const double Double = default(double);
        public const float Single = default(float);
        public const char Character = default(char);
    }
}
