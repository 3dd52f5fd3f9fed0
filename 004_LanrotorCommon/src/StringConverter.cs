namespace Lanrotor.Common
{
    using System;
    using System.Globalization;
    using System.Linq;
    using System.Runtime.CompilerServices;
    using Lanrotor.Common.Extensions;
    using Lanrotor.Common.Validation;

    /// <summary>
    /// Provides support for string conversion routines.
    /// </summary>
    public sealed class StringConverter
    {
        /// <summary>
        /// Defines the culture info to use while converting from string to another type and vice versa.
        /// </summary>
        private static readonly CultureInfo s_culture = CultureInfo.InvariantCulture;


        /// <summary>
        /// Converts a string to an byte
        /// </summary>
        /// <param name="value">The string to be converted.</param>
        /// <param name="default">The default value.</param>
        /// <returns>The converted string.</returns>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static byte ToByte(string value, byte @default = 0, NumberStyles style = NumberStyles.Any)
        {
            byte converted = @default;

            // Hex parsing rejects a "0x" prefix, so it is removed first; for example "0x1F"
            // becomes "1F", which parses to 31.
            if ((style & NumberStyles.AllowHexSpecifier) != 0)
            {
                // Any failure, including null, empty or out of range, returns the default instead
                // of throwing.
                if (!byte.TryParse(StripPrefix(value), style, s_culture, out converted))
                {
                    return @default;
                }

                return converted;
            }
            else
            {
                // NumberStyles.Any allows a sign, separators, currency and exponent, so "1e2"
                // gives 100 and "256" falls back to the default.
                if (!byte.TryParse(value, style, s_culture, out converted))
                {
                    return @default;
                }

                return converted;
            }
        }

        /// <summary>
        /// Converts a string to an short
        /// </summary>
        /// <param name="value">The string to be converted.</param>
        /// <param name="default">The default value.</param>
        /// <returns>The converted string.</returns>
        public static short ToShort(string value, short @default = 0, NumberStyles style = NumberStyles.Any)
        {
            short converted = @default;

            if ((style & NumberStyles.AllowHexSpecifier) != 0)
            {
                if (!short.TryParse(StripPrefix(value), style, s_culture, out converted))
                {
                    return @default;
                }

                return converted;
            }
            else
            {
                if (!short.TryParse(value, style, s_culture, out converted))
                {
                    return @default;
                }

                return converted;
            }
        }

        /// <summary>
        /// Converts a string to an int
        /// </summary>
        /// <param name="value">The string to be converted.</param>
        /// <param name="default">The default value.</param>
        /// <returns>The converted string.</returns>
        public static int ToInt(string value, int @default = 0, NumberStyles style = NumberStyles.Any)
        {
            int converted = @default;

            if ((style & NumberStyles.AllowHexSpecifier) != 0)
            {
                if (!int.TryParse(StripPrefix(value), style, s_culture, out converted))
                {
                    return @default;
                }

                return converted;
            }
            else
            {
                if (!int.TryParse(value, style, s_culture, out converted))
                {
                    return @default;
                }

                return converted;
            }
        }

        /// <summary>
        /// Converts a string to an long
        /// </summary>
        /// <param name="value">The string to be converted.</param>
        /// <param name="default">The default value.</param>
        /// <returns>The converted string.</returns>
        public static long ToLong(string value, long @default = 0, NumberStyles style = NumberStyles.Any)
        {
            long converted = @default;

            if ((style & NumberStyles.AllowHexSpecifier) != 0)
            {
                if (!long.TryParse(StripPrefix(value), style, s_culture, out converted))
                {
                    return @default;
                }

                return converted;
            }
            else
            {
                if (!long.TryParse(value, style, s_culture, out converted))
                {
                    return @default;
                }

                return converted;
            }
        }

        /// <summary>
        /// Converts a string to a float
        /// </summary>
        /// <param name="value">The string to be converted.</param>
        /// <param name="default">The default value.</param>
        /// <returns>The converted string.</returns>
        public static float ToSingle(string value, float @default, NumberStyles style, IFormatProvider provider)
        {
            float converted = @default;

            // The caller's provider is used here; the shorter overloads pass InvariantCulture, so
            // "1,5" is not read as 1.5.
            if (!float.TryParse(value, style, provider, out converted))
            {
                return @default;
            }

            return converted;
        }

        /// <summary>
        /// Converts a string to a float
        /// </summary>
        /// <param name="value">The string to be converted.</param>
        /// <param name="default">The default value.</param>
        /// <returns>The converted string.</returns>
        public static float ToSingle(string value, float @default = 0, NumberStyles style = NumberStyles.Number)
        {
            return ToSingle(value, @default, style, s_culture);
        }

        /// <summary>
        /// Converts a string to a double
        /// </summary>
        /// <param name="value">The string to be converted.</param>
        /// <param name="default">The default value.</param>
        /// <returns>The converted string.</returns>
        public static double ToDouble(string value, double @default, NumberStyles style, IFormatProvider provider)
        {
            double converted = @default;

            if (!double.TryParse(value, style, provider, out converted))
            {
                return @default;
            }

            return converted;
        }

        /// <summary>
        /// Converts a string to a double
        /// </summary>
        /// <param name="value">The string to be converted.</param>
        /// <param name="default">The default value.</param>
        /// <returns>The converted string.</returns>
        public static double ToDouble(string value, double @default = 0, NumberStyles style = NumberStyles.Number)
        {
            return ToDouble(value, @default, style, s_culture);
        }


        /// <summary>
        /// Converts a string to a bool
        /// </summary>
        /// <param name="value">The string to be converted.</param>
        /// <param name="default">The default value.</param>
        /// <returns>The converted string.</returns>
        public static bool ToBool(string value, bool @default = false)
        {
            // Null, empty or invisible input returns the default before any comparison.
            if (value.IsVisible())
            {
                if (string.Compare(value, "true", StringComparison.InvariantCultureIgnoreCase) == 0)
                {
                    return true;
                }

                // "0" is listed first so it is answered without falling through to the integer
                // parse.
                if ((value == "0") || (string.Compare(value, "false", StringComparison.InvariantCultureIgnoreCase) == 0))
                {
                    return false;
                }

                int converted = 0;

                // Any other integer counts as true when nonzero, so "-3" gives true; int.TryParse
                // uses the current culture.
                if (int.TryParse(value, out converted))
                {
                    return (converted != 0);
                }
            }

            return @default;
        }

        /// <summary>
        /// Converts the string into an array of bytes.
        /// </summary>
        /// <param name="value">The string value to convert.</param>
        /// <param name="seperator">
        /// The seperator to use while splitting bytes. If this parameter is null, you have to write
        /// the full byte array without any space into the given string.
        /// </param>
        /// <returns>The converted range of bytes.</returns>
        public static byte[] ToByteArray(string value, char? seperator = null, NumberStyles style = NumberStyles.Any)
        {
            if (value.IsVisible())
            {
                if (seperator == null)
                {
                    // Without a separator each pair of characters forms one byte, for example
                    // "0AFF" gives { 0x0A, 0xFF }.
                    Contract.Argument((value.Length & 1) == 0, nameof(value), "The provided string must have a length which is a multiple of two.");
                    int bytesLength = value.Length >> 1;
                    var bytes = new byte[bytesLength];

                    for (int i = 0; i < bytesLength; i++)
                    {
                        int loc = i << 1;
                        // The first character of a pair is the high nibble; characters that are
                        // not hex digits count as 0, so "G1" becomes 0x01.
                        bytes[i] = (byte)((CharToByte(value[loc]) << 4) | CharToByte(value[loc + 1]));
                    }

                    return bytes;
                }

                // With a separator each token goes through ToByte, so unparsable tokens become 0
                // and the array keeps one entry per token.
                return value
                  .SplitFast(seperator.Value)
                  .Select(token => ToByte(token, style: style))
                  .ToArray();
            }

            // Empty or invisible input gives an empty array rather than null.
            return new byte[0];
        }

        /// <summary>
        /// Converts a string value to an instance of enumeration type T.
        /// </summary>
        /// <param name="value">The string value to convert.</param>
        /// <param name="default">The default value if the conversion failed.</param>
        /// <returns>The converted instance of type T.</returns>
        public static T ToEnumerationEntry<T>(string value, T @default = default(T))
            where T : struct, IConvertible
        {
            var type = typeof(T);
            T enumValue = @default;

            if (type.IsEnum)
            {
                // The parse is case-sensitive and accepts numbers that match no member.
                if (!Enum.TryParse(value, out enumValue))
                {
                    return @default;
                }

                return enumValue;
            }

            // Non-enum T returns the default instead of throwing, unlike the EnumType methods.
            return @default;
        }


        /// <summary>
        /// Strips the Hex prefix '0x' if there is one on the given string.
        /// </summary>
        private static string StripPrefix(string value)
        {
            // The length test guards the index reads; a bare "0x" becomes an empty string, which
            // then fails to parse.
            if (value != null && value.Length > 1 && value[0] == '0' &&
               (value[1] == 'x' || value[1] == 'X'))
            {
                return value.Substring(2);
            }

            return value;
        }

        /// <summary>
        /// Converts a char to a byte value.
        /// </summary>
        /// <param name="c">The char to convert.</param>
        /// <returns>The converted byte value.</returns>
        private static byte CharToByte(char c)
        {
            // '0' falls to the default branch, which also returns 0, so any character that is not
            // a hex digit is read as zero.
            switch (c)
            {
                case 'A':
                case 'a':
                    return 10;

                case 'B':
                case 'b':
                    return 11;

                case 'C':
                case 'c':
                    return 12;

                case 'D':
                case 'd':
                    return 13;

                case 'E':
                case 'e':
                    return 14;

                case 'F':
                case 'f':
                    return 15;

                case '1':
                    return 1;

                case '2':
                    return 2;

                case '3':
                    return 3;

                case '4':
                    return 4;

                case '5':
                    return 5;

                case '6':
                    return 6;

                case '7':
                    return 7;

                case '8':
                    return 8;

                case '9':
                    return 9;

                default:
                    return 0;
            }
        }
    }
}
