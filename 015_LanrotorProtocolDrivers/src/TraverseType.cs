/*
 * Visit orders for Traverse.Do: depth-first pre-order or breadth-first.
 */
namespace Lanrotor.Protocol.Drivers
{
    public enum TraverseType
    {
        PreOrder = 0,
        Breadth = 1
    }
}
