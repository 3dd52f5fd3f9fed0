using System;
using Lanrotor.Protocol.Framework.Routing;

namespace Lanrotor.Protocol.Framework.Gadgets.Model
{
    /// <summary>
    /// Shorthand for root nodes that accept state with the plain EntityAcceptContext.
    /// </summary>
    public abstract class RootNode<TAccept> : RootNode<TAccept, EntityAcceptContext>
        where TAccept : class
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="RootNode{TAccept}"/> class.
        /// </summary>
        /// <param name="identifier">
        /// The identifier.
        /// </param>
        /// <param name="subscriptionManager">
        /// The subscription manager.
        /// </param>
        /// <exception cref="ArgumentNullException">
        /// <paramref name="subscriptionManager"/> is <b>null</b>.
        /// -or-
        /// <paramref name="identifier"/> is <b>null</b>.
        /// </exception>
        /// <exception cref="ArgumentException">
        /// <paramref name="identifier"/> is not a visible string.
        /// </exception>
        protected RootNode(string identifier,
                           SubscriptionManager subscriptionManager)
            : base(identifier, subscriptionManager)
        {
        }

        #endregion
    }
}
