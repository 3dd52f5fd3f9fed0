/*
 * Flattens a protocol table into an array of key and handle pairs. Each key is wrapped in a
 * VariantContract so it can travel as text together with its type.
 */
using System.Linq;
using System.Runtime.Serialization;
using Lanrotor.Common.Validation;

namespace Lanrotor.Protocol.Serialization
{
    /// <summary>
    /// Serialized form of a <see cref="ProtocolTable"/>.
    /// </summary>
    [DataContract]
    public sealed class ProtocolTableContract
    {
        [DataMember]
        public ProtocolTableEntryContract[] Mappings { get; set; }

        public static ProtocolTableContract Create(ProtocolTable table)
        {
            Contract.ArgumentNotNull(table, nameof(table));

            // ToArray runs the Select once, here, so the array holds the mappings as they were
            // when Create was called and later table changes do not show in it.
            return new ProtocolTableContract
            {
                Mappings = table.GetMappings()
                    .Select(entry => new ProtocolTableEntryContract { Key = VariantContract.Create(entry.Key), Handle = entry.Handle })
                    .ToArray()
            };
        }
    }
}
