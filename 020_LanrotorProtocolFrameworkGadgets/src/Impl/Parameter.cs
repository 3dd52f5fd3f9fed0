/*
 * Implements a parameter whose accepted state simply becomes its value and whose set requests are
 * forwarded to a bound RequestSetValue with the parameter itself as first argument. Property
 * reporting combines three sources in order: a subclass hook through OnVisit, the identifier's
 * property set, and the value reporter for Property.Value. Subscription changes are passed to
 * optional callbacks that receive the queue and this parameter. The identifier is taken from the
 * property set, so it is fixed once constructed.
 */
using System;
using Lanrotor.Common.Types;
using Lanrotor.Common.Validation;
using Lanrotor.Protocol.Drivers;
using Lanrotor.Protocol.Framework.Routing;

namespace Lanrotor.Protocol.Framework.Gadgets.Model.Impl
{
    internal class Parameter<TValue> : Lanrotor.Protocol.Framework.Gadgets.Model.Parameter<TValue, EntityAcceptContext, TValue>
    {
        private readonly ParameterPropertySet _properties;
        private readonly RequestSetValue _requestSetValue;
        private readonly Action<IMessageQueue, Parameter> _onSubscribe;
        private readonly Action<IMessageQueue, Parameter> _onUnsubscribe;
        private readonly IEntityPropertyReporter<TValue> _reporter;

        public Parameter(ParameterCreateContext<TValue> context)
            : base(context.Parent, context.SubscriptionManager, context.IsDirty, context.DirtyFlags, context.Value)
        {
            // Only the set-value callback and property set are checked here; the subscribe and
            // unsubscribe callbacks may be null, and their calls use ?. for that case.
            Contract.ArgumentNotNull(context.RequestSetValueCallback, nameof(context.RequestSetValueCallback));
            Contract.ArgumentNotNull(context.PropertySet, nameof(context.PropertySet));

            _reporter = context.ValueReporter;
            _properties = context.PropertySet;
            _requestSetValue = context.RequestSetValueCallback;
            _onSubscribe = context.OnSubscribedCallback;
            _onUnsubscribe = context.OnUnsubscribedCallback;
        }

        /// <summary>
        /// Returns the flags a subclass handled itself; the default handles none, so Visit passes
        /// required through unchanged.
        /// </summary>
        protected virtual Property OnVisit(IEntityPropertyVisitor node, Property required) => default(Property);
        public sealed override Identifier Identifier => _properties.Identifier;

        protected sealed override void AcceptOverride(TValue state, IMessageQueue queue, EntityAcceptContext context)
        {
            Value = state;
        }

        protected sealed override void RequestSetValue(IMessageQueue queue, Variant value)
        {
            _requestSetValue.Invoke(this, queue, value);
        }

        protected sealed override void Visit(IEntityPropertyVisitor node, Property required)
        {
            // Clears the flags reported by OnVisit, so an override such as ValueEnumeration is not also
            // emitted from the property set.
            required &= ~OnVisit(node, required);
            // With required = Value | ValueEnumeration and an OnVisit that returns
            // ValueEnumeration, only Value reaches the property set and the reporter.
            _properties.Visit(node, required);
            _reporter.Visit(node, required, Property.Value, Value);
        }

        protected override void OnSubscribed(IMessageQueue queue)
        {
            _onSubscribe?.Invoke(queue, this);
        }

        protected override void OnUnsubscribed(IMessageQueue queue)
        {
            _onUnsubscribe?.Invoke(queue, this);
        }
    }
}
