/*
 * Base for indexed signals in the device tree. Each signal owns a label, built by a factory while
 * the constructor runs, plus any parameters a subclass exposes. As an INode its children are the
 * parameters followed by the label. Subclasses store the dirty state; clearing it also clears
 * every parameter and the label, while setting it touches only the signal. Identifiers are cached
 * statically by type and index, and the subscription and directory hooks do nothing unless
 * overridden.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Lanrotor.Common.Extensions;
using Lanrotor.Protocol.Drivers.Extensions;

namespace Lanrotor.Protocol.Drivers
{
    public abstract class Signal : INode, ISubscribable
    {
        /// <summary>
        /// Keyed by the combination that MakeKey builds, so a source and a target with the same
        /// index get different identifiers.
        /// </summary>
        private static readonly ConcurrentDictionary<long, Identifier> s_identifiers
            = new ConcurrentDictionary<long, Identifier>();

        private readonly Label _label;
        private readonly int _index;

        protected Signal(int index, Func<Signal, Label> labelFactory)
        {
            _index = index;

            // The factory receives this before any derived constructor body has run, so the label
            // must not depend on subclass state. It may also return null, and the rest of the
            // class checks for that.
            _label = labelFactory(this);
        }

        public abstract SignalType Type { get; }

        public bool IsDirty
        {
            get { return OnGetDirtyState(); }
            set
            {
                OnSetDirtyState(value);

                // Setting the state to true stops here, so the children keep their own flags; only
                // clearing it cascades downward.
                if (value)
                {
                    return;
                }

                foreach (var parameter in Parameters)
                {
                    parameter.IsDirty = false;
                }

                if (_label != null)
                {
                    _label.IsDirty = false;
                }
            }
        }

        public int Index
        {
            get { return _index; }
        }

        public bool IsLabelKnown
        {
            // A missing label counts as unknown.
            get { return Label != null && Label.IsValueKnown; }
        }

        public abstract bool IsMutable { get; }

        public Label Label
        {
            get { return _label; }
        }

        public virtual IEnumerable<IParameter> Parameters
        {
            // Empty unless a subclass overrides it.
            get { yield break; }
        }

        protected virtual bool IsSubscribed
        {
            get { return false; }
        }

        protected abstract INode Parent { get; }

        protected virtual void RequestGetDirectory(IMessageQueue queue, GetDirectoryContext context)
        {
        }

        protected virtual void RequestSubscribe(IMessageQueue queue, ISubscriber subscriber, SubscriptionContext context)
        {
        }

        protected virtual void RequestUnsubscribe(IMessageQueue queue, ISubscriber subscriber, SubscriptionContext context)
        {
        }

        protected abstract bool OnGetDirtyState();

        protected abstract void OnSetDirtyState(bool state);

        public override string ToString()
        {
            return string.Format("Signal (Type = {0}, Index = {1})", Type, Index);
        }

        private static Identifier GetIdentifier(SignalType type, int index)
        {
            long key = MakeKey(type, index);
            // For a Source at index 5, the name is "Source-5".
            return s_identifiers.GetOrAdd(key, _ => new Identifier(index, string.Format("{0}-{1}", type, index)));
        }

        private static long MakeKey(SignalType type, long index)
        {
            // The type goes in the high 32 bits and the index in the low ones; a type value of 1
            // with index 5 gives 4294967301.
            return ((long) type << 32) + index;
        }

        #region ISubscribable

        bool ISubscribable.IsSubscribed
        {
            get { return IsSubscribed; }
        }

        void ISubscribable.RequestSubscribe(IMessageQueue queue, ISubscriber subscriber, SubscriptionContext context)
        {
            RequestSubscribe(queue, subscriber, context);
        }

        void ISubscribable.RequestUnsubscribe(IMessageQueue queue, ISubscriber subscriber, SubscriptionContext context)
        {
            RequestUnsubscribe(queue, subscriber, context);
        }

        #endregion

        #region INode

        INode INode.Parent
        {
            get { return Parent; }
        }

        IEnumerable<IEntity> INode.Children
        {
            // The label, when present, always comes after the parameters.
            get { return _label != null ? Parameters.Concat(_label.ToEnumerable()) : Parameters; }
        }

        void INode.RequestGetDirectory(IMessageQueue queue, GetDirectoryContext context)
        {
            RequestGetDirectory(queue, context);
        }

        #endregion

        #region IEntity

        Identifier IEntity.Identifier
        {
            get { return GetIdentifier(Type, Index); }
        }

        Property IEntity.DirtyFlags
        {
            // A signal reports no dirty properties of its own; those live on its parameters and
            // label.
            get { return Property.None; }
        }

        bool IEntity.IsDirty
        {
            get => IsDirty;
            set => IsDirty = value;
        }

        bool IEntity.IsMutable
        {
            get { return IsMutable; }
        }

        void IEntity.Visit(IEntityPropertyVisitor node, Property required)
        {
            node.AddPropertyIfRequired(required, Property.Identifier, GetIdentifier(Type, Index).Name);
        }

        T IEntity.Accept<S, T>(IEntityVisitor<S, T> visitor, S state)
        {
            return visitor.Visit(this, state);
        }

        #endregion
    }
}
