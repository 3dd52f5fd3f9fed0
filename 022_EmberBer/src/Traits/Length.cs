/*
 * Reads and writes BER length octets. EncodedLength gives the number of octets Encode writes, and
 * Decode accepts at most four length octets and values up to int.MaxValue.
 */
namespace Ember.Ber.Traits
{
    /// <summary>
    /// BER length octets: short form below 0x80, 0x80 for indefinite, otherwise 0x80 | n followed
    /// by n big-endian octets.
    /// </summary>
    public static class Length
    {
        public static Ber.Length Decode(IStreamReader input)
        {
            var first = input.Read();
            // 0x80 has the long-form bit set with a count of zero, so it must be tested before the
            // long-form branch.
            if(first == 0x80)
                return Ber.Length.Indefinite;

            if((first & 0x80) == 0)
                return new Ber.Length(first);

            var count = first & 0x7F;
            if(count > 4)
                throw new DecodingException($"Invalid length: {count} length octets.");

            long value = 0;
            for(var i = 0; i < count; ++i)
            {
                // For example, 0x82 0x01 0x00 gives count 2 and value 256.
                value = (value << 8) | input.Read();
            }

            // Four octets can exceed int.MaxValue, which is why the value is accumulated in a
            // long.
            if(value > int.MaxValue)
                throw new DecodingException($"Invalid length {value}.");

            return new Ber.Length((int)value);
        }

        public static void Encode(IStreamWriter output, Ber.Length value)
        {
            if(value.IsIndefinite)
            {
                output.Append(0x80);
                return;
            }

            if(value.Value < 0x80)
            {
                output.Append((byte)value.Value);
                return;
            }

            // One octet is the prefix, so for 256 EncodedLength is 3, count is 2, and the output
            // is 0x82 0x01 0x00.
            var count = EncodedLength(value) - 1;
            output.Append((byte)(0x80 | count));
            for(var shift = (count - 1) * 8; shift >= 0; shift -= 8)
            {
                output.Append((byte)(value.Value >> shift));
            }
        }

        public static int EncodedLength(Ber.Length value)
        {
            if(value.IsIndefinite || value.Value < 0x80)
                return 1;

            var length = 2;
            // Counts the value octets after the prefix: 256 shifted by 8 is non-zero and by 16 is
            // zero, so length stops at 3. The cap of 5 allows four value octets.
            while(length < 5 && (value.Value >> ((length - 1) * 8)) != 0)
            {
                ++length;
            }

            return length;
        }
    }
}
