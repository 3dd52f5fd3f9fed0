using System;
using System.Collections.Generic;
using System.Text;

namespace Lanrotor.Common.Extensions
{
    public static class StringExtension
    {
        /// <summary>
        /// Tests the string is whether null or empty.
        /// </summary>
        /// <param name="s">Any string</param>
        /// <returns>True if null or empty.</returns>
        public static bool IsNullOrEmpty(this string s)
            => string.IsNullOrEmpty(s);

        /// <summary>
        /// Tests the string is whether visible.
        /// </summary>
        /// <param name="s">Any string</param>
        /// <returns>True if not null or empty</returns>
        public static bool IsVisible(this string s)
            => !string.IsNullOrEmpty(s);

        /// <summary>
        /// Trims the string into a certain maximum length.
        /// </summary>
        /// <param name="s">Any string</param>
        /// <param name="maxLength">The maximum length</param>
        /// <param name="extension">The last characters replacement</param>
        /// <returns>Trimmed string</returns>
        public static string TrimLength(this string s, int maxLength, string extension = "...")
        {
            // A null string throws here.
            if (s.Length <= maxLength)
                return s;

            // maxLength must be at least extension.Length or Substring throws. For example,
            // "abcdefghij" with maxLength 8 gives "abcde...".
            return (s.Substring(0, maxLength - extension.Length) + extension);
        }

        /// <summary>
        ///     Split the string fast.
        /// </summary>
        /// <param name="s">Any string</param>
        /// <param name="separator">The separator</param>
        /// <param name="offset">The offset</param>
        public static IEnumerable<string> SplitFast(this string s, char separator, int offset = 0)
        {
            var index = offset;
            var length = s.Length;
            var results = new List<string>();

            // Leading separators are skipped, so no empty first entry is produced.
            while (index < length && s[index] == separator)
                index++;

            var chunkStart = index;
            while (index < length)
            {
                if (s[index] == separator)
                {
                    // Runs of separators collapse into one, e.g. ",a,,b," gives ["a","b"].
                    results.Add(s.Substring(chunkStart, index++ - chunkStart));
                    while (index < length && s[index] == separator)
                        index++;

                    chunkStart = index;
                }
                else
                {
                    index++;
                }
            }

            // Adds the last piece only when it is not empty, so a trailing separator adds nothing.
            if (index == length && chunkStart < index)
                results.Add(s.Substring(chunkStart, index - chunkStart));

            return results;
        }

        /// <summary>
        ///     Overriding contains method for the string operation.
        /// </summary>
        /// <param name="s">Any string</param>
        /// <param name="other">The string to compare to this instance</param>
        /// <param name="offset">The index</param>
        /// <param name="length">The count</param>
        /// <param name="ignoreCase">Toggle case sensitive</param>
        public static bool Contains(this string s, string other, int offset, int length, bool ignoreCase)
        {
            var comparison = IgnoreCaseToStringComparison(ignoreCase);
            // Searches only the window from offset for length characters. The window must lie
            // inside s.
            return (s.IndexOf(other, offset, length, comparison) > -1);
        }

        /// <summary>
        ///     Overriding equals method for the string operation.
        /// </summary>
        /// <param name="s">Any string</param>
        /// <param name="other">The string to compare to this instance</param>
        /// <param name="ignoreCase">Toggle case sensitive</param>
        public static bool Equals(this string s, string other, bool ignoreCase)
        {
            // This also returns true when both are null.
            if (ReferenceEquals(s, other))
                return true;

            if (s == null || other == null)
                return false;

            return ignoreCase ? string.Compare(s, other, StringComparison.OrdinalIgnoreCase) == 0 : string.Compare(s, other, StringComparison.Ordinal) == 0;
        }

        /// <summary>
        ///     Overriding get hashcode method for the string operation.
        /// </summary>
        /// <param name="s">Any string</param>
        /// <param name="ignoreCase">Toggle case sensitive</param>
        public static int GetHashCode(this string s, bool ignoreCase)
        {
            // Without ignoreCase the default string hash is used, which matches the ordinal Equals
            // above.
            if (ignoreCase == false)
                return s.GetHashCode();

            return StringComparer.OrdinalIgnoreCase.GetHashCode(s);
        }

        /// <summary>
        ///     Encode the string into bytes.
        /// </summary>
        /// <param name="s">Any string</param>
        /// <param name="encoding">The encoding</param>
        public static byte[] GetBytes(this string s, Encoding encoding = null)
        {
            if (s == null)
                return new byte[] { };

            // With ASCII as the default, characters above 127 are replaced by '?'.
            if (encoding == null)
                encoding = Encoding.ASCII;

            return encoding.GetBytes(s);
        }

        /// <summary>
        ///     Formats the string with the given arguments, as string.Format does.
        /// </summary>
        public static string AsFormat(this string format, params object[] args)
        {
            return string.Format(format, args);
        }

        private static StringComparison IgnoreCaseToStringComparison(bool ignoreCase)
            => ignoreCase == false ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase;
    }
}
