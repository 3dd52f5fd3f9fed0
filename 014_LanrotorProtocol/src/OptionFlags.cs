/*
 * Combinable bit flags for options. Each member is a distinct power of two, and SettingsExtension
 * tests ReadOnly, ServerLocal and IsEncrypted with bitwise AND.
 */
using System;
using System.Runtime.Serialization;


namespace Lanrotor.Protocol
{
    [DataContract()]
    [Flags()]
    public enum OptionFlags
    {
        [EnumMember()]
        None            = 0x0,

        [EnumMember()]
        List            = 0x1,

        [EnumMember()]
        ReadOnly        = 0x2,

        [EnumMember()]
        Hidden          = 0x4,

        [EnumMember()]
        ServerLocal     = 0x8,

        [EnumMember()]
        IsPassword      = 0x10,

        [EnumMember()]
        IsEncrypted      = 0x20,
    }
}
