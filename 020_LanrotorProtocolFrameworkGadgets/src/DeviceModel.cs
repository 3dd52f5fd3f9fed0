#region Using Directives

using System;

using Lanrotor.Common.Logging;
using Lanrotor.Common.Validation;
using Lanrotor.Protocol.Drivers;
using Lanrotor.Protocol.Framework.Routing;

using Lanrotor.Common;
using Lanrotor.Common.Extensions;

#endregion

namespace Lanrotor.Protocol.Framework.Gadgets.Model
{
    /// <summary>
    ///     Defines the programming model of a device to be defined bby the gadget driver.
    /// </summary>
    /// <typeparam name="TAccept">The state input parameter type to be used when a message is received from the connection.</typeparam>
    /// <typeparam name="TNode">The node type.</typeparam>
    /// <seealso cref="Lanrotor.Protocol.Drivers.IDeviceModel" />
    public abstract class DeviceModel<TAccept, TAcceptContext, TNode> : IDeviceModel 
        where TAccept : class
        where TAcceptContext : EntityAcceptContext
        where TNode : RootNode<TAccept, TAcceptContext>
    {
        #region Private Fields

        private readonly IDeviceModelProvider _provider;

        private readonly ILogWriter _logger;

        private readonly TNode _root;

        #endregion

        #region Abstract Methods

        /// <summary>
        ///     Accepts the specified gadget state parameter.
        /// </summary>
        /// <param name="state">The entity incoming message payload.</param>
        /// <param name="context">The context.</param>
        /// <param name="queue">The response queue.</param>
        // This is the place that will be implemented by the device gadget
        // implementer so that its state changes the entities tree with the
        // received input message.
        public abstract void Accept(TAccept state, TAcceptContext context, IMessageQueue queue);

        #endregion

        #region Private Fields

        /// <summary>
        /// Owned by the model and passed to the root node factory, so every node built from the
        /// root shares this one subscription manager.
        /// </summary>
        private readonly SubscriptionManager _manager = new SubscriptionManager();

        #endregion

        #region Constructor

        /// <summary>
        ///     Initializes a new instance of the <see cref="DeviceModel{TAccept, TAcceptContext, TNode}"/> class.
        /// </summary>
        /// <param name="provider">The parent model provider.</param>
        /// <param name="rootNodeFactory">The root node factory.</param>
        /// <param name="logger">The log writer to be used by the model and driver.</param>
        /// <exception cref="System.ArgumentNullException">
        ///     provider
        ///     or
        ///     rootNodeFactory
        /// </exception>
        public DeviceModel(IDeviceModelProvider provider, ILogWriter logger, Func<SubscriptionManager, ILogWriter, TNode> rootNodeFactory)
        {
            Contract.ArgumentNotNull(provider, "provider");
            Contract.ArgumentNotNull(rootNodeFactory, "rootNodeFactory");
            Contract.ArgumentNotNull(logger, "logger");

            _logger = logger;
            _provider = provider;
            // The factory receives the manager and logger so the tree is built before the
            // dirty-state handler is attached; changes made during construction therefore raise no
            // ModelDataChanged.
            _root = rootNodeFactory(_manager, logger);
            _root.DirtyStateChanged += Root_DirtyStateChanged;
        }

        #endregion

        #region IDeviceModel

        INode IDeviceModel.Root { get { return _root; } }

        void IDeviceModel.RequestUnsubscribe(ISubscriber subscriber, IMessageQueue queue)
        {
            // Every subscription of this subscriber under the empty context is removed, not just
            // one.
            var subscriptionContext = SubscriptionContext.Empty;

            foreach (var subscription in _manager.GetSubscriptions(subscriber, subscriptionContext))
            {
                subscription.RequestUnsubscribe(queue, subscriber, subscriptionContext);
            }
        }

        #endregion

        #region Events

        /// <summary>
        ///     Occurs when model data change.
        /// </summary>
        /// <seealso cref="ModelDataChangedEventArgs" />
        public event EventHandler<ModelDataChangedEventArgs> ModelDataChanged;

        #endregion

        #region Event Handlers

        private void Root_DirtyStateChanged(object sender, DirtyStateChangedEventArgs e)
        {
            // The snapshot is built before the discard below, otherwise the dirty flags it depends
            // on would already be cleared and the report would be empty.
            ModelDataChanged.Raise(this,
                new ModelDataChangedEventArgs(_provider, new EntityChangedEventData(e.Node, source => ImmutableEntity.Make(source, entity => entity.IsDirty, _ => { }, Property.None), Property.PublishRequired | Property.SubscriptionRequired | Property.DirtyMask))
            );

            // Clearing dirty state after reporting keeps each change from being published twice.
            DirtyStateDiscard.Invoke(e.Node);
        }

        #endregion

        /// <summary>
        ///     Gets the root node.
        /// </summary>
        /// <value>
        ///     The root node.
        /// </value>
        public TNode Root { get { return _root; } }
    }
}
