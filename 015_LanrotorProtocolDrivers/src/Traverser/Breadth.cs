/*
 * Runs a breadth-first visit in two passes. First a Collector walks the tree depth-first from the
 * root and files each entity into a list for its level; only INode entities are expanded, and only
 * while they are under the depth limit and accepted by the predicate. Then Start hands the lists,
 * level by level, to the caller's visitor, increments state.Depth after each full level, and stops
 * as soon as the visitor clears state.Continue. Visitor results are discarded, so Start always
 * returns default(TResult).
 */
using System;
using System.Collections.Generic;
using JetBrains.Annotations;
using Lanrotor.Common;

namespace Lanrotor.Protocol.Drivers.Traverser
{
    /// <summary>
    /// This implementation uses a table to record nodes per descending level of the tree.
    /// </summary>
    /// <typeparam name="TState">state associated with context</typeparam>
    /// <typeparam name="TResult">result type (same as for visitor)</typeparam>
    internal struct Breadth<TState, TResult> where TState : TraverseContext
    {
        public static TResult Start([NotNull] IEntity root, [NotNull] IEntityVisitor<TState, TResult> visitor, [NotNull] TState state)
        {
            var collector = new Collector(root, state.MaxDepth, state.ContinueWith);

            // Never reassigned, because what the visitor returns is ignored.
            var result = default(TResult);

            foreach (var table in collector.Tables)
            {
                foreach (var entity in table)
                {
                    entity.Accept(visitor, state);

                    if (!state.Continue)
                    {
                        return result;
                    }
                }

                // The depth advances only after a whole level has been visited, so every entity in
                // one level sees the same Depth.
                ++state.Depth;
            }

            return result;
        }

        private sealed class Collector : IEntityVisitor<int, Unit>
        {
            /// <summary>
            /// Level 0 is created up front to hold the root; the capacity of 16 is only an initial
            /// size.
            /// </summary>
            private readonly List<List<IEntity>> _table = new List<List<IEntity>>(16) { new List<IEntity>() };
            private readonly long _maxDepth;
            private readonly Func<INode, bool> _continueWith;

            public Collector([NotNull] IEntity root, long maxDepth, [NotNull] Func<INode, bool> continueWith)
            {
                _maxDepth = maxDepth;
                _continueWith = continueWith;

                // The whole tree is collected inside the constructor, before any visiting starts.
                root.Accept(this, 0);
            }

            public IEnumerable<IEnumerable<IEntity>> Tables
            {
                get { return _table; }
            }

            private void Push(int depth)
            {
                // Adds empty lists until the requested level exists; with two levels present and a
                // depth of 2, one list is added.
                while (depth >= _table.Count)
                {
                    _table.Add(new List<IEntity>());
                }
            }

            private void Push(IEntity entity, int depth)
            {
                _table[depth].Add(entity);
            }

            Unit IEntityVisitor<int, Unit>.Visit(INode entity, int state)
            {
                Push(entity, state);

                int depth = 1 + state;

                // The limit is strict: with maxDepth 1, the root sits at level 0, its children
                // would be at level 1, which is not below 1, so only the root is collected.
                if (depth < _maxDepth && _continueWith(entity))
                {
                    // The level list is created before any children are seen, so a childless node
                    // can leave an empty trailing level, which only bumps Depth once more.
                    Push(depth);

                    foreach (var child in entity.Children)
                    {
                        child.Accept(this, depth);
                    }
                }

                return Unit.Ignore;
            }

            Unit IEntityVisitor<int, Unit>.Visit(IMatrixNode entity, int state)
            {
                Push(entity, state);

                return Unit.Ignore;
            }

            Unit IEntityVisitor<int, Unit>.Visit(IParameter entity, int state)
            {
                Push(entity, state);

                return Unit.Ignore;
            }

            Unit IEntityVisitor<int, Unit>.Visit(IFunction entity, int state)
            {
                Push(entity, state);

                return Unit.Ignore;
            }
        }
    }
}
