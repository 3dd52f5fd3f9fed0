/*
 * Event payload saying which properties of a node changed. When built from a mutable node, it
 * records the creating thread and lets only that thread read Entity. MakeImmutable produces a copy
 * free of that thread tie by passing the node through the supplied conversion delegate.
 */
namespace Lanrotor.Protocol.Drivers
{
    using Lanrotor.Common.Threading;
    using Lanrotor.Common.Validation;
    using Lanrotor.Protocol.Drivers.Impl;

    public sealed class EntityChangedEventData : DeviceModelEventData
    {
        private readonly System.Func<INode, INode> _makeImmutable;
        private readonly int _thread;
        private readonly INode _entity;

        public EntityChangedEventData(INode entity, System.Func<INode, INode> makeImmutable, Property property = Property.All)
        {
            Contract.ArgumentNotNull(entity, nameof(entity));
            Contract.ArgumentNotNull(makeImmutable, nameof(makeImmutable));
            this.Properties = property;
            // A thread id of 0 marks the payload as immutable; otherwise it holds the id of the
            // constructing thread.
            _thread = entity.IsMutable ? System.Threading.Thread.CurrentThread.ManagedThreadId : 0;
            _makeImmutable = makeImmutable;
            _entity = entity;
        }

        /// <summary>
        /// Used only by MakeImmutable. Thread 0 makes the copy immutable, so no conversion delegate
        /// is kept.
        /// </summary>
        private EntityChangedEventData(INode entity, Property properties)
        {
            _makeImmutable = null;
            _thread = 0;
            _entity = entity;
            this.Properties = properties;
        }

        public Property Properties
        {
            get;
        }

        public INode Entity
        {
            get
            {
                // Throws InvalidOperationException when a mutable payload is read from any thread
                // other than the one that created it.
                Contract.IsTrue<System.InvalidOperationException>(_thread == 0 || _thread == System.Threading.Thread.CurrentThread.ManagedThreadId, () => new System.InvalidOperationException("Entity must not be called from another thread when the source is mutable."));
                return _entity;
            }
        }

        public override bool IsImmutable => _thread == 0;

        public override TResult Accept<TState, TResult>(IDeviceModelEventDataVisitor<TState, TResult> visitor, IDeviceModelProvider provider, TState state)
        {
            return visitor.Visit(this, provider, state);
        }

        public override DeviceModelEventData MakeImmutable()
        {
            if (this.IsImmutable)
            {
                return this;
            }
            // The new instance wraps the converted node with the same property mask and leaves the
            // original unchanged.
            return new EntityChangedEventData(_makeImmutable(_entity), this.Properties);
        }
    }
}
