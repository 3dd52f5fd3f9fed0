/*
 * Node of an immutable snapshot tree. Create makes a root with no parent from a live INode. Each
 * Attach overload wraps a live child (node, matrix node, function or parameter) in its immutable
 * counterpart with this node as parent. It then registers the child in a dictionary keyed by
 * identifier number, which Children exposes. Accept routes visitors to their node overload, and
 * RequestGetDirectory throws InvalidOperationException.
 */
using System;
using System.Collections.Generic;
using Lanrotor.Common.Validation;
using Lanrotor.Protocol.Drivers;

namespace Lanrotor.Protocol.Framework.Immutable
{
    internal sealed class Node: Entity<INode>, INode
    {
        private readonly Dictionary<int, IEntity> _nodes = new Dictionary<int, IEntity>();

        public static Node Create(INode root, Property required)
        {
            Contract.ArgumentNotNull(root, nameof(root));

            // The null parent makes this the root; Entity<T> checks immutability only for a parent
            // that is not null.
            return new Node(null, root, required);
        }

        private Node(Node parent, INode source, Property required = Property.None)
            : base(parent, source, required)
        {
            
        }

        public Node Attach(INode entity, Property required = Property.None)
        { 
            this.AssertIsSameParent(entity.Parent);
            // The child's constructor runs the base property copy with the given required mask
            // before it is registered.
            return this.Register(new Node(this, entity, required));
        }

        public MatrixNode Attach(IMatrixNode entity, Property required = Property.None)
        {
            this.AssertIsSameParent(entity.Parent);
            return this.Register(new MatrixNode(this, entity, required));
        }

        public Function Attach(IFunction entity, Property required = Property.None)
        {
            this.AssertIsSameParent(entity.Parent);
            return this.Register(new Function(this, entity, required));
        }

        public Parameter Attach(IParameter entity, Property required = Property.None)
        {
            this.AssertIsSameParent(entity.Parent);
            return this.Register(new Parameter(this, entity, required));
        }

        private T Register<T>(T entity) where T : IEntity
        {
            // Children with the same Identifier.Number replace each other, so the last one
            // attached wins.
            this._nodes[ entity.Identifier.Number ] = entity;
            return entity;
        }

        private void AssertIsSameParent(IEntity parent)
        { }

        #region Overrides of Entity

        /// <summary>
        /// Passing this as Node selects the visitor's overload for this type at compile time.
        /// </summary>
        protected override TResult Accept<TState, TResult>(IEntityVisitor<TState, TResult> visitor, TState state)
            => visitor.Visit(this, state);

        #endregion

        #region Implementation of INode

        INode INode.Parent => this.Parent;

        IEnumerable<IEntity> INode.Children => this._nodes.Values;

        void INode.RequestGetDirectory(IMessageQueue messageQueue, GetDirectoryContext context)
        {
            throw new InvalidOperationException("The RequestGetDirectory method must not be called.");
        }

        #endregion
    }
}
