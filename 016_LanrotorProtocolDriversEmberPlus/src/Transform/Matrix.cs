/*
 * Converts a driver matrix into a Glow Matrix element placed under the base path at the matrix's
 * layer number. Three groups of output are each gated by a Property flag: the identifier, the
 * matrix properties and the connections. The properties group covers addressing mode, type,
 * counts, description, explicit source and target lists for non-linear mode, a parameters location
 * and a single labels location. The connections group reports one tally per target.
 */
using System.Linq;
using Ember.Dtd.Glow;
using Lanrotor.Protocol.Drivers;
using Lanrotor.Common.Extensions;

namespace Lanrotor.Protocol.Drivers.EmberPlus.Transform
{
    using Label = Ember.Dtd.Glow.Label;
    using Connection = Ember.Dtd.Glow.Connection;
    using ConnectionOperation = Ember.Dtd.Glow.ConnectionOperation;

    internal struct Matrix
    {
        public static Ember.Dtd.Glow.Matrix Create(ObjectIdentifier basePath, Lanrotor.Protocol.Drivers.Matrix matrix, Property properties)
        {
            var properties2 = matrix.Properties;
            // The element's last path number is the layer, not the entity's identifier number.
            var element = new Ember.Dtd.Glow.Matrix(basePath.Append((int)matrix.Properties.Layer).AsArray);
            if (IsProperty.Set(properties, Property.Identifier))
            {
                element.Identifier = GetIdentifierStringOf(matrix);
            }
            if (IsProperty.Set(properties, Property.MatrixProperties))
            {
                element.AddressingMode = Primitive.AddressMode(properties2.AddressMode);
                element.Type = Primitive.MatrixType(properties2.Type);
                // Counts of zero or less are left unset rather than sent as zero. The same holds
                // for the target count below.
                if (properties2.SourceCount > 0)
                {
                    element.SourceCount = properties2.SourceCount;
                }
                if (properties2.TargetCount > 0)
                {
                    element.TargetCount = properties2.TargetCount;
                }
                if (properties2.Description.IsVisible())
                {
                    element.Description = properties2.Description;
                }
                // Only non-linear addressing lists explicit source and target numbers. Linear mode
                // leaves Sources and Targets unset.
                if (properties2.AddressMode == MatrixAddressMode.NonLinear)
                {
                    element.Sources = matrix.SourceIndices.Select(i => new Ember.Dtd.Glow.Source(i)).ToArray();
                    element.Targets = matrix.TargetIndices.Select(i => new Ember.Dtd.Glow.Target(i)).ToArray();
                }
                element.ParametersLocation = new ParametersLocation(basePath.Append(NumberOf.Matrix.ParametersNode).AsArray);
                // Exactly one label level is advertised, at the labels node under the base path
                // followed by 1, and it is described as "Primary".
                element.Labels = new[]
                {
                    new Label {BasePath = basePath.Append(NumberOf.Matrix.LabelsNode, 1).AsArray, Description = "Primary"}
                };
            }
            if (IsProperty.Set(properties, Property.MatrixConnections))
            {
                // Each target yields one connection, sent as a tally with absolute operation and
                // listing the sources it holds now.
                element.Connections = matrix.Targets.Select(delegate (Target target)
                {
                    var connection = new Connection();
                    connection.Disposition = ConnectionDisposition.Tally;
                    connection.Operation = ConnectionOperation.Absolute;
                    connection.Sources = target.Sources.AsArray();
                    connection.Target = target.Index;
                    return connection;
                }).ToArray();
            }
            return element;
        }

        private static string GetIdentifierStringOf(IEntity entity)
        {
            return entity.Identifier.Name;
        }
    }
}
