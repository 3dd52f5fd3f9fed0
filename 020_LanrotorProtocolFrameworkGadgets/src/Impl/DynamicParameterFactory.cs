/*
 * Collects the settings for one DynamicParameter through chained With calls and builds it in
 * Finish. Each With updates this instance and returns it, so the calls can come in any order
 * before Finish. Property data is keyed by Property, flags accumulate, and callbacks are replaced.
 * Finish passes the collected state to the DynamicParameter constructor and may be called more
 * than once.
 */
using System;
using System.Collections.Generic;
using Lanrotor.Common.Validation;
using Lanrotor.Protocol.Drivers;
using Lanrotor.Protocol.Framework.Routing;

namespace Lanrotor.Protocol.Framework.Gadgets.Model.Impl
{
    internal sealed class DynamicParameterFactory : IDynamicParameterFactory
    {
        private readonly INode _parent;
        private readonly Identifier _identifier;
        private readonly SubscriptionManager _subscriptionManager;
        /// <summary>
        /// Keyed by Property, so a later data set for the same property replaces the earlier one.
        /// </summary>
        private readonly Dictionary<Property, PropertyDataSet> _properties = new Dictionary<Property, PropertyDataSet>();
        private Action<IMessageQueue, Parameter> _onSubscribe;
        private Action<IMessageQueue, Parameter> _onUnsubscribe;
        private Property _flags;
        /// <summary>
        /// Starts as a no-op, so Finish has a delegate to pass even when no set-value callback was
        /// supplied.
        /// </summary>
        private Action<DynamicParameter, IMessageQueue, Lanrotor.Common.Types.Variant> _requestSetValue = (r, q, v) => { };

        public DynamicParameterFactory(INode parent, Identifier identifier, SubscriptionManager subscriptionManager)
        {
            Lanrotor.Common.Validation.Contract.ArgumentNotNull(parent, nameof(parent));
            Lanrotor.Common.Validation.Contract.ArgumentNotNull(subscriptionManager, nameof(subscriptionManager));

            _parent = parent;
            _identifier = identifier;
            _subscriptionManager = subscriptionManager;
        }

        IDynamicParameterFactory IDynamicParameterFactory.With(PropertyDataSet property)
        {
            Lanrotor.Common.Validation.Contract.ArgumentNotNull(property, nameof(property));

            _properties[property.Property] = property;
            return this;
        }

        IDynamicParameterFactory IDynamicParameterFactory.With(IEnumerable<PropertyDataSet> properties)
        {
            Lanrotor.Common.Validation.Contract.ArgumentNotNull(properties, nameof(properties));

            foreach (var pt in properties)
            {
                _properties[pt.Property] = pt;
            }
            return this;
        }

        /// <summary>
        /// Flags are combined by bitwise OR and isDirty is not stored, so With(true, Value)
        /// followed by With(false, Name) leaves _flags as Value | Name.
        /// </summary>
        IDynamicParameterFactory IDynamicParameterFactory.With(bool isDirty, Property flags)
        {
            _flags |= flags;
            return this;
        }

        IDynamicParameterFactory IDynamicParameterFactory.With(Action<DynamicParameter, IMessageQueue, Lanrotor.Common.Types.Variant> requestSetValue)
        {
            Lanrotor.Common.Validation.Contract.ArgumentNotNull(requestSetValue, nameof(requestSetValue));

            _requestSetValue = requestSetValue;
            return this;
        }

        /// <summary>
        /// Replaces the callback for the chosen event; any other CallbackType value changes
        /// nothing, and a null callback clears the chosen one.
        /// </summary>
        IDynamicParameterFactory IDynamicParameterFactory.With(CallbackType type, Action<IMessageQueue, Parameter> callback)
        {
            switch (type)
            {
                case CallbackType.Subscribed: _onSubscribe = callback; break;
                case CallbackType.Unsubscribed: _onUnsubscribe = callback; break;
            }
            return this;
        }

        DynamicParameter IDynamicParameterFactory.Finish()
        {
            // Subscribe and unsubscribe callbacks are passed as null unless they were set through
            // With.
            return new DynamicParameter(_parent, _identifier, _subscriptionManager, _properties.Values, _requestSetValue, _onSubscribe, _onUnsubscribe, _flags);
        }
    }
}
