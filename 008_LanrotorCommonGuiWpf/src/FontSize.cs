using System;
using System.Windows;

using Lanrotor.Common.Validation;

namespace Lanrotor.Common.Gui.Wpf
{
    /// <summary>
    /// Represents a font size provding WPF integration.
    /// </summary>
    /// <remarks>
    /// This type exposes support for WPF consumers.  It implements an implicit conversion operator to
    /// <see cref="System.Double"/> so that the parsed size in dips can be used wherever WPF expects a font size.
    /// </remarks>
    public struct FontSize
    {
        /// <summary>
        /// Holds the size in device independent pixels, already converted from whatever unit was
        /// parsed.
        /// </summary>
        private readonly double _value;

        /// <summary>
        /// Initializes a new instance of the <see cref="FontSize" /> struct.
        /// </summary>
        /// <param name="value">The font size in dips.</param>
        public FontSize(double value) : this()
        {
            _value = value;
        }

        /// <summary>
        /// Returns the enclosed value.
        /// </summary>
        public double Value { get { return _value; } }

        /// <summary>
        /// Supporting implicit conversions to <see cref="System.Double"/>.
        /// </summary>
        /// <param name="size">The font size.</param>
        /// <returns>The font size in device independent pixels.</returns>
        public static implicit operator double(FontSize size)
        {
            return size._value;
        }

        /// <summary>
        /// Parses a string in one of MSDN's defined formats of <em>{pt|px|mm|...}</em>.  See remarks
        /// for additional details.
        /// </summary>
        /// <param name="qualifiedFontSize">A string in one of the MSDN defined formats.</param>
        /// <returns>A <see cref="FontSize"/> type enclosing the parsed dips size.</returns>
        /// <remarks>For additional details on the <see paramref="qualfiedFontSize"/> format see the MSDN reference
        /// for <see cref="FontSizeConverter.ConvertFrom"/>.  Note that this method will throw if the given string is
        /// not a defined format.</remarks>
        public static FontSize Parse(string qualifiedFontSize)
        {
            // A null string is rejected here; an unknown unit or malformed number still throws
            // from the converter.
            Contract.ArgumentNotNull(qualifiedFontSize, "qualifiedFontSize");
            FontSizeConverter converter = new FontSizeConverter();
            // The invariant string path means "8.5pt" parses the same under cultures that use a
            // comma decimal separator. For example, "8pt" gives 8 * 96 / 72 = 10.67 dips.
            return new FontSize((double)converter.ConvertFromInvariantString(qualifiedFontSize));
        }

        /// <summary>
        /// Constructs a new <see cref="FontSize"/> from the given font-size in dips and string qualfier.
        /// </summary>
        /// <param name="fontSizeInDips">The font-size in device-independant pixels or dips.</param>
        /// <param name="qualifier">A valid qualifier.</param>
        /// <returns>Returns the a new fontsize.</returns>
        /// <remarks>Refer to the MSDN remark's section for <see cref="FontSizeConverter.ConvertFrom"/> for
        /// details on the available qualfiers.</remarks>
        public static FontSize Parse(double fontSizeInDips, string qualifier)
        {
            Contract.ArgumentNotNull(qualifier, "qualifier");
            // The size is rounded to a whole number before the qualifier is appended, so 10.6 with
            // "pt" becomes "11pt", not "10.6pt".
            return Parse(((int)Math.Round(fontSizeInDips)).ToString() + qualifier);
        }
    }
}
