namespace Ember.Ber.Traits
{
    /// <summary>
    /// BER identifier octets: class, constructed bit and the number in the low five bits, or
    /// 0x1F followed by the number in base 128 for numbers from 31 on.
    /// </summary>
    public static class Tag
    {
        private const int HighTagNumber = 0x1F;

        public static Ber.Tag Decode(IStreamReader input)
        {
            var preamble = input.Read();
            var number = preamble & HighTagNumber;
            if(number == HighTagNumber)
            {
                var remaining = 5;
                number = Subidentifier.Decode(input, ref remaining);
            }

            return new Ber.Tag(preamble & ~HighTagNumber, number);
        }

        public static void Encode(IStreamWriter output, Ber.Tag value)
        {
            if(value.Number < HighTagNumber)
            {
                output.Append((byte)(value.Preamble | value.Number));
                return;
            }

            output.Append((byte)(value.Preamble | HighTagNumber));
            Subidentifier.Encode(output, value.Number);
        }

        public static int EncodedLength(Ber.Tag value)
        {
            return value.Number < HighTagNumber ? 1 : 1 + Subidentifier.EncodedLength(value.Number);
        }
    }
}
