/*
 * Base of the read-only entity snapshots. The constructor copies the source's identifier, then
 * asks the source to visit this object with the required mask combined with the source's dirty
 * flags. That visit calls back the AddProperty overloads, and each one stores a PropertyDataSet
 * under its Property key and ORs the flag into _flags, which is later reported as DirtyFlags.
 * Visit replays the stored data sets to another visitor. Accept hands off to the subclass's own
 * override, and setting IsDirty throws.
 */
using System;
using System.Collections.Generic;
using Lanrotor.Common.Validation;
using Lanrotor.Protocol.Drivers;

namespace Lanrotor.Protocol.Framework.Immutable
{
    internal abstract class Entity: IEntity, IEntityPropertyVisitor
    {
        /// <summary>
        /// Holds the flags of the properties actually received, not the ones requested. Each
        /// AddProperty call ORs in one more flag.
        /// </summary>
        private Property _flags;

        /// <summary>
        /// Holds one entry per Property. A second AddProperty call for the same flag replaces the
        /// earlier data set.
        /// </summary>
        private readonly Dictionary<Property, PropertyDataSet> _properties = new Dictionary<Property, PropertyDataSet>();
        /// <summary>
        /// Fixed at construction, because IsDirty's setter throws.
        /// </summary>
        private readonly bool _dirty;

        protected abstract TResult Accept<TState, TResult>(IEntityVisitor<TState, TResult> visitor, TState state);

        protected Entity(IEntity source, Property required = Property.None)
        {
            Contract.ArgumentNotNull(source, nameof(source));

            this.Identifier = source.Identifier;

            var dirty = source.DirtyFlags;
            // For example, required = Description and dirty = ValueMax give all =
            // Description|ValueMax, and both are requested from the source.
            var all   = required | dirty;

            this._flags = Property.None;
            // The snapshot counts as dirty when the source was dirty or when the caller asked for
            // any property, even if the source reported no dirty flags.
            this._dirty = source.IsDirty || required != Property.None;

            // When nothing is requested, the source is not visited and the snapshot holds only its
            // identifier.
            if (all != Property.None)
            {
                source.Visit(this, all);
            }
        }

        #region Implementation of IEntity

        public Identifier Identifier { get; }

        void IEntityPropertyVisitor.AddProperty(Property property, string value)
        {
            this._properties[ property ] = PropertyDataSet.Create(property, value);
            // ORing the flag after storing means DirtyFlags lists exactly the properties that
            // arrived, which may be fewer than were requested.
            this._flags                 |= property;
        }

        void IEntityPropertyVisitor.AddProperty(Property property, bool value)
        {
            this._properties[ property ] = PropertyDataSet.Create(property, value);
            this._flags                 |= property;
        }

        void IEntityPropertyVisitor.AddProperty(Property property, long value)
        {
            this._properties[ property ] = PropertyDataSet.Create(property, value);
            this._flags                 |= property;
        }

        void IEntityPropertyVisitor.AddProperty(Property property, double value)
        {
            this._properties[ property ] = PropertyDataSet.Create(property, value);
            this._flags                 |= property;
        }

        void IEntityPropertyVisitor.AddProperty(Property property, byte[] value)
        {
            this._properties[ property ] = PropertyDataSet.Create(property, value);
            this._flags                 |= property;
        }

        void IEntityPropertyVisitor.AddProperty(Property property, IEnumerable<string> enumeration)
        {
            this._properties[ property ] = PropertyDataSet.Create(property, enumeration);
            this._flags                 |= property;
        }

        void IEntityPropertyVisitor.AddProperty(Property property, IEnumerable<Tuple<int, string>> enumeration)
        {
            this._properties[ property ] = PropertyDataSet.Create(property, enumeration);
            this._flags                 |= property;
        }

        Identifier IEntity.Identifier => this.Identifier;

        Property IEntity.DirtyFlags => this._flags;

        bool IEntity.IsMutable => false;

        bool IEntity.IsDirty
        {
            get => this._dirty;
            // Any assignment throws, so the dirty state fixed in the constructor cannot change.
            set => throw new InvalidOperationException("The IsDirty property of an immutable entity must not be changed.");
        }

        void IEntity.Visit(IEntityPropertyVisitor node, Property required)
        {
            Contract.ArgumentNotNull(node, nameof(node));

            // Dictionary order is used, so the replay order does not necessarily match the order
            // in which properties were added.
            foreach (var property in this._properties.Values)
            {
                property.Visit(node, required);
            }
        }

        /// <summary>
        /// Sends the call to the protected abstract Accept, so each subclass can pass itself to the
        /// visitor overload for its own type.
        /// </summary>
        TResult IEntity.Accept<TState, TResult>(IEntityVisitor<TState, TResult> visitor, TState state)
            => this.Accept(visitor, state);

        #endregion
    }
}
