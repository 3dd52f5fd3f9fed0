/*
 * Keeps a consumer-side copy of one Ember+ Glow parameter. Each incoming Glow parameter is
 * unpacked field by field into typed property data sets, stored one per property, and the
 * properties it carried are marked dirty. Visit later replays the stored sets whose property bits
 * match a requested mask, and each set calls back into the matching explicit visitor method, which
 * forwards the value to the entity property visitor. Value writes, subscribes and unsubscribes
 * become commands queued against the parameter's numeric path. A stream identifier, once received,
 * is exposed so that the root node can route stream collection entries here.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ember.Dtd.Glow;
using Lanrotor.Common;
using Lanrotor.Common.Extensions;
using Lanrotor.Common.Types;
using Lanrotor.Protocol.Drivers.EmberPlus.Consumer.Commands;
using Lanrotor.Protocol.Framework;
using Lanrotor.Protocol.Framework.Gadgets.Model;
using PFX = Lanrotor.Protocol.Framework.Gadgets;
using SubscriptionManager = Lanrotor.Protocol.Framework.Routing.SubscriptionManager;

namespace Lanrotor.Protocol.Drivers.EmberPlus.Consumer.Model
{
    using ParameterType = Ember.Dtd.Glow.ParameterType;

    internal sealed class Parameter : PFX.Model.Parameter<Ember.Dtd.Glow.Parameter, EntityAcceptContext>, IPropertyDataSetVisitor<IEntityPropertyVisitor, Unit>
    {
        private readonly int[] _path;
        private readonly Identifier _identifier;
        /// <summary>
        /// Holds the latest data set for each property. A later update of the same property
        /// replaces the earlier one, and entries are never removed, so a field missing from a later
        /// message keeps its previous value.
        /// </summary>
        private readonly Dictionary<Property, PropertyDataSet> _properties = new Dictionary<Property, PropertyDataSet>();
        /// <summary>
        /// Stays null until a message carries a stream identifier, and nothing here resets it
        /// afterwards.
        /// </summary>
        private long? _streamIdentifier;

        public Parameter(INode parent, Ember.Dtd.Glow.Parameter glow, SubscriptionManager manager)
            : base(parent, manager, true, Property.All)
        {
            // The identifier combines the Glow number with the Glow identifier string.
            _identifier = new Identifier(glow.Number, glow.Identifier);
            _path = glow.Path;
        }

        public Int32[] Path
        {
            get { return _path; }
        }

        /// <summary>
        /// The identifier the provider sends this parameter's stream values under, if any.
        /// </summary>
        public long? StreamIdentifier
        {
            get { return _streamIdentifier; }
        }

        /// <summary>
        /// Stores the data set under its property and returns that property's flag, so each caller
        /// can OR it into the mask of changed properties.
        /// </summary>
        private Property Set(PropertyDataSet property)
        {
            this._properties[property.Property] = property;
            return property.Property;
        }

        public override Identifier Identifier
        {
            get { return _identifier; }
        }

        protected override void AcceptOverride(Ember.Dtd.Glow.Parameter state, IMessageQueue queue, EntityAcceptContext context)
        {
            // A message without content changes nothing and marks nothing dirty.
            if (!state.HasContent)
            {
                return;
            }

            // Collects the flag of every field present in this message; only these flags are
            // marked dirty at the end.
            var properties = Property.None;
            var access = state.Access;
            if (access != null)
            {
                // The Glow access value is reduced to a writeable flag by
                // Transform.Primitive.IsWriteable.
                properties |= Set(PropertyDataSet.Create((Property.IsWriteable), Transform.Primitive.IsWriteable(access.Value)));
            }

            var description = state.Description;
            if (description != null)
            {
                properties |= Set(PropertyDataSet.Create((Property.Description), description));
            }

            var enumeration = state.Enumeration;
            if (enumeration != null)
            {
                // Each enumeration pair becomes a tuple whose number is the pair's Second value
                // cast to Int32 and whose text is its First value.
                properties |= Set(PropertyDataSet.Create((Property.ValueEnumeration), from tuple in enumeration select Tuple.Create((Int32)tuple.Second.Value, tuple.First)));
            }

            var factor = state.Factor;
            if (factor != null)
            {
                properties |= Set(PropertyDataSet.Create((Property.ValueFactor), factor.Value));
            }

            var format = state.Format;
            if (format != null)
            {
                properties |= Set(PropertyDataSet.Create((Property.ValueFormat), format));
            }

            var isOnline = state.IsOnline;
            if (isOnline != null)
            {
                properties |= Set(PropertyDataSet.Create((Property.IsOnline), isOnline.Value));
            }

            var streamIdentifier = state.StreamIdentifier;
            if (streamIdentifier != null)
            {
                // The stream identifier is kept so that stream collections reach this parameter.
                _streamIdentifier = streamIdentifier;
                // The stream flag is only ever set to true here, never back to false.
                properties |= Set(PropertyDataSet.Create((Property.IsStream), true));
            }

            // Picks the data set type from the Glow value's type: Integer and Enum both give an
            // integer, Octets gives a byte array. Any other type throws InvalidOperationException.
            // The data sets stored before that point stay stored, but MarkDirty below is not
            // reached.
            Func<Property, Value, PropertyDataSet> converter = delegate(Property property, Value glow)
            {
                switch (glow.Type)
                {
                    case ParameterType.Boolean:
                        return PropertyDataSet.Create(property, glow.AsBoolean);
                    case ParameterType.Integer:
                    case ParameterType.Enum:
                        return PropertyDataSet.Create(property, glow.AsInteger);
                    case ParameterType.Octets:
                        return PropertyDataSet.Create(property, glow.AsOctets.AsArray);
                    case ParameterType.Real:
                        return PropertyDataSet.Create(property, glow.AsReal);
                    case ParameterType.String:
                        return PropertyDataSet.Create(property, glow.AsString);
                    default:
                        throw new InvalidOperationException(String.Format("{0} contains value of invalid type ({1})", property, glow.Type));
                }
            };

            // Maximum and minimum go through the converter, so their stored type follows the type
            // the provider sent rather than a fixed type.
            var maximum = state.Maximum;
            if (maximum != null)
            {
                properties |= Set(converter(Property.ValueMax, maximum));
            }

            var minimum = state.Minimum;
            if (minimum != null)
            {
                properties |= Set(converter(Property.ValueMin, minimum));
            }

            var schemaIdentifiers = state.SchemaIdentifiers;
            if (schemaIdentifiers != null)
            {
                properties |= Set(PropertyDataSet.Create((Property.SchemaIdentifier), schemaIdentifiers));
            }

            var formula = state.Formula;
            if (formula != null)
            {
                // Each formula direction is stored only when IsVisible holds for it, so a message
                // can set FormulaRx without FormulaTx.
                if (formula.Value.ProviderToConsumer.IsVisible())
                {
                    properties |= Set(PropertyDataSet.Create((Property.FormulaRx), formula.Value.ProviderToConsumer));
                }

                if (formula.Value.ConsumerToProvider.IsVisible())
                {
                    properties |= Set(PropertyDataSet.Create((Property.FormulaTx), formula.Value.ConsumerToProvider));
                }
            }

            var value = state.Value;
            if (value != null)
            {
                properties |= Set(converter(Property.Value, value));
            }

            // If no known field was present, the mask is Property.None.
            MarkDirty(properties, true);
        }

        protected override void RequestSetValue(IMessageQueue queue, Variant value)
        {
            // Sends one SetParameter holding a single (path, value) pair. The stored Value is not
            // changed here; in this class it changes only when a later message passes through
            // AcceptOverride.
            queue.Enqueue(new SetParameter(new[] { Tuple.Create(_path, value) }));
        }

		/// <summary>
		/// Only data sets whose property flag shares a bit with the required mask are replayed, in
		/// dictionary enumeration order.
		/// </summary>
		protected override void Visit(IEntityPropertyVisitor node, Property required)
		{
			foreach (var property in _properties.Values)
			{
				if ((property.Property & required) != 0)
				{
					// Double dispatch: the data set calls one of the typed Visit methods below,
					// with node passed through as the state.
					property.Accept(this, node);
				}
			}
		}

        protected override void OnSubscribed(IMessageQueue queue)
        {
            base.OnSubscribed(queue);
            // The base handling runs first, then a Subscribe command for this parameter's path is
            // queued.
            queue.Enqueue(new Subscribe(_path));
        }

        protected override void OnUnsubscribed(IMessageQueue queue)
        {
            base.OnUnsubscribed(queue);
            // Mirrors OnSubscribed by queueing an Unsubscribe for the same path after the base
            // handling.
            queue.Enqueue(new Unsubscribe(_path));
        }

        Unit IPropertyDataSetVisitor<IEntityPropertyVisitor, Unit>.Visit(Property property, Boolean value, IEntityPropertyVisitor state)
        {
            state.AddProperty(property, value);
            return Unit.Ignore;
        }

        Unit IPropertyDataSetVisitor<IEntityPropertyVisitor, Unit>.Visit(Property property, Int32 value, IEntityPropertyVisitor state)
        {
            state.AddProperty(property, value);
            return Unit.Ignore;
        }

        Unit IPropertyDataSetVisitor<IEntityPropertyVisitor, Unit>.Visit(Property property, Int64 value, IEntityPropertyVisitor state)
        {
            state.AddProperty(property, value);
            return Unit.Ignore;
        }

        Unit IPropertyDataSetVisitor<IEntityPropertyVisitor, Unit>.Visit(Property property, Single value, IEntityPropertyVisitor state)
        {
            // Single values are widened to Double, so visitors receive only Double for real
            // numbers.
            state.AddProperty(property, (Double)value);
            return Unit.Ignore;
        }

        Unit IPropertyDataSetVisitor<IEntityPropertyVisitor, Unit>.Visit(Property property, Double value, IEntityPropertyVisitor state)
        {
            state.AddProperty(property, value);
            return Unit.Ignore;
        }

        Unit IPropertyDataSetVisitor<IEntityPropertyVisitor, Unit>.Visit(Property property, String value, IEntityPropertyVisitor state)
        {
            state.AddProperty(property, value);
            return Unit.Ignore;
        }

        Unit IPropertyDataSetVisitor<IEntityPropertyVisitor, Unit>.Visit(Property property, Byte[] value, IEntityPropertyVisitor state)
        {
            state.AddProperty(property, value);
            return Unit.Ignore;
        }

        Unit IPropertyDataSetVisitor<IEntityPropertyVisitor, Unit>.Visit(Property property, IEnumerable<Byte> value, IEntityPropertyVisitor state)
        {
            // Byte sequences are turned into an array with AsArray before they reach the visitor.
            state.AddProperty(property, value.AsArray());
            return Unit.Ignore;
        }

        Unit IPropertyDataSetVisitor<IEntityPropertyVisitor, Unit>.Visit(Property property, IEnumerable<String> value, IEntityPropertyVisitor state)
        {
            state.AddProperty(property, value);
            return Unit.Ignore;
        }

        Unit IPropertyDataSetVisitor<IEntityPropertyVisitor, Unit>.Visit(Property property, IEnumerable<Tuple<Int32, String>> value, IEntityPropertyVisitor state)
        {
            state.AddProperty(property, value);
            return Unit.Ignore;
        }
    }
}
