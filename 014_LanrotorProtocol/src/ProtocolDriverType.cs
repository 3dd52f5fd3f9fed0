/*
 * Data contract enum distinguishing consumer and provider protocol drivers.
 */
using System.Runtime.Serialization;

namespace Lanrotor.Protocol
{
    [DataContract()]
    public enum ProtocolDriverType
    {
        [EnumMember()]
        Consumer    = 0x0,

        [EnumMember()]
        Provider    = 0x1,
    }
}
