/*
 * An immutable request to apply one operation type between a target and one or more sources,
 * handed in batches to Matrix.RequestConnect.
 */
namespace Lanrotor.Protocol.Drivers
{
    using Lanrotor.Common.Extensions;
    using Lanrotor.Common.Validation;

    public sealed class ConnectionOperation
    {
        public ConnectionOperation(int target, System.Collections.Generic.IEnumerable<int> sources, ConnectionOperationType type)
        {
            Contract.ArgumentNotNull(sources, nameof(sources));
            // A null sequence is rejected first, then the sources are materialized through
            // AsArray.
            this.Sources = sources.AsArray();
            this.Target = target;
            this.Type = type;
        }

        public ConnectionOperation(int target, int source, ConnectionOperationType type)
        {
            // Single-source shortcut that wraps the one index in an array.
            this.Sources = new[] { source };
            this.Target = target;
            this.Type = type;
        }

        public System.Collections.Generic.IReadOnlyList<int> Sources
        {
            get;
        }

        public int Target
        {
            get;
        }

        public ConnectionOperationType Type
        {
            get;
        }
    }
}
