/*
 * Entry point that runs an entity visitor over a tree. It traverses breadth-first for
 * TraverseType.Breadth and pre-order for every other value.
 */
namespace Lanrotor.Protocol.Drivers
{
    using Lanrotor.Protocol.Drivers.Traverser;

    public static class Traverse
    {
        public static TResult Do<TState, TResult>(IEntity root, IEntityVisitor<TState, TResult> visitor, TraverseType type, TState state)
            where TState : TraverseContext
        {
            if (type == TraverseType.Breadth)
            {
                return Breadth<TState, TResult>.Start(root, visitor, state);
            }
            return PreOrder<TState, TResult>.Start(root, visitor, state);
        }
    }
}
