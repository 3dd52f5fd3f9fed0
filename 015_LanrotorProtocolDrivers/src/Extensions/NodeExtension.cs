/*
 * Walks the Parent chain to measure an entity's depth and to find the topmost node, and forwards
 * tree traversal to Traverse.Do. The helpers for parameters, matrix nodes and functions start from
 * the entity's parent node and reuse the node versions.
 */
namespace Lanrotor.Protocol.Drivers.Extensions
{
    using Lanrotor.Common;
    using Lanrotor.Protocol.Drivers;


    public static class NodeExtension
    {
        #region Methods

        /// <summary>
        /// Counts the entity and every ancestor: null gives 0, a root gives 1, a child of the root
        /// gives 2.
        /// </summary>
        public static int GetTreeDepth(this INode entity)
        {
            int level = 0;
            while(entity != null)
            {
                // Go up.
                entity = entity.Parent;
                level++;
            }
            return level;
        }

        public static int GetTreeDepth(this IParameter entity)
        {
            // Adds one for the entity itself; an unparented parameter gets 1, because a null
            // parent counts as 0.
            return 1 + GetTreeDepth(entity.Parent);
        }

        public static int GetTreeDepth(this IMatrixNode entity)
        {
            return 1 + GetTreeDepth(entity.Parent);
        }

        public static int GetTreeDepth(this IFunction entity)
        {
            return 1 + GetTreeDepth(entity.Parent);
        }

        public static INode GetTreeRoot(this INode entity)
        {
            // Climbs until a node has no parent; a node with no parent is returned as itself.
            for(INode parent = entity.Parent; parent != null; parent = parent.Parent)
            {
                entity = parent;
            }
            return entity;
        }

        public static INode GetTreeRoot(this IParameter entity)
        {
            // If entity isn't parented, it will cause a NRE.
            return GetTreeRoot(entity.Parent);
        }

        public static INode GetTreeRoot(this IMatrixNode entity)
        {
            // If entity isn't parented, it will cause a NRE.
            return GetTreeRoot(entity.Parent);
        }

        public static INode GetTreeRoot(this IFunction entity)
        {
            // If entity isn't parented, it will cause a NRE.
            return GetTreeRoot(entity.Parent);
        }

        /// <summary>
        /// TState must derive from TraverseContext; type chooses pre-order or breadth-first order.
        /// </summary>
        public static TResult Traverse<TState, TResult>(this IEntity root, IEntityVisitor<TState, TResult> visitor, TraverseType type, TState state) where TState : TraverseContext
        {
            return Lanrotor.Protocol.Drivers.Traverse.Do(root, visitor, type, state);
        }
        #endregion
    }
}
