namespace Lanrotor.Protocol.Framework.Routing
{
    using System;
    using Lanrotor.Common.Validation;
    using Lanrotor.Protocol.Drivers;
    using Lanrotor.Protocol.Drivers.Extensions;

    /// <summary>
    /// The matrix label class.
    /// </summary>
    public sealed class Label
        : global::Lanrotor.Protocol.Drivers.Label
    {
        private readonly Signal _parent;
        private readonly Action<IMessageQueue, Label, string> _requestSetValue;

        private string _value;
        private uint _state;

        /// <summary>
        /// Initializes a new instance of the <see cref="Label"/> class.
        /// </summary>
        /// <param name="parent">
        /// The parent.
        /// </param>
        /// <param name="requestSetValue">
        /// The label request set value.
        /// </param>
        internal Label(Signal parent, Action<IMessageQueue, Label, string> requestSetValue)
        {
            this._parent = parent;
            this._requestSetValue = requestSetValue;
        }

        /// <summary>
        /// Creates a new label for the specified signal.
        /// </summary>
        /// <param name="signal">
        /// The signal.
        /// </param>
        /// <returns>
        /// The newly created label.
        /// </returns>
        public static Label Create(Signal signal)
        {
            Contract.ArgumentNotNull(signal, "signal");

            return new Label(signal, null);
        }

        /// <summary>
        /// Creates a new label for the specified signal.
        /// </summary>
        /// <param name="signal">
        /// The signal.
        /// </param>
        /// <param name="requestSetValue">
        /// The label request set value.
        /// </param>
        /// <returns>
        /// The newly created label.
        /// </returns>
        public static Label Create(Signal signal, Action<IMessageQueue, Label, string> requestSetValue)
        {
            Contract.ArgumentNotNull(signal, "signal");
            Contract.ArgumentNotNull(requestSetValue, "requestSetValue");

            return new Label(signal, requestSetValue);
        }

        /// <inheritdoc />
        public override Signal Parent
        {
            get { return this._parent; }
        }

        /// <inheritdoc />
        public override string Value
        {
            get { return this._value; }
            set
            {
                // The null check lets the first assignment always mark dirty, even when the new
                // value is also null.
                if (
                    this._value == null || this._value != value)
                {
                    this._value = value;
                    // Flags the Value property as dirty and reports it through the parent signal.
                    DirtyState.Set(ref this._state, true, Property.Value, this.Parent);
                }
            }
        }

        /// <inheritdoc />
        public override bool IsMutable
        {
            get { return true; }
        }

        /// <inheritdoc />
        public override bool IsDirty
        {
            get
            {
                return DirtyState.GetDirtyState(this._state);
            }
            set
            {
                // Clearing dirty also drops the recorded dirty properties held in the state.
                DirtyState.Set(ref this._state, value, this.Parent);
            }
        }

        /// <inheritdoc />
        public override bool IsWriteable
        {
            // Labels made without a request callback are read-only.
            get { return (this._requestSetValue != null); }
        }

        /// <inheritdoc />
        public override Property DirtyFlags
        {
            get { return DirtyState.GetDirtyProperties(this._state); }
        }

        /// <inheritdoc />
        protected override void RequestSetValue(IMessageQueue queue, string value)
        {
            // With no callback the request is ignored instead of throwing.
            if (this._requestSetValue != null)
            {
                this._requestSetValue(queue, this, value);
            }
        }
    }
}
