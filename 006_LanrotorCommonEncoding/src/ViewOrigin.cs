/*
 * Chooses how View treats its offset: absolute or relative.
 */
namespace Lanrotor.Common.Encoding
{
    public enum ViewOrigin
    {
        Absolute,
        Relative,
    }
}
