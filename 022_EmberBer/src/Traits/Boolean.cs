namespace Ember.Ber.Traits
{
    /// <summary>
    /// BER BOOLEAN contents: one octet, zero for false and 0xFF (any non-zero on input) for true.
    /// </summary>
    public static class Boolean
    {
        public static bool Decode(IStreamReader input, int length)
        {
            if(length != 1)
                throw new DecodingException($"Invalid boolean length {length}.");

            return input.Read() != 0;
        }

        public static void Encode(IStreamWriter output, bool value)
        {
            output.Append(value ? (byte)0xFF : (byte)0x00);
        }

        public static int EncodedLength(bool value)
        {
            return 1;
        }
    }
}
