using System;
using System.Runtime.Serialization;

namespace Lanrotor.Common.Io
{
    /// <summary>
    /// Flag values are serialized and can be combined, so new flags need distinct bits.
    /// </summary>
    [DataContract]
    [Flags]
    public enum UdpConfigurationFlags
    {
        // WARNING: used in serialization over network for view models
        [EnumMember]
        None = 0,
        [EnumMember]
        UseBroadcastOnWrite = 0x1,
        [EnumMember]
        UseOverrideTxPortInProxyNodes = 0x2,
    }
}
