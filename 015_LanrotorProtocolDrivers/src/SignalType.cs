/*
 * Signal roles; the numbering starts at one, so no member is zero.
 */
namespace Lanrotor.Protocol.Drivers
{
    public enum SignalType
    {
        Source = 1,
        Target = 2,
        Virtual = 3
    }
}
