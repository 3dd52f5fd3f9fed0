/*
 * Holds one list option as its name and each of its values as text.
 */
using System.Runtime.Serialization;

namespace Lanrotor.Protocol.Serialization
{
    [DataContract]
    public sealed class VectorOption
    {
        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public string[] ValuesAsStrings { get; set; }
    }
}
