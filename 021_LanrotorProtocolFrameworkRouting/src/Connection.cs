using Lanrotor.Protocol.Drivers;

namespace Lanrotor.Protocol.Framework.Routing
{
    public abstract class Connection : Drivers.Connection, IComponent
    {
        #region Private Fields

        /// <summary>
        /// Raw dirty-state value, read and written only through DirtyState.
        /// </summary>
        private uint _state;

        #endregion

        #region Protected Properties

        /// <summary>
        /// Gets a reference to the matrix.
        /// </summary>
        protected abstract Matrix Matrix
        {
            get;
        }

        #endregion

        /// <summary>
        /// Initializes a new instance of the Connection type.
        /// </summary>
        /// <param name="source">The source identifier.</param>
        /// <param name="target">The target identifier.</param>
        protected Connection(int source, int target)
            : base(source, target)
        {
        }

        #region Protected Properties

        /// <summary>
        /// Gets the subscription manager.
        /// </summary>
        protected SubscriptionManager SubscriptionManager
        {
            get
            {
                // Matrix must not be null here, or this throws a NullReferenceException.
                return Matrix.SubscriptionManager;
            }
        }

        #endregion

        #region Connection Overrides

        /// <summary>
        /// See base class.
        /// </summary>
        public sealed override bool IsMutable
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Gets the parent.
        /// </summary>
        protected sealed override INode Parent
        {
            get
            {
                return Matrix;
            }
        }

        /// <summary>
        /// Retrieve the dirty state of this connection.
        /// </summary>
        /// <returns>True if dirty.</returns>
        protected sealed override bool OnGetDirtyState()
        {
            return DirtyState.GetDirtyState(_state);
        }

        /// <summary>
        /// Sets the dirty state of this connection.
        /// </summary>
        /// <param name="state">The state.</param>
        protected sealed override void OnSetDirtyState(bool state)
        {
            // The flag is written before queuing, so the sink only ever receives a connection that
            // already reads as dirty.
            DirtyState.Set(ref _state, state, Parent);

            // Only setting the flag queues this connection. Clearing it never removes the
            // connection from the sink.
            if (state)
            {
                Matrix.Sink.Insert(this);
            }
        }

        #endregion

        #region IComponent Interface

        /// <summary>
        /// Implements component visitor.
        /// </summary>
        /// <typeparam name="TState">The action state.</typeparam>
        /// <typeparam name="TResult">The action result.</typeparam>
        /// <param name="visitor">The visitor.</param>
        /// <param name="state">The state.</param>
        /// <returns>The result.</returns>
        TResult IComponent.Accept<TState, TResult>(IComponentVisitor<TState, TResult> visitor, TState state)
        {
            // Reachable only through an IComponent reference, and passes this connection to the
            // visitor as the Connection type.
            return visitor.Visit(this, state);
        }

        #endregion
    }
}
