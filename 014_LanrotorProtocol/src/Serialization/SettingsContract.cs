/*
 * Holds every part of a driver's settings as data members: the address list and active address,
 * binding interface, display name, protocol table, serial and UDP configuration, stream type, and
 * options. Single-valued options and list options are kept in separate arrays.
 */
using System.Runtime.Serialization;
using Lanrotor.Common.Io;

namespace Lanrotor.Protocol.Serialization
{
    /// <summary>
    /// Serialized form of driver settings; a null member is left unchanged by UpdateFromContract.
    /// </summary>
    [DataContract]
    public sealed class SettingsContract
    {
        [DataMember]
        public string ActiveAddress { get; set; }

        [DataMember]
        public string[] AddressCollection { get; set; }

        [DataMember]
        public string BindingInterface { get; set; }

        [DataMember]
        public string DisplayName { get; set; }

        [DataMember]
        public ProtocolTableContract ProtocolTable { get; set; }

        [DataMember]
        public SerialConfiguration SerialConfiguration { get; set; }

        /// <summary>
        /// Nullable, so a stream type that is absent can be told apart from the enum's default
        /// value.
        /// </summary>
        [DataMember]
        public StreamType? StreamType { get; set; }

        [DataMember]
        public SingleOption[] SingleOptions { get; set; }

        [DataMember]
        public VectorOption[] VectorOptions { get; set; }

        [DataMember]
        public UdpConfiguration UdpConfiguration { get; set; }
    }
}
