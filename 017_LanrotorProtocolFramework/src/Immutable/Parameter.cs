/*
 * Read-only snapshot of a parameter. The base copies its identifier and requested properties and
 * records the immutable parent. Accept passes the parameter to the visitor's overload for its
 * type. IsSubscribed is always false. Setting a value, subscribing and unsubscribing all throw
 * InvalidOperationException.
 */
using System;
using Lanrotor.Common.Types;
using Lanrotor.Protocol.Drivers;

namespace Lanrotor.Protocol.Framework.Immutable
{
    internal sealed class Parameter: Entity<IParameter>, IParameter
    {
        internal Parameter(INode parent, IParameter source, Property required = Property.None)
            : base(parent, source, required)
        { }

        /// <summary>
        /// Passing this as Parameter selects the visitor's overload for this type at compile time.
        /// </summary>
        protected override TResult Accept<TState, TResult>(IEntityVisitor<TState, TResult> visitor, TState state)
            => visitor.Visit(this, state);

        #region Implementation of IParameter

        INode IParameter.Parent => this.Parent;

        void IParameter.RequestSetValue(IMessageQueue queue, Variant value)
        {
            throw new InvalidOperationException("RequestSetValue must not be called.");
        }

        #endregion

        #region Implementation of ISubscribable

        /// <summary>
        /// Fixed at false, because subscribing throws.
        /// </summary>
        bool ISubscribable.IsSubscribed => false;

        void ISubscribable.RequestSubscribe(IMessageQueue queue, ISubscriber subscriber, SubscriptionContext context)
        {
            throw new InvalidOperationException("RequestSubscribe must not be called.");
        }

        void ISubscribable.RequestUnsubscribe(IMessageQueue queue, ISubscriber subscriber, SubscriptionContext context)
        {
            throw new InvalidOperationException("RequestUnsubscribe must not be called.");
        }

        #endregion
    }
}
