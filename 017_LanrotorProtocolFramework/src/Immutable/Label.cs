/*
 * A frozen copy of a signal label. It captures the source's value, writeable flag and dirty flags,
 * and links the copy to the given signal. Assigning Value or IsDirty, or calling RequestSetValue,
 * throws InvalidOperationException.
 */
using System;
using Lanrotor.Protocol.Drivers;

namespace Lanrotor.Protocol.Framework.Immutable
{
    internal sealed class Label : Drivers.Label
    {
        private readonly string  _value;
        private readonly bool    _isWriteable;
        private readonly Property _dirty;
        private readonly Signal  _parent;

        /// <summary>
        /// The label is dereferenced right away; Source and Target call this constructor only for a
        /// label that is present and dirty.
        /// </summary>
        internal Label(Signal parent, Drivers.Label label)
        {
            this._value       = label.Value;
            this._dirty       = label.DirtyFlags;
            this._parent      = parent;
            this._isWriteable = label.IsWriteable;
        }

        public override Signal Parent        => this._parent;
        public override bool   IsMutable     => false;
        public override bool   IsWriteable   => this._isWriteable;

        public override Property  DirtyFlags => this._dirty;
        public override string Value      
        { 
            get => this._value;
            set => throw new InvalidOperationException("Value must not be changed. The class is immutable."); 
        }

        public override bool IsDirty
        {
            // Always reports true, whatever the source's IsDirty was, because a copy is created
            // only for a dirty label.
            get => true;
            set => throw new InvalidOperationException("IsDirty must not be modified.");
        }

        protected override void RequestSetValue(IMessageQueue queue, string value)
        {
            throw new InvalidOperationException("RequestSetValue must not be called. The class is immutable.");
        }
    }
}
