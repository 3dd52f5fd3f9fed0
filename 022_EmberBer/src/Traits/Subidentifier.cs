namespace Ember.Ber.Traits
{
    /// <summary>
    /// Base-128 numbers, most significant group first, with the high bit set on every octet but
    /// the last; shared by object identifiers and high tag numbers.
    /// </summary>
    internal static class Subidentifier
    {
        public static int Decode(IStreamReader input, ref int remaining)
        {
            uint value = 0;
            byte octet;
            do
            {
                if(remaining-- <= 0 || (value >> 25) != 0)
                    throw new DecodingException("Invalid base-128 number.");

                octet = input.Read();
                value = (value << 7) | (uint)(octet & 0x7F);
            }
            while((octet & 0x80) != 0);

            return (int)value;
        }

        public static void Encode(IStreamWriter output, int value)
        {
            for(var shift = (EncodedLength(value) - 1) * 7; shift >= 0; shift -= 7)
            {
                output.Append((byte)((((uint)value >> shift) & 0x7F) | (shift > 0 ? 0x80u : 0x00u)));
            }
        }

        public static int EncodedLength(int value)
        {
            var length = 1;
            // At most five octets hold 32 bits; the cap also keeps the shift below 32.
            while(length < 5 && ((uint)value >> (length * 7)) != 0)
            {
                ++length;
            }

            return length;
        }
    }
}
