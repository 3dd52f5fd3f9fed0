namespace Lanrotor.Protocol.Framework.Routing
{
    using Lanrotor.Common.Extensions;
    using Lanrotor.Common.Validation;
    using Lanrotor.Protocol.Drivers;
    using System;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// Base matrix that tracks a single dirty flag, collects changed components in a sink and
    /// raises Committed when a dirty matrix commits.
    /// </summary>
    public abstract class Matrix
        : global::Lanrotor.Protocol.Drivers.Matrix,
          ITransactionTarget
    {

        #region Constructors and Destructors

        /// <summary>
        /// Initializes a new instance of the <see cref="Matrix" /> class.
        /// </summary>
        /// <param name="parent">
        /// The parent.
        /// </param>
        /// <param name="properties">
        /// The properties.
        /// </param> 
        /// <param name="subscriptionManager">
        /// The subscription manager.
        /// </param>
        /// <param name="isDirty">
        /// A boolean value indicating whether the matrix instance is dirty or not.
        /// </param>
        protected Matrix(INode parent, MatrixProperties properties, SubscriptionManager subscriptionManager, bool isDirty = false, Property dirtyFlags = Property.None)
            : base(parent, properties, dirtyFlags)
        {
            Contract.ArgumentNotNull(parent, "parent");
            Contract.ArgumentNotNull(subscriptionManager, "subscriptionManager");

            this.SubscriptionManager = subscriptionManager;

            this._dirty = isDirty;
        }
        #endregion

        /// <summary>
        /// Gets the subscription manager.
        /// </summary>
        internal SubscriptionManager SubscriptionManager { get; private set; }

        #region Public Events

        /// <summary>
        /// Occurs when matrix connectivity has changed.
        /// </summary>
        public event EventHandler<MatrixCommittedEventArgs> Committed;

        #endregion

        #region Properties

        internal IComponentSink Sink
        {
            get { return this._sink; }
        }

        #endregion

        #region Methods

        internal void Commit()
        {
            // The flag is read once so the event and the parent update agree even if a handler
            // changes the dirty state.
            var dirty = this._dirty;
            if (dirty)
            {
                // Committed fires only when something changed; the device model handler then
                // discards the dirty state. The sink is kept until every listener (e.g. an
                // adapter subscribed after the device model) has read it.
                this._isCommitting = true;
                try
                {
                    this.Committed.Raise(this, new MatrixCommittedEventArgs(this));
                    this.SubscriptionManager.NotifyMatrixCommitted(this);
                }
                finally
                {
                    this._isCommitting = false;
                }

                if (!this._dirty)
                {
                    this._sink.Discard(true);
                }
            }
            
            if(this.Parent != null && dirty)
            {
                // Propagates after the event so the parent learns of the change when a transaction
                // ends.
                this.Parent.IsDirty = true;
            }
        }

        #endregion

        public override sealed bool IsMutable
        {
            get { return true; }
        }

        public sealed override bool IsDirty
        {
            get { return this._dirty; }
            set
            {
                // Repeated assignments of the same value do nothing, so the sink is not discarded
                // twice.
                if (value == this._dirty)
                {
                    return;
                }
                
                if (value == false)
                {
                    this._dirty = value;
                    if (value == false)
                    {
                        // Clearing the dirty state also drops all components recorded in the sink,
                        // once the commit listeners are done with them.
                        if (!this._isCommitting)
                        {
                            this._sink.Discard(true);
                        }
                    }
                }
                else
                {
                    this._dirty = true;
                    // Inside a transaction the parent is not told; Commit tells it when the
                    // transaction is committed.
                    if (!this._isWithinTransaction && this.Parent != null)
                    {
                        this.Parent.IsDirty = true;
                    }
                }
            }
        }

        #region IMatrix Members

        public sealed override IEnumerable<global::Lanrotor.Protocol.Drivers.Target> Targets
        {
            get { return this.Proxy.Targets; }
        }

        public sealed override IEnumerable<global::Lanrotor.Protocol.Drivers.Source> Sources
        {
            get { return this.Proxy.Sources; }
        }

        public sealed override IEnumerable<int> TargetIndices
        {
            get { return this.Proxy.TargetIndices; }
        }

        public sealed override IEnumerable<int> SourceIndices
        {
            get { return this.Proxy.SourceIndices; }
        }

        public sealed override global::Lanrotor.Protocol.Drivers.Connection GetConnection(int source, int target)
        {
            return this.Proxy.GetConnection(source, target);
        }

        public sealed override IEnumerable<global::Lanrotor.Protocol.Drivers.Connection> GetConnectionList(ConnectionListFlags flags = ConnectionListFlags.Default)
        {
            // The flags argument is ignored; all connections are always returned.
            return this.Proxy.Connections;
        }

        /// <summary>
        /// Gets a source instance by its index.
        /// </summary>
        /// <param name="index">
        /// The index.
        /// </param>
        /// <returns>
        /// The <see cref="Source"/>.
        /// </returns>
        /// <exception cref="MatrixIndexOutOfRangeException">
        /// Thrown if matrix source index is out of range.
        /// </exception>
        public sealed override global::Lanrotor.Protocol.Drivers.Source GetSource(int index)
        {
            return this.Proxy.GetSource(index);
        }

        /// <summary>
        /// Gets a target instance by its index.
        /// </summary>
        /// <param name="index">
        /// The index.
        /// </param>
        /// <returns>
        /// The <see cref="Target"/>.
        /// </returns>
        /// <exception cref="MatrixIndexOutOfRangeException">
        /// Thrown if matrix target index is out of range.
        /// </exception>
        public sealed override global::Lanrotor.Protocol.Drivers.Target GetTarget(int index)
        {
            return this.Proxy.GetTarget(index);
        }

        protected sealed override T OnGetDirtyState<T>(
            Func<IEnumerable<global::Lanrotor.Protocol.Drivers.Target>, IEnumerable<global::Lanrotor.Protocol.Drivers.Source>, IEnumerable<global::Lanrotor.Protocol.Drivers.Connection>, IEnumerable<ConnectionOperation>, T> callback)
        {
            return this._sink.AccessDirtyComponents<T>(callback);
        }
        #endregion

        protected abstract IMatrixProxy Proxy { get; }

        #region ITransactionTarget Implementation

        /// <summary>
        /// Gets a flag that indicates whether the matrix instance is in transaction mode (is disconnected).
        /// </summary>
        bool ITransactionTarget.IsWithinTransaction
        {
            get
            {
                return this._isWithinTransaction;
            }
            set
            {
                this._isWithinTransaction = value;
            }
        }

        /// <summary>
        /// Commits all changes to the matrix instance, signalling such events as dirty state being updated.
        /// </summary>
        void ITransactionTarget.Commit()
        {
            Commit();
        }

        #endregion

        private bool _dirty;
        private readonly ComponentSink _sink = new ComponentSink();
        private bool _isWithinTransaction;
        private bool _isCommitting;
    }
}
