namespace EmberPlusView.ValueConverters
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.Text;

    using Ember.Dtd.Glow;

    using EmberPlusView.Extensions;

    using Lanrotor.Common.Extensions;
    using Lanrotor.Common.Math;
    using Lanrotor.Common.Types;

    using VariantType = Lanrotor.Common.Types.VariantType;

    /// <summary>
    /// Delivers a human readable string representation of a variant.
    /// </summary>
    internal sealed partial class VariantToStringConverter : System.Windows.Data.IMultiValueConverter
    {
        /// <summary>
        /// The synchronisation object.
        /// </summary>
        private static readonly object s_sync = new object();

        /// <summary>
        /// Contains the compilation results (identified by the formula being compiled).
        /// </summary>
        private static readonly Dictionary<string, Term> s_compilationResults =
            new Dictionary<string, Term>(StringComparer.InvariantCultureIgnoreCase);

        /// <summary>
        /// Converts a <paramref name="value"/> into its human readable string representation.
        /// </summary>
        /// <param name="value">The value to be converted into a string.</param>
        /// <param name="format">A format string used to format <paramref name="value"/>.</param>
        /// <param name="enumeration">An enumeration used to get the textual representation of <paramref name="value"/>.</param>
        /// <param name="factor">A factor by which to divide the value if <paramref name="value"/> is an integral type.</param>
        /// <param name="streamDescriptor">A stream descriptor which defines how the value is stored as an octet string.</param>
        /// <param name="formula">A formula which is applied to the value before the value is converted to text.</param>
        /// <param name="logger">A logger (may be <c>null</c>).</param>
        /// <returns>A human readable string representation of <paramref name="value"/>.</returns>
        public static string Convert(
            Variant value,
            string format,
            IEnumerable<KeyValuePair<string, long?>> enumeration,
            long? factor,
            StreamDescription streamDescriptor,
            string formula,
            Action<string> logger)
        {
            // A null value gives a null result, which the multi-value converter turns into
            // Binding.DoNothing.
            if (value != null)
            {
                // Decoding and scaling come first so that the enumeration lookup and formatting
                // see the final number.
                value = ApplyFormulaOrStreamDescriptor(value, streamDescriptor, formula, factor, logger);

                // An enumeration takes precedence over the format string; the format is ignored
                // when one is supplied.
                if (enumeration != null)
                {
                    return GetEnumerationString(value, enumeration);
                }

                return format.IsVisible() ? GetFormattedString(value, format) : GetGenericString(value);
            }

            return null;
        }

        /// <summary>
        /// Converts a <paramref name="value"/> into its human readable string representation.
        /// </summary>
        /// <param name="value">The value to be converted into a string.</param>
        /// <param name="format">A format string used to format <paramref name="value"/>.</param>
        /// <param name="factor">A factor by which to divide the value if <paramref name="value"/> is an integral type.</param>
        /// <param name="formula">A formula which is applied to the value before the value is converted to text.</param>
        /// <param name="logger">A logger (may be <c>null</c>).</param>
        /// <returns>A human readable string representation of <paramref name="value"/>.</returns>
        public static string Convert(Variant value, string format, long? factor, string formula, Action<string> logger)
        {
            if (value != null)
            {
                // This overload has no stream description, so octet values pass through undecoded.
                value = ApplyFormulaOrStreamDescriptor(value, null, formula, factor, logger);

                return format.IsVisible() ? GetFormattedString(value, format) : GetGenericString(value);
            }

            return null;
        }

        /// <summary>
        /// Applies the <paramref name="formula"/> or <paramref name="streamDescription"/> to the <paramref name="value"/>.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="streamDescription">The stream description.</param>
        /// <param name="formula">The formula.</param>
        /// <param name="factor">The factor.</param>
        /// <param name="logger">The logger.</param>
        /// <returns>A <see cref="Variant"/>.</returns>
        public static Variant ApplyFormulaOrStreamDescriptor(
            Variant value,
            StreamDescription streamDescription,
            string formula,
            long? factor,
            Action<string> logger)
        {
            // The type is refreshed after decoding, so a value decoded from octets counts as its
            // decoded type below.
            var valueType = value.Type;

            if (streamDescription != null && streamDescription.Format.HasValue && streamDescription != null &&
                streamDescription.Offset.HasValue && valueType == VariantType.Octets)
            {
                // The offset is truncated to int; octets too short for the format at that offset
                // make BitConverter throw.
                value = ValueFromOctets(value.AsOctets(), streamDescription.Format.Value,
                    (int)streamDescription.Offset.Value);
                valueType = value?.Type ?? valueType;
            }

            // A formula, when present on a numeric value, replaces the factor; the two are never
            // both applied.
            if (formula.IsVisible() && value.IsNumeric)
            {
                var term = CompileFormula(formula, logger);

                // A formula that fails to compile leaves the value unchanged, without falling back
                // to the factor.
                if (term != null)
                {
                    var scope = new Dictionary<string, double> { { "$", value.AsDouble() } };

                    if (valueType == VariantType.Double || valueType == VariantType.Single)
                    {
                        value = new Variant(term.Execute(scope));
                    }
                    else
                    {
                        // Results for non-floating types are truncated toward zero by the cast, e.g.
                        // 2.9 becomes 2.
                        value = new Variant((Int64)term.Execute(scope));
                    }
                }
            }
            else if (factor != null && valueType.IsInteger())
            {
                // The integer is divided as a double, e.g. 1234 with factor 100 gives 12.34; a
                // factor of zero yields infinity or NaN rather than an exception.
                value = new Variant((double)value.AsInt64() / factor.Value);
            }

            return value;
        }

        /// <summary>
        /// Gets the enumeration string.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="enumeration">The enumeration.</param>
        /// <returns>A <see cref="string"/>.</returns>
        private static string GetEnumerationString(Variant value, IEnumerable<KeyValuePair<string, long?>> enumeration)
        {
            // Only integral values are looked up; anything else, including a scaled double, is
            // shown as plain text.
            if (value.Type.IsInteger())
            {
                var valueAsLong = value.AsInt64();
                var element = enumeration.Where(tuple => tuple.Value == valueAsLong).FirstOrDefault();

                // A default pair means no entry matched, since a matching entry always has a
                // non-null value; the first matching entry wins on duplicates.
                if (element.Value != null)
                {
                    return element.Key;
                }
            }

            return value.ToString();
        }

        /// <summary>
        /// Formats the value using the requested format.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="format">The format.</param>
        /// <returns>
        /// A <see cref="string"/>.
        /// </returns>
        private static string GetFormattedString(Variant value, string format)
        {
            // Each numeric type is passed to the printf-style formatter with its own width so the
            // format's conversions read the right size.
            var sb = new StringBuilder();

            switch (value.Type)
            {
                case VariantType.Int32:
                    {
                        swprintf(sb, format, value.AsInt32());
                    }

                    break;
                case VariantType.Int64:
                    {
                        swprintf(sb, format, value.AsInt64());
                    }

                    break;
                case VariantType.Single:
                    {
                        swprintf(sb, format, value.AsSingle());
                    }

                    break;
                case VariantType.Double:
                    {
                        swprintf(sb, format, value.AsDouble());
                    }

                    break;
                case VariantType.Bool:
                    {
                        // Booleans are formatted as the integers 1 and 0.
                        swprintf(sb, format, (value.AsBool() == true ? 1L : 0L));
                    }

                    break;
                case VariantType.String:
                    {
                        swprintf(sb, format, value.AsString());
                    }

                    break;
                case VariantType.Octets:
                    {
                        // Octets ignore the format string.
                        sb.Append(value.AsString());
                    }

                    break;
            }

            return sb.ToString();
        }

        /// <summary>
        /// Gets the generic string for the specified variant.
        /// </summary>
        /// <param name="value">The <see cref="Variant" />.</param>
        /// <returns>
        /// A <see cref="string" />.
        /// </returns>
        private static string GetGenericString(Variant value)
        {
            return value.AsString();
        }

        /// <summary>
        /// Compiles the formula.
        /// </summary>
        /// <param name="formula">The formula.</param>
        /// <param name="logger">The logger (may be <c>null</c>).</param>
        /// <returns>A <see cref="Term"/>.</returns>
        private static Term CompileFormula(string formula, Action<string> logger)
        {
            // Compiled terms are cached per formula text, compared case-insensitively, under a
            // single lock shared by all converters.
            Term term = null;

            lock (s_sync)
            {
                if (!s_compilationResults.TryGetValue(formula, out term))
                {
                    try
                    {
                        // Formulas must start with an opening parenthesis; others are logged and
                        // null is returned.
                        if (formula.StartsWith("("))
                        {
                            var compiler = new TermCompiler();

                            term = compiler.Compile(formula);
                            // Only successful compilations are cached, so a failing formula is
                            // recompiled and logged on every call.
                            s_compilationResults.Add(formula, term);
                        }
                        else
                        {
                            logger?.Invoke(string.Format(
                                "Error compiling formula '{0}': Formula not enclosed in parenthesis!", formula));
                        }
                    }
                    catch (TermCompileException e)
                    {
                        logger?.Invoke(string.Format("Error compiling formula '{0}': {1}", formula, e.Message));
                    }
                }
            }

            return term;
        }

        /// <summary>
        /// Gets the value from the octet string.
        /// </summary>
        /// <param name="octets">The octets.</param>
        /// <param name="format">The format.</param>
        /// <param name="offset">The offset.</param>
        /// <returns>A <see cref="Variant"/>.</returns>
        private static Variant ValueFromOctets(byte[] octets, StreamFormat format, int offset)
        {
            // Big-endian formats are decoded by swapping a little-endian read, which is only
            // correct on a little-endian host.
            if (BitConverter.IsLittleEndian == false)
            {
                throw new InvalidOperationException();
            }

#pragma warning disable CSE0003 // Use expression-bodied members
            switch (format)
            {
                case StreamFormat.UnsignedInt8:
                    {
                        return new Variant((long)octets[offset]);
                    }
                case StreamFormat.UnsignedInt16BigEndian:
                    {
                        return new Variant((long)Endian.Swap(BitConverter.ToUInt16(octets, offset)));
                    }
                case StreamFormat.UnsignedInt16LittleEndian:
                    {
                        return new Variant((long)BitConverter.ToUInt16(octets, offset));
                    }
                case StreamFormat.UnsignedInt32BigEndian:
                    {
                        return new Variant(Endian.Swap(BitConverter.ToUInt32(octets, offset)));
                    }
                case StreamFormat.UnsignedInt32LittleEndian:
                    {
                        return new Variant(BitConverter.ToUInt32(octets, offset));
                    }
                case StreamFormat.UnsignedInt64BigEndian:
                    {
                        // Values above long.MaxValue wrap to negative numbers.
                        return new Variant(unchecked((long)Endian.Swap(BitConverter.ToUInt64(octets, offset))));
                    }
                case StreamFormat.UnsignedInt64LittleEndian:
                    {
                        return new Variant(unchecked((long)BitConverter.ToUInt64(octets, offset)));
                    }
                case StreamFormat.SignedInt8:
                    {
                        return new Variant((long)unchecked((sbyte)octets[offset]));
                    }
                case StreamFormat.SignedInt16BigEndian:
                    {
                        return new Variant((long)unchecked((short)Endian.Swap(BitConverter.ToUInt16(octets, offset))));
                    }
                case StreamFormat.SignedInt16LittleEndian:
                    {
                        return new Variant((long)BitConverter.ToInt16(octets, offset));
                    }
                case StreamFormat.SignedInt32BigEndian:
                    {
                        return new Variant((long)unchecked((int)Endian.Swap(BitConverter.ToUInt32(octets, offset))));
                    }
                case StreamFormat.SignedInt32LittleEndian:
                    {
                        return new Variant((long)BitConverter.ToInt32(octets, offset));
                    }
                case StreamFormat.SignedInt64BigEndian:
                    {
                        return new Variant(unchecked((long)Endian.Swap(BitConverter.ToUInt64(octets, offset))));
                    }
                case StreamFormat.SignedInt64LittleEndian:
                    {
                        return new Variant(BitConverter.ToInt64(octets, offset));
                    }
                case StreamFormat.IeeeFloat32BigEndian:
                    {
                        UInt32 u32 = BitConverter.ToUInt32(octets, offset);
                        // The bytes are swapped as an integer and then reinterpreted as a float,
                        // so the bit pattern is kept rather than converted numerically.
                        return new Variant((double)Int32BitsToFloat(unchecked((int)Endian.Swap(u32))));
                    }
                case StreamFormat.IeeeFloat32LittleEndian:
                    {
                        return new Variant((double)BitConverter.ToSingle(octets, offset));
                    }
                case StreamFormat.IeeeFloat64BigEndian:
                    {
                        UInt64 u64 = BitConverter.ToUInt64(octets, offset);
                        return new Variant(BitConverter.Int64BitsToDouble(unchecked((long)Endian.Swap(u64))));
                    }
                case StreamFormat.IeeeFloat64LittleEndian:
                    {
                        return new Variant(BitConverter.ToDouble(octets, offset));
                    }
                default:
                    {
                        // An unknown format gives null, which would make the numeric check in the
                        // caller fail.
                        return null;
                    }
            }
#pragma warning restore CSE0003 // Use expression-bodied members
        }

        /// <summary>
        /// Reinterprets the bits of an integer as a float.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <returns>
        /// A <see cref="float" />.
        /// </returns>
        private static float Int32BitsToFloat(int value)
        {
            return BitConverter.ToSingle(BitConverter.GetBytes(value), 0);
        }

        #region Implementation of IMultiValueConverter

        /// <summary>
        /// Converts the specified <paramref name="values" />.
        /// </summary>
        /// <param name="values">The values.</param>
        /// <param name="targetType">Type of the target.</param>
        /// <param name="parameter">The parameter.</param>
        /// <param name="culture">The culture.</param>
        /// <returns>
        /// A <see cref="string" />.
        /// </returns>
        object System.Windows.Data.IMultiValueConverter.Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            if (values != null)
            {
                string result = null;

                // Four bindings select the overload with no enumeration or stream description; six
                // or more select the full one, and the others yield no update.
                if (values.Length == 4)
                {
                    Variant value = values[0] as Variant;
                    string format = values[1] as string;
                    long? factor = values[2] as long?;
                    string formula = values[3] as string;

                    result = Convert(value, format, factor, formula, null);
                }
                else if (values.Length >= 6)
                {
                    Variant value = values[0] as Variant;
                    string format = values[1] as string;
                    IEnumerable<KeyValuePair<string, long?>> enumeration = values[2] as IEnumerable<KeyValuePair<string, long?>>;
                    long? factor = values[3] as long?;
                    StreamDescription streamDescriptor = values[4] as StreamDescription;
                    string formula = values[5] as string;

                    result = Convert(value, format, enumeration, factor, streamDescriptor, formula, null);
                }

                if (result != null)
                {
                    return result;
                }
            }

            // DoNothing leaves the target's current text in place instead of clearing it.
            return System.Windows.Data.Binding.DoNothing;
        }

        /// <summary>
        /// Converts the back.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="targetTypes">The target types.</param>
        /// <param name="parameter">The parameter.</param>
        /// <param name="culture">The culture.</param>
        /// <exception cref="System.NotSupportedException"></exception>
        object[] System.Windows.Data.IMultiValueConverter.ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            // Display only; conversion back to a variant is not supported.
            throw new System.NotSupportedException();
        }

        #endregion
    }
}
