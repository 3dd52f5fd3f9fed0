namespace Lanrotor.Protocol.Framework.Routing
{
    using System;
    using Lanrotor.Common.Extensions;
    using Lanrotor.Common.Logging;
    using Lanrotor.Common.Validation;
    using Lanrotor.Protocol.Drivers;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using Lanrotor.Protocol.Drivers.Extensions;

    /// <summary>
    /// The RouterDeviceModel generic class.
    /// </summary>
    /// <typeparam name="T">
    /// The Matrix type of the hosted router.
    /// </typeparam>
    public partial class RouterDeviceModel<T>
        : IDeviceModel,
          INode,
          IEnumerable<T>
        where T : Matrix
    {
        #region Constructors and Destructors

        /// <summary>
        /// Initializes a new instance of the <see cref="RouterDeviceModel{T}"/> class.
        /// </summary>
        /// <param name="provider">
        /// The provider. 
        /// </param>
        public RouterDeviceModel(IDeviceModelProvider provider, string identifier, ILogWriter logger)
        {
            // Both constructors enforce the same non-null arguments before any field is set.
            Contract.ArgumentNotNull(provider, "provider");
            Contract.ArgumentNotNull(identifier, "identifier");
            Contract.ArgumentNotNull(logger, "logger");

            this._provider = provider;
            this._logger = logger;

            // The root identifier always uses number 1 with the given name.
            this._identifier = new Identifier(1, identifier);
            this._matrices = new Dictionary<int, MatrixNode<T>>();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="RouterDeviceModel{T}"/> class.
        /// </summary>
        /// <param name="provider">
        /// The provider. 
        /// </param>
        /// <param name="matrixFactory">
        /// The matrix factory.
        /// </param>
        /// <remarks>
        /// The provided matrixFactory will only be called during the construction of this device model instance.
        /// </remarks>
        public RouterDeviceModel(IDeviceModelProvider provider, string identifier, ILogWriter logger, Func<INode, SubscriptionManager, IEnumerable<T>> matrixFactory)
        {
            Contract.ArgumentNotNull(provider, "provider");
            Contract.ArgumentNotNull(identifier, "identifier");
            Contract.ArgumentNotNull(logger, "logger");
            Contract.ArgumentNotNull(matrixFactory, "matrixFactory");

            this._provider = provider;
            this._logger = logger;

            this._identifier = new Identifier(1, identifier);
            // Matrices are keyed by layer index; two matrices on the same layer make ToDictionary
            // throw and construction fails.
            this._matrices = matrixFactory(this, _manager).ToDictionary(controller => controller.Properties.Layer.Index,
                                                                        controller => new MatrixNode<T>(controller));

            // Subscribing here lets commits of factory-made matrices raise ModelDataChanged.
            foreach (var matrix in this._matrices.Values)
            {
                matrix.Matrix.Committed += Matrix_Committed;
            }
        }

        #endregion

        #region Public Events

        /// <summary>
        /// Occurs when the model data has changed.
        /// </summary>
        public event EventHandler<ModelDataChangedEventArgs> ModelDataChanged;

        #endregion

        #region Public Indexers

        /// <summary>
        /// Gets the matrix at a specific layer.
        /// The indexer return <code>null</code>
        /// if no matrix can be not be retrieved at the specified layer.
        /// </summary>
        /// <param name="index">
        /// The index.
        /// </param>
        /// <returns>
        /// The <see cref="T"/>.
        /// </returns>
        public T this[int index]
        {
            get
            {
                MatrixNode<T> node;
                // Unknown layers yield null rather than an exception.
                return this._matrices.TryGetValue(index, out node) ? node.Matrix : default(T);
            }
        }

        #endregion

        /// <summary>
        /// Registers the specified layer.
        /// </summary>
        /// <param name="layer">The layer.</param>
        /// <param name="factory">The Router factory.</param>
        /// <returns></returns>
        public T Register(Layer layer, Func<INode, SubscriptionManager, T> factory)
        {
            Contract.ArgumentNotNull(factory, "factory");

            // The factory receives this model as parent and the shared subscription manager, so
            // all matrices use one manager.
            var node = new MatrixNode<T>(factory(this, this._manager));
            // Add throws if the layer is already registered; the matrix is then created but
            // neither stored nor subscribed.
            this._matrices.Add(layer.Index, node);

            // Subscribed after adding, so a failed Add leaves no handler attached.
            node.Matrix.Committed += Matrix_Committed;
            return node.Matrix;
        }

        public void Unregister(T matrix)
        {
            // Lookup is by reference; an unregistered matrix yields a default pair whose Value is
            // null, making this a no-op.
            var node = this._matrices.FirstOrDefault(tuple => tuple.Value.Matrix == matrix);
            if (node.Value != null)
            {
                // Detaching the handler keeps the removed matrix from raising model changes later.
                node.Value.Matrix.Committed -= Matrix_Committed;
                this._matrices.Remove(node.Key);
            }
        }

        #region IDeviceModel Implementation

        public void Discard()
        {
            // Clearing does not detach the Committed handlers, so removed matrices can still raise
            // ModelDataChanged.
            _matrices.Clear();
        }

        /// <summary>
        /// Gets a reference to the device node.
        /// </summary>
        INode IDeviceModel.Root
        {
            get { return this; }
        }

        /// <summary>
        /// Instructs the model to unsubscribe to the model via the supplied subscriber.
        /// </summary>
        /// <param name="subscriber">
        /// The subscriber. 
        /// </param>
        void IDeviceModel.RequestUnsubscribe(ISubscriber subscriber, IMessageQueue queue)
        {
        }

        #endregion

        #region INode Implementation

        /// <summary>
        /// Gets a node parent instance.
        /// </summary>
        INode INode.Parent
        {
            // The device model is the root of the node tree, so it has no parent.
            get { return null; }
        }

        /// <summary>
        /// Gets the children nodes of this node.
        /// </summary>
        IEnumerable<IEntity> INode.Children
        {
            get { return this._matrices.Values; }
        }
        #endregion

        #region INode Implementation

        /// <summary>
        /// Intructs the node to get a child node directory.
        /// </summary>
        /// <param name="queue">
        /// The message quque instance to which results should be posted.
        /// </param>
        /// <param name="context">
        /// The get context.
        /// </param>
        void INode.RequestGetDirectory(IMessageQueue queue, GetDirectoryContext context)
        {
        }

        #endregion

        #region IEntity Implementation

        /// <summary>
        /// Gets a reference to the entity identifier.
        /// </summary>
        Identifier IEntity.Identifier
        {
            get { return this._identifier; }
        }

        /// <summary>
        /// Gets the dirty flags of an entity.
        /// </summary>
        Property IEntity.DirtyFlags
        {
            get { return Property.None; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether an entity's dirty state.
        /// </summary>
        bool IEntity.IsDirty
        {
            get
            {
                // The model is dirty whenever any hosted matrix is dirty; the setter ignores
                // assignments because the state is derived.
                return this._matrices.Values.Any(matrix => matrix.Matrix.IsDirty);
            }
            set
            {
            }
        }

        /// <summary>
        /// Gets a value indicating whether an entity's data is mutable. Mutable data
        /// will trigger a dirty state when changed.
        /// </summary>
        bool IEntity.IsMutable
        {
            get { return true; }
        }

        /// <summary>
        /// Visits all properties, which are present on an entity.
        /// </summary>
        /// <param name="node">
        /// The node. 
        /// </param>
        /// <param name="required">
        /// The required. 
        /// </param>
        void IEntity.Visit(IEntityPropertyVisitor node, Property required)
        {
            // Only the identifier name is reported as a property of this node.
            node.AddPropertyIfRequired(required, Property.Identifier, this._identifier.Name);
        }

        /// <summary>
        /// Dispatches to a specific visit method of an entity visitor.
        /// </summary>
        /// <param name="visitor">
        /// The visitor. 
        /// </param>
        /// <param name="state">
        /// The state. 
        /// </param>
        /// <typeparam name="TState">
        /// Type of state argument.
        /// </typeparam>
        /// <typeparam name="TResult">
        /// Type of result argument.
        /// </typeparam>
        /// <returns>
        /// The <see cref="TResult"/>.
        /// </returns>
        TResult IEntity.Accept<TState, TResult>(IEntityVisitor<TState, TResult> visitor, TState state)
        {
            return visitor.Visit(this, state);
        }

        #endregion

        #region IEnumerable<T> Implementation

        /// <summary>
        /// Returns an enumerator that iterates matrix entities.
        /// </summary>
        /// <returns>
        /// The <see cref="IEnumerator{T}"/>.
        /// </returns>
        IEnumerator<T> IEnumerable<T>.GetEnumerator()
        {
            return this._matrices.Values.Select(node => node.Matrix).GetEnumerator();
        }

        /// <summary>
        /// Returns an enumerator that iterates matrix entities.
        /// </summary>
        /// <returns>
        /// The <see cref="IEnumerator"/>.
        /// </returns>
        IEnumerator IEnumerable.GetEnumerator()
        {
            return this._matrices.Values.Select(node => node.Matrix).GetEnumerator();
        }

        #endregion

        #region Methods

        /// <summary>
        /// Any matrix commit is reported as a change of the whole model with all matrix properties.
        /// </summary>
        private void Matrix_Committed(object sender, MatrixCommittedEventArgs e)
        {
            // The snapshot reports an entity as dirty when its IsDirty is set.
            ModelDataChanged.Raise(this, new ModelDataChangedEventArgs(this._provider,
                                                                       new EntityChangedEventData(this,
                                                                                                  source =>
                                                                                                  ImmutableEntity.Make(
                                                                                                      source,
                                                                                                      entity =>
                                                                                                      entity.IsDirty,
                                                                                                      _ => { },
                                                                                                      Property.None),
                                                                                                  Property.MatrixProperties | Property.MatrixConnections)));

            // The dirty state is reset only after listeners were notified, so handlers can still
            // read the changes.
            DirtyStateDiscard.Invoke(this);
        }

        #endregion

        private readonly Identifier _identifier;
        private readonly Dictionary<int, MatrixNode<T>> _matrices;
        private readonly ILogWriter _logger;
        private readonly IDeviceModelProvider _provider;
        private readonly SubscriptionManager _manager = new SubscriptionManager();
    }
}
