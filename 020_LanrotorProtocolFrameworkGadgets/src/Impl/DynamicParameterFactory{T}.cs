/*
 * Collects the settings for one DynamicParameter<T> through chained With calls and builds it in
 * Finish, carrying along a caller-supplied context object. Each With updates this instance and
 * returns it, so the calls can come in any order. Property data is keyed by Property, flags
 * accumulate by bitwise OR, and callbacks are replaced. Finish hands the current state, including
 * the context, to the DynamicParameter<T> constructor.
 */
using System;
using System.Collections.Generic;
using Lanrotor.Common.Validation;
using Lanrotor.Protocol.Drivers;
using Lanrotor.Protocol.Framework.Routing;

namespace Lanrotor.Protocol.Framework.Gadgets.Model.Impl
{
    internal sealed class DynamicParameterFactory<T> : IDynamicParameterFactory<T>
        where T : class
    {
        /// <summary>
        /// Checked for null in the constructor and handed unchanged to each parameter that Finish
        /// builds.
        /// </summary>
        private readonly T _context;
        private readonly INode _parent;
        private readonly Identifier _identifier;
        private readonly SubscriptionManager _subscriptionManager;
        private readonly Dictionary<Property, PropertyDataSet> _properties = new Dictionary<Property, PropertyDataSet>();
        private Action<IMessageQueue, Parameter> _onSubscribe;
        private Action<IMessageQueue, Parameter> _onUnsubscribe;
        private Property _flags;
        /// <summary>
        /// Receives the typed DynamicParameter&lt;T&gt; rather than the untyped one; defaults to a
        /// no-op until replaced through With.
        /// </summary>
        private Action<DynamicParameter<T>, IMessageQueue, Lanrotor.Common.Types.Variant> _requestSetValue = (r, q, v) => { };

        public DynamicParameterFactory(INode parent, Identifier identifier, SubscriptionManager subscriptionManager, T context)
        {
            Lanrotor.Common.Validation.Contract.ArgumentNotNull(parent, nameof(parent));
            Lanrotor.Common.Validation.Contract.ArgumentNotNull(subscriptionManager, nameof(subscriptionManager));
            Lanrotor.Common.Validation.Contract.ArgumentNotNull(context, nameof(context));

            _parent = parent;
            _context = context;
            _identifier = identifier;
            _subscriptionManager = subscriptionManager;
        }

        IDynamicParameterFactory<T> IDynamicParameterFactory<T>.With(PropertyDataSet property)
        {
            Lanrotor.Common.Validation.Contract.ArgumentNotNull(property, nameof(property));

            // A later data set for the same Property overwrites the earlier one, so two IsStream
            // entries leave only the second.
            _properties[property.Property] = property;
            return this;
        }

        IDynamicParameterFactory<T> IDynamicParameterFactory<T>.With(IEnumerable<PropertyDataSet> properties)
        {
            Lanrotor.Common.Validation.Contract.ArgumentNotNull(properties, nameof(properties));

            foreach (var pt in properties)
            {
                _properties[pt.Property] = pt;
            }
            return this;
        }

        IDynamicParameterFactory<T> IDynamicParameterFactory<T>.With(bool isDirty, Property flags)
        {
            // Accumulates by OR and does not store isDirty: With(true, Value) followed by
            // With(false, Name) yields Value | Name.
            _flags |= flags;
            return this;
        }

        IDynamicParameterFactory<T> IDynamicParameterFactory<T>.With(Action<DynamicParameter<T>, IMessageQueue, Lanrotor.Common.Types.Variant> requestSetValue)
        {
            Lanrotor.Common.Validation.Contract.ArgumentNotNull(requestSetValue, nameof(requestSetValue));

            _requestSetValue = requestSetValue;
            return this;
        }

        /// <summary>
        /// Any other CallbackType value changes nothing; passing null clears the chosen callback.
        /// </summary>
        IDynamicParameterFactory<T> IDynamicParameterFactory<T>.With(CallbackType type, Action<IMessageQueue, Parameter> callback)
        {
            switch (type)
            {
                case CallbackType.Subscribed: _onSubscribe = callback; break;
                case CallbackType.Unsubscribed: _onUnsubscribe = callback; break;
            }
            return this;
        }

        DynamicParameter<T> IDynamicParameterFactory<T>.Finish()
        {
            // Unset subscribe and unsubscribe callbacks are passed as null.
            return new DynamicParameter<T>(_parent, _identifier, _subscriptionManager, _properties.Values, _requestSetValue, _onSubscribe, _onUnsubscribe, _context, _flags);
        }
    }
}
