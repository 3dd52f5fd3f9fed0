/*
 * Uses reflection to read every ParameterPropertyAttribute on the property of the object's runtime
 * type whose name equals parameter, and turns the attribute fields into PropertyDataSet entries.
 * The property mask limits which kinds are emitted. Description and format are emitted as text.
 * The maximum, minimum and factor are parsed first as a long and then as an invariant-culture
 * double, and are dropped if neither parse works. If no property has that name, an empty array is
 * returned.
 */
using System.Collections.Generic;
using System.Globalization;
using Lanrotor.Common.Extensions;
using Lanrotor.Protocol.Drivers;

namespace Lanrotor.Protocol.Framework.Extensions
{
    public static class ParameterPropertyExtension
    {
        public static PropertyDataSet[] GetPropertyDataSets(this object e, string parameter, Property property = Property.All)
        {

            // The name comparison below is string.Equals, which is ordinal and case-sensitive, so
            // "gain" does not match a property named "Gain".
            var props = e.GetType().GetProperties();

            var propDataSets = new List<PropertyDataSet>();

            foreach (var foo in props)
            {
                if (foo.Name.Equals(parameter))
                {
                    var attrs = (ParameterPropertyAttribute[]) foo.GetCustomAttributes(typeof(ParameterPropertyAttribute), true);

                    // Each attribute appends its own entries, so when several attributes are
                    // present the same Property flag can appear more than once in the result.
                    foreach (var attr in attrs)
                    {
                        // These start values are always overwritten by the TryParse calls; they
                        // exist only as targets for the out arguments.
                        var valueLong = 0L;
                        var valueDouble = 0d;

                        if (property.HasFlag(Property.Description) && attr.Description.IsVisible())
                        {
                            propDataSets.Add(PropertyDataSet.Create(Property.Description, attr.Description));
                        }
                        // IsWriteable is emitted whether it is true or false, whereas IsCommand is
                        // emitted only when it is true.
                        if (property.HasFlag(Property.IsWriteable))
                        {
                            propDataSets.Add(PropertyDataSet.Create(Property.IsWriteable, attr.IsWriteable));
                        }

                        if (property.HasFlag(Property.IsCommand) && attr.IsCommand)
                        {
                            propDataSets.Add(PropertyDataSet.Create(Property.IsCommand, attr.IsCommand));
                        }

                        if (property.HasFlag(Property.ValueFormat) && attr.Format.IsVisible())
                        {
                            propDataSets.Add((PropertyDataSet.Create(Property.ValueFormat, attr.Format)));
                        }

                        // For example, a MaxValue of "100" parses as long 100 and gives a long
                        // entry. "0.5" fails the long parse and becomes double 0.5. "abc" fails
                        // both parses and adds nothing.
                        if (property.HasFlag(Property.ValueMax) && attr.MaxValue.IsVisible())
                        {
                            if (TryParseLong(attr.MaxValue, out valueLong))
                            {
                                propDataSets.Add(PropertyDataSet.Create(Property.ValueMax, valueLong));
                            }
                            else if (TryParseDouble(attr.MaxValue, out valueDouble))
                            {
                                propDataSets.Add(PropertyDataSet.Create(Property.ValueMax, valueDouble));
                            }
                        }

                        if (property.HasFlag(Property.ValueMin) && attr.MinValue.IsVisible())
                        {
                            if (TryParseLong(attr.MinValue, out valueLong))
                            {
                                propDataSets.Add(PropertyDataSet.Create(Property.ValueMin, valueLong));
                            }
                            else if (TryParseDouble(attr.MinValue, out valueDouble))
                            {
                                propDataSets.Add(PropertyDataSet.Create(Property.ValueMin, valueDouble));
                            }
                        }

                        if (property.HasFlag(Property.ValueFactor) && attr.Factor.IsVisible())
                        {
                            if (TryParseLong(attr.Factor, out valueLong))
                            {
                                propDataSets.Add(PropertyDataSet.Create(Property.ValueFactor, valueLong));
                            }
                            else if (TryParseDouble(attr.Factor, out valueDouble))
                            {
                                propDataSets.Add(PropertyDataSet.Create(Property.ValueFactor, valueDouble));
                            }
                        }
                    }
                }
            }

            return propDataSets.AsArray();
        }

        /// <summary>
        /// long.TryParse without a culture argument uses the current culture and integer style, so
        /// "1.5" or "1e3" fail here and fall through to the double parse.
        /// </summary>
        static bool TryParseLong(string valueAsString, out long value)
        {
            return long.TryParse(valueAsString, out value);
        }

        private static bool TryParseDouble(string valueAsString, out double value)
        {
            // The invariant culture makes "0.5" parse the same way on every machine.
            // NumberStyles.Float accepts a sign, surrounding whitespace, a decimal point and an
            // exponent, so "1e3" gives 1000.
            return double.TryParse(
                valueAsString,
                NumberStyles.Float,
                CultureInfo.InvariantCulture,
                out value);
        }
    }
}
