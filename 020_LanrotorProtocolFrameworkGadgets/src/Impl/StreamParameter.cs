/*
 * Holds streamed values: accepted state replaces the value, requests to set it are discarded, and
 * properties are reported from a property set plus a value reporter. Value changes report
 * Property.Value only while the parameter is subscribed. An optional reset function can rewrite
 * the value when the dirty state is reset.
 */
using System;
using Lanrotor.Common.Validation;
using Lanrotor.Protocol.Drivers;
using Lanrotor.Protocol.Framework.Routing;

namespace Lanrotor.Protocol.Framework.Gadgets.Model.Impl
{
    internal sealed class StreamParameter<T> : Lanrotor.Protocol.Framework.Gadgets.Model.Parameter<T, EntityAcceptContext, T>
    {
        /// <summary>
        /// Optional; when null, resetting the dirty state leaves the value unchanged.
        /// </summary>
        private readonly Func<T, T> _dirtyStateReset;
        private readonly Action<IMessageQueue, Parameter> _onSubscribe;
        private readonly Action<IMessageQueue, Parameter> _onUnsubscribe;
        private readonly IEntityPropertyReporter<T> _valueReporter;
        private readonly ParameterPropertySet _properties;

        public StreamParameter(ParameterCreateContext<T> context, Func<T, T> dirtyStateReset)
            : base(context.Parent, context.SubscriptionManager, context.IsDirty, context.DirtyFlags, context.Value)
        {
            // Only the reporter is checked; the subscription callbacks and reset function may be
            // null.
            Contract.ArgumentNotNull(context.ValueReporter, nameof(context.ValueReporter));

            _valueReporter = context.ValueReporter;
            _onUnsubscribe = context.OnUnsubscribedCallback;
            _onSubscribe = context.OnSubscribedCallback;
            _properties = context.PropertySet;
            _dirtyStateReset = dirtyStateReset;
        }

        public sealed override Identifier Identifier => _properties.Identifier;

        protected override void AcceptOverride(T state, IMessageQueue queue, EntityAcceptContext context)
        {
            Value = state;
        }

        protected override void RequestSetValue(IMessageQueue queue, Lanrotor.Common.Types.Variant value)
        {
        }

        protected override void Visit(IEntityPropertyVisitor node, Property required)
        {
            _properties.Visit(node, required);
            _valueReporter.Visit(node, required, Property.Value, Value);
        }

        protected override void OnSubscribed(IMessageQueue queue)
        {
            _onSubscribe?.Invoke(queue, this);
        }

        protected override void OnUnsubscribed(IMessageQueue queue)
        {
            _onUnsubscribe?.Invoke(queue, this);
        }

        protected override void OnDirtyStateReset()
        {
            if (_dirtyStateReset == null)
            {
                return;
            }

            // With a reset function v => 0 and Value 7, Value becomes 0, set through
            // SetValueWithoutNotification rather than the Value setter.
            SetValueWithoutNotification(_dirtyStateReset(Value));
        }

        protected override Property OnValueChanged(T oldValue, T newValue)
        {
            // While unsubscribed no property is returned as changed, so values set with no
            // listener are not reported.
            if (IsSubscribed)
            {
                return Property.Value;
            }
            return default(Property);
        }
    }
}
