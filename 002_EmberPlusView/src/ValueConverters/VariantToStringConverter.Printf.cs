/*
 * Overloads of swprintf give the converter one name for formatting each value kind; each overload
 * passes its value to Printf.Format, which appends the formatted text to sb.
 */
namespace EmberPlusView.ValueConverters
{
    using System.Text;

    /// <summary>
    /// The printf-style formatting of Glow format strings ("%d dB", "%.2f", "%08X", ...).
    /// </summary>
    internal sealed partial class VariantToStringConverter
    {
        private static void swprintf(StringBuilder sb, string format, int value) => Printf.Format(sb, format, value);

        private static void swprintf(StringBuilder sb, string format, long value) => Printf.Format(sb, format, value);

        /// <summary>
        /// A float is widened to double, so float and double share one Printf.Format path.
        /// </summary>
        private static void swprintf(StringBuilder sb, string format, float value) => Printf.Format(sb, format, (double)value);

        private static void swprintf(StringBuilder sb, string format, double value) => Printf.Format(sb, format, value);

        private static void swprintf(StringBuilder sb, string format, string value) => Printf.Format(sb, format, value);
    }
}
