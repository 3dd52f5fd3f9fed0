using Lanrotor.Common.Validation;
using Lanrotor.Protocol.Drivers;
using Lanrotor.Protocol.Framework.Routing;

namespace Lanrotor.Protocol.Framework.Gadgets.Model
{
    /// <summary>
    /// Node that holds its own dirty state in a packed uint managed by DirtyState, and accepts
    /// state pushed by the counterpart. A parent is required, so this class cannot be used as a
    /// root.
    /// </summary>
    public abstract class Node<TAccept, TAcceptContext> : Node
        where TAccept : class
        where TAcceptContext : EntityAcceptContext
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the
        /// <see cref="Node{TAccept, TAcceptContext}"/> class.
        /// </summary>
        /// <param name="parent">
        /// The parent node.
        /// </param>
        /// <param name="identifier">
        /// The identifier.
        /// </param>
        /// <param name="subscriptionManager">
        /// The subscription manager.
        /// </param>
        /// <param name="isDirty">
        /// A value indicating whether the node state is dirty initially.
        /// </param>
        /// <param name="flags">
        /// The dirty flags mask.
        /// </param>
        /// <exception cref="ArgumentNullException">
        /// <paramref name="parent"/> is <b>null</b>.
        /// -or-
        /// <paramref name="subscriptionManager"/> is <b>null</b>.
        /// </exception>
        protected Node(
            INode                parent,
            Identifier           identifier,
            SubscriptionManager  subscriptionManager,
            bool                 isDirty,
            Property             flags)
            : base(parent, identifier, subscriptionManager)
        {
            // Runs after the base constructor, which has already validated the subscription
            // manager.
            Contract.ArgumentNotNull(parent, "parent");

            // The dirty flag and the flags mask are packed into one uint, so all reads and writes
            // must go through DirtyState.
            _state = DirtyState.Initialize(isDirty, flags);
        }

        #endregion
        #region Methods

        /// <summary>
        /// Accepts the state.
        /// </summary>
        /// <remarks>
        /// This method is used to accept a state pushed by the counterpart.
        /// Also, this method must invoke the message queue continuation
        /// to execute a post-processing if necessary.
        /// </remarks>
        /// <param name="state">
        /// The state.
        /// </param>
        /// <param name="queue">
        /// The message queue.
        /// </param>
        /// <param name="context">
        /// The context.
        /// </param>
        public void Accept(TAccept state, IMessageQueue queue, 
                           TAcceptContext context)
        {
            // All three arguments are validated before AcceptOverride runs, so overrides may
            // assume none is null.
            Contract.ArgumentNotNull(state, "state");
            Contract.ArgumentNotNull(queue, "queue");
            Contract.ArgumentNotNull(context, "context");

            AcceptOverride(state, queue, context);
        }

        /// <summary>
        /// Marks the node and the parents recursively dirty.
        /// </summary>
        /// <param name="property">
        /// The property kind.
        /// </param>
        /// <param name="notify">
        /// <b>true</b> to notify the parent entity, otherwise false.
        /// </param>
        protected void MarkDirty(
            Property property = Property.None, bool notify = true)
        {
            // The property bits are recorded even when notify is false, so a quiet change is still
            // reported at the next visit.
            _state = DirtyState.SetDirtyProperty(_state, property);
            if (notify)
            {
                // Sets this node dirty and passes the change to ParentOrNull, so an ancestor
                // learns of the change.
                DirtyState.Set(ref _state, true, ParentOrNull);
            }
        }

        #endregion

        #region Overrides

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="Node" />
        /// is dirty.
        /// </summary>
        /// <value>
        /// <b>true</b> if the parameter is dirty; otherwise, <b>false</b>.
        /// </value>
        protected sealed override bool IsDirty
        {
            get
            {
                // Reads the dirty bit out of the packed state.
                return DirtyState.GetDirtyState(_state);
            }
            set
            {
                // Both setting and clearing go through DirtyState.Set with the parent, so the
                // parent is always informed.
                DirtyState.Set(ref _state, value, ParentOrNull);
            }
        }

        /// <summary>
        /// Gets the dirty flags.
        /// </summary>
        /// <value>
        /// The dirty flags.
        /// </value>
        protected sealed override Property DirtyFlags
        {
            get
            {
                return DirtyState.GetDirtyProperties(_state);
            }
        }

        #endregion
        
        #region Fields

        /// <summary>
        /// The dirty state field.
        /// </summary>
        private uint _state;

        #endregion

        #region Abstract members

        /// <summary>
        /// Accepts the state object and the message queue.
        /// </summary>
        /// <param name="state">
        /// The state.
        /// </param>
        /// <param name="queue">
        /// The message queue.
        /// </param>
        /// <param name="context">
        /// The context.
        /// </param>
        protected abstract void AcceptOverride(
            TAccept state, IMessageQueue queue, TAcceptContext context);

        #endregion
    }
}
