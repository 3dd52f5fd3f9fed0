/*
 * Lists the connection operation kinds; Absolute has the value zero.
 */
namespace Lanrotor.Protocol.Drivers
{
    public enum ConnectionOperationType
    {
        Absolute = 0,
        Connect = 1,
        Disconnect = 2
    }
}
