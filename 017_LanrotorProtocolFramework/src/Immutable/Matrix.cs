/*
 * Read-only snapshot of a matrix, built from a MatrixDirtyState. It takes the source and target
 * index lists from the live matrix. It also takes only the sources, targets, connections and
 * pending connection operations captured in the dirty state. Signals are wrapped in the immutable
 * Source and Target, and connections go through Connection.Create, all with this matrix as parent.
 * Lookups use dictionaries keyed by signal index or by a combined source-target key.
 * OnGetDirtyState hands the stored collections to a callback, and RequestConnect does nothing.
 */
using System;
using System.Collections.Generic;
using Lanrotor.Common.Extensions;
using Lanrotor.Protocol.Drivers;

namespace Lanrotor.Protocol.Framework.Immutable
{
    internal sealed class Matrix: Drivers.Matrix
    {
        /// <summary>
        /// Shared empty array used when the source has no index list, so the index properties never
        /// return null.
        /// </summary>
        private static readonly int[] s_emptyIndexArray = new int[0];

        private readonly int[] _sourceIndices;
        private readonly int[] _targetIndices;

        private readonly ConnectionOperation[] _operations;

        /// <summary>
        /// The key packs the source index into the upper 32 bits and the target index into the
        /// lower bits; see MakeKey.
        /// </summary>
        private readonly Dictionary<long, Connection> _connections;

        private readonly Dictionary<int, Source> _sources;
        private readonly Dictionary<int, Target> _targets;

        /// <summary>
        /// Copies the indices of the source matrix and the dirty signals, connections and
        /// operations of the captured dirty state.
        /// </summary>
        internal Matrix(INode parent, Drivers.Matrix source, MatrixDirtyState dirty, Property required = default(Property))
            : base(parent, dirty.Properties ?? source.Properties, ((IEntity)source).DirtyFlags | required)
        {
            this._sourceIndices = source.SourceIndices?.AsArray() ?? s_emptyIndexArray;
            this._targetIndices = source.TargetIndices?.AsArray() ?? s_emptyIndexArray;
            this._operations = dirty.ConnectionOperations.AsArray();
            this._sources = new Dictionary<int, Source>();
            foreach (var signal in dirty.Sources)
            {
                // A later signal with the same index replaces an earlier one in the dictionary.
                this._sources[signal.Index] = CreateSource(signal);
            }
            this._targets = new Dictionary<int, Target>();
            foreach (var signal in dirty.Targets)
            {
                this._targets[signal.Index] = CreateTarget(signal);
            }
            this._connections = new Dictionary<long, Connection>();
            foreach (var connection in dirty.Connections)
            {
                // The same required mask given to the base is passed to each connection snapshot.
                this._connections[MakeKey(connection.Source, connection.Target)] = Connection.Create(connection, this, required);
            }
        }

        Source CreateSource(Drivers.Source source) => new Source(this, source);

        Target CreateTarget(Drivers.Target  target) => new Target(this, target);

        public override bool IsMutable => false;

        public override IEnumerable<Drivers.Target> Targets => this._targets.Values;
        public override IEnumerable<Drivers.Source> Sources => this._sources.Values;

        public override IEnumerable<int> TargetIndices => this._targetIndices;
        public override IEnumerable<int> SourceIndices => this._sourceIndices;

        public override bool IsDirty
        {
            get => true;
            // Assignments are ignored, and the getter keeps returning true.
            set { }
        }

        public override Drivers.Connection GetConnection(int source, int target)
        {
            Connection retVal = null;
            // Returns null for any pair not captured in the dirty state, including connections
            // that exist in the live matrix but were not in dirty.Connections.
            if (this._connections.TryGetValue(MakeKey(source, target), out retVal))
            {
                return retVal;
            }
            return null;
        }

        public override IEnumerable<Drivers.Connection> GetConnectionList(ConnectionListFlags flags = ConnectionListFlags.Default)
        {
            // The flags are not consulted; every stored connection is returned.
            return this._connections.Values;
        }

        public override Drivers.Source GetSource(int index)
        {
            Source retVal = null;
            if (!this._sources.TryGetValue(index, out retVal))
            {
                return null;
            }
            return retVal;
        }

        public override Drivers.Target GetTarget(int index)
        {
            Target retVal = null;
            if (!this._targets.TryGetValue(index, out retVal))
            {
                return null;
            }
            return retVal;
        }

        public override void RequestConnect(IMessageQueue queue, IEnumerable<ConnectionOperation> connections, ConnectionOperationContext context)
        { }

        protected override T OnGetDirtyState<T>(Func<IEnumerable<Drivers.Target>, IEnumerable<Drivers.Source>, IEnumerable<Drivers.Connection>, IEnumerable<ConnectionOperation>, T> callback)
        {
            // The collections are handed over in target, source, connection, operation order to
            // match the callback's parameters.
            return callback(this._targets.Values, this._sources.Values, this._connections.Values, this._operations);
        }

        /// <summary>
        /// The int arguments are widened to long before the shift, so no bits are lost. For
        /// example, MakeKey(3, 5) = 3 &lt;&lt; 32 | 5 = 12884901888 | 5 = 12884901893. The &lt;&lt;
        /// is applied before the |.
        /// </summary>
        private static long MakeKey(long source, long target) => source << 32 | target;
    }
}
