/*
 * Create stores a variant's type tag next to its string form. ToVariant wraps that text in a
 * string variant and converts it with the As method that matches the stored tag.
 */
using System.Runtime.Serialization;
using Lanrotor.Common.Types;

namespace Lanrotor.Protocol.Serialization
{
    /// <summary>
    /// Serialized form of a <see cref="Variant"/>: its text and its type, parsed back by ToVariant.
    /// </summary>
    [DataContract]
    public sealed class VariantContract
    {
        [DataMember]
        public VariantType ValueType { get; set; }

        [DataMember]
        public string ValueAsString { get; set; }

        public static VariantContract Create(Variant value)
        {
            return new VariantContract { ValueType = value.Type, ValueAsString = value.AsString() };
        }

        public Variant ToVariant()
        {
            // Null text becomes an empty string, so every conversion below works on a string
            // variant.
            var text = new Variant(ValueAsString ?? string.Empty);

            switch (ValueType)
            {
                // Each typed case parses the text with the matching conversion. For example, Int32
                // with the text "42" gives a variant holding 42.
                case VariantType.Int32: return new Variant(text.AsInt32());
                case VariantType.Int64: return new Variant(text.AsInt64());
                case VariantType.Single: return new Variant(text.AsSingle());
                case VariantType.Double: return new Variant(text.AsDouble());
                case VariantType.Bool: return new Variant(text.AsBool());
                case VariantType.Octets: return new Variant(text.AsOctets());
                // Void ignores the text entirely.
                case VariantType.Void: return Variant.Void;
                // Any other tag returns the text variant itself, so its Type is whatever the
                // string constructor gives and not necessarily ValueType.
                default: return text;
            }
        }
    }
}
