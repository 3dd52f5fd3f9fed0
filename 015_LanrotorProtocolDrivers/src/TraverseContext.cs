/*
 * Holds the mutable state shared by traversers and visitors during a walk: the current depth, a
 * depth limit, a Continue flag that a visitor clears to stop early, and a predicate that decides
 * whether a node's children are entered. The generic variant also carries a caller-supplied state
 * object. Every constructor path starts the depth at zero; the default limit is int.MaxValue, and
 * the default predicate accepts every node.
 */
using System;
using Lanrotor.Common.Validation;

namespace Lanrotor.Protocol.Drivers
{
    public class TraverseContext
    {
        private readonly Func<INode, bool> _continueWith;

        protected TraverseContext(int depth, int maxDepth, Func<INode, bool> continueWith)
        {
            Depth        = depth;
            MaxDepth     = maxDepth;
            // Starts true; any visitor may set it to false to stop the walk after the current
            // entity.
            Continue     = true;
            _continueWith = continueWith;
        }

        /// <summary>
        /// The setter is internal, so only this assembly's traversers move the depth.
        /// </summary>
        public long Depth { get; internal set; }
        public long MaxDepth { get; }
        public bool Continue { get; set; }

        public bool ContinueWith(INode node)
        {
            return _continueWith(node);
        }

        public static TraverseContext Create(int maxDepth = int.MaxValue)
        {
            return new TraverseContext(0, maxDepth, _ => true);
        }

        public static TraverseContext Create(Func<INode, bool> continueWith, int maxDepth = int.MaxValue)
        {
            // Only the predicate is validated; maxDepth is accepted as given.
            Contract.ArgumentNotNull(continueWith, "continueWith");

            return new TraverseContext(0, maxDepth, continueWith);
        }
    }

    public sealed class TraverseContext<T> : TraverseContext
    {
        public TraverseContext(T state, int maxDepth = int.MaxValue)
            : base(0, maxDepth, _ => true)
        {
            State = state;
        }

        public TraverseContext(T state,  Func<INode, bool> continueWith, int maxDepth = int.MaxValue)
            : base(0, maxDepth, continueWith)
        {
            State = state;
        }

        public T State { get; }
    }
}
