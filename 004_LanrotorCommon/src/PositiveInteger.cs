/*
 * Parses runs of unsigned decimal digits from a region of a string into a long, with no culture
 * handling and no sign support. Characters are folded left to right as result * 10 + digit. With
 * SkipNonDigits set, non-digit characters are ignored; otherwise every character is treated as a
 * digit. The third overload also stops at a given terminator character and reports where it
 * stopped.
 */
namespace Lanrotor.Common
{
    using System;
    using System.Diagnostics;
    using System.Runtime.CompilerServices;
    using Lanrotor.Common.Validation;

    public struct PositiveInteger
    {
        [Flags]
        public enum Flags
        {
            None = 0,
            SkipNonDigits = 1,
        }

        [Conditional("DEBUG")]
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static void AssertArguments(string value, int offset, int count)
        {
            Contract.Argument(value != null, nameof(value));
            Contract.Argument(offset > -1, nameof(offset));
            Contract.Argument(offset + count <= value.Length, nameof(count));
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static long Parse(string value, Flags flags = Flags.None)
        {
            return Parse(value, 0, value.Length, flags);
        }

        public static long Parse(string value, int offset, int count, Flags flags)
        {
            // If "skip non digits" flag is set...
            int end = offset + count;

            bool skipNonDigit = (flags & Flags.SkipNonDigits) != 0;

            long result = 0;

            if (skipNonDigit)
            {
                for (int i = offset; i < end; i++)
                {
                    char c = value[i];

                    // For "1-2" with SkipNonDigits, the '-' is dropped and the result is 12.
                    if (char.IsDigit(c))
                    {
                        result *= 10;
                        result += c - '0';
                    }
                }
            }
            else
            {
                // Without SkipNonDigits, c - '0' is added for every character, so the input must
                // already be all digits. For "407" the result goes 4, then 40, then 407.
                for (int i = offset; i < end; i++)
                {
                    result *= 10;
                    result += value[i] - '0';
                }
            }

            return result;
        }

        public static long Parse(string value, int offset, int count, char cancellationToken, Flags flags, out int index)
        {
            int i = offset;
            int end = offset + count;            

            bool skipNonDigit = (flags & Flags.SkipNonDigits) != 0;

            long result = 0;

            if (skipNonDigit)
            {
                for (; i < end; i++)
                {
                    char c = value[i];

                    if (char.IsDigit(c))
                    {
                        result *= 10;
                        result += c - '0';
                    }
                    else if (c == cancellationToken)
                    {
                        // In skip mode the terminator is checked only for non-digits, so a
                        // terminator that is itself a digit is consumed as a digit.
                        break;
                    }
                }
            }
            else
            {
                for (; i < end; i++)
                {
                    var c = value[i];
                    if (c == cancellationToken)
                    {
                        break;
                    }

                    result *= 10;
                    result += c - '0';
                }
            }

            // index is the position of the terminator, or offset + count when none was found. For
            // example, "12,5" with ',' gives 12 and index 2.
            index = i;
            return result;
        }
    }
}
