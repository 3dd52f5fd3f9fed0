/*
 * Builds an Ember+ Glow parameter message from a framework parameter entity. Create works out the
 * parameter's path and hands it to a Visitor, which creates an empty Glow parameter and then asks
 * the entity to visit itself with the requested property mask. The entity calls back into the
 * typed AddProperty overloads. Each overload copies the properties it knows into the result and
 * ignores any others. Parameters flagged as streams are registered in the stream cache, and the
 * index it returns is stored in the result. The two formula directions arrive in separate calls
 * and are merged into one Formula.
 */
namespace Lanrotor.Protocol.Drivers.EmberPlus.Transform
{
    using Lanrotor.Protocol.Framework;
    using Lanrotor.Protocol.Framework.Gadgets;

    using Lanrotor.Common.Extensions;

    using Octets = Ember.Ber.Octets;
    using EmberParameter = Ember.Dtd.Glow.Parameter;
    using Ember.Dtd.Glow;
    using System.Linq;

    /// <summary>
    /// Provides <see cref="EmberParameter"/> instances from a
    /// <see cref="IParameter"/> instance.
    /// </summary>
    internal struct Parameter
    {
        #region Create
        /// <summary>
        /// Creates a new Ember+ <see cref="EmberParameter"/> command from a
        /// <see cref="IParameter"/> entity.
        /// </summary>
        /// <param name="basePath">parent node path</param>
        /// <param name="entity">command content.</param>
        /// <param name="properties">requested property mask.</param>
        /// <param name="cache">stream cache store.</param>
        /// <returns>the new command.</returns>
        public static EmberParameter Create(ObjectIdentifier basePath, IParameter entity, Property properties, StreamCache cache)
        {
            // The parameter's path is the parent path extended by the entity's identifier number.
            // All of the work happens inside the Visitor constructor, so Result is already
            // complete when it is read here.
            return new Visitor(basePath.Append(entity.Identifier.Number), entity, properties, cache).Result;
        }
        #endregion
        #region Visitor
        /// <summary>
        /// Passing this struct to Visit as an interface boxes a copy of it. That is harmless here,
        /// because every copy holds the same EmberParameter reference, so the callbacks fill the
        /// very object that Result returns.
        /// </summary>
        private struct Visitor : IEntityPropertyVisitor
        {
            /// <summary>
            /// The one output object. It is created in the constructor and only ever mutated
            /// afterwards, never replaced.
            /// </summary>
            readonly private EmberParameter _result;
            /// <summary>
            /// Kept so that IsStream can build the entity's own identifier when it registers the
            /// stream.
            /// </summary>
            readonly private IParameter _entity;
            /// <summary>
            /// May be null. In that case stream registration is skipped and no StreamIdentifier is
            /// set.
            /// </summary>
            readonly private StreamCache _cache;

            /// <summary>
            /// <see cref="IEntityPropertyVisitor"/> implementation.
            /// Initializes a new instance of <see cref="Visitor"/>.
            /// </summary>
            /// <param name="path">canonical container identifier.</param>
            /// <param name="entity">command content.</param>
            /// <param name="properties">requested property mask.</param>
            /// <param name="cache">stream cache store.</param>
            public Visitor(ObjectIdentifier path, IParameter entity, Property properties, StreamCache cache)
            {
                // --- Initialize members
                _result = new EmberParameter(path.AsArray, default(Command));
                // Both fields must be set before this is handed to Visit. A struct needs every
                // field assigned before this can be passed out, and the callbacks read both
                // fields.
                _cache = cache;
                _entity = entity;

                // --- Retrieve properties
                entity.Visit(this, properties);
            }

            /// <summary>
            /// Gets result value.
            /// </summary>
            public EmberParameter Result
            {
                // Returns the same reference that the callbacks wrote to, so reading it never
                // copies the message.
                get { return _result; }
            }

            // --- IEntityPropertyVisitor Implementation ---
            #region IEntityPropertyVisitor

            void IEntityPropertyVisitor.AddProperty(Property property, long value)
            {
                // Any property not listed here is silently ignored. The same holds in every other
                // overload.
                switch (property)
                {
                    case Property.Value:
                        Result.Value = new Value(value);
                        break;

                    case Property.ValueFactor:
                        // The factor is narrowed to 32 bits. In the default unchecked context,
                        // 4294967297 becomes 1.
                        Result.Factor = (long)(int)value;
                        break;

                    case Property.ValueMax:
                        Result.Maximum = new Value(value);
                        break;

                    case Property.ValueMin:
                        Result.Minimum = new Value(value);
                        break;
                }
            }

            /// <summary>
            /// A null array is dropped early, so Value stays unset instead of holding empty octets.
            /// </summary>
            void IEntityPropertyVisitor.AddProperty(Property property, byte[] value)
            {
                if (value == null)
                {
                    return;
                }

                // Only Value accepts raw bytes. Any other property passed with a byte array is
                // ignored.
                switch (property)
                {
                    case Property.Value:
                        Result.Value = new Value(new Octets(value));
                        break;
                }
            }

            void IEntityPropertyVisitor.AddProperty(Property property, System.Collections.Generic.IEnumerable<System.Tuple<int, string>> enumeration)
            {
                switch (property)
                {
                    // Item1 is the number and Item2 is the name, and the pair takes the name
                    // first. For example, (3, "Red") becomes ("Red", 3).
                    case Property.ValueEnumeration:
                        Result.Enumeration = enumeration
                            .Select(tuple => new StringIntegerPair(tuple.Item2, tuple.Item1))
                            .ToArray();
                        break;
                }
            }

            void IEntityPropertyVisitor.AddProperty(Property property, System.Collections.Generic.IEnumerable<string> enumeration)
            {
                switch (property)
                {
                    // Plain strings are numbered by their position, starting at zero. For example,
                    // ["Off", "On"] gives Off=0 and On=1.
                    case Property.ValueEnumeration:
                        Result.Enumeration = enumeration
                            .Select((value, index) => new StringIntegerPair(value, index))
                            .ToArray();
                        break;
                }
            }

            void IEntityPropertyVisitor.AddProperty(Property property, double value)
            {
                switch (property)
                {
                    case Property.Value:
                        Result.Value = new Value(value);
                        break;

                    case Property.ValueMax:
                        Result.Maximum = new Value(value);
                        break;

                    case Property.ValueMin:
                        Result.Minimum = new Value(value);
                        break;
                }
            }

            void IEntityPropertyVisitor.AddProperty(Property property, bool value)
            {
                // IsOnline, IsCommand and IsWriteable are handled before the switch. Each returns
                // at once, so none of them can fall through to the Value case.
                if (property == Property.IsOnline)
                {
                    Result.IsOnline = value;
                    return;
                }

                // The passed value is ignored here. Any call for IsCommand, including a false one,
                // turns the parameter into a Trigger.
                if (property == Property.IsCommand)
                {
                    Result.Type = ParameterType.Trigger;
                    return;
                }

                if (property == Property.IsWriteable)
                {
                    // False gives read-only access. The Write-only access level is never produced
                    // here.
                    Result.Access = value ? Access.ReadWrite : Access.Read;
                    return;
                }

                switch (property)
                {
                    case Property.Value:
                        Result.Value = new Value(value);
                        break;

                    case Property.IsStream:
                        // Registration happens only for a true flag with a cache present. A false
                        // flag clears nothing and leaves StreamIdentifier unset.
                        if (value && _cache != null)
                        {
                            int index;

                            _cache.Register(new ObjectIdentifier(_entity), out index);

                            // The index comes from the cache's out parameter and becomes the
                            // parameter's stream identifier.
                            Result.StreamIdentifier = index;
                        }
                        break;
                }
            }

            void IEntityPropertyVisitor.AddProperty(Property property, string value)
            {
                // Strings also supply the metadata fields, not just the value.
                switch (property)
                {
                    case Property.Value:
                        Result.Value = new Value(value);
                        break;

                    case Property.Identifier:
                        Result.Identifier = value;
                        break;

                    case Property.Description:
                        Result.Description = value;
                        break;

                    case Property.SchemaIdentifier:
                        Result.SchemaIdentifiers = value;
                        break;

                    case Property.ValueFormat:
                        Result.Format = value;
                        break;

                    case Property.FormulaTx:
                    case Property.FormulaRx:

                        var consumer = string.Empty;
                        var provider = string.Empty;

                        // The first formula call creates an empty Formula, so the second call can
                        // read its partner's stored text.
                        if (!Result.Formula.HasValue)
                        {
                            Result.Formula = new Formula();
                        }

                        // FormulaTx fills the consumer-to-provider slot and keeps any stored
                        // provider-to-consumer text. FormulaRx does the reverse. For example, Rx
                        // "x*2" followed by Tx "x/2" gives Formula("x*2", "x/2"), and the result
                        // is the same whichever call comes first.
                        if (property == Property.FormulaTx)
                        {
                            // The stored provider-to-consumer text is kept in its own slot.
                            if (Result.Formula.Value.ProviderToConsumer.IsVisible())
                            {
                                provider = Result.Formula.Value.ProviderToConsumer;
                            }

                            consumer = value;
                        }
                        else if (property == Property.FormulaRx)
                        {
                            // Stored text that fails IsVisible is not carried over, so that slot
                            // is rebuilt as an empty string.
                            if (Result.Formula.Value.ConsumerToProvider.IsVisible())
                            {
                                consumer = Result.Formula.Value.ConsumerToProvider;
                            }

                            provider = value;
                        }

                        // The constructor takes the provider-to-consumer text first and the
                        // consumer-to-provider text second. Any side that was not set stays empty.
                        Result.Formula = new Formula(provider, consumer);

                        break;
                }
            }
            #endregion
        }
        #endregion
    }
}
