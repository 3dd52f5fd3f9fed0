/*
 * Data contract enum of option value kinds, numbered 0 to 5, each exposed as an EnumMember.
 */
using System.Runtime.Serialization;


namespace Lanrotor.Protocol
{
    [DataContract()]
    public enum OptionType
    {
        [EnumMember()]
        String = 0x0,

        [EnumMember()]
        Long = 0x1,

        [EnumMember()]
        Real = 0x2,

        [EnumMember()]
        Bool = 0x3,

        [EnumMember()]
        Enum = 0x4,

        [EnumMember()]
        Stream = 0x5
    }
}
