/*
 * Sets a parameter's value from an Ember+ parameter message, either on a plain parameter or on a
 * parameter reached through a matrix tail via MatrixContent. The set request is always queued
 * first. The nested IsSameValue visitor then reads the parameter's current Value property, and
 * only when it already equals the requested value is a Value-only parameter element appended to
 * the context.
 */
using System;
using System.Linq;
using Ember.Dtd.Glow;
using Lanrotor.Common.Extensions;
using Lanrotor.Common.Types;
using Lanrotor.Protocol;
using Lanrotor.Protocol.Framework.Binding;
using Parameter = Lanrotor.Protocol.Drivers.EmberPlus.Transform.Parameter;
using Primitive = Lanrotor.Protocol.Drivers.EmberPlus.Transform.Primitive;

namespace Lanrotor.Protocol.Drivers.EmberPlus.Provider.Commands
{
    internal sealed class SetParameter<T> : Command<T>
    {
        private readonly StreamCache _cache;

        public SetParameter(Ember.Dtd.Glow.Parameter glow, CodecStream consumer, IdentifierBinding<T> binding, ObjectIdentifier identifier, StreamCache cache)
            : base(consumer, binding, identifier)
        {
            _cache = cache;
            // The Glow value is converted once and reused for the request and for the comparison.
            Value = Primitive.Value(glow.Value);
        }

        public Variant Value { get; }

        protected override void Visit(IParameter entity, CommandContext context)
        {
            entity.RequestSetValue(context.Queue, Value);

            // A null parameter or an unmatched value type makes Get return false, so nothing is
            // appended.
            if (IsSameValue.Get(Value, entity))
            {
                // Parameter.Create takes the parent path, as in GetDirectory, so the parameter's
                // own number is dropped from the end.
                context.Append(Parameter.Create(context.BasePathWithBinding.Head(context.BasePathWithBinding.Count - 1), entity, Property.Value, _cache));
            }
        }

        protected override void Visit(IMatrixNode entity, CommandContext context)
        {
            // An unrecognised or unresolved tail leaves the command without effect.
            var parameter = MatrixContent.GetAssociatedParameterOrNull(entity, context.Tail);
            if (parameter == null)
            {
                return;
            }

            parameter.RequestSetValue(context.Queue, Value);
            if (IsSameValue.Get(Value, parameter))
            {
                // Dropping the last tail element gives the parent path. For example, tail
                // [LabelsNode, 1, 1, 4] gives base+[LabelsNode, 1, 1].
                var parametersTail = context.Tail.Head(context.Tail.Count - 1);
                var parametersPath = context.BasePathWithBinding.Append(parametersTail.ToArray());
                context.Append(Parameter.Create(parametersPath, parameter, Property.Value, _cache));
            }
        }

        // ReSharper disable once InconsistentNaming
        private sealed class IsSameValue : IEntityPropertyVisitor
        {
            /// <summary>
            /// The requested value. _result starts false and is set only by an overload whose type
            /// matches it.
            /// </summary>
            private readonly Variant _value;
            private Boolean _result;

            public static Boolean Get(Variant value, IParameter parameter)
            {
                if (parameter == null)
                {
                    return false;
                }

                var visitor = new IsSameValue(value);
                // Only the Value property is requested, and DismissProperty ignores any other
                // property that still arrives.
                parameter.Visit(visitor, Property.Value);
                return visitor._result;
            }

            private IsSameValue(Variant value)
            {
                _value = value;
            }

            private Boolean DismissProperty(Property property)
            {
                return property != Property.Value;
            }

            void IEntityPropertyVisitor.AddProperty(Property property, Int64 value)
            {
                if (DismissProperty(property) || !_value.IsNumeric)
                {
                    return;
                }

                // Any numeric variant is compared as Int64 against an integer value.
                _result = (_value.AsInt64() == value);
            }

            void IEntityPropertyVisitor.AddProperty(Property property, Byte[] value)
            {
                // Byte values are compared only when the variant holds octets. Two null values
                // count as equal.
                if (DismissProperty(property) || _value.Type != VariantType.Octets)
                {
                    return;
                }

                var otherValue = _value.AsOctets();
                if (otherValue == null && value == null)
                {
                    _result = true;
                }
                else if (otherValue == null || value == null)
                {
                    return;
                }
                else if (otherValue.Length != value.Length)
                {
                    return;
                }
                else
                {
                    _result = ArrayExtension.IsRangeEqual(otherValue, 0, value, 0, value.Length);
                }
            }

            /// <summary>
            /// Enumeration and string-list values never set _result, so comparisons against them
            /// report false.
            /// </summary>
            void IEntityPropertyVisitor.AddProperty(Property property, System.Collections.Generic.IEnumerable<System.Tuple<int, string>> enumeration)
            {
                // Nothing to do here.
            }

            void IEntityPropertyVisitor.AddProperty(Property property, System.Collections.Generic.IEnumerable<string> value)
            {
                // Nothing to do here.
            }

            void IEntityPropertyVisitor.AddProperty(Property property, Double value)
            {
                if (DismissProperty(property) || !_value.IsNumeric)
                {
                    return;
                }

                // The difference must be below double.Epsilon, which in practice means exact
                // equality. NaN never matches.
                _result = Math.Abs(_value.AsDouble() - value) < double.Epsilon;
            }

            void IEntityPropertyVisitor.AddProperty(Property property, Boolean value)
            {
                if (DismissProperty(property) || _value.Type != VariantType.Bool)
                {
                    return;
                }

                _result = _value.AsBool() == value;
            }

            void IEntityPropertyVisitor.AddProperty(Property property, System.String value)
            {
                if (DismissProperty(property) || _value.Type != VariantType.String)
                {
                    return;
                }

                // String comparison uses the == operator, which is ordinal and case-sensitive.
                _result = _value.AsString() == value;
            }
        }
    }
}
