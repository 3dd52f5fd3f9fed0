/*
 * Holds one VariantUnion case in a readonly field and builds it from CLR values, from implicit
 * conversions, or from text parsed for a target type. The As* readers convert on demand and fall
 * back on each other: AsInt16 and AsInt32 on AsInt64, and AsSingle and AsBool on AsDouble.
 * Equality, hashing and ordering look at the case tag first, then hand same-case payloads to
 * VariantHelpers. The tag numbers follow VariantType.
 */
using System;
using System.Globalization;
using System.Runtime.Serialization;
using Codec.Variants;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;

namespace Lanrotor.Common.Types
{
    /// <summary>
    /// These numbers equal the VariantUnion tags: Type casts the tag straight to this enum and
    /// CompareTo subtracts tags, so renumbering changes both.
    /// </summary>
    [Serializable]
    [DataContract]
    [CompilationMapping(SourceConstructFlags.ObjectType)]
    public enum VariantType
    {
        [EnumMember]
        Int32 = 0,
        [EnumMember]
        Int64 = 1,
        [EnumMember]
        Single = 2,
        [EnumMember]
        Double = 3,
        [EnumMember]
        Bool = 4,
        [EnumMember]
        String = 5,
        [EnumMember]
        Octets = 6,
        [EnumMember]
        Void = 7
    }

    /// <summary>
    /// The values jump from 1 to 3, so no member has the value 2.
    /// </summary>
    [Serializable]
    [CompilationMapping(SourceConstructFlags.ObjectType)]
    public enum VariantComparisonType
    {
        Exact                     = 0,
        ExactWithIgnoreCase       = 1,
        AsString                  = 3,
        AsStringWithIgnoreCase    = 4
    }

    /// <summary>
    /// A typed value of one VariantType. The As* accessors convert across types: numbers cast
    /// (truncating toward zero), text parses with the invariant culture (text that does not parse
    /// gives 0 or false), octets read as hex text and sum to an integer, and every value has a text
    /// form. Equality, hashing and ordering are by type and value.
    /// </summary>
    [Serializable]
    public sealed class Variant : IEquatable<Variant>, IComparable<Variant>, IComparable
    {
        /// <summary>
        /// Set once in a constructor; every member dispatches on its case.
        /// </summary>
        internal readonly VariantUnion _value;

        /// <summary>
        /// The value without payload.
        /// </summary>
        public static readonly Variant Void = new Variant(new VariantUnion.Void());

        /// <summary>
        /// Wraps an existing union case. The public constructors and Parse all pass through here.
        /// </summary>
        internal Variant(VariantUnion value)
        {
            _value = value;
        }

        public Variant(int value) : this(new VariantUnion.Int32(value))
        {
        }

        public Variant(long value) : this(new VariantUnion.Int64(value))
        {
        }

        public Variant(float value) : this(new VariantUnion.Single(value))
        {
        }

        public Variant(double value) : this(new VariantUnion.Double(value))
        {
        }

        public Variant(bool value) : this(new VariantUnion.Bool(value))
        {
        }

        public Variant(string value) : this(new VariantUnion.String(value))
        {
        }

        public Variant(byte[] value) : this(new VariantUnion.Octets(value))
        {
        }

        /// <summary>
        /// Parses text into the VariantType of the CLR type (int, long, float, double, bool, string
        /// or byte[] as hex text).
        /// </summary>
        public Variant(System.Type type, string text) : this(Parse(type, text))
        {
        }

        /// <summary>
        /// Correct only while the union tags match VariantType's values.
        /// </summary>
        public VariantType Type => (VariantType)_value.Tag;

        /// <summary>
        /// True for Int32, Int64, Single and Double.
        /// </summary>
        public bool IsNumeric => Type.IsInteger() || Type.IsReal();

        /// <summary>
        /// Flags give "True" or "False". Octets give uppercase hex with no separators, so [10, 255]
        /// becomes "0AFF". Void and any other case give an empty string.
        /// </summary>
        public string AsString()
        {
            switch (_value)
            {
                case VariantUnion.Int32 v: return v.item.ToString(CultureInfo.InvariantCulture);
                case VariantUnion.Int64 v: return v.item.ToString(CultureInfo.InvariantCulture);
                case VariantUnion.Single v: return v.item.ToString(CultureInfo.InvariantCulture);
                case VariantUnion.Double v: return v.item.ToString(CultureInfo.InvariantCulture);
                case VariantUnion.Bool v: return v.item.ToString();
                case VariantUnion.String v: return v.item;
                case VariantUnion.Octets v: return Convert.ToHexString(v.item);
                default: return string.Empty;
            }
        }

        /// <summary>
        /// Text is parsed straight into short, so "70000" fails and gives 0. Other cases narrow the
        /// AsInt64 result, so an Int32 of 70000 keeps its low 16 bits, 4464, in unchecked
        /// arithmetic.
        /// </summary>
        public short AsInt16()
        {
            if (_value is VariantUnion.String s)
            {
                short.TryParse(s.item, NumberStyles.Integer, CultureInfo.InvariantCulture, out var result);
                return result;
            }

            return (short)AsInt64();
        }

        /// <summary>
        /// Octets are summed rather than read as one number: [10, 255] gives 265. Int64, Single,
        /// Double and Bool go through AsInt64 and are narrowed to int.
        /// </summary>
        public int AsInt32()
        {
            switch (_value)
            {
                case VariantUnion.Int32 v: return v.item;
                case VariantUnion.String v:
                    int.TryParse(v.item, NumberStyles.Integer, CultureInfo.InvariantCulture, out var result);
                    return result;
                case VariantUnion.Octets v: return ArrayModule.Fold(new VariantHelpers.IntByteAdder(), 0, v.item);
                default: return (int)AsInt64();
            }
        }

        /// <summary>
        /// Floats truncate toward zero: 2.9 gives 2 and -2.9 gives -2. Octets come back through
        /// AsInt32 as a byte sum. Void throws.
        /// </summary>
        public long AsInt64()
        {
            switch (_value)
            {
                case VariantUnion.Int32 v: return v.item;
                case VariantUnion.Int64 v: return v.item;
                case VariantUnion.Single v: return (long)v.item;
                case VariantUnion.Double v: return (long)v.item;
                case VariantUnion.Bool v: return v.item ? 1 : 0;
                case VariantUnion.String v:
                    long.TryParse(v.item, NumberStyles.Integer, CultureInfo.InvariantCulture, out var result);
                    return result;
                case VariantUnion.Octets: return AsInt32();
                default: throw InvalidCast("Int64");
            }
        }

        /// <summary>
        /// AllowThousands lets "1,234.5" parse to 1234.5. Every other case goes through AsDouble,
        /// so Octets and Void throw.
        /// </summary>
        public float AsSingle()
        {
            switch (_value)
            {
                case VariantUnion.Single v: return v.item;
                case VariantUnion.String v:
                    float.TryParse(v.item, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out var result);
                    return result;
                default: return (float)AsDouble();
            }
        }

        /// <summary>
        /// Octets and Void reach the default branch and throw.
        /// </summary>
        public double AsDouble()
        {
            switch (_value)
            {
                case VariantUnion.Int32 v: return v.item;
                case VariantUnion.Int64 v: return v.item;
                case VariantUnion.Single v: return v.item;
                case VariantUnion.Double v: return v.item;
                case VariantUnion.Bool v: return v.item ? 1.0 : 0.0;
                case VariantUnion.String v:
                    double.TryParse(v.item, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out var result);
                    return result;
                default: throw InvalidCast("Double");
            }
        }

        /// <summary>
        /// Numbers are true when non-zero, octets when any byte is non-zero, and text when it reads
        /// "true" (any case) or a non-zero number.
        /// </summary>
        public bool AsBool()
        {
            switch (_value)
            {
                case VariantUnion.Bool v: return v.item;
                // bool.TryParse is tried first, so "false" gives false directly. Only text that is
                // not a flag goes on to AsDouble.
                case VariantUnion.String v: return bool.TryParse(v.item, out var result) ? result : AsDouble() != 0.0;
                case VariantUnion.Octets v: return ArrayModule.Exists(new VariantHelpers.NonZeroTest(), v.item);
                // Void is excluded here because the default branch would otherwise send it to
                // AsDouble.
                case VariantUnion.Void: throw InvalidCast("Bool");
                default: return AsDouble() != 0.0;
            }
        }

        /// <summary>
        /// Text is read as hex digits, two per byte; a flag gives one byte, 1 or 0.
        /// </summary>
        public byte[] AsOctets()
        {
            switch (_value)
            {
                // Returns the stored array itself, so changes to it show up in this variant.
                case VariantUnion.Octets v: return v.item;
                // "0aFF" gives [10, 255]. A trailing odd character is ignored and non-hex
                // characters read as 0.
                case VariantUnion.String v: return SeqModule.ToArray(new VariantHelpers.HexOctetSequence(v.item, 0, null, 0, 0));
                case VariantUnion.Bool v: return SeqModule.ToArray(new VariantHelpers.BoolOctetSequence(v.item, 0, 0));
                // Numbers and Void cannot be read as octets.
                default: throw InvalidCast("Octets");
            }
        }

        public bool Equals(Variant other)
        {
            // Tags are compared first, so Int32 1 and Int64 1 are unequal, and VariantsEqual only
            // ever sees matching cases. Two NaN payloads count as equal.
            return other != null && _value.Tag == other._value.Tag && VariantHelpers.VariantsEqual(_value, other._value, null);
        }

        public override bool Equals(object obj)
        {
            // A non-Variant obj becomes null here, which gives false.
            return Equals(obj as Variant);
        }

        public override int GetHashCode()
        {
            // The hash mixes in the case tag, which matches Equals treating different cases as
            // unequal.
            return VariantHelpers.GetVariantHashCode(LanguagePrimitives.GenericEqualityComparer, _value, null);
        }

        /// <summary>
        /// Values of different types order by the numeric value of their type; null sorts first.
        /// </summary>
        public int CompareTo(Variant other)
        {
            if (other == null)
            {
                return 1;
            }

            // Example: Int32 5 against Double 1.0 gives 0 - 3 = -3, so the Int32 sorts first
            // whatever the values.
            return _value.Tag == other._value.Tag
                ? VariantHelpers.CompareVariants(_value, other._value, null)
                : _value.Tag - other._value.Tag;
        }

        int IComparable.CompareTo(object obj)
        {
            // A non-Variant obj makes the cast throw InvalidCastException; null gives 1.
            return CompareTo((Variant)obj);
        }

        public override string ToString()
        {
            return AsString();
        }

        /// <summary>
        /// These conversions let plain values be passed where a Variant is expected. A null string
        /// or array becomes a String or Octets case holding null.
        /// </summary>
        public static implicit operator Variant(int value) => new Variant(value);

        public static implicit operator Variant(long value) => new Variant(value);

        public static implicit operator Variant(float value) => new Variant(value);

        public static implicit operator Variant(double value) => new Variant(value);

        public static implicit operator Variant(bool value) => new Variant(value);

        public static implicit operator Variant(string value) => new Variant(value);

        public static implicit operator Variant(byte[] value) => new Variant(value);

        /// <summary>
        /// The message names this variant's type and the requested target, for example "A Void
        /// variant cannot be read as Double."
        /// </summary>
        private InvalidCastException InvalidCast(string target)
        {
            return new InvalidCastException($"A {Type} variant cannot be read as {target}.");
        }

        private static VariantUnion Parse(System.Type type, string text)
        {
            // The text is wrapped as a String variant so the As* readers do the conversion.
            // Unparseable text therefore gives 0 or false instead of throwing, while "42" with
            // typeof(int) gives Int32 42.
            var value = new Variant(text);

            if (type == typeof(int)) return new VariantUnion.Int32(value.AsInt32());
            if (type == typeof(long)) return new VariantUnion.Int64(value.AsInt64());
            if (type == typeof(float)) return new VariantUnion.Single(value.AsSingle());
            if (type == typeof(double)) return new VariantUnion.Double(value.AsDouble());
            if (type == typeof(bool)) return new VariantUnion.Bool(value.AsBool());
            // Reuses the String case already built from the text.
            if (type == typeof(string)) return value._value;
            if (type == typeof(byte[])) return new VariantUnion.Octets(value.AsOctets());

            // Only exact type matches are accepted, so other types such as short throw
            // ArgumentException.
            throw new ArgumentException($"No variant type matches {type}.", nameof(type));
        }
    }
}
