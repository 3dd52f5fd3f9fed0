/*
 * Builds a StreamParameter<T> from property data, dirty state, subscription callbacks and an
 * initial value gathered through chained With calls. Set-value callbacks and parameter caches are
 * accepted by the interface but not stored, as the built parameter discards set requests. Finish
 * adds an IsStream entry and packs the state with the value reporter into a
 * ParameterCreateContext<T>. It then hands that context, with the optional reset function, to the
 * StreamParameter<T> constructor.
 */
using System;
using Lanrotor.Common.Validation;
using Lanrotor.Protocol.Drivers;
using Lanrotor.Protocol.Framework.Routing;
using System.Collections.Generic;

namespace Lanrotor.Protocol.Framework.Gadgets.Model.Impl
{
    internal sealed class StreamParameterFactory<T> : IParameterFactory<T>
    {
        private readonly Dictionary<Property, PropertyDataSet> _properties = new Dictionary<Property, PropertyDataSet>();
        private readonly INode _parent;
        private readonly Identifier _identifier;
        /// <summary>
        /// Optional reset mapping passed through to StreamParameter&lt;T&gt;; null leaves the value
        /// as is when the dirty state resets.
        /// </summary>
        private readonly Func<T, T> _onDirtyStateReset;
        private readonly IEntityPropertyReporter<T> _valueReporter;
        private readonly SubscriptionManager _subscriptionManager;
        private Action<IMessageQueue, Parameter> _onSubscribe;
        private Action<IMessageQueue, Parameter> _onUnsubscribe;
        private bool _isDirty;
        private Property _flags;
        private T _value;

        public StreamParameterFactory(INode parent, Identifier identifier, SubscriptionManager subscriptionManager, IEntityPropertyReporter<T> reporter, Func<T, T> onDirtyStateReset = null)
        {
            Lanrotor.Common.Validation.Contract.ArgumentNotNull(parent, nameof(parent));
            Lanrotor.Common.Validation.Contract.ArgumentNotNull(subscriptionManager, nameof(subscriptionManager));
            Lanrotor.Common.Validation.Contract.ArgumentNotNull(reporter, nameof(reporter));

            _parent = parent;
            _identifier = identifier;
            _subscriptionManager = subscriptionManager;
            _onDirtyStateReset = onDirtyStateReset;
            _valueReporter = reporter;
        }

        IParameterFactory<T> IParameterFactory<T>.With(PropertyDataSet property)
        {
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
        /// Last call wins for both values: With(true, Value) followed by With(false, Name) leaves
        /// isDirty false and flags Name.
        /// </summary>
        IParameterFactory<T> IParameterFactory<T>.With(bool isDirty, Property flags)
        {
            _isDirty = isDirty;
            _flags = flags;
            return this;
        }

        /// <summary>
        /// Returns without storing the callback; Finish always passes a null request callback.
        /// </summary>
        IParameterFactory<T> IParameterFactory<T>.With(Action<IMessageQueue, Lanrotor.Common.Types.Variant> requestSetValue)
        {
            return this;
        }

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

        /// <summary>
        /// The cache is not stored, so set requests never go through a cache.
        /// </summary>
        IParameterFactory<T> IParameterFactory<T>.With(IParameterCache parameterCache)
        {
            return this;
        }

        Parameter<T, EntityAcceptContext, T> IParameterFactory<T>.Finish()
        {
            // Always forces IsStream to true, overriding any IsStream entry supplied through
            // With.
            _properties[Property.IsStream] = PropertyDataSet.Create(Property.IsStream, true);
            // The IsStream entry written above remains in this factory's dictionary, so it is also
            // present for any later Finish call.
            var context = new ParameterCreateContext<T>
            {
                DirtyFlags = _flags,
                IsDirty = _isDirty,
                OnSubscribedCallback = _onSubscribe,
                OnUnsubscribedCallback = _onUnsubscribe,
                Parent = _parent,
                PropertySet = new ParameterPropertySet(_identifier, _properties.Values),
                RequestSetValueCallback = null,
                SubscriptionManager = _subscriptionManager,
                Value = _value,
                ValueReporter = _valueReporter,
            };
            return new StreamParameter<T>(context, _onDirtyStateReset);
        }
    }
}
