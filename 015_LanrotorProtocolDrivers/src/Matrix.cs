/*
 * Abstract base for a matrix node that connects numbered sources to numbered targets. It owns the
 * matrix properties and a set of dirty property flags. Derived classes provide the sources,
 * targets, connections, pending connection operations and the boolean dirty state. Changes come in
 * through MarkDirty and UpdateMatrixProperties, which set the flags and the dirty state.
 * GetDirtyState collects the changes into a MatrixDirtyState snapshot and can then reset them.
 */
namespace Lanrotor.Protocol.Drivers
{
    using System.Collections.Generic;
    using Lanrotor.Common.Extensions;
    using Lanrotor.Common.Threading;
    using Lanrotor.Common.Validation;
    using Lanrotor.Protocol.Drivers.Extensions;

    public abstract class Matrix : INode
    {
        public abstract bool IsMutable { get; }

        public abstract bool IsDirty { get; set; }

        protected Matrix(INode parent, MatrixProperties properties, Property dirtyFlags = Property.None)
        {
            // Properties are required, but the parent may be null.
            Contract.ArgumentNotNull(properties, nameof(properties));
            _dirtyFlags = dirtyFlags;
            _parent = parent;
            _properties = properties;
            // An identifier given in the properties takes precedence. Otherwise one is derived
            // from the layer index; for example, layer 2 gives Identifier(2, "Matrix-2").
            if (properties.Identifier != Identifier.Invalid)
            {
                _identifier = properties.Identifier;
            }
            else
            {
                _identifier = new Identifier(properties.Layer.Index, $"Matrix-{properties.Layer.Index}");
            }
        }

        public abstract IEnumerable<Target> Targets { get; }

        public abstract IEnumerable<Source> Sources { get; }

        public abstract IEnumerable<int> SourceIndices { get; }

        public abstract IEnumerable<int> TargetIndices { get; }

        public abstract Connection GetConnection(int source, int target);

        public abstract IEnumerable<Connection> GetConnectionList(ConnectionListFlags flags = ConnectionListFlags.Default);

        public abstract Source GetSource(int index);

        public abstract Target GetTarget(int index);

        public abstract void RequestConnect(IMessageQueue queue, IEnumerable<ConnectionOperation> connections, ConnectionOperationContext context);

        /// <summary>
        /// The derived class supplies its targets, sources, connections and operations to the
        /// callback and returns whatever the callback builds.
        /// </summary>
        protected abstract T OnGetDirtyState<T>(System.Func<IEnumerable<Target>, IEnumerable<Source>, IEnumerable<Connection>, IEnumerable<ConnectionOperation>, T> callback);

        public MatrixProperties Properties => _properties;

        public event System.EventHandler<PropertiesChangedEventArgs> PropertiesChanged;

        public MatrixDirtyState GetDirtyState(bool discard)
        {
            var state = this.OnGetDirtyState<MatrixDirtyState>((targets, sources, connections, operations) =>
            {
                // The properties are included only when the MatrixProperties flag is set;
                // otherwise the snapshot's Properties is null.
                var properties = _dirtyFlags.HasFlag(Property.MatrixProperties) ? _properties : null;
                return new MatrixDirtyState(targets, sources, connections, operations, properties);
            });
            // Discarding goes through the IEntity setter, so the flags are reset to None before
            // the derived IsDirty is cleared.
            if (discard)
            {
                ((IEntity)this).IsDirty = false;
            }
            return state;
        }

        protected INode Parent => _parent;

        protected void MarkDirty(Property flags, bool notify = true)
        {
            // Nothing happens when flags is zero or equal to the current flags. For example, with
            // _dirtyFlags = A|B, MarkDirty(A|B) is ignored, while MarkDirty(A) ORs in A (no
            // change) and still sets IsDirty.
            if (flags != 0 && flags != _dirtyFlags)
            {
                _dirtyFlags |= flags;
                // With notify false, the flags are recorded but IsDirty is left as it is.
                if (notify)
                {
                    this.IsDirty = true;
                }
            }
        }

        protected void UpdateMatrixProperties(MatrixProperties properties)
        {
            Contract.ArgumentNotNull(properties, nameof(properties));
            // Only address mode, layer index and type must stay the same; counts, description and
            // identifier may differ. The node's own identifier stays the one chosen in the
            // constructor.
            Contract.IsTrue<System.InvalidOperationException>(_properties.AddressMode == properties.AddressMode, () => new System.InvalidOperationException("The AddressMode must not change."));
            Contract.IsTrue<System.InvalidOperationException>(_properties.Layer.Index == properties.Layer.Index, () => new System.InvalidOperationException("The Layer must not change."));
            Contract.IsTrue<System.InvalidOperationException>(_properties.Type == properties.Type, () => new System.InvalidOperationException("The Type must not change."));
            // The event arguments capture the old properties before the field is replaced, so
            // handlers see both.
            var args = new PropertiesChangedEventArgs(this, _properties, properties);
            _properties = properties;
            _dirtyFlags |= Property.MatrixProperties;
            // Handlers run before this call sets IsDirty.
            this.PropertiesChanged.Raise(this, args);
            this.IsDirty = true;
        }

        protected virtual void RequestGetDirectory(IMessageQueue queue, GetDirectoryContext context)
        { }

        INode INode.Parent => this.Parent;

        /// <summary>
        /// A matrix exposes no child entities to tree traversal.
        /// </summary>
        IEnumerable<IEntity> INode.Children
        {
            get
            {
                yield break;
            }
        }

        void INode.RequestGetDirectory(IMessageQueue queue, GetDirectoryContext context)
        {
            this.RequestGetDirectory(queue, context);
        }

        Identifier IEntity.Identifier => _identifier;

        Property IEntity.DirtyFlags => _dirtyFlags;

        /// <summary>
        /// Clearing resets the flags before clearing the derived state; setting true keeps the
        /// flags.
        /// </summary>
        bool IEntity.IsDirty { get => this.IsDirty; set { if (!value) { _dirtyFlags = Property.None; } this.IsDirty = value; } }

        bool IEntity.IsMutable => this.IsMutable;

        void IEntity.Visit(IEntityPropertyVisitor node, Property required)
        {
            node.AddPropertyIfRequired(required, Property.Identifier, _identifier.Name);
            if (_properties.Description != null)
            {
                node.AddPropertyIfRequired(required, Property.Description, _properties.Description);
            }
        }

        TResult IEntity.Accept<TState, TResult>(IEntityVisitor<TState, TResult> visitor, TState state)
        {
            return visitor.Visit(this, state);
        }

        private readonly Identifier _identifier;
        private readonly INode _parent;
        private Property _dirtyFlags;
        private MatrixProperties _properties;

        public sealed class PropertiesChangedEventArgs : System.EventArgs
        {
            internal PropertiesChangedEventArgs(Matrix matrix, MatrixProperties oldProperties, MatrixProperties newProperties)
            {
                this.Matrix = matrix;
                this.OldProperties = oldProperties;
                this.NewProperties = newProperties;
            }

            public Matrix Matrix { get; private set; }

            public MatrixProperties OldProperties { get; private set; }

            public MatrixProperties NewProperties { get; private set; }
        }
    }
}
