/*
 * Walks the tree depth-first in pre-order. It wraps the caller's visitor, visits each node before
 * its children, and recurses only through INode entities; matrix nodes, parameters and functions
 * are passed straight to the wrapped visitor. Before each child it writes the child's depth into
 * the shared context, and it stops as soon as the visitor clears Continue. A node returns the
 * result of its last visited child, or its own result if no child was visited.
 */
using JetBrains.Annotations;

namespace Lanrotor.Protocol.Drivers.Traverser
{
    internal struct PreOrder<TState, TResult> : IEntityVisitor<TState, TResult> where TState : TraverseContext
    {
        private readonly IEntityVisitor<TState, TResult> _visitor;

        public static TResult Start([NotNull] IEntity root, [NotNull] IEntityVisitor<TState, TResult> visitor, [NotNull] TState state)
        {
            var preOrder = new PreOrder<TState, TResult>(visitor);

            return root.Accept(preOrder, state);
        }

        private PreOrder(IEntityVisitor<TState, TResult> visitor)
        {
            _visitor = visitor;
        }

        TResult IEntityVisitor<TState, TResult>.Visit(INode entity, TState state)
        {
            // The predicate is checked before the visitor runs, so the visitor cannot influence
            // that node's expansion.
            bool doContinue = state.ContinueWith(entity);

            var result = _visitor.Visit(entity, state);

            // Saved here so every sibling gets this depth plus 1, even after a deeper subtree has
            // changed state.Depth.
            var depth = state.Depth;

            // The comparison is inclusive, unlike the strict one in Breadth: with MaxDepth 0, the
            // root's direct children are still visited at depth 1.
            if (doContinue && state.Continue && depth <= state.MaxDepth)
            {
                foreach (var child in entity.Children)
                {
                    state.Depth = 1 + depth;

                    result = child.Accept(this, state);

                    if (!state.Continue)
                    {
                        break;
                    }
                }
            }

            return result;
        }

        TResult IEntityVisitor<TState, TResult>.Visit(IMatrixNode entity, TState state)
        {
            return _visitor.Visit(entity, state);
        }

        TResult IEntityVisitor<TState, TResult>.Visit(IParameter entity, TState state)
        {
            return _visitor.Visit(entity, state);
        }

        TResult IEntityVisitor<TState, TResult>.Visit(IFunction entity, TState state)
        {
            return _visitor.Visit(entity, state);
        }
    }
}
