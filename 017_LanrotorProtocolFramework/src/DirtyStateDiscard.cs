/*
 * Clears the IsDirty flag on entities under a root by walking the tree in pre-order with a visitor
 * whose four handlers all run DiscardState.
 */
namespace Lanrotor.Protocol.Framework
{
    using System.Diagnostics.CodeAnalysis;
    using Common;
    using Drivers;

    public struct DirtyStateDiscard
    {
        /// <summary>
        /// Built once and shared by every Invoke call; the handler ignores the context and returns
        /// Unit.Ignore.
        /// </summary>
        [SuppressMessage("Microsoft.Style", "IDE1006:Naming Styles", Justification = "generics")]
        private static readonly IEntityVisitor<TraverseContext, Unit> s_visitor =
            GenericEntityVisitor<TraverseContext, Unit>.Create()
                .WithFunctionVisitor(DiscardState)
                .WithMatrixNodeVisitor(DiscardState)
                .WithNodeVisitor(DiscardState)
                .WithParameterVisitor(DiscardState)
                .Create();

        [SuppressMessage("ReSharper", "SuspiciousTypeConversion.Global")]
        public static void Invoke([NotNull] IEntity root)
        {
            // The context gets a predicate that reads each node's IsDirty, plus int.MaxValue;
            // Traverse decides how they limit the walk.
            Traverse.Do(root, s_visitor, TraverseType.PreOrder, TraverseContext.Create(node => node.IsDirty, int.MaxValue));
        }

        [SuppressMessage("ReSharper", "RedundantAssignment")]
        private static Unit DiscardState([NotNull] IEntity entity, TraverseContext context)
        {
            entity.IsDirty = false;
            return Unit.Ignore;
        }
    }
}
