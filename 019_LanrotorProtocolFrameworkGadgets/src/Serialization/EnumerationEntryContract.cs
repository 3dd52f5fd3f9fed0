using System.Runtime.Serialization;

namespace Lanrotor.Protocol.Framework.Gadgets.Serialization
{
    /// <summary>
    /// Represents the serialization contract of an enumeration entry.
    /// </summary>
    [DataContract]
    public sealed class EnumerationEntryContract
    {
        /// <summary>
        /// Gets the index of the entry.
        /// </summary>
        [DataMember]
        public int Index { get; internal set; }

        /// <summary>
        /// Gets the name of the entry.
        /// </summary>
        [DataMember]
        public string Name { get; internal set; }
    }
}
