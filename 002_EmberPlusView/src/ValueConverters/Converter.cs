/*
 * Translates between Glow parameter types and values and the Variant types and values used by the
 * viewer, in both directions, and maps Variant types to CLR types. The class is static and
 * stateless, so its methods can be called in any order. The mappings are not exact inverses:
 * integer widths collapse to Integer, float widths collapse to Real, and Enum values come back as
 * plain integers. An unlisted Variant type throws in the type mapping but yields null in the value
 * mapping and in GetSystemType.
 */
namespace EmberPlusView.ValueConverters
{
    using System;

    using Ember.Dtd.Glow;

    using Lanrotor.Common.Types;

    internal static class Converter
    {
        /// <summary>
        /// Picks the Variant type that holds a parameter's values; Integer, Enum and any other
        /// unlisted parameter type fall to Int64.
        /// </summary>
        public static VariantType Type(ParameterType type)
        {
            switch (type)
            {
                case ParameterType.Real:
                {
                    return VariantType.Double;
                }
                case ParameterType.String:
                {
                    return VariantType.String;
                }
                case ParameterType.Boolean:
                {
                    return VariantType.Bool;
                }
                case ParameterType.Octets:
                {
                    return VariantType.Octets;
                }
                default:
                {
                    return VariantType.Int64;
                }
            }
        }

        /// <summary>
        /// Collapses width on the way back, so Int32 and Int64 both give Integer, and Single and
        /// Double both give Real; a round trip of Int32 therefore ends as Int64.
        /// </summary>
        public static ParameterType Type(VariantType type)
        {
            switch (type)
            {
                case VariantType.Int32:
                case VariantType.Int64:
                {
                    return ParameterType.Integer;
                }
                case VariantType.Single:
                case VariantType.Double:
                {
                    return ParameterType.Real;
                }
                case VariantType.Bool:
                {
                    return ParameterType.Boolean;
                }
                case VariantType.String:
                {
                    return ParameterType.String;
                }
                case VariantType.Octets:
                {
                    return ParameterType.Octets;
                }
                // Unlisted Variant types are rejected with an exception here, while the value and
                // CLR type mappings return null for the same input.
                default:
                {
                    throw new ArgumentException(string.Format("{0} is not supported.", type));
                }
            }
        }

        /// <summary>
        /// Reads the Glow value through the accessor matching its declared type, so the resulting
        /// Variant carries the matching Variant type.
        /// </summary>
        public static Variant Value(Value value)
        {
            switch (value.Type)
            {
                case ParameterType.Integer:
                {
                    return new Variant(value.AsInteger);
                }
                case ParameterType.Real:
                {
                    return new Variant(value.AsReal);
                }
                case ParameterType.String:
                {
                    return new Variant(value.AsString);
                }
                case ParameterType.Boolean:
                {
                    return new Variant(value.AsBoolean);
                }
                // Enum values are read as their integer, so the Variant holds the number, not an
                // entry name.
                case ParameterType.Enum:
                {
                    return new Variant(value.AsInteger);
                }
                case ParameterType.Octets:
                {
                    return new Variant(value.AsOctets.AsArray);
                }
                // Any other parameter type produces a Variant holding the integer 0.
                default:
                {
                    return new Variant(0);
                }
            }
        }

        /// <summary>
        /// Widens before wrapping, so an Int32 of 7 becomes Integer 7 from AsInt64, and a Single of
        /// 1.5 becomes Real 1.5 from AsDouble.
        /// </summary>
        public static Value Value(Variant value)
        {
            switch (value.Type)
            {
                case VariantType.Int32:
                case VariantType.Int64:
                {
                    return new Value(value.AsInt64());
                }
                case VariantType.Single:
                case VariantType.Double:
                {
                    return new Value(value.AsDouble());
                }
                case VariantType.Bool:
                {
                    return new Value(value.AsBool());
                }
                case VariantType.String:
                {
                    return new Value(value.AsString());
                }
                case VariantType.Octets:
                {
                    // The Variant's bytes are wrapped in the Ber Octets type that the Glow value
                    // expects.
                    return new Value(new Ember.Ber.Octets(value.AsOctets()));
                }
                // Any other Variant type returns null, so callers must check the result before
                // using it.
                default:
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Gives the CLR type matching each Variant type, for example Octets to byte array;
        /// unlisted types return null.
        /// </summary>
        public static Type GetSystemType(VariantType type)
        {
            switch (type)
            {
                case VariantType.Int32:
                {
                    return typeof(Int32);
                }
                case VariantType.Int64:
                {
                    return typeof(Int64);
                }
                case VariantType.Single:
                {
                    return typeof(Single);
                }
                case VariantType.Double:
                {
                    return typeof(Double);
                }
                case VariantType.Bool:
                {
                    return typeof(Boolean);
                }
                case VariantType.String:
                {
                    return typeof(String);
                }
                case VariantType.Octets:
                {
                    return typeof(Byte[]);
                }
                default:
                {
                    return null;
                }
            }
        }
    }
}
