/*
 * Describes a layer by index and name, with optional limits on target and source counts. A null
 * count means no limit was given. The DataContract attributes let all four properties be
 * serialized, even though their setters are private.
 */
using System.Runtime.Serialization;

namespace Lanrotor.Protocol
{
    [DataContract]
    public sealed class LayerDescription
    {
        public LayerDescription(int index, string name, int? maxTargetCount = null, int? maxSourceCount = null)
        {
            Index = index;
            Name = name;
            MaxTargetCount = maxTargetCount;
            MaxSourceCount = maxSourceCount;
        }

        [DataMember]
        public int? MaxTargetCount { get; private set; }
        [DataMember]
        public int? MaxSourceCount { get; private set; }
        [DataMember]
        public int Index { get; private set; }
        [DataMember]
        public string Name { get; private set; }
    }
}
