namespace Ember.Ber.Traits
{
    /// <summary>
    /// BER INTEGER contents: big-endian two's complement in the fewest octets.
    /// </summary>
    public static class Integer
    {
        public static long Decode(IStreamReader input, int length)
        {
            if(length < 1 || length > 8)
                throw new DecodingException($"Invalid integer length {length}.");

            // The first octet carries the sign, so it is sign-extended.
            long value = (sbyte)input.Read();
            for(var i = 1; i < length; ++i)
            {
                value = (value << 8) | input.Read();
            }

            return value;
        }

        public static void Encode(IStreamWriter output, long value)
        {
            for(var shift = (EncodedLength(value) - 1) * 8; shift >= 0; shift -= 8)
            {
                output.Append((byte)(value >> shift));
            }
        }

        public static int EncodedLength(long value)
        {
            // One more octet while the bits above the sign bit of the current width are not all
            // copies of the sign: 127 takes 1 octet, 128 takes 2, -128 takes 1, -129 takes 2.
            var length = 1;
            while(length < 8 && (value >> (length * 8 - 1)) != 0 && (value >> (length * 8 - 1)) != -1)
            {
                ++length;
            }

            return length;
        }
    }
}
