/*
 * Builds Parameter<T, EntityAcceptContext, T> instances whose concrete type is decided by a
 * caller-supplied constructor function. With calls store property data, dirty state, subscription
 * callbacks, a set-value callback, the initial value and an optional parameter cache on this
 * instance, and return it for chaining. Finish wires the set-value path, through the cache when
 * one is present. It packs everything with the reporter into a ParameterCreateContext<T> and
 * returns whatever the function builds from it.
 */
using System;
using Lanrotor.Protocol.Drivers;
using Lanrotor.Protocol.Framework.Routing;
using Lanrotor.Common.Validation;
using System.Collections.Generic;

namespace Lanrotor.Protocol.Framework.Gadgets.Model.Impl
{

    internal sealed class ParameterFactory<T> : IParameterFactory<T>
    {
        private readonly Dictionary<Property, PropertyDataSet> _properties = new Dictionary<Property, PropertyDataSet>();
        private readonly INode _parent;
        private readonly IEntityPropertyReporter<T> _reporter;
        private readonly Identifier _identifier;
        private readonly SubscriptionManager _subscriptionManager;
        /// <summary>
        /// Receives the assembled context in Finish and decides which Parameter subclass is
        /// created, for example ctx =&gt; new Parameter&lt;T&gt;(ctx) from Impl.
        /// </summary>
        private readonly Func<ParameterCreateContext<T>, Parameter<T, EntityAcceptContext, T>> _factory;
        private Action<IMessageQueue, Parameter> _onSubscribe;
        private Action<IMessageQueue, Parameter> _onUnsubscribe;
        private Action<IMessageQueue, Lanrotor.Common.Types.Variant> _requestSetValueCallback;
        private IParameterCache _parameterCache;
        private Property _flags;
        private bool _isDirty;
        /// <summary>
        /// Holds default(T) until With(T) is called, and that default becomes the parameter's
        /// initial value.
        /// </summary>
        private T _value;

        public ParameterFactory(INode parent, Identifier identifier, SubscriptionManager subscriptionManager, IEntityPropertyReporter<T> reporter, Func<ParameterCreateContext<T>, Parameter<T, EntityAcceptContext, T>> factory)
        {
            Lanrotor.Common.Validation.Contract.ArgumentNotNull(parent, nameof(parent));
            Lanrotor.Common.Validation.Contract.ArgumentNotNull(subscriptionManager, nameof(subscriptionManager));
            Lanrotor.Common.Validation.Contract.ArgumentNotNull(factory, nameof(factory));
            Lanrotor.Common.Validation.Contract.ArgumentNotNull(reporter, nameof(reporter));

            _factory = factory;
            _reporter = reporter;
            _parent = parent;
            _identifier = identifier;
            _subscriptionManager = subscriptionManager;
            _requestSetValueCallback = (q, v) => { };
        }

        IParameterFactory<T> IParameterFactory<T>.With(PropertyDataSet property)
        {
            // Keyed by Property: a second data set for the same property replaces the first.
            _properties[property.Property] = property;
            return this;
        }

        IParameterFactory<T> IParameterFactory<T>.With(IEnumerable<PropertyDataSet> properties)
        {
            foreach (var pt in properties)
            {
                _properties[pt.Property] = pt;
            }
            return this;
        }

        /// <summary>
        /// Both values are overwritten, not merged: With(true, Value) followed by With(false, Name)
        /// leaves isDirty false and flags Name.
        /// </summary>
        IParameterFactory<T> IParameterFactory<T>.With(bool isDirty, Property flags)
        {
            _isDirty = isDirty;
            _flags = flags;
            return this;
        }

        IParameterFactory<T> IParameterFactory<T>.With(Action<IMessageQueue, Lanrotor.Common.Types.Variant> requestSetValue)
        {
            _requestSetValueCallback = requestSetValue;
            return this;
        }

        /// <summary>
        /// Other CallbackType values are ignored; passing null clears the chosen callback.
        /// </summary>
        IParameterFactory<T> IParameterFactory<T>.With(CallbackType type, Action<IMessageQueue, Parameter> callback)
        {
            switch (type)
            {
                case CallbackType.Subscribed: _onSubscribe = callback; break;
                case CallbackType.Unsubscribed: _onUnsubscribe = callback; break;
            }
            return this;
        }

        IParameterFactory<T> IParameterFactory<T>.With(T value)
        {
            _value = value;
            return this;
        }

        IParameterFactory<T> IParameterFactory<T>.With(IParameterCache parameterCache)
        {
            _parameterCache = parameterCache;
            return this;
        }

        Parameter<T, EntityAcceptContext, T> IParameterFactory<T>.Finish()
        {
            RequestSetValue requestCallback = null;
            if (_parameterCache != null)
            {
                // Locals pin the cache and callback present at this Finish, so later With calls
                // don't change the request path already bound.
                var cache = _parameterCache;
                var callback = _requestSetValueCallback;
                requestCallback = RequestSetValue.Bind((parameter, queue, value) =>
                {
                    // The cache receives the parameter, queue and value plus a continuation. When
                    // the cache invokes that continuation, the parameter argument is dropped and
                    // the stored callback runs with the queue and value.
                    cache.RequestSetParameter(parameter, queue, value, (_, q, v) => callback(q, v));
                });
            }
            else
            {
                // Without a cache, the stored callback, a no-op by default, is bound directly.
                requestCallback = RequestSetValue.Bind(_requestSetValueCallback);
            }

            var context = new ParameterCreateContext<T>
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
                ValueReporter = _reporter,
            };
            return _factory(context);
        }
    }
}
