/*
 * Base for routing targets. It keeps the same local dirty flag and sink insertion as Source, and
 * adds MarkSourcesDirty for subclasses that change which sources feed the target.
 */
using System;
using Lanrotor.Common.Extensions;
using Lanrotor.Common.Validation;
using Lanrotor.Protocol.Drivers;

namespace Lanrotor.Protocol.Framework.Routing 
{
    public abstract class Target : Drivers.Target, IComponent
    {
        private bool _state;

        protected abstract Matrix Matrix { get; }

        protected Target(int index, Func<Signal, Drivers.Label> labelFactory) : base(index, labelFactory) { }

        protected SubscriptionManager SubscriptionManager => Matrix.SubscriptionManager;

        /// <summary>
        /// Unlike OnSetDirtyState, this sets the flag directly and inserts a TargetOperationState
        /// that wraps this target rather than the target itself. It then marks the matrix dirty
        /// without checking it first.
        /// </summary>
        protected void MarkSourcesDirty()
        {
            _state = true;
            Matrix.Sink.Insert(new TargetOperationState(this));
            Parent.IsDirty = true;
        }

        public sealed override bool IsMutable => true;

        protected sealed override INode Parent => Matrix;

        protected sealed override bool OnGetDirtyState()
        {
            return _state;
        }

        protected sealed override void OnSetDirtyState(bool state)
        {
            _state = state;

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
