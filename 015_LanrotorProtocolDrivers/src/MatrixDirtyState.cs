/*
 * Snapshot of what changed in a Matrix, built by Matrix.GetDirtyState. It holds the targets,
 * sources, connections, pending connection operations and, when flagged, the current properties.
 */
namespace Lanrotor.Protocol.Drivers
{
    using System.Collections.Generic;
    using Lanrotor.Common.Extensions;

    public sealed class MatrixDirtyState
    {
        internal MatrixDirtyState(
            IEnumerable<Target> targets,
            IEnumerable<Source> sources,
            IEnumerable<Connection> connections,
            IEnumerable<ConnectionOperation> connectionOperations,
            MatrixProperties properties)
        {
            // Each sequence is turned into an array through AsArray when the snapshot is built, so
            // later reads do not re-run the derived enumerators.
            this.Targets = targets.AsArray();
            this.Sources = sources.AsArray();
            this.Connections = connections.AsArray();
            this.ConnectionOperations = connectionOperations.AsArray();
            // Null when the MatrixProperties dirty flag was not set.
            this.Properties = properties;
        }

        public MatrixProperties Properties
        {
            get;
        }

        public IEnumerable<Target> Targets
        {
            get;
        }

        public IEnumerable<Source> Sources
        {
            get;
        }

        public IEnumerable<Connection> Connections
        {
            get;
        }

        public IEnumerable<ConnectionOperation> ConnectionOperations
        {
            get;
        }
    }
}
