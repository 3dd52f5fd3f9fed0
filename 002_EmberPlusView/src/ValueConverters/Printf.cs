/*
 * Formats a single value into a StringBuilder using a C printf-style format string. Format walks
 * the format string once. Plain characters are copied as they are. Each '%' specification is
 * parsed in the order flags, width, precision, length modifiers and then the conversion letter.
 * The value is turned into digits or text, and the result is padded to the width. ReadNumber reads
 * the width and precision digits. FormatReal renders the magnitude for the real conversions, while
 * Format adds the sign and any padding around it.
 */
namespace EmberPlusView.ValueConverters
{
    using System;
    using System.Globalization;
    using System.Text;

    /// <summary>
    /// Formats one value as C's printf does: each conversion of the format takes the value,
    /// "%%" gives a percent sign.
    /// </summary>
    internal static class Printf
    {
        public static void Format(StringBuilder sb, string format, object value)
        {
            var culture = CultureInfo.InvariantCulture;
            var i = 0;

            while (i < format.Length)
            {
                var c = format[i++];

                // A '%' that is the last character of the format has nothing after it to parse, so
                // it is copied literally.
                if (c != '%' || i >= format.Length)
                {
                    sb.Append(c);
                    continue;
                }

                if (format[i] == '%')
                {
                    sb.Append('%');
                    i++;
                    continue;
                }

                // Flags may repeat in any order; later checks only ask whether a flag is present,
                // so "--" acts like "-".
                var flags = string.Empty;
                while (i < format.Length && "-+ #0".IndexOf(format[i]) >= 0)
                {
                    flags += format[i++];
                }

                // A missing width comes back as null and counts as zero later, so no padding is
                // added.
                var width = ReadNumber(format, ref i);
                int? precision = null;

                if (i < format.Length && format[i] == '.')
                {
                    i++;
                    // As in C, a '.' with no digits after it means a precision of zero; "%.f" of
                    // 2.5 goes to FormatReal with precision 0.
                    precision = ReadNumber(format, ref i) ?? 0;
                }

                // Length modifiers (h, l, ll, L, I64, ...) do not change a managed value.
                while (i < format.Length && "hlLIwzjt0123456789".IndexOf(format[i]) >= 0)
                {
                    i++;
                }

                // A specification cut off before its conversion letter is dropped, and the loop
                // ends.
                if (i >= format.Length)
                {
                    break;
                }

                var conversion = format[i++];
                var sign = string.Empty;
                string text;

                switch (conversion)
                {
                    case 'd':
                    case 'i':
                    case 'u':
                    case 'x':
                    case 'X':
                    case 'o':
                        {
                            // Doubles and strings are converted through double and then truncated
                            // toward zero, so "3.7" and -3.7 give 3 and -3. Other types go through
                            // Convert.ToInt64.
                            var number = value is double || value is string ? (long)System.Convert.ToDouble(value, culture) : System.Convert.ToInt64(value, culture);

                            if (conversion == 'd' || conversion == 'i')
                            {
                                // The sign is kept apart from the digits so that zero padding can
                                // go between them. '+' takes priority over ' ' when both flags are
                                // given.
                                sign = number < 0 ? "-" : flags.Contains('+') ? "+" : flags.Contains(' ') ? " " : string.Empty;
                                text = number.ToString(culture).TrimStart('-');
                            }
                            else
                            {
                                // A boxed int is reinterpreted as 32 bits and anything else as 64
                                // bits, so -1 prints as "ffffffff" for an int and
                                // "ffffffffffffffff" for a long.
                                var bits = value is int ? (uint)number : (ulong)number;
                                text = conversion == 'u' ? bits.ToString(culture)
                                    : conversion == 'o' ? System.Convert.ToString((long)bits, 8)
                                    : bits.ToString(conversion == 'x' ? "x" : "X", culture);

                                // The '#' prefix is stored in sign so that zero padding follows
                                // it: "%#08x" of 255 gives sign "0x", text "ff" and padding
                                // 8-2-2=4, which produces "0x0000ff". A value of zero gets no
                                // prefix.
                                if (flags.Contains('#') && bits != 0)
                                {
                                    sign = conversion == 'o' ? "0" : conversion == 'x' ? "0x" : "0X";
                                }
                            }

                            if (precision.HasValue)
                            {
                                // For integers the precision is a minimum digit count: "%.3d" of 5
                                // gives "005".
                                text = text.PadLeft(precision.Value, '0');
                            }

                            break;
                        }
                    case 'f':
                    case 'F':
                    case 'e':
                    case 'E':
                    case 'g':
                    case 'G':
                        {
                            var number = System.Convert.ToDouble(value, culture);
                            // Negative zero still prints a "-". Only the magnitude is passed on,
                            // so FormatReal never sees a sign. When no precision is given it
                            // defaults to 6.
                            sign = number < 0 || (number == 0 && double.IsNegative(number)) ? "-" : flags.Contains('+') ? "+" : flags.Contains(' ') ? " " : string.Empty;
                            text = FormatReal(Math.Abs(number), char.ToLower(conversion), precision ?? 6, flags.Contains('#'));

                            if (char.IsUpper(conversion))
                            {
                                // Uppercasing also turns "inf", "nan" and the exponent letter into
                                // capitals for F, E and G.
                                text = text.ToUpper();
                            }

                            break;
                        }
                    case 'c':
                    case 'C':
                        {
                            // A string gives its first character, or nothing when empty. A number
                            // gives the character with that code.
                            text = value is string s ? (s.Length > 0 ? s.Substring(0, 1) : string.Empty) : ((char)System.Convert.ToInt64(value, culture)).ToString();
                            break;
                        }
                    case 's':
                    case 'S':
                        {
                            text = System.Convert.ToString(value, culture) ?? string.Empty;

                            // For strings the precision is a maximum length: "%.2s" of "abcd"
                            // gives "ab".
                            if (precision.HasValue && precision.Value < text.Length)
                            {
                                text = text.Substring(0, precision.Value);
                            }

                            break;
                        }
                    default:
                        {
                            // An unknown conversion is copied as it stands.
                            text = conversion.ToString();
                            break;
                        }
                }

                // Width is a minimum: "%5d" of -42 gives 5-1-2=2 spaces, so "   -42". A negative
                // result means no padding.
                var padding = (width ?? 0) - sign.Length - text.Length;

                if (padding <= 0)
                {
                    sb.Append(sign).Append(text);
                }
                else if (flags.Contains('-'))
                {
                    sb.Append(sign).Append(text).Append(' ', padding);
                }
                else if (flags.Contains('0') && "sScC".IndexOf(conversion) < 0 && !(precision.HasValue && "diuxXo".IndexOf(conversion) >= 0))
                {
                    sb.Append(sign).Append('0', padding).Append(text);
                }
                else
                {
                    sb.Append(' ', padding).Append(sign).Append(text);
                }
            }
        }

        /// <summary>
        /// Reads a run of decimal digits starting at i and moves i past them. It returns null when
        /// there are none. A run too long for an int makes int.Parse throw OverflowException.
        /// </summary>
        private static int? ReadNumber(string format, ref int i)
        {
            var start = i;

            while (i < format.Length && char.IsDigit(format[i]))
            {
                i++;
            }

            return i > start ? int.Parse(format.Substring(start, i - start), CultureInfo.InvariantCulture) : null;
        }

        /// <summary>
        /// Formats a non-negative real as C does for %f, %e and %g (exponent with at least two
        /// digits; %g picks the shorter style and drops trailing zeros unless '#' is given).
        /// </summary>
        private static string FormatReal(double number, char conversion, int precision, bool alternate)
        {
            // Returns early for NaN and infinity. Each of these is returned as fixed lowercase
            // text.
            var culture = CultureInfo.InvariantCulture;

            if (double.IsNaN(number))
            {
                return "nan";
            }

            if (double.IsInfinity(number))
            {
                return "inf";
            }

            if (conversion == 'f')
            {
                return number.ToString("F" + precision, culture);
            }

            if (conversion == 'e')
            {
                // The custom format always writes a sign and at least two exponent digits:
                // precision 2 builds "0.00e+00", so 1234.5 becomes "1.23e+03".
                return number.ToString((precision > 0 ? "0." + new string('0', precision) : "0") + "e+00", culture);
            }

            // Following C, %g treats precision as the number of significant digits, and a
            // precision of 0 means 1.
            var significant = precision == 0 ? 1 : precision;
            var exponential = FormatReal(number, 'e', significant - 1, alternate);
            // The exponent is read from the e-style text after rounding, so 99999.9 with 6 digits
            // becomes "1.00000e+05" and counts as exponent 5.
            var exponent = int.Parse(exponential.Substring(exponential.IndexOf('e') + 1), culture);
            // Fixed style is used for exponents from -4 up to one below the digit count. For
            // 0.0001234 the exponent -4 selects "F9", giving "0.000123400". For 1e6 the exponent 6
            // selects "1.00000e+06".
            var text = exponent < -4 || exponent >= significant
                ? exponential
                : number.ToString("F" + (significant - 1 - exponent), culture);

            // Trailing zeros and a bare point are removed from the mantissa only, so "0.000123400"
            // becomes "0.0001234" and "1.00000e+06" becomes "1e+06". Text without a point, such as
            // "100000", is left as it is.
            if (!alternate && text.Contains('.'))
            {
                var mantissaEnd = text.IndexOf('e') >= 0 ? text.IndexOf('e') : text.Length;
                var mantissa = text.Substring(0, mantissaEnd).TrimEnd('0').TrimEnd('.');
                text = mantissa + text.Substring(mantissaEnd);
            }

            return text;
        }
    }
}
