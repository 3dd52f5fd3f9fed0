/*
 * Builds a Glow Node for a matrix node entity at the base path extended by the entity's number.
 * The constructor presets the entity's name as identifier when the owning matrix's identifier is
 * not Identifier.Invalid. The entity then visits the requested properties, and IsOnline,
 * Identifier, Description and SchemaIdentifier are copied. A visited Identifier is applied only
 * when no identifier was preset.
 */
using System.Collections.Generic;
using Ember.Dtd.Glow;
using Lanrotor.Protocol.Drivers;
using Lanrotor.Common.Extensions;

namespace Lanrotor.Protocol.Drivers.EmberPlus.Transform
{
    internal struct MatrixNode
    {
        public static Ember.Dtd.Glow.Node Create(ObjectIdentifier basePath, IMatrixNode entity, Property properties)
        {
            var visitor = new Visitor(basePath.Append(entity.Identifier.Number), entity, properties);
            return visitor.Result;
        }

        private struct Visitor : IEntityPropertyVisitor
        {
            public Visitor(ObjectIdentifier path, IMatrixNode entity, Property properties)
            {
                Result = new Ember.Dtd.Glow.Node(path.AsArray);
                // The check is on the matrix's identifier, but the name written is the node
                // entity's own identifier name.
                if (!entity.Matrix.Properties.Identifier.Equals(Identifier.Invalid))
                {
                    Result.Identifier = entity.Identifier.Name;
                }
                // The boxed copy shares the same Result node object, so the writes made during
                // Visit reach the returned node.
                entity.Visit(this, properties);
            }

            public Ember.Dtd.Glow.Node Result { get; }

            void IEntityPropertyVisitor.AddProperty(Property property, long value)
            {
            }

            void IEntityPropertyVisitor.AddProperty(Property property, byte[] value)
            {
            }

            void IEntityPropertyVisitor.AddProperty(Property property, IEnumerable<System.Tuple<int, string>> enumeration)
            {
            }

            void IEntityPropertyVisitor.AddProperty(Property property, IEnumerable<string> enumeration)
            {
            }

            void IEntityPropertyVisitor.AddProperty(Property property, double value)
            {
            }

            void IEntityPropertyVisitor.AddProperty(Property property, bool value)
            {
                if (property == Property.IsOnline)
                {
                    Result.IsOnline = value;
                }
            }

            void IEntityPropertyVisitor.AddProperty(Property property, string value)
            {
                // When the constructor already set a name, a reported Identifier value is skipped,
                // so the preset name wins.
                if (property == Property.Identifier && Result.Identifier.IsNullOrEmpty())
                {
                    Result.Identifier = value;
                }
                else if (property == Property.Description)
                {
                    Result.Description = value;
                }
                else if (property == Property.SchemaIdentifier)
                {
                    // The schema identifier string is stored as schema identifiers.
                    Result.SchemaIdentifiers = value;
                }
            }
        }
    }
}
