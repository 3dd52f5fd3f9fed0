using System.Runtime.Serialization;

namespace Lanrotor.Common.Io
{
    [DataContract]
    public sealed class UdpConfiguration
    {
        /// <summary>
        /// Optionally specify the Rx and Tx port binding values to override
        /// with operating system-assigned values.
        /// </summary>
        /// <param name="overrideTxPort">
        /// If null, the operating system will assigns a value.
        /// If this value is assigned a static-value, and the port is already
        /// bound, the application will throw a System.Net.Sockets.SocketException.
        /// </param>
        /// <param name="overrideRxPort">
        /// If null, the operating system will assigns a value.
        /// If this value is assigned a static-value, and the port is already
        /// bound, the application will throw a System.Net.Sockets.SocketException.
        /// </param>
        /// <param name="flags">
        /// Optional set of flags to control socket behavior.
        /// </param>
        /// <param name="broadcastAddress">
        /// Optional IPv4 address value to override the default broadcast address.
        /// The default value is 255.255.255.255.
        /// </param>
        public UdpConfiguration(int? overrideTxPort, int? overrideRxPort, UdpConfigurationFlags flags, string broadcastAddress = null)
        {
            OverrideTxPort = overrideTxPort;
            OverrideRxPort = overrideRxPort;
            Flags = flags;
            BroadcastAddress = broadcastAddress;
        }

        /// <summary>
        /// DataContractSerializer fills these private setters without running the constructor.
        /// </summary>
        [DataMember]
        public int? OverrideRxPort { get; private set; }

        [DataMember]
        public int? OverrideTxPort { get; private set; }

        [DataMember]
        public UdpConfigurationFlags Flags { get; private set; }

        [DataMember]
        public string BroadcastAddress { get; private set; }

        public override string ToString()
        {
            // Flags and BroadcastAddress are left out, so unequal configurations can print alike.
            return $"UdpConfiguration (Tx = {OverrideTxPort}, Rx = {OverrideRxPort})";
        }

        /// <summary> Built-In Equality Comparison. </summary>
        public override bool Equals(object obj)
        {
            // Any object that is not a UdpConfiguration becomes null here and compares unequal.
            return Equals(obj as UdpConfiguration);
        }

        public override int GetHashCode()
        {
            // Only the ports are hashed, so configurations differing just in Flags or
            // BroadcastAddress collide but stay consistent with Equals. A null port hashes to 0.
            return OverrideRxPort.GetHashCode() ^ OverrideTxPort.GetHashCode();
        }
        
        public bool Equals(UdpConfiguration other)
        {
            if (other == null) return false;
            return OverrideTxPort == other.OverrideTxPort && OverrideRxPort == other.OverrideRxPort &&
                Flags == other.Flags && BroadcastAddress == other.BroadcastAddress;
        }

        public static readonly UdpConfiguration Default = new UdpConfiguration(null, null, UdpConfigurationFlags.None,
            broadcastAddress: "255.255.255.255");
    }
}
