/*
 * Holds a parameter node with a dictionary of property data sets and a non-null context object of
 * type T, which callbacks can read back through Context. Updates replace dictionary entries and
 * mark only the flags that changed as dirty. Visiting emits the identifier name plus the entries
 * selected by the required mask, each dispatched through PropertyDataSet.Accept to the typed Visit
 * overloads. Set requests and subscription events go to callbacks supplied at construction. The
 * set callback receives this typed instance, so it can use Context without a cast.
 */
#region Using Directives
using System;
using System.Collections.Generic;
using System.Linq;

using Lanrotor.Common;
using Lanrotor.Common.Extensions;
using Lanrotor.Common.Types;
using Lanrotor.Common.Validation;

using Lanrotor.Protocol.Drivers;
using Lanrotor.Protocol.Framework.Routing;
using Lanrotor.Protocol.Drivers.Extensions;
using Lanrotor.Protocol.Framework;
#endregion

namespace Lanrotor.Protocol.Framework.Gadgets.Model
{
    /// <summary>
    ///     Parameter with fixed nested property structure.
    /// </summary>
    /// <typeparam name="T">
    ///     Context object type.
    /// </typeparam>
    /// <seealso cref="Lanrotor.Protocol.Framework.Gadgets.Model.Parameter" />
    /// <seealso cref="Lanrotor.Protocol.Framework.IPropertyDataSetVisitor{Lanrotor.Protocol.Drivers.IEntityPropertyVisitor, Lanrotor.Common.Unit}" />
    public sealed class DynamicParameter<T> : Parameter,
        IPropertyDataSetVisitor<IEntityPropertyVisitor, Unit>
        where T : class
    {
        #region Private Types

        private readonly Identifier _identifier;

        /// <summary>
        /// Keyed by each data set's Property, so each flag holds at most one data set.
        /// </summary>
        private readonly Dictionary<Property, PropertyDataSet> _properties;

        /// <summary>
        /// Takes the typed parameter, so the handler can reach Context directly.
        /// </summary>
        private readonly Action<DynamicParameter<T>, IMessageQueue, Variant> _requestSetValue;

        /// <summary>
        /// May be null; it is invoked only through a null-conditional call, as is the unsubscribe
        /// callback below.
        /// </summary>
        private readonly Action<IMessageQueue, Parameter> _onSubscribe;

        private readonly Action<IMessageQueue, Parameter> _onUnsubscribe;
        #endregion

        #region Constructor
        /// <summary>
        /// A dirty mask of 0 gives the base a clean start, and a nonzero mask makes it start dirty
        /// with that mask. Duplicate Property values among the data sets make ToDictionary throw.
        /// </summary>
        internal DynamicParameter(INode parent, Identifier identifier, SubscriptionManager subscriptionManager, 
            IEnumerable<PropertyDataSet> properties, 
            Action<DynamicParameter<T>, IMessageQueue, Variant> requestSetValue, 
            Action<IMessageQueue, Parameter> onSubscribe, Action<IMessageQueue, Parameter> onUnsubscribe, 
            T context, Property initialDirtyState = 0)
            : base(parent, subscriptionManager, initialDirtyState != 0, initialDirtyState)
        {
            Contract.ArgumentNotNull(properties, "properties");
            // Context is required, while the subscription callbacks may be null.
            Contract.ArgumentNotNull(context, "context");

            Context = context;
            _identifier = identifier;
            _onSubscribe = onSubscribe;
            _onUnsubscribe = onUnsubscribe;
            _properties = properties.ToDictionary(property => property.Property);
            _requestSetValue = requestSetValue;
        }
        #endregion

        #region Public Methods
        public void AddOrUpdate(PropertyDataSet property)
        {
            Contract.ArgumentNotNull(property, "property");

            PropertyDataSet current = null;

            // An equal stored entry means nothing changed, so MarkDirty is not called.
            if (_properties.TryGetValue(property.Property, out current) && current.Equals(property))
            {
                // The property is already set to the given value
                return;
            }

            _properties[property.Property] = property;
            MarkDirty(property.Property, true);
        }

        /// <summary>
        /// Writes only entries that are new or unequal and ORs their flags. For example, changes at
        /// flags 2 and 8 give values = 10 and a single MarkDirty(10, true) call. No changes,
        /// including an empty sequence, mean no call. Each repeated flag in the input is compared
        /// with the dictionary as already updated, so the last one stays. There is no force option:
        /// equal entries are never rewritten.
        /// </summary>
        public void AddOrUpdate(IEnumerable<PropertyDataSet> properties)
        {
            Contract.ArgumentNotNull(properties, "properties");

            Property values = 0;
            PropertyDataSet current = null;

            foreach (var property in properties)
            {
                // Check if value changed
                if (!_properties.TryGetValue(property.Property, out current) || !current.Equals(property))
                {
                    _properties[property.Property] = property;
                    values |= property.Property;
                }
            }

            if (values != 0)
            {
                MarkDirty(values, true);
            }
        }
        #endregion

        #region Protected Methods
        protected override void RequestSetValue(IMessageQueue queue, Variant value)
        {
            // Forwards the set request unchanged to the constructor callback.
            _requestSetValue(this, queue, value);
        }

        protected override void Visit(IEntityPropertyVisitor node, Property required)
        {
            node.AddPropertyIfRequired(required, Property.Identifier, _identifier.Name);

            foreach (var property in _properties.Values)
            {
                // An entry is visited only when its flag shares a bit with required. With required
                // 0, no entries are visited.
                if ((property.Property & required) != 0)
                {
                    // Double dispatch: the data set picks the Visit overload matching its value
                    // type and passes node back as state.
                    property.Accept(this, node);
                }
            }
        }

        protected override void OnSubscribed(IMessageQueue queue)
        {
            base.OnSubscribed(queue);
            // Runs after base.OnSubscribed and is skipped when no callback was given.
            _onSubscribe?.Invoke(queue, this);
        }

        protected override void OnUnsubscribed(IMessageQueue queue)
        {
            base.OnUnsubscribed(queue);
            // Same order as subscribing: the base runs first, then the optional callback.
            _onUnsubscribe?.Invoke(queue, this);
        }
        #endregion

        #region INode
        public override Identifier Identifier { get { return _identifier; } }
        #endregion

        #region Public Properties
        /// <summary>
        /// Set once in the constructor and non-null, per the check there.
        /// </summary>
        public T Context { get; }
        #endregion

        #region IPropertyDataSetVisitor

        /// <summary>
        /// Each overload forwards the value to the entity visitor under the given flag and returns
        /// Unit.Ignore as an empty result.
        /// </summary>
        Unit IPropertyDataSetVisitor<IEntityPropertyVisitor, Unit>.Visit(Property property, bool value, IEntityPropertyVisitor state)
        {
            state.AddProperty(property, value);
            return Unit.Ignore;
        }

        Unit IPropertyDataSetVisitor<IEntityPropertyVisitor, Unit>.Visit(Property property, int value, IEntityPropertyVisitor state)
        {
            state.AddProperty(property, value);
            return Unit.Ignore;
        }

        Unit IPropertyDataSetVisitor<IEntityPropertyVisitor, Unit>.Visit(Property property, long value, IEntityPropertyVisitor state)
        {
            state.AddProperty(property, value);
            return Unit.Ignore;
        }

        Unit IPropertyDataSetVisitor<IEntityPropertyVisitor, Unit>.Visit(Property property, float value, IEntityPropertyVisitor state)
        {
            // Widens float to double before adding it.
            state.AddProperty(property, (double)value);
            return Unit.Ignore;
        }

        Unit IPropertyDataSetVisitor<IEntityPropertyVisitor, Unit>.Visit(Property property, double value, IEntityPropertyVisitor state)
        {
            state.AddProperty(property, value);
            return Unit.Ignore;
        }

        Unit IPropertyDataSetVisitor<IEntityPropertyVisitor, Unit>.Visit(Property property, string value, IEntityPropertyVisitor state)
        {
            state.AddProperty(property, value);
            return Unit.Ignore;
        }

        Unit IPropertyDataSetVisitor<IEntityPropertyVisitor, Unit>.Visit(Property property, byte[] value, IEntityPropertyVisitor state)
        {
            state.AddProperty(property, value);
            return Unit.Ignore;
        }

        Unit IPropertyDataSetVisitor<IEntityPropertyVisitor, Unit>.Visit(Property property, IEnumerable<byte> value, IEntityPropertyVisitor state)
        {
            // Materialises the byte sequence with AsArray before adding it.
            state.AddProperty(property, value.AsArray());
            return Unit.Ignore;
        }

        Unit IPropertyDataSetVisitor<IEntityPropertyVisitor, Unit>.Visit(Property property, IEnumerable<string> value, IEntityPropertyVisitor state)
        {
            state.AddProperty(property, value);
            return Unit.Ignore;
        }

        Unit IPropertyDataSetVisitor<IEntityPropertyVisitor, Unit>.Visit(Property property, IEnumerable<Tuple<int, string>> value, IEntityPropertyVisitor state)
        {
            state.AddProperty(property, value);
            return Unit.Ignore;
        }

        #endregion
    }
}
