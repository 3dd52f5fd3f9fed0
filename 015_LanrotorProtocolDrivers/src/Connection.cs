/*
 * Represents one link between a source index and a target index as a node in an entity tree.
 * Derived classes supply mutability, the parent node and where the dirty state is stored. The base
 * class routes the INode, IEntity and ISubscribable calls to protected virtual hooks, and those
 * hooks do nothing by default. The entity identifier packs target and source into one integer.
 * Clearing the dirty flag also clears it on every parameter the connection exposes, and those
 * parameters are also its tree children.
 */
namespace Lanrotor.Protocol.Drivers
{
    using Lanrotor.Common.Threading;

    public abstract class Connection : INode, ISubscribable
    {
        public abstract bool IsMutable { get; }

        protected abstract INode Parent { get; }

        protected abstract bool OnGetDirtyState();

        protected abstract void OnSetDirtyState(bool state);

        protected Connection(int source, int target)
        {
            this.Source = source;
            this.Target = target;
        }

        public int Target
        {
            get;
        }

        public int Source
        {
            get;
        }

        public bool IsDirty
        {
            get
            {
                return this.OnGetDirtyState();
            }

            set
            {
                // The derived dirty store is updated first. Only clearing (false) cascades to the
                // parameters; setting true leaves them as they are.
                this.OnSetDirtyState(value);
                if (!value)
                {
                    foreach (IParameter parameter in this.Parameters)
                    {
                        parameter.IsDirty = false;
                    }
                }
            }
        }

        /// <summary>
        /// Empty by default. Overriding it also changes what INode.Children returns and what a
        /// dirty clear resets.
        /// </summary>
        public virtual System.Collections.Generic.IEnumerable<IParameter> Parameters
        {
            get
            {
                yield break;
            }
        }

        protected virtual bool IsSubscribed
        {
            get
            {
                return false;
            }
        }

        protected virtual void RequestGetDirectory(IMessageQueue queue, GetDirectoryContext context)
        {
        }

        protected virtual void RequestSubscribe(IMessageQueue queue, ISubscriber subscriber, SubscriptionContext context)
        {
        }

        protected virtual void RequestUnsubscribe(IMessageQueue queue, ISubscriber subscriber, SubscriptionContext context)
        {
        }

        /// <summary>
        /// Target goes into the upper 16 bits and source into the lower 16. For example, target 3
        /// and source 5 give (3 &lt;&lt; 16) | 5 = 196613 and the name Connection-t3-s5. Distinct
        /// pairs give distinct numbers only while source stays within 0 to 65535.
        /// </summary>
        private static Identifier GetIdentifier(int source, int target)
        {
            return new Identifier((target << 16) | source, $"Connection-t{target}-s{source}");
        }

        bool ISubscribable.IsSubscribed => this.IsSubscribed;

        void ISubscribable.RequestSubscribe(IMessageQueue queue, ISubscriber subscriber, SubscriptionContext context)
        {
            this.RequestSubscribe(queue, subscriber, context);
        }

        void ISubscribable.RequestUnsubscribe(IMessageQueue queue, ISubscriber subscriber, SubscriptionContext context)
        {
            this.RequestUnsubscribe(queue, subscriber, context);
        }

        INode INode.Parent => this.Parent;

        System.Collections.Generic.IEnumerable<IEntity> INode.Children => this.Parameters;

        void INode.RequestGetDirectory(IMessageQueue queue, GetDirectoryContext context)
        {
            this.RequestGetDirectory(queue, context);
        }

        /// <summary>
        /// Recomputed from Source and Target on each access instead of being stored.
        /// </summary>
        Identifier IEntity.Identifier => GetIdentifier(this.Source, this.Target);

        Property IEntity.DirtyFlags => Property.None;

        bool IEntity.IsDirty { get => this.IsDirty; set => this.IsDirty = value; }

        bool IEntity.IsMutable => this.IsMutable;

        void IEntity.Visit(IEntityPropertyVisitor node, Property required)
        {
            // Only the identifier property is offered, and only when the caller's required mask
            // includes it.
            if ((required & Property.Identifier) != 0)
            {
                node.AddProperty(Property.Identifier, GetIdentifier(this.Source, this.Target).Name);
            }
        }

        TResult IEntity.Accept<TState, TResult>(IEntityVisitor<TState, TResult> visitor, TState state)
        {
            return visitor.Visit(this, state);
        }
    }
}
