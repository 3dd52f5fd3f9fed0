/*
 * Builds an EnumParameter, a long-valued parameter whose list of allowed entries comes from an
 * IEnumerationProvider. With calls record property data, dirty state, callbacks, the initial value
 * and an optional parameter cache on this instance. Finish turns them into a
 * ParameterCreateContext<long> with the Int64 reporter and passes it, together with the provider,
 * to the EnumParameter constructor. The set-value path is chosen in Finish: through the cache when
 * one was given, otherwise straight to the stored callback.
 */
using System;
using System.Collections.Generic;
using Lanrotor.Common.Validation;
using Lanrotor.Protocol.Drivers;
using Lanrotor.Protocol.Framework.Routing;

namespace Lanrotor.Protocol.Framework.Gadgets.Model.Impl
{

    internal sealed class EnumParameterFactory : IParameterFactory<long>
    {
        private readonly Dictionary<Property, PropertyDataSet> _properties = new Dictionary<Property, PropertyDataSet>();
        private readonly INode _parent;
        private readonly Identifier _identifier;
        private readonly SubscriptionManager _subscriptionManager;
        /// <summary>
        /// Not checked here; EnumParameter's constructor checks it with Contract.ArgumentNotNull
        /// and subscribes to its EnumerationChanged event, so a null provider is caught only at
        /// Finish.
        /// </summary>
        private readonly IEnumerationProvider _provider;
        private Action<IMessageQueue, Lanrotor.Common.Types.Variant> _requestSetValueCallback;
        private Action<IMessageQueue, Parameter> _onSubscribe;
        private Action<IMessageQueue, Parameter> _onUnsubscribe;
        private IParameterCache _parameterCache;
        private Property _flags;
        private bool _isDirty;
        private long _value;

        public EnumParameterFactory(INode parent, Identifier identifier, SubscriptionManager subscriptionManager, IEnumerationProvider provider)
        {
            Lanrotor.Common.Validation.Contract.ArgumentNotNull(parent, nameof(parent));
            Lanrotor.Common.Validation.Contract.ArgumentNotNull(subscriptionManager, nameof(subscriptionManager));

            _parent = parent;
            _identifier = identifier;
            _subscriptionManager = subscriptionManager;
            // Defaults to a no-op so Finish can bind a callback even when none was supplied.
            _requestSetValueCallback = (q, v) => { };
            _provider = provider;
        }

        IParameterFactory<long> IParameterFactory<long>.With(PropertyDataSet property)
        {
            _properties[property.Property] = property;
            return this;
        }

        IParameterFactory<long> IParameterFactory<long>.With(IEnumerable<PropertyDataSet> properties)
        {
            foreach (var pt in properties)
            {
                _properties[pt.Property] = pt;
            }
            return this;
        }

        /// <summary>
        /// Unlike the dynamic factories, both values are replaced rather than combined: With(true,
        /// Value) followed by With(false, Name) leaves isDirty false and flags Name.
        /// </summary>
        IParameterFactory<long> IParameterFactory<long>.With(bool isDirty, Property flags)
        {
            _isDirty = isDirty;
            _flags = flags;
            return this;
        }

        IParameterFactory<long> IParameterFactory<long>.With(Action<IMessageQueue, Lanrotor.Common.Types.Variant> requestSetValue)
        {
            _requestSetValueCallback = requestSetValue;
            return this;
        }

        IParameterFactory<long> IParameterFactory<long>.With(CallbackType type, Action<IMessageQueue, Parameter> callback)
        {
            switch (type)
            {
                case CallbackType.Subscribed: _onSubscribe = callback; break;
                case CallbackType.Unsubscribed: _onUnsubscribe = callback; break;
            }
            return this;
        }

        IParameterFactory<long> IParameterFactory<long>.With(long value)
        {
            _value = value;
            return this;
        }

        IParameterFactory<long> IParameterFactory<long>.With(IParameterCache parameterCache)
        {
            _parameterCache = parameterCache;
            return this;
        }

        Parameter<long, EntityAcceptContext, long> IParameterFactory<long>.Finish()
        {
            RequestSetValue requestCallback = null;
            // With a cache, set requests go to cache.RequestSetParameter. The cache gets a
            // continuation that drops the parameter argument and calls the stored callback with
            // the queue and value.
            if (_parameterCache != null)
            {
                // Copied to locals so the lambda keeps the cache and callback present at this
                // Finish, even if With is called again afterwards.
                var cache = _parameterCache;
                var callback = _requestSetValueCallback;
                requestCallback = RequestSetValue.Bind((parameter, queue, value) =>
                {
                    cache.RequestSetParameter(parameter, queue, value, (_, q, v) => callback(q, v));
                });
            }
            else
            {
                requestCallback = RequestSetValue.Bind(_requestSetValueCallback);
            }
            // The initial value is 0 unless With(long) was called.
            return new EnumParameter(new ParameterCreateContext<long>
            {
                DirtyFlags = _flags,
                IsDirty = _isDirty,
                OnSubscribedCallback = _onSubscribe,
                OnUnsubscribedCallback = _onUnsubscribe,
                Parent = _parent,
                PropertySet = new ParameterPropertySet(_identifier, _properties.Values),
                RequestSetValueCallback = requestCallback,
                SubscriptionManager = _subscriptionManager,
                Value = _value,
                ValueReporter = EntityPropertyReporter.Int64,
            }, _provider);
        }
    }
}
