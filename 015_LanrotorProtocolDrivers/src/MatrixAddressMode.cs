/*
 * Matrix addressing modes: Linear is zero and NonLinear is one.
 */
namespace Lanrotor.Protocol.Drivers
{
    public enum MatrixAddressMode
    {
        Linear = 0,
        NonLinear = 1
    }
}
