/*
 * Turns a function entity into a Glow Function at the base path extended by the entity's number.
 * The constructor converts the arguments and results through Primitive.FunctionItem and presets
 * the identifier from the entity's name. It then has the entity visit the requested properties,
 * and only Identifier and Description strings are copied onto the result.
 */
using System.Linq;
using Ember.Dtd.Glow;

namespace Lanrotor.Protocol.Drivers.EmberPlus.Transform
{
    internal struct Function
    {
        public static Ember.Dtd.Glow.Function Create(ObjectIdentifier basePath, IFunction entity, Property properties = Property.All)
        {
            var visitor = new Visitor(basePath.Append(entity.Identifier.Number), entity, properties);
            return visitor.Result;
        }

        private struct Visitor : IEntityPropertyVisitor
        {
            public Visitor(ObjectIdentifier path, IFunction entity, Property properties)
            {
                // The identifier is preset here, so it is present even when properties leaves out
                // Identifier. A visited Identifier value overwrites it.
                Result = new Ember.Dtd.Glow.Function(path.AsArray)
                {
                    Arguments = entity.Arguments.Select(argument => Primitive.FunctionItem(argument)).ToArray(),
                    Result = entity.Result.Select(result => Primitive.FunctionItem(result)).ToArray(),
                    Identifier = entity.Identifier.Name
                };

                // Visit receives a boxed copy of this struct. Result is a reference to one
                // Function object, so the copy's writes still reach the object returned by Create.
                entity.Visit(this, properties);
            }

            public Ember.Dtd.Glow.Function Result { get; }

            void IEntityPropertyVisitor.AddProperty(Property property, System.Collections.Generic.IEnumerable<System.Tuple<int, string>> enumeration)
            {
            }

            void IEntityPropertyVisitor.AddProperty(Property property, long value)
            {
            }

            void IEntityPropertyVisitor.AddProperty(Property property, byte[] value)
            {
            }

            void IEntityPropertyVisitor.AddProperty(Property property, System.Collections.Generic.IEnumerable<string> enumeration)
            {
            }

            void IEntityPropertyVisitor.AddProperty(Property property, double value)
            {
            }

            void IEntityPropertyVisitor.AddProperty(Property property, bool value)
            {
            }

            void IEntityPropertyVisitor.AddProperty(Property property, string value)
            {
                // Every other string property, and every property of any other type, is ignored.
                if (property == Property.Identifier)
                {
                    Result.Identifier = value;
                }
                else if (property == Property.Description)
                {
                    Result.Description = value;
                }
            }
        }
    }
}
