/*
 * Mode flag passed to SetAddressList and SetVectorOption; every call in SettingsExtension passes
 * Overwrite.
 */
namespace Lanrotor.Protocol
{
    public enum AppendMode
    {
        Overwrite   = 0,
        Append      = 1,
    }
}
