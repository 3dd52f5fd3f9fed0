using System;
using System.Collections.Generic;
using Lanrotor.Common.Validation;
using Lanrotor.Protocol.Drivers;
using Lanrotor.Protocol.Framework.Routing;
using Lanrotor.Protocol.Drivers.Extensions;

namespace Lanrotor.Protocol.Framework.Gadgets.Model
{
    /// <summary>
    /// Base of every tree node. It keeps the identifier and parent, and leaves dirty tracking,
    /// children and property reporting to derived classes. The parent may be null only for a root.
    /// </summary>
    public abstract class Node : INode, IEntity
    {
        #region Fields

        /// <summary>
        /// The property mask.
        /// </summary>
        private const Property PropertyMask = unchecked((Property)(uint)~1);

        /// <summary>
        /// The identifier.
        /// </summary>
        private readonly Identifier _identifier;

        /// <summary>
        /// The parent node.
        /// </summary>
        private readonly INode _parent;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="Node"/> class.
        /// </summary>
        /// <param name="parent">
        /// The parent node.
        /// </param>
        /// <param name="identifier">
        /// The identifier.
        /// </param>
        /// <param name="subscriptionManager">
        /// The subscription manager.
        /// </param>
        /// <exception cref="ArgumentNullException">
        /// <paramref name="subscriptionManager"/> is <b>null</b>.
        /// </exception>
        protected Node(
            INode parent, Identifier identifier,
            SubscriptionManager subscriptionManager)
        {
            // Checked before anything is stored, so a node is never built without a subscription
            // manager. The parent is not checked here because a root node passes null.
            Contract.ArgumentNotNull(
                subscriptionManager, "subscriptionManager");
            SubscriptionManager = subscriptionManager;
            _identifier = identifier;
            _parent = parent;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the parent node.
        /// </summary>
        /// <value>
        /// The parent node.
        /// </value>
        protected INode ParentOrNull
        {
            // Null for a root node. Callers that walk upward must stop on null.
            get
            {
                return _parent;
            }
        }

        /// <summary>
        /// Gets the subscription manager.
        /// </summary>
        /// <value>
        /// The subscription manager.
        /// </value>
        protected SubscriptionManager SubscriptionManager
        {
            get;
            private set;
        }
        #endregion

        #region INode members

        /// <summary>
        /// Gets the parent node.
        /// </summary>
        /// <value>
        /// The parent node.
        /// </value>
        INode INode.Parent
        {
            get
            {
                return _parent;
            }
        }

        /// <summary>
        /// Gets the children nodes.
        /// </summary>
        /// <value>
        /// The children nodes.
        /// </value>
        IEnumerable<IEntity> INode.Children
        {
            get 
            {
                return Children;
            }
        }

        /// <summary>
        /// Requests to enumerate children.
        /// </summary>
        /// <param name="queue">
        /// The message queue.
        /// </param>
        /// <param name="context">
        /// The context.
        /// </param>
        void INode.RequestGetDirectory(
            IMessageQueue queue, GetDirectoryContext context)
        {
            // Explicit interface members only forward to protected abstract members, so subclasses
            // implement the behaviour without exposing it publicly.
            RequestGetDirectory(queue, context);
        }

        #endregion

        #region IEntity members

        /// <summary>
        /// Gets the identifier.
        /// </summary>
        /// <value>
        /// The identifier.
        /// </value>
        Identifier IEntity.Identifier
        {
            get
            {
                return _identifier;
            }
        }
        
        /// <summary>
        /// Gets the dirty flags.
        /// </summary>
        /// <value>
        /// The dirty flags.
        /// </value>
        Property IEntity.DirtyFlags
        {
            get
            {
                return DirtyFlags;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the entity is mutable.
        /// </summary>
        /// <value>
        /// <b>true</b> if the entity is mutable, otherwise <b>false</b>.
        /// </value>
        bool IEntity.IsMutable
        {
            get
            {
                // Nodes always report themselves as mutable.
                return true;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the entity is dirty.
        /// </summary>
        /// <value>
        /// <b>true</b> if the entity is dirty, otherwise <b>false</b>.
        /// </value>
        bool IEntity.IsDirty
        {
            get
            {
                return IsDirty;
            }
            set
            {
                IsDirty = value;
            }
        }

        /// <summary>
        /// Visits the entity.
        /// </summary>
        /// <param name="node">
        /// The node.
        /// </param>
        /// <param name="required">
        /// The required property(s).
        /// </param>
        void IEntity.Visit(IEntityPropertyVisitor node, Property required)
        {
            // The identifier name is reported here, once, for every node type.
            node.AddPropertyIfRequired(
                required, Property.Identifier, _identifier.Name);
            // The name bit is masked out before delegating, so derived Visit never sees a request
            // for the identifier name.
            Visit(node, required & PropertyMask);
        }

        /// <summary>
        /// Accepts the visitor.
        /// </summary>
        /// <typeparam name="TState">
        /// The type of the state.
        /// </typeparam>
        /// <typeparam name="TResult">
        /// The type of the result.
        /// </typeparam>
        /// <param name="visitor">
        /// The visitor.
        /// </param>
        /// <param name="state">
        /// The state.
        /// </param>
        /// <returns>
        /// The <typeparamref name="TResult"/>.
        /// </returns>
        TResult IEntity.Accept<TState, TResult>(
            IEntityVisitor<TState, TResult> visitor, TState state)
        {
            // Double dispatch: the visitor picks its overload from the static type
            // INode-implementing Node.
            return visitor.Visit(this, state);
        }

        #endregion IEntity

        #region Abstract members

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="Node" />
        /// is dirty.
        /// </summary>
        /// <value>
        /// <b>true</b> if the parameter is dirty; otherwise, <b>false</b>.
        /// </value>
        protected abstract bool IsDirty
        {
            get;
            set;
        }

        /// <summary>
        /// Gets the dirty flags.
        /// </summary>
        /// <value>
        /// The dirty flags.
        /// </value>
        protected abstract Property DirtyFlags
        {
            get;
        }

        /// <summary>
        /// Gets the children nodes.
        /// </summary>
        /// <value>
        /// The children nodes.
        /// </value>
        protected abstract IEnumerable<IEntity> Children
        {
            get;
        }

        /// <summary>
        /// Visit the node and report reflectable properties.
        /// </summary>
        /// <param name="node">
        /// The node.
        /// </param>
        /// <param name="required">
        /// The required property(s).
        /// </param>
        protected abstract void Visit(
            IEntityPropertyVisitor node, Property required);
        
        /// <summary>
        /// Requests to enumerate children.
        /// </summary>
        /// <param name="queue">
        /// The message queue.
        /// </param>
        /// <param name="context">
        /// The context.
        /// </param>
        protected abstract void RequestGetDirectory(
            IMessageQueue queue, GetDirectoryContext context);

        #endregion
    }
}
