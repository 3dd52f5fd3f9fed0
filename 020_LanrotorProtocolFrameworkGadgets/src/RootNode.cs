using System;
using Lanrotor.Common.Extensions;
using Lanrotor.Common.Validation;
using Lanrotor.Protocol.Drivers;
using Lanrotor.Protocol.Framework.Routing;

namespace Lanrotor.Protocol.Framework.Gadgets.Model
{
    /// <summary>
    /// Top of the tree. It has no parent and tracks a plain dirty flag and flags, and it raises
    /// DirtyStateChanged, which is held back while a transaction is open.
    /// </summary>
    public abstract class RootNode : Node, IRootNode, ITransactionTarget
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="RootNode"/> class.
        /// </summary>
        /// <param name="identifier">
        /// The identifier.
        /// </param>
        /// <param name="subscriptionManager">
        /// The subscription manager.
        /// </param>
        /// <exception cref="ArgumentNullException">
        /// <paramref name="subscriptionManager"/> is <b>null</b>.
        /// -or-
        /// <paramref name="identifier"/> is <b>null</b>.
        /// </exception>
        /// <exception cref="ArgumentException">
        /// <paramref name="identifier"/> is not a visible string.
        /// </exception>
        protected RootNode(string identifier,
                           SubscriptionManager subscriptionManager)
            : base(null, new Identifier(1, identifier), subscriptionManager)
        {
            Contract.ArgumentNotNull(identifier, "identifier");
            Contract.IsTrue(identifier.IsVisible(),
                            () => new ArgumentException(
                                "identifier must be a visible string"));
        }

        #endregion
        #region Events

        /// <summary>
        /// Occurs when the dirty state changed.
        /// </summary>
        public event EventHandler<DirtyStateChangedEventArgs> DirtyStateChanged;

        #endregion

        #region Methods

        /// <summary>
        /// Notifies the dirty state changed.
        /// </summary>
        protected void NotifyDirtyStateChanged()
        {
            // Suppressed inside a transaction; Commit raises the event once at the end if the root
            // is still dirty.
            if (_isWithinTransaction)
            {
                return;
            }
            DirtyStateChanged.Raise(
                this, new DirtyStateChangedEventArgs(this));
        }

        /// <summary>
        /// Marks the node and the parents recursively dirty.
        /// </summary>
        /// <param name="property">
        /// The property.
        /// </param>
        protected void MarkDirty(Property property)
        {
            _dirtyFlags |= property;
            // Becoming dirty notifies once. Further marks only add flag bits, and marking with
            // zero bits never makes the root dirty.
            if (_dirtyFlags != 0U && !_dirty)
            {
                _dirty = true;
                OnDirtyStateChanged(true);
            }
        }

        /// <summary>
        /// Called when the dirty state changed.
        /// </summary>
        /// <param name="isDirty">
        /// <b>true</b> if the node is dirty, otherwise <b>false</b>.
        /// </param>
        protected virtual void OnDirtyStateChanged(bool isDirty)
        {
        }

        #endregion

        #region Overrides

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="RootNode" />
        /// is dirty.
        /// </summary>
        /// <value>
        /// <b>true</b> if the parameter is dirty; otherwise, <b>false</b>.
        /// </value>
        protected sealed override bool IsDirty
        {
            get
            {
                return _dirty;
            }
            set
            {
                if (_dirty != value)
                {
                    _dirty = value;
                    // Clearing dirty also wipes the flags, so a clean root never reports stale
                    // properties.
                    if (!_dirty)
                    {
                        _dirtyFlags = Property.None;
                    }
                    OnDirtyStateChanged(_dirty);
                }
            }
        }

        /// <summary>
        /// Gets the dirty flags.
        /// </summary>
        /// <value>
        /// The dirty flags.
        /// </value>
        protected sealed override Property DirtyFlags
        {
            get
            {
                return _dirtyFlags;
            }
        }

        #endregion

        #region Fields

        /// <summary>
        /// A value indicating that the model is dirty and the status needs
        /// to be reported.
        /// </summary>
        private bool _dirty;

        /// <summary>
        /// A value indicating whether this root node is currently under a
        /// transaction.
        /// </summary>
        private bool _isWithinTransaction;

        /// <summary>
        /// The dirty flags.
        /// </summary>
        private Property _dirtyFlags;

        #endregion

        #region IRootNode Members

        /// <summary>
        /// Occurs when the dirty state changed.
        /// </summary>
        event EventHandler<DirtyStateChangedEventArgs>
            IRootNode.DirtyStateChanged
        {
            add
            {
                DirtyStateChanged += value;
            }
            remove
            {
                DirtyStateChanged -= value;
            }
        }

        #endregion

        #region ITransactionTarget members

        /// <summary>
        /// Gets or sets a value indicating whether this root node is currently under a
        /// transaction.
        /// </summary>
        /// <value>
        /// <b>true</b> if this root node is currently under a transaction,
        /// otherwise <b>false</b>.
        /// </value>
        bool ITransactionTarget.IsWithinTransaction 
        { 
            get 
            { 
                return _isWithinTransaction; 
            }
            set 
            { 
                // Only a flag; Commit does not clear it, so the caller must reset it.
                _isWithinTransaction = value; 
            }
        }

        /// <summary>
        /// Indicates a transaction is committed.
        /// </summary>
        void ITransactionTarget.Commit()
        {
            // The event fires only if changes remain at commit, so a transaction that ends clean
            // raises nothing.
            if (IsDirty)
            {
                NotifyDirtyStateChanged();
            }
        }

        #endregion
    }
}
