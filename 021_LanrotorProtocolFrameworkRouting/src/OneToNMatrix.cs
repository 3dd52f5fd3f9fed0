/*
 * Models a routing matrix in which each target holds at most one source. Operations and label
 * updates from the device side come in through the two Accept methods. They are resolved to signal
 * objects through the proxy and applied to targets or labels in place. Outgoing connection
 * requests go to the command dispatcher together with the matrix properties. A target marks its
 * sources dirty only when its source reference actually changes.
 */
namespace Lanrotor.Protocol.Framework.Routing
{
    using Lanrotor.Common.Extensions;
    using Lanrotor.Protocol.Drivers;
    using System;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// Represents a one to m matrix where m is at most 1.
    /// </summary>
    public sealed class OneToNMatrix : Matrix, IMatrixHost
    {
        /// <summary>
        /// Built in the constructor from the factory, with this matrix as host. Every index lookup
        /// in Accept goes through it, and the base class reaches it through Proxy.
        /// </summary>
        private readonly MatrixProxy<Source, Target, Connection> _proxy;
        private readonly IMatrixCommandDispatcher _commandDispatcher;

        /// <inheritdoc />
        internal OneToNMatrix(
            INode parent,
            MatrixProperties properties,
            IMatrixCommandDispatcher commandDispatcher,
            MatrixProxyFactory<Source, Target, Connection> factory,
            bool isDirty,
            Property dirtyFlags)
            : base(parent, properties, factory.SubscriptionManager, isDirty, dirtyFlags)
        {
            // Runs after the base constructor, so the factory is handed a matrix whose base part
            // is already constructed.
            _proxy = factory.Create(this);
            _commandDispatcher = commandDispatcher;
        }

        /// <inheritdoc />
        public void Accept(IEnumerable<ConnectionOperation> connections, ConnectionOperationContext context)
        {
            // Operations are applied one at a time in sequence, so a later operation on the same
            // target overwrites an earlier one. Types other than the three handled here fall
            // through every branch and are skipped.
            foreach (var operation in connections)
            {
                // An absolute operation with no sources clears the target, unlike Connect, which does
                // nothing when no source is given.
                if (operation.Type == ConnectionOperationType.Absolute)
                {
                    var target = this._proxy.GetTarget(operation.Target);
                    if (target != null)
                    {
                        // Only the first source counts: with sources 4 and 7, the target is given
                        // source 4 and source 7 is ignored.
                        target.Source = operation.Sources.Any()
                            ? this._proxy.GetSource(operation.Sources.First())
                            : null
                        ;
                    }
                }
                else if (operation.Type == ConnectionOperationType.Connect)
                {
                    if (operation.Sources.Any())
                    {
                        // As with Absolute, any source after the first is ignored.
                        var source = this._proxy.GetSource(operation.Sources.First());
                        var target = this._proxy.GetTarget(operation.Target);

                        if (target != null)
                        {
                            target.Source = source;
                        }
                    }
                }
                else if (operation.Type == ConnectionOperationType.Disconnect)
                {
                    // Any sources listed in the operation are ignored; the target is cleared
                    // whatever it held.
                    var target = this._proxy.GetTarget(operation.Target);
                    if (target != null)
                    {
                        target.Source = null;
                    }
                }
            }
        }

        /// <inheritdoc />
        public void Accept(SignalType type, int index, string label)
        {
            // If the signal is missing or has no label, the update is dropped without an error.
            // Signal types other than Source and Target are ignored as well.
            if (type == SignalType.Source)
            {
                var source = this._proxy.GetSource(index);
                if (source != null && source.Label != null)
                {
                    source.Label.Value = label;
                }
            }
            else if (type == SignalType.Target)
            {
                var target = this._proxy.GetTarget(index);
                if (target != null && target.Label != null)
                {
                    target.Label.Value = label;
                }
            }
        }

        protected override IMatrixProxy Proxy
        {
            get { return this._proxy; }
        }

        /// <inheritdoc />
        public override void RequestConnect(IMessageQueue queue, IEnumerable<ConnectionOperation> connections, ConnectionOperationContext context)
        {
            // Nothing is changed locally here; the request is passed on to the dispatcher along
            // with this matrix's properties.
            this._commandDispatcher.RequestConnect(queue, connections, base.Properties, context);
        }

        /// <inheritdoc />
        Matrix IMatrixHost.Matrix
        {
            get { return this; }
        }

        /// <summary>
        /// Represents a signal that can serve as a data source in the matrix.
        /// </summary>
        public sealed class Source
            : global::Lanrotor.Protocol.Framework.Routing.Source
        {
            private readonly Matrix _matrix;

            /// <inheritdoc />
            internal Source(Matrix parent, int index, Func<Signal, global::Lanrotor.Protocol.Drivers.Label> labelFactory)
                : base(index, labelFactory)
            {
                this._matrix = parent;
            }

            protected override Matrix Matrix
            {
                get { return this._matrix; }
            }
        }

        /// <summary>
        /// Represents a signal that can serve as a data target in the matrix.
        /// </summary>
        public sealed class Target
            : global::Lanrotor.Protocol.Framework.Routing.Target,
                IComponent
        {
            private readonly Matrix _matrix;

            /// <summary>
            /// Null means the target is unconnected. It is written only through Source and read
            /// back only as an index through Sources.
            /// </summary>
            private Source _source;

            /// <inheritdoc />
            internal Target(Matrix parent, int index, Func<Signal, global::Lanrotor.Protocol.Drivers.Label> labelFactory)
                : base(index, labelFactory)
            {
                this._matrix = parent;
            }

            public Source Source
            {
                set
                {
                    // Comparison is by reference, so assigning the source already held marks
                    // nothing dirty. Repeating a Connect for the same pair therefore has no
                    // further effect.
                    if (this._source != value)
                    {
                        this._source = value;
                        // Marks the target's sources dirty only after the new reference is stored.
                        this.MarkSourcesDirty();
                    }
                }
            }

            protected override Matrix Matrix
            {
                get { return this._matrix; }
            }

            public override IEnumerable<int> Sources
            {
                // Maps the held source through Try to a one-element sequence of its index, with an
                // empty sequence as the fallback value.
                get { return this._source.Try(source => source.Index.ToEnumerable(), Enumerable.Empty<int>()); }
            }
        }

        /// <summary>
        /// Represents the one to n matrix connection consisting of zero to one sources and exactly one target.
        /// </summary>
        public sealed class Connection
            : global::Lanrotor.Protocol.Framework.Routing.Connection,
                IComponent
        {
            private readonly Matrix _matrix;

            /// <summary>
            /// Keeps only the source and target indices, which go to the base class, plus the
            /// owning matrix.
            /// </summary>
            internal Connection(Matrix parent, int source, int target)
                : base(source, target)
            {
                this._matrix = parent;
            }

            protected override Matrix Matrix
            {
                get { return this._matrix; }
            }
        }
    }
}
