/*
 * Copies a live INode tree into an Immutable.Node tree, keeping the Property data selected by the
 * required mask. The onPreVisit callback decides for each entity whether it and its subtree are
 * copied. The onPostVisit callback runs after an entity's subtree has been processed. Iterate
 * handles the root and its direct children, and the private Iterator visitor handles everything
 * deeper by double dispatch through Accept.
 */
namespace Lanrotor.Protocol.Framework
{
    using System;
    using System.Diagnostics.CodeAnalysis;
    using Common.Validation;
    using Drivers;

    public static class ImmutableEntity
    {
        [return: NotNull]
        public static INode Make([NotNull] INode root, [NotNull] Func<IEntity, bool> onPreVisit, [NotNull] Action<IEntity> onPostVisit, Property required = default(Property))
        {
            Contract.ArgumentNotNull(root, nameof(root));
            Contract.ArgumentNotNull(onPreVisit, nameof(onPreVisit));
            Contract.ArgumentNotNull(onPostVisit, nameof(onPostVisit));

            return Iterator.Iterate(root, onPreVisit, onPostVisit, required);
        }

        private sealed class Iterator : IEntityVisitor<Immutable.Node, Immutable.Node>
        {
            /// <summary>
            /// The mask passed to every Attach, so each copied entity keeps the same selection of
            /// properties.
            /// </summary>
            private readonly Property _required;
            private readonly Func<IEntity, bool> _onPreVisit;
            private readonly Action<IEntity> _onPostVisit;

            [SuppressMessage("ReSharper", "SuspiciousTypeConversion.Global")]
            public static Immutable.Node Iterate(INode root, Func<IEntity, bool> onPreVisit, Action<IEntity> onPostVisit, Property required)
            {
                // The root copy is created before onPreVisit is asked, so a rejected root still
                // yields a childless Immutable.Node.
                var node = Immutable.Node.Create(root, required);

                if (onPreVisit(root))
                {
                    var iterator = new Iterator(onPreVisit, onPostVisit, required);
                    foreach (var child in root.Children)
                    {
                        if (onPreVisit(child))
                        {
                            child.Accept(iterator, node);
                            // Runs only for children that passed onPreVisit, and only after their
                            // whole subtree.
                            onPostVisit(child);
                        }
                    }
                    onPostVisit(root);
                }

                return node;
            }

            private Iterator(Func<IEntity, bool> onPreVisit, Action<IEntity> onPostVisit, Property required)
            {
                _required = required;
                _onPreVisit = onPreVisit;
                _onPostVisit = onPostVisit;
            }

            Immutable.Node IEntityVisitor<Immutable.Node, Immutable.Node>.Visit(INode entity, Immutable.Node state)
            {
                // Children further down are attached to the node that Attach returns for this
                // entity, which gives the copy its nesting.
                state = state.Attach(entity, _required);
                foreach (var child in entity.Children)
                {
                    if (_onPreVisit(child))
                    {
                        child.Accept(this, state);
                        _onPostVisit(child);
                    }
                }

                return state;
            }

            Immutable.Node IEntityVisitor<Immutable.Node, Immutable.Node>.Visit(IMatrixNode entity, Immutable.Node state)
            {
                // Leaf kinds have no children to walk; the entity is attached to the parent's
                // node, and that same parent node is returned.
                state.Attach(entity, _required);
                return state;
            }

            Immutable.Node IEntityVisitor<Immutable.Node, Immutable.Node>.Visit(IParameter entity, Immutable.Node state)
            {
                state.Attach(entity, _required);
                return state;
            }

            Immutable.Node IEntityVisitor<Immutable.Node, Immutable.Node>.Visit(IFunction entity, Immutable.Node state)
            {
                state.Attach(entity, _required);
                return state;
            }
        }
    }
}
