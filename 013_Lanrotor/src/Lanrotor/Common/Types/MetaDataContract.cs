using System.Runtime.Serialization;

namespace Lanrotor.Common.Types
{
    /// <summary>
    /// Serialized form of a MetaData entry: the value is kept as text together with its type and
    /// parsed back into that type by ToMetaData.
    /// </summary>
    [DataContract]
    public class MetaDataContract
    {
        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public VariantType ValueType { get; set; }

        [DataMember]
        public string ValueAsString { get; set; }

        public MetaData ToMetaData()
        {
            var text = new Variant(ValueAsString);

            switch (ValueType)
            {
                case VariantType.Int32: return new MetaData(Name, new Variant(text.AsInt32()));
                case VariantType.Int64: return new MetaData(Name, new Variant(text.AsInt64()));
                case VariantType.Single: return new MetaData(Name, new Variant(text.AsSingle()));
                case VariantType.Double: return new MetaData(Name, new Variant(text.AsDouble()));
                case VariantType.Bool: return new MetaData(Name, new Variant(text.AsBool()));
                case VariantType.Octets: return new MetaData(Name, new Variant(text.AsOctets()));
                case VariantType.Void: return new MetaData(Name, Variant.Void);
                default: return new MetaData(Name, text);
            }
        }
    }
}
