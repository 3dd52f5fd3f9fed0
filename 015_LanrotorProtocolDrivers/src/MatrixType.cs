/*
 * Matrix connection shapes: one-to-one, one-to-N and N by N.
 */
namespace Lanrotor.Protocol.Drivers
{
    public enum MatrixType
    {
        OneToOne = 0,
        OneToN = 1,
        NxN = 2
    }
}
