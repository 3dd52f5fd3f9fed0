/*
 * Builds Glow Nodes for plain node entities. Create places the node at the base path extended by
 * the entity's number and copies whichever IsOnline, Identifier, Description and SchemaIdentifier
 * values the entity reports for the requested flags. CreateEmpty returns a bare node at the base
 * path itself.
 */
using System.Collections.Generic;
using Ember.Dtd.Glow;
using Lanrotor.Common.Extensions;

namespace Lanrotor.Protocol.Drivers.EmberPlus.Transform
{
    internal struct Node
    {
        public static Ember.Dtd.Glow.Node Create(ObjectIdentifier basePath, INode entity, Property properties)
        {
            var visitor = new Visitor(basePath.Append(entity.Identifier.Number), entity, properties);
            return visitor.Result;
        }

        /// <summary>
        /// A node at the base path without any property, the reply for an empty directory.
        /// </summary>
        public static Ember.Dtd.Glow.Node CreateEmpty(ObjectIdentifier basePath)
        {
            // The base path is used as given and is not extended by any number, unlike Create.
            return new Ember.Dtd.Glow.Node(basePath.AsArray);
        }

        private struct Visitor : IEntityPropertyVisitor
        {
            public Visitor(ObjectIdentifier path, INode entity, Property properties)
            {
                Result = new Ember.Dtd.Glow.Node(path.AsArray);
                // Result is a reference shared with the boxed copy passed to Visit, so the copy's
                // writes land on the node that Create returns.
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
                // Unlike MatrixNode, nothing is preset. The identifier appears only if the entity
                // reports it for the requested flags.
                if (property == Property.Identifier)
                {
                    Result.Identifier = value;
                }
                else if (property == Property.Description)
                {
                    Result.Description = value;
                }
                else if (property == Property.SchemaIdentifier)
                {
                    // The SchemaIdentifier string property is written as the node's schema identifiers.
                    Result.SchemaIdentifiers = value;
                }
            }
        }
    }
}
