/*
 * Holds one single-valued option as its name and its value as text.
 */
using System.Runtime.Serialization;

namespace Lanrotor.Protocol.Serialization
{
    [DataContract]
    public sealed class SingleOption
    {
        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public string ValueAsString { get; set; }
    }
}
