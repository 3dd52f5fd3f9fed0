/*
 * Encodes and decodes BER REAL contents as doubles. Encode always writes base 2 with a scale
 * factor of zero, and its exponent and mantissa come from Split, which reads the IEEE 754 bits.
 * Decode also accepts bases 8 and 16 and non-zero scale factors. EncodedLength follows the same
 * steps as Encode without writing, so the two must change together.
 */
using System;

namespace Ember.Ber.Traits
{
    /// <summary>
    /// BER REAL contents in the X.690 binary form (base 2): zero has no content octets, the
    /// special values one octet, and any other value a preamble, the exponent in two's complement
    /// and the mantissa as an unsigned odd integer.
    /// </summary>
    public static class Real
    {
        private const byte PlusInfinity = 0x40;
        private const byte MinusInfinity = 0x41;
        private const byte NotANumber = 0x42;
        private const byte MinusZero = 0x43;

        /// <summary>
        /// Bits 6..5 of the preamble select base 2, 8 or 16, i.e. 1, 3 or 4 bits per exponent
        /// step; the fourth value is reserved.
        /// </summary>
        private static readonly int[] s_bitsPerStep = { 1, 3, 4, 0 };

        /// <summary>
        /// Length is the number of content octets. Zero octets decode as positive zero.
        /// </summary>
        public static double Decode(IStreamReader input, int length)
        {
            if(length == 0)
                return 0.0;

            var preamble = input.Read();
            // When bit 8 of the preamble is clear, only the four one-octet special values are
            // accepted. Anything else throws, including decimal forms.
            if((preamble & 0x80) == 0)
            {
                if(length == 1)
                {
                    switch(preamble)
                    {
                        case PlusInfinity:
                            return double.PositiveInfinity;
                        case MinusInfinity:
                            return double.NegativeInfinity;
                        case NotANumber:
                            return double.NaN;
                        case MinusZero:
                            return -0.0;
                    }
                }

                throw new DecodingException($"Unsupported real preamble 0x{preamble:X2}.");
            }

            var bitsPerStep = s_bitsPerStep[(preamble >> 4) & 0x03];
            // Bits 4..3 of the preamble hold a scale factor of 0 to 3 extra binary places. Bits
            // 2..1 hold the exponent length minus one, and a value of 3 means a following octet
            // gives the length.
            var scale = (preamble >> 2) & 0x03;
            var exponentLength = (preamble & 0x03) + 1;
            var remaining = length - 1;
            if(exponentLength == 4)
            {
                // An exponent-length octet missing from the content fails the check below.
                exponentLength = remaining > 0 ? input.Read() : 0;
                --remaining;
            }

            remaining -= exponentLength;
            // The exponent must be 1 to 4 octets and the mantissa 1 to 8 octets, so both fit a
            // long and a ulong. A reserved base also fails this check.
            if(bitsPerStep == 0 || exponentLength < 1 || exponentLength > 4 || remaining < 1 || remaining > 8)
                throw new DecodingException("Invalid real encoding.");

            // Only the first exponent octet is sign-extended. For example FF 80 gives -1 and then
            // (-1 << 8) | 0x80 = -128.
            long exponent = (sbyte)input.Read();
            for(var i = 1; i < exponentLength; ++i)
            {
                exponent = (exponent << 8) | input.Read();
            }

            ulong mantissa = 0;
            for(var i = 0; i < remaining; ++i)
            {
                mantissa = (mantissa << 8) | input.Read();
            }

            // The value is mantissa × 2^(exponent × bitsPerStep + scale). Base 8 with exponent 2
            // and scale 1 gives 2·3+1 = 7. The clamp keeps the cast to int in range, and ScaleB
            // then gives zero or infinity.
            var power = Math.Clamp(exponent * bitsPerStep + scale, int.MinValue, int.MaxValue);
            var value = Math.ScaleB(mantissa, (int)power);
            // Bit 7 of the preamble is the sign of the value.
            return (preamble & 0x40) != 0 ? -value : value;
        }

        public static void Encode(IStreamWriter output, double value)
        {
            // Positive zero has no content octets, while negative zero falls through to the
            // special values.
            if(value == 0.0 && !double.IsNegative(value))
                return;

            if(IsSpecial(value, out var special))
            {
                output.Append(special);
                return;
            }

            Split(value, out var mantissa, out var exponent);
            var exponentLength = Integer.EncodedLength(exponent);
            var mantissaLength = MantissaLength(mantissa);

            // The preamble sets bit 8 for binary form, bit 7 for a negative value, and the
            // exponent length minus one. The base and scale bits stay zero.
            output.Append((byte)(0x80 | (value < 0 ? 0x40 : 0x00) | (exponentLength - 1)));
            for(var shift = (exponentLength - 1) * 8; shift >= 0; shift -= 8)
            {
                // The exponent's low exponentLength octets are written most significant first,
                // followed by the mantissa written the same way.
                output.Append((byte)(exponent >> shift));
            }

            for(var shift = (mantissaLength - 1) * 8; shift >= 0; shift -= 8)
            {
                output.Append((byte)(mantissa >> shift));
            }
        }

        public static int EncodedLength(double value)
        {
            if(value == 0.0 && !double.IsNegative(value))
                return 0;

            if(IsSpecial(value, out _))
                return 1;

            Split(value, out var mantissa, out var exponent);
            return 1 + Integer.EncodedLength(exponent) + MantissaLength(mantissa);
        }

        private static bool IsSpecial(double value, out byte special)
        {
            // Callers return for positive zero before calling this, so a zero here is negative
            // zero. Zero is not a valid special octet, so it is safe to use as "not special".
            special = double.IsNaN(value) ? NotANumber
                : double.IsPositiveInfinity(value) ? PlusInfinity
                : double.IsNegativeInfinity(value) ? MinusInfinity
                : value == 0.0 ? MinusZero
                : (byte)0;
            return special != 0;
        }

        /// <summary>
        /// Splits a finite, non-zero value into |value| = mantissa * 2^exponent with an odd
        /// mantissa.
        /// </summary>
        private static void Split(double value, out ulong mantissa, out long exponent)
        {
            // IEEE 754 doubles have 52 fraction bits and an 11-bit exponent biased by 1023.
            // Masking with 0x7FF after the shift removes the sign bit.
            var bits = BitConverter.DoubleToInt64Bits(value);
            var biased = (int)((bits >> 52) & 0x7FF);
            mantissa = (ulong)bits & 0xFFFFFFFFFFFFFUL;
            if(biased == 0)
            {
                // Subnormals have no hidden bit, so their exponent is fixed at -1074.
                exponent = -1074;
            }
            else
            {
                mantissa |= 1UL << 52;
                // The bias is 1075 = 1023 + 52, because the mantissa is read as an integer. For
                // 1.0 this gives 2^52 × 2^-52.
                exponent = biased - 1075;
            }

            // Trailing zero bits move into the exponent, so 1.0 ends as mantissa 1 with exponent
            // 0, and 0.75 as 3 with exponent -2. The loop ends because a non-zero value has a
            // non-zero mantissa.
            while((mantissa & 1) == 0)
            {
                mantissa >>= 1;
                ++exponent;
            }
        }

        private static int MantissaLength(ulong mantissa)
        {
            // Returns the fewest big-endian octets that hold the mantissa, from 1 to 8. A mantissa
            // of 3 needs 1 octet, and a full 53-bit mantissa needs 7.
            var length = 1;
            while(length < 8 && (mantissa >> (length * 8)) != 0)
            {
                ++length;
            }

            return length;
        }
    }
}
