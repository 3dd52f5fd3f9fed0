/*
 * Base for routing sources owned by a matrix. The dirty flag is kept locally, and raising it
 * inserts the source into the matrix's component sink and marks the matrix dirty, so that a later
 * pass can visit it through IComponent.
 */
using System;
using Lanrotor.Protocol.Drivers;

namespace Lanrotor.Protocol.Framework.Routing
{
    public abstract class Source : Drivers.Source, IComponent
    {
        private bool _state;

        protected abstract Matrix Matrix { get; }

        protected Source(int index, Func<Signal, Drivers.Label> labelFactory) : base(index, labelFactory) { }

        protected SubscriptionManager SubscriptionManager => Matrix.SubscriptionManager;

        public sealed override bool IsMutable => true;

        protected sealed override INode Parent => Matrix;

        protected sealed override bool OnGetDirtyState()
        {
            return _state;
        }

        protected sealed override void OnSetDirtyState(bool state)
        {
            _state = state;

            // Clearing the flag only resets it and removes nothing from the sink; the parent is
            // marked dirty only when it is not dirty already.
            if (state)
            {
                Matrix.Sink.Insert(this);
                if (!Parent.IsDirty) Parent.IsDirty = true;
            }
        }

        #region IComponent

        TResult IComponent.Accept<TState, TResult>(IComponentVisitor<TState, TResult> visitor, TState state)
        {
            return visitor.Visit(this, state);
        }

        #endregion
    }
}
