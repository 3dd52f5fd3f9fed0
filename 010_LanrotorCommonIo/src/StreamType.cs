using System.Runtime.Serialization;

namespace Lanrotor.Common.Io
{
    /// <summary>
    /// Member names and values go over the wire. VolatileTcpIp is serialized as "VolatileTcp".
    /// </summary>
    [DataContract]
    public enum StreamType
    {
        // WARNING: used in serialization over network for view models
        [EnumMember]
        Virtual=0,
        [EnumMember]
        Serial=1,
        [EnumMember]
        TcpIp=2,
        [EnumMember]
        Udp=3,
        [EnumMember(Value="VolatileTcp")]
        VolatileTcpIp = 4,
        [EnumMember]
        Multicast = 5
    }
}
