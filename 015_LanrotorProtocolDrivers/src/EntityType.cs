/*
 * Tags the four entity kinds, which EntityExtension.GetEntityType returns.
 */
namespace Lanrotor.Protocol.Drivers
{
    public enum EntityType
    {
        Node = 0,
        MatrixNode = 1,
        Parameter = 2,
        Function = 3
    }
}
