using System;
using Lanrotor.Protocol.Drivers;
using Lanrotor.Protocol.Framework.Routing;

namespace Lanrotor.Protocol.Framework.Gadgets.Model
{
    /// <summary>
    /// Shorthand for nodes that accept state with the plain EntityAcceptContext.
    /// </summary>
    public abstract class Node<TAccept> : Node<TAccept, EntityAcceptContext>
        where TAccept : class
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="Node{TAccept}"/> class.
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
        /// <param name="isDirty">
        /// A value indicating whether the node state is dirty initially.
        /// </param>
        /// <param name="flags">
        /// The dirty flags mask.
        /// </param>
        /// <exception cref="ArgumentNullException">
        /// <paramref name="parent"/> is <b>null</b>.
        /// -or-
        /// <paramref name="subscriptionManager"/> is <b>null</b>.
        /// </exception>
        protected Node(
            INode                parent,
            Identifier           identifier,
            SubscriptionManager  subscriptionManager,
            bool                 isDirty,
            Property             flags)
            : base(parent, identifier, subscriptionManager, isDirty, flags)
        {
        }

        #endregion
    }
}
