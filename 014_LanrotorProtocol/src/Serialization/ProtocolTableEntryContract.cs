using System;
using System.Runtime.Serialization;

namespace Lanrotor.Protocol.Serialization
{
    /// <summary>
    /// One mapping of a <see cref="ProtocolTable"/>: a key and the handle of the driver it names.
    /// </summary>
    [DataContract]
    public sealed class ProtocolTableEntryContract
    {
        [DataMember]
        public VariantContract Key { get; set; }

        [DataMember]
        public Guid Handle { get; set; }
    }
}
