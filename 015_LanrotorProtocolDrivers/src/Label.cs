/*
 * A label is a text value attached to a signal; it borrows its signal's Index and presents itself
 * as a parameter entity. Two labels are equal when both index and value match, but the hash uses
 * the index alone, so equal labels always hash alike. Identifiers come from a static cache keyed
 * by index, so each index maps to one shared Identifier. Labels never subscribe, and their
 * subscription requests do nothing.
 */
using System;
using System.Collections.Concurrent;
using Lanrotor.Common.Extensions;
using Lanrotor.Protocol.Drivers.Extensions;

namespace Lanrotor.Protocol.Drivers
{
    public abstract class Label : IEquatable<Label>, IParameter
    {
        /// <summary>
        /// Shared by every Label in the process and keyed by index; index 3, for example, maps to
        /// an Identifier named "Label-3".
        /// </summary>
        private static readonly ConcurrentDictionary<int, Identifier> s_labels
            = new ConcurrentDictionary<int, Identifier>();

        public abstract Signal Parent { get; }

        public int Index
        {
            get { return Parent.Index; }
        }

        public abstract string Value { get; set; }

        public bool IsValueKnown
        {
            // A null or empty Value depends on IsVisible to decide whether the label counts as
            // known.
            get { return Value.IsVisible(); }
        }

        public bool Equals(Label other)
        {
            if (other == null)
            {
                return false;
            }

            // Value is left out of GetHashCode, so labels with the same index but different text
            // land in the same hash bucket.
            return (Index    == other.Index &&
                    Value == other.Value);
        }

        public override string ToString()
        {
            return string.Format("{0}:{1}", Index, Value);
        }

        public override bool Equals(object obj)
        {
            // Requires the exact same runtime type, so labels of two different subclasses with the
            // same index and value are unequal here, even though Equals(Label) would call them
            // equal.
            return (obj != null &&
                    obj.GetType() == GetType() &&
                    Equals((Label) obj));
        }

        public override int GetHashCode()
        {
            return Index.GetHashCode();
        }

        public abstract bool IsMutable { get; }

        public abstract bool IsDirty { get; set; }

        public abstract bool IsWriteable { get; }

        public abstract Property DirtyFlags { get; }

        protected abstract void RequestSetValue(IMessageQueue queue, string value);

        private static Identifier GetIdentifier(int index)
        {
            // Under contention the factory may run more than once, but only one Identifier is ever
            // stored per index.
            return s_labels.GetOrAdd(index, _ => new Identifier(index, "Label-" + index));
        }

        #region IParameter

        INode IParameter.Parent
        {
            get { return Parent; }
        }

        void IParameter.RequestSetValue(IMessageQueue queue, Lanrotor.Common.Types.Variant value)
        {
            // The Variant is flattened to a string before the subclass sees it.
            RequestSetValue(queue, value.AsString());
        }

        #endregion

        #region IEntity

        Identifier IEntity.Identifier
        {
            get { return GetIdentifier(Index); }
        }

        Property IEntity.DirtyFlags
        {
            get { return DirtyFlags; }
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
            // The identifier name is added only when its flag is requested; the writeable flag and
            // the value go through AddPropertyIfRequired.
            if ((required & Property.Identifier) != 0)
            {
                node.AddProperty(Property.Identifier, GetIdentifier(Index).Name);
            }

            node.AddPropertyIfRequired(required, Property.IsWriteable, IsWriteable);
            node.AddPropertyIfRequired(required, Property.Value, Value);
        }

        T IEntity.Accept<S, T>(IEntityVisitor<S, T> visitor, S state)
        {
            return visitor.Visit(this, state);
        }

        #endregion

        #region ISubscribable

        bool ISubscribable.IsSubscribed
        {
            get { return false; }
        }

        void ISubscribable.RequestSubscribe(IMessageQueue queue, ISubscriber subscriber, SubscriptionContext context)
        {
        }

        void ISubscribable.RequestUnsubscribe(IMessageQueue queue, ISubscriber subscriber, SubscriptionContext context)
        {
        }

        #endregion
    }
}
