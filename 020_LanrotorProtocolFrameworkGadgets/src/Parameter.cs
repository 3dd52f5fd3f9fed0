using System;
using System.Collections.Generic;
using System.Linq;
using Lanrotor.Common.Types;
using Lanrotor.Common.Validation;
using Lanrotor.Protocol.Drivers;
using Lanrotor.Protocol.Framework.Routing;
using Lanrotor.Protocol.Drivers.Extensions;
using Lanrotor.Protocol.Framework.Extensions;

namespace Lanrotor.Protocol.Framework.Gadgets.Model
{
    /// <summary>
    /// Leaf entity of the tree. It holds its own packed dirty state, reports its properties, and
    /// counts client subscriptions through the shared subscription manager.
    /// </summary>
    public abstract class Parameter : IParameter, IEntity, ISubscribable
    {
        #region Fields
        /// <summary>
        /// The property mask.
        /// </summary>
        private const Property PropertyMask = unchecked((Property)(uint)~1);

        /// <summary>
        /// The parent node.
        /// </summary>
        private readonly INode _parent;

        /// <summary>
        /// The subscription manager.
        /// </summary>
        private readonly SubscriptionManager _subscriptionManager;

        /// <summary>
        /// The dirty state field.
        /// </summary>
        private uint _state;
        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="Parameter"/> class.
        /// </summary>
        /// <param name="parent">
        /// The parent node.
        /// </param>
        /// <param name="subscriptionManager">
        /// The subscription manager.
        /// </param>
        /// <param name="isDirty">
        /// A value indicating whether the parameter is dirty initially.
        /// </param>
        /// <param name="flags">
        /// The combination of the dirty flags.
        /// </param>
        /// <exception cref="ArgumentNullException">
        /// <paramref name="parent"/> is <b>null</b>.
        /// -or-
        /// <paramref name="subscriptionManager"/> is <b>null</b>.
        /// </exception>
        protected Parameter(
            INode                   parent,
            SubscriptionManager     subscriptionManager,
            bool                    isDirty,
            Property                flags)
        {
            // Unlike Node, a parameter always needs a parent, because dirty changes are passed
            // upward.
            Contract.ArgumentNotNull(parent, "parent");
            Contract.ArgumentNotNull(subscriptionManager, 
                                     "subscriptionManager");

            // Packs the initial dirty flag and the flags mask into one uint handled only through
            // DirtyState.
            _state = DirtyState.Initialize(isDirty, flags);
            _parent = parent;
            _subscriptionManager = subscriptionManager;
        }

        #endregion Constructors

        #region Protected properties

        /// <summary>
        /// Gets a value indicating whether this <see cref="Parameter"/> is
        /// subscribed.
        /// </summary>
        /// <value>
        /// <b>true</b> if subscribed, otherwise <b>false</b>.
        /// </value>
        protected bool IsSubscribed
        {
            get
            {
                // Asks the shared manager on each read; no local copy is kept, so the answer never
                // goes stale.
                return _subscriptionManager.IsSubscribed(this);
            }
        }

        #endregion Protected properties

        #region Protected methods

        /// <summary>
        /// Marks the parameter and the parents recursively dirty.
        /// </summary>
        /// <param name="property">
        /// The property kind.
        /// </param>
        /// <param name="notify">
        /// <b>true</b> to notify the parent entity, otherwise false.
        /// </param>
        protected void MarkDirty(
            Property property = Property.None, bool notify = true)
        {
            // The bits are recorded even with notify false, so a later reset or visit still sees
            // which properties changed.
            _state = DirtyState.SetDirtyProperty(_state, property);
            if (notify)
            {
                // Marks this parameter dirty and passes the change to the parent node.
                DirtyState.Set(ref _state, true, _parent);
            }
        }

        /// <summary>
        /// Called when the parameter is subscribed.
        /// </summary>
        /// <param name="queue">
        /// The message queue.
        /// </param>
        protected virtual void OnSubscribed(IMessageQueue queue)
        {
        }

        /// <summary>
        /// Called when the parameter is unsubscribed.
        /// </summary>
        /// <param name="queue">
        /// The message queue.
        /// </param>
        protected virtual void OnUnsubscribed(IMessageQueue queue)
        {
        }

        /// <summary>
        /// Called when the dirty state of this parameter is reset.
        /// </summary>
        /// <remarks>
        /// This method is not called when the IsDirty property is set to
        /// <b>false</b> but a parent node is still dirty.
        /// 
        /// This method is typically overridden to report parameter value
        /// to network clients.
        /// </remarks>
        protected virtual void OnDirtyStateReset()
        {
        }
        #endregion Protected methods

        #region IParameter implementations

        /// <summary>
        /// Gets the containing node of this parameter.
        /// </summary>
        /// <value>
        /// The containing node of this parameter.
        /// </value>
        INode IParameter.Parent
        {
            get
            {
                return _parent;
            }
        }

        /// <summary>
        /// Requests to store the value.
        /// </summary>
        /// <param name="queue">
        /// The queue.
        /// </param>
        /// <param name="value">
        /// The value specified by clients.
        /// </param>
        void IParameter.RequestSetValue(IMessageQueue queue, Variant value)
        {
            RequestSetValue(queue, value);
        }

        #endregion

        #region IEntity members

        /// <summary>
        /// Gets the identifier of the entity.
        /// </summary>
        /// <value>
        /// The identifier of the entity.
        /// </value>
        /// <remarks>
        /// This property is delegated to IParameter.Identifier to support
        /// polymorphism.
        /// </remarks>
        Identifier IEntity.Identifier
        {
            get 
            {
                // Goes through the abstract Identifier, so derived types can supply it in their
                // own way.
                return Identifier;
            }
        }

        /// <summary>
        /// Gets the dirty flags of the entity.
        /// </summary>
        /// <value>
        /// The dirty flags of the entity.
        /// </value>
        Property IEntity.DirtyFlags
        {
            get
            {
                return DirtyState.GetDirtyProperties(_state);
            }
        }

        /// <summary>
        /// Gets a value indicating whether the entity is mutable.
        /// </summary>
        /// <value>
        /// <b>true</b> if the entity is mutable, otherwise <b>false</b>.
        /// </value>
        bool IEntity.IsMutable
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the entity is dirty.
        /// </summary>
        /// <value>
        /// <b>true</b> if the entity is dirty, otherwise <b>false</b>.
        /// </value>
        bool IEntity.IsDirty
        {
            get
            {
                return DirtyState.GetDirtyState(_state);
            }
            set
            {
                // OnDirtyStateReset runs only when Set returns 0, which per the remarks above
                // excludes the case where a parent is still dirty.
                if (DirtyState.Set(ref _state, value, _parent) == 0U)
                {
                    OnDirtyStateReset();
                }
            }
        }

        /// <summary>
        /// Visits the entity.
        /// </summary>
        /// <param name="node">
        /// The node.
        /// </param>
        /// <param name="required">
        /// The required property(s).
        /// </param>
        /// <remarks>
        /// This method just delegates the Visit with pre-agreed
        /// property mask.
        /// </remarks>
        void IEntity.Visit(IEntityPropertyVisitor node, Property required)
        {
            node.AddPropertyIfRequired(
                required,
                Property.Identifier, Identifier.Name);
            // The name bit is masked out so derived Visit never reports the identifier name a
            // second time.
            Visit(node, required & PropertyMask);
        }

        /// <summary>
        /// Accepts the visitor.
        /// </summary>
        /// <typeparam name="TState">
        /// The type of the state.
        /// </typeparam>
        /// <typeparam name="TResult">
        /// The type of the result.
        /// </typeparam>
        /// <param name="visitor">
        /// The visitor.
        /// </param>
        /// <param name="state">
        /// The state.
        /// </param>
        /// <returns>
        /// The <typeparamref name="TResult"/>.
        /// </returns>
        TResult IEntity.Accept<TState, TResult>(
            IEntityVisitor<TState, TResult> visitor, TState state)
        {
            return visitor.Visit(this, state);
        }

        #endregion IEntity members

        #region ISubscribable members

        /// <summary>
        /// Exposes the shared-manager answer, so all subscribers of this parameter see the same
        /// state.
        /// </summary>
        bool ISubscribable.IsSubscribed
        {
            get
            {
                return IsSubscribed;
            }
        }

        void ISubscribable.RequestSubscribe(IMessageQueue queue,
            ISubscriber subscriber, SubscriptionContext context)
        {
            // OnSubscribed fires only when the manager returns 1, that is on the first subscriber.
            // Later subscribers do not trigger it again.
            if (_subscriptionManager.Subscribe(subscriber, this, context) == 1)
            {
                OnSubscribed(queue);
            }
        }

        void ISubscribable.RequestUnsubscribe(IMessageQueue queue,
            ISubscriber subscriber, SubscriptionContext context)
        {
            // OnUnsubscribed fires only when the count returned is 0, that is when the last
            // subscriber leaves.
            if (_subscriptionManager.Unsubscribe(subscriber, this, context) == 0)
            {
                OnUnsubscribed(queue);
            }
        }

        #endregion ISubscribable members
        #region Abstract members

        /// <summary>
        /// Gets identifier of the parameter.
        /// </summary>
        /// <value>
        /// The identifier of the parameter.
        /// </value>
        public abstract Identifier Identifier
        {
            get;
        }

        /// <summary>
        /// Requests to store the value.
        /// </summary>
        /// <param name="queue">
        /// The queue.
        /// </param>
        /// <param name="value">
        /// The value specified by clients.
        /// </param>
        protected abstract void RequestSetValue(
            IMessageQueue queue, Variant value);

        /// <summary>
        /// Visits the node and reports reflectable properties.
        /// </summary>
        /// <param name="node">
        /// The node.
        /// </param>
        /// <param name="required">
        /// The required property mask.
        /// </param>
        protected abstract void Visit(
            IEntityPropertyVisitor node, Property required);

        #endregion
    }

    /// <summary>
    /// Adds the Accept entry point. Unlike Node, TAccept is not constrained to a class, so state is
    /// not null-checked.
    /// </summary>
    public abstract class Parameter<TAccept,TAcceptContext> : Parameter
        where TAcceptContext : EntityAcceptContext
    {
        /// <summary>
        /// Initializes a new instance of the
        /// <see cref="Parameter{TAccept,TAcceptContext}"/> class.
        /// </summary>
        /// <param name="parent">
        /// The parent node.
        /// </param>
        /// <param name="subscriptionManager">
        /// The subscription manager.
        /// </param>
        /// <param name="isDirty">
        /// A value indicating whether the parameter is dirty initially.
        /// </param>
        /// <param name="flags">
        /// The dirty flags mask.
        /// </param>
        /// <exception cref="ArgumentNullException">
        /// <paramref name="parent"/> is <b>null</b>.
        /// -or-
        /// <paramref name="subscriptionManager"/> is <b>null</b>.
        /// </exception>
        protected Parameter(
            INode               parent,
            SubscriptionManager subscriptionManager,
            bool                isDirty,
            Property            flags)
            : base(parent, subscriptionManager, isDirty, flags)
        {
        }

        #region Methods

        /// <summary>
        /// Accepts the state.
        /// </summary>
        /// <remarks>
        /// This method is used to accept a state pushed by the counterpart.
        /// Also, this method must invoke the message queue continuation
        /// to execute a post-processing if necessary.
        /// </remarks>
        /// <param name="state">
        /// The state.
        /// </param>
        /// <param name="queue">
        /// The message queue.
        /// </param>
        /// <param name="context">
        /// The context.
        /// </param>
        public void Accept(TAccept state, IMessageQueue queue,
                           TAcceptContext context)
        {
            // State is deliberately not checked, so a value-type or null state reaches
            // AcceptOverride unchanged.
            Contract.ArgumentNotNull(queue, "queue");
            Contract.ArgumentNotNull(context, "context");

            AcceptOverride(state, queue, context);
        }

        #endregion
        #region Abstract members

        /// <summary>
        /// Accepts the state object and the message queue.
        /// </summary>
        /// <param name="state">
        /// The state.
        /// </param>
        /// <param name="queue">
        /// The message queue.
        /// </param>
        /// <param name="context">
        /// The context
        /// </param>
        protected abstract void AcceptOverride(
            TAccept state, IMessageQueue queue, TAcceptContext context);

        #endregion
    }

    /// <summary>
    /// Parameter that stores a typed value and marks itself dirty when the value changes.
    /// </summary>
    public abstract class Parameter<TAccept,TAcceptContext,TValue>
        : Parameter<TAccept, TAcceptContext>
        where TAcceptContext : EntityAcceptContext
    {
        #region Fields

        /// <summary>
        /// The the stored value.
        /// </summary>
        private TValue _value;

        #endregion
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the
        /// <see cref="Parameter{TAccept,TAcceptContext,TValue}"/> class.
        /// </summary>
        /// <param name="parent">
        /// The parent node.
        /// </param>
        /// <param name="subscriptionManager">
        /// The subscription manager.
        /// </param>
        /// <param name="isDirty">
        /// A value indicating whether the parameter is dirty initially.
        /// </param>
        /// <param name="flags">
        /// The combination of the dirty flags.
        /// </param>
        /// <param name="value">
        /// The initial value.
        /// </param>
        /// <exception cref="ArgumentNullException">
        /// <paramref name="parent"/> is <b>null</b>.
        /// </exception>
        /// <exception cref="ArgumentNullException">
        /// <paramref name="subscriptionManager"/> is <b>null</b>.
        /// </exception>
        protected Parameter(
            INode                   parent,
            SubscriptionManager     subscriptionManager,
            bool                    isDirty,
            Property                flags,
            TValue                  value = default(TValue))
            : base(parent, subscriptionManager, isDirty, flags)
        {
            // The initial value is stored directly, so OnValueChanged is not called and no dirty
            // bit is set.
            _value = value;
        }
        #endregion Constructors

        #region Public properties

        /// <summary>
        /// Gets or sets the value of the parameter.
        /// </summary>
        /// <value>
        /// The value of the parameter.
        /// </value>
        public TValue Value
        {
            get
            {
                return _value;
            }
            set
            {
                // A null current value always counts as a change, even when the new value is also
                // null. Arrays compare by reference, so equal byte contents in a new array still
                // count as a change.
                if (_value == null || !_value.Equals(value))
                {
                    TValue oldValue = _value;
                    Property property = Property.None;
                    // The value is stored before OnValueChanged runs, so the override already sees
                    // the new value through Value.
                    _value = value;
                    property = OnValueChanged(oldValue, value);
                    // Returning zero from OnValueChanged keeps the change quiet: the value is
                    // updated but nothing is marked dirty.
                    if (property != Property.None)
                    {
                        MarkDirty(property);
                    }
                }
            }
        }
        #endregion Public properties
        
        #region Protected methods

        /// <summary>
        /// Called when the <see cref="Value"/> is changed.
        /// </summary>
        /// <param name="oldValue">
        /// The old value.
        /// </param>
        /// <param name="newValue">
        /// The new value.
        /// </param>
        /// <returns>
        /// The entity property kind. <see cref="Parameter.MarkDirty"/> method is 
        /// called with the return value.
        /// </returns>
        protected virtual Property OnValueChanged(TValue oldValue,
            TValue newValue)
        {
            // By default any change marks the value attribute dirty.
            return Property.Value;
        }

        #endregion Protected methods

        #region Internal methods

        /// <summary>
        /// Sets the value without any notification.
        /// </summary>
        /// <param name="value">
        /// The value to set.
        /// </param>
        protected internal void SetValueWithoutNotification(TValue value)
        {
            // Bypasses both the change check and the dirty marking; clients are not told of this
            // value until something else marks the parameter dirty.
            _value = value;
        }

        #endregion Internal methods
    }

    /// <summary>
    /// Entry points for building typed parameter factories. The constructor delegates are cached
    /// once in static fields and shared by every factory.
    /// </summary>
    public static class ParameterFactory
    {
        #region Fields

        /// <summary>
        /// Cached so each factory call reuses the same delegate instead of allocating a new lambda.
        /// </summary>
        private static readonly
            Func<ParameterCreateContext<string>, Parameter<string,
                EntityAcceptContext, string>> s_stringFactory =
            _1 => new Impl.Parameter<string>(_1);

        private static readonly
            Func<ParameterCreateContext<long>, Parameter<long,
                EntityAcceptContext, long>> s_longFactory = _1 => new Impl.Parameter<long>(_1);

        private static readonly
            Func<ParameterCreateContext<double>,
                Parameter<double, EntityAcceptContext, double>> s_realFactory =
            _1 => new Impl.Parameter<double>(_1);

        private static readonly
            Func<ParameterCreateContext<bool>, Parameter<bool,
                EntityAcceptContext, bool>> s_boolFactory = _1 => new Impl.Parameter<bool>(_1);

        private static readonly
            Func<ParameterCreateContext<byte[]>, Parameter<byte[],
                EntityAcceptContext, byte[]>> s_byteArrayFactory =
            _1 => new Impl.Parameter<byte[]>(_1);

        #endregion

        #region Methods

        /// <summary>
        /// Creates a parameter factory for creating string parameters.
        /// </summary>
        /// <param name="parent">
        /// The parent node.
        /// </param>
        /// <param name="identifier">
        /// The identifier.
        /// </param>
        /// <param name="subscriptionManager">
        /// The subscription manager.
        /// </param>
        /// <returns>
        /// The parameter factory.
        /// </returns>
        public static IParameterFactory<string> CreateString(INode parent,
                                                             Identifier identifier,
                                                             SubscriptionManager subscriptionManager)
        {
            return new Impl.ParameterFactory<string>(
                parent, identifier, subscriptionManager,
                EntityPropertyReporter.String,
                s_stringFactory);
        }

        /// <summary>
        /// Creates a parameter factory for creating long parameters.
        /// </summary>
        /// <param name="parent">
        /// The parent node.
        /// </param>
        /// <param name="identifier">
        /// The identifier.
        /// </param>
        /// <param name="subscriptionManager">
        /// The subscription manager.
        /// </param>
        /// <returns>
        /// The parameter factory.
        /// </returns>
        public static IParameterFactory<long> CreateLong(INode parent,
                                                         Identifier identifier,
                                                         SubscriptionManager subscriptionManager)
        {
            return new Impl.ParameterFactory<long>(
                parent, identifier, subscriptionManager,
                EntityPropertyReporter.Int64,
                s_longFactory);
        }

        /// <summary>
        /// Creates a parameter factory for creating double parameters.
        /// </summary>
        /// <param name="parent">
        /// The parent node.
        /// </param>
        /// <param name="identifier">
        /// The identifier.
        /// </param>
        /// <param name="subscriptionManager">
        /// The subscription manager.
        /// </param>
        /// <returns>
        /// The parameter factory.
        /// </returns>
        public static IParameterFactory<double> CreateReal(INode parent,
                                                            Identifier identifier,
                                                            SubscriptionManager subscriptionManager)
        {
            return new Impl.ParameterFactory<double>(
                parent, identifier, subscriptionManager,
                EntityPropertyReporter.Double,
                s_realFactory);
        }

        /// <summary>
        /// Creates a parameter factory for creating boolean parameters.
        /// </summary>
        /// <param name="parent">
        /// The parent node.
        /// </param>
        /// <param name="identifier">
        /// The identifier.
        /// </param>
        /// <param name="subscriptionManager">
        /// The subscription manager.
        /// </param>
        /// <returns>
        /// The parameter factory.
        /// </returns>
        public static IParameterFactory<bool> CreateBool(INode parent,
                                                          Identifier identifier,
                                                          SubscriptionManager subscriptionManager)
        {
            return new Impl.ParameterFactory<bool>(
                parent, identifier, subscriptionManager,
                EntityPropertyReporter.Bool,
                s_boolFactory);
        }

        /// <summary>
        /// Creates a parameter factory for creating byte[] parameters.
        /// </summary>
        /// <param name="parent">
        /// The parent node.
        /// </param>
        /// <param name="identifier">
        /// The identifier.
        /// </param>
        /// <param name="subscriptionManager">
        /// The subscription manager.
        /// </param>
        /// <returns>
        /// The parameter factory.
        /// </returns>
        public static IParameterFactory<byte[]> CreateByteArray(INode parent,
                                                                 Identifier identifier,
                                                                 SubscriptionManager subscriptionManager)
        {
            return new Impl.ParameterFactory<byte[]>(
                parent, identifier, subscriptionManager,
                EntityPropertyReporter.ByteArray,
                s_byteArrayFactory);
        }

        /// <summary>
        /// Creates a parameter factory for creating enumeration parameters.
        /// </summary>
        /// <typeparam name="TEnum">
        /// The type of the enumeration.
        /// </typeparam>
        /// <param name="parent">
        /// The parent node.
        /// </param>
        /// <param name="identifier">
        /// The identifier.
        /// </param>
        /// <param name="subscriptionManager">
        /// The subscription manager.
        /// </param>
        /// <returns>
        /// The parameter factory.
        /// </returns>
        public static IParameterFactory<long> CreateEnum<TEnum>(
            INode parent, Identifier identifier,
            SubscriptionManager subscriptionManager)
            where TEnum : struct, IConvertible
        {
            // Enumerations are stored as long values. The enum's members are attached as an extra
            // property data set.
            return ((IParameterFactory<long>)new Impl.ParameterFactory<long>(
                parent, identifier, subscriptionManager,
                EntityPropertyReporter.Int64, s_longFactory))
                .With(PropertyDataSet.Create<TEnum>());
        }

        /// <summary>
        /// Creates a parameter factory for creating enumeration parameters.
        /// </summary>
        /// <param name="parent">
        /// The parent node.
        /// </param>
        /// <param name="identifier">
        /// The identifier.
        /// </param>
        /// <param name="subscriptionManager">
        /// The subscription manager.
        /// </param>
        /// <param name="provider">
        /// The enumeration provider.
        /// </param>
        /// <returns>
        /// The parameter factory.
        /// </returns>
        public static IParameterFactory<long> CreateEnum(
            INode parent, Identifier identifier,
            SubscriptionManager subscriptionManager,
            IEnumerationProvider provider)
        {
            return new Impl.EnumParameterFactory(
                parent, identifier,
                subscriptionManager, provider);
        }

        /// <summary>
        /// Creates a parameter factory for creating streaming long
        /// parameters. Streaming parameter always sends long values.
        /// </summary>
        /// <param name="parent">
        /// The parent node.
        /// </param>
        /// <param name="identifier">
        /// The identifier.
        /// </param>
        /// <param name="subscriptionManager">
        /// The subscription manager.
        /// </param>
        /// <returns>
        /// The parameter factory.
        /// </returns>
        public static IParameterFactory<long> CreateLongStream(INode parent,
                                                                Identifier identifier,
                                                                SubscriptionManager subscriptionManager)
        {
            // The long stream passes null here, while the byte array stream passes a lambda that
            // yields null.
            return new Impl.StreamParameterFactory<long>(
                parent, identifier, subscriptionManager,
                EntityPropertyReporter.Int64, null);
        }

        /// <summary>
        /// Creates a parameter factory for creating streaming byte array
        /// parameters. Streaming parameter always sends null.
        /// </summary>
        /// <param name="parent">
        /// The parent node.
        /// </param>
        /// <param name="identifier">
        /// The identifier.
        /// </param>
        /// <param name="subscriptionManager">
        /// The subscription manager.
        /// </param>
        /// <returns>
        /// The parameter factory.
        /// </returns>
        public static IParameterFactory<byte[]> CreateByteArrayStream(
            INode parent, Identifier identifier,
            SubscriptionManager subscriptionManager)
        {
            // Per the summary, a streaming byte array parameter always reports null as its value.
            return new Impl.StreamParameterFactory<byte[]>(
                parent, identifier, subscriptionManager,
                EntityPropertyReporter.ByteArray, _ => null);
        }

        /// <summary>
        /// Creates a dynamic parameter factory.
        /// </summary>
        /// <param name="parent">
        /// The parent node.
        /// </param>
        /// <param name="identifier">
        /// The identifier.
        /// </param>
        /// <param name="subscriptionManager">
        /// The subscription manager.
        /// </param>
        /// <returns>
        /// The parameter factory.
        /// </returns>
        public static IDynamicParameterFactory CreateDynamic(INode parent,
                                                              Identifier identifier,
                                                              SubscriptionManager subscriptionManager)
        {
            return new Impl.DynamicParameterFactory(parent, identifier,
                                                     subscriptionManager);
        }

        /// <summary>
        /// Creates a dynamic parameter factory.
        /// </summary>
        /// <typeparam name="T">
        /// The context reference type.
        /// </typeparam>
        /// <param name="parent">
        /// The parent node.
        /// </param>
        /// <param name="identifier">
        /// The identifier.
        /// </param>
        /// <param name="subscriptionManager">
        /// The subscription manager.
        /// </param>
        /// <param name="context">
        /// The context.
        /// </param>
        /// <returns>
        /// The parameter factory.
        /// </returns>
        public static IDynamicParameterFactory<T> CreateDynamic<T>(INode parent,
                                                                    Identifier identifier,
                                                                    SubscriptionManager subscriptionManager,
                                                                    T context)
            where T : class
        {
            return new Impl.DynamicParameterFactory<T>(parent, identifier,
                                                        subscriptionManager,
                                                        context);
        }
        #endregion
    }

    /// <summary>
    /// Mutable bag of settings handed to a parameter constructor delegate. Every property is
    /// optional from the bag's view; no checks are made here.
    /// </summary>
    internal sealed class ParameterCreateContext<T>
    {
        /// <summary>
        /// Gets or sets the parent node of the new parameter.
        /// </summary>
        /// <value>
        /// The parent node of the new parameter.
        /// </value>
        public INode Parent
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the subscription manager.
        /// </summary>
        /// <value>
        /// The subscription manager.
        /// </value>
        public SubscriptionManager SubscriptionManager
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets a value indicating whether the parameter is dirty
        /// initially.
        /// </summary>
        /// <value>
        /// <b>true</b> to set the parameter dirty, otherwise <b>false</b>.
        /// </value>
        public bool IsDirty
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the dirty flags.
        /// </summary>
        /// <value>
        /// The dirty flags.
        /// </value>
        public Property DirtyFlags
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the parameter property set.
        /// </summary>
        /// <value>
        /// The parameter property set.
        /// </value>
        public ParameterPropertySet PropertySet
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the request set value callback.
        /// </summary>
        /// <value>
        /// The request set value callback.
        /// </value>
        public RequestSetValue RequestSetValueCallback
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the initial value of the parameter.
        /// </summary>
        /// <value>
        /// The initial value of the parameter.
        /// </value>
        public T Value
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the value reporter.
        /// </summary>
        /// <value>
        /// The value reporter.
        /// </value>
        public IEntityPropertyReporter<T> ValueReporter
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the on subscribed callback.
        /// </summary>
        /// <value>
        /// The on subscribed callback.
        /// </value>
        public System.Action<IMessageQueue, Parameter> OnSubscribedCallback
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the on unsubscribed callback.
        /// </summary>
        /// <value>
        /// The on unsubscribed callback.
        /// </value>
        public System.Action<IMessageQueue,Parameter> OnUnsubscribedCallback
        {
            get;
            set;
        }
    }
    /// <summary>
    /// Immutable snapshot of a parameter's extra properties, reported after its identifier name.
    /// </summary>
    internal sealed class ParameterPropertySet : IReadOnlyList<PropertyDataSet>
    {
        #region Fields

        /// <summary>
        /// The identifier.
        /// </summary>
        private readonly Identifier _identifier;

        /// <summary>
        /// The list of available properties.
        /// </summary>
        private readonly PropertyDataSet[] _properties;

        #endregion
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the
        /// <see cref="ParameterPropertySet"/> class.
        /// </summary>
        /// <param name="identifier">
        /// The identifier.
        /// </param>
        /// <param name="properties">
        /// The additional properties.
        /// </param>
        /// <exception cref="ArgumentNullException">
        /// <paramref name="properties"/> is <b>null</b>.
        /// </exception>
        public ParameterPropertySet(
            Identifier identifier, IEnumerable<PropertyDataSet> properties)
        {
            // The identifier is not checked; only the property sequence is.
            Contract.ArgumentNotNull(properties, "properties");

            _identifier = identifier;
            // Copied into an array, so later changes to the source sequence do not affect this
            // set.
            _properties = properties.ToArray();
        }

        #endregion
        #region Properties

        /// <summary>
        /// Gets the identifier.
        /// </summary>
        /// <value>
        /// The identifier.
        /// </value>
        public Identifier Identifier
        {
            get
            {
                return _identifier;
            }
        }
        #endregion
        #region Methods

        /// <summary>
        /// Visits the property set.
        /// </summary>
        /// <param name="visitor">
        /// The visitor.
        /// </param>
        /// <param name="required">
        /// The required property(s).
        /// </param>
        /// <exception cref="ArgumentNullException">
        /// <paramref name="visitor"/> is <b>null</b>.
        /// </exception>
        public void Visit(IEntityPropertyVisitor visitor, Property required)
        {
            Contract.ArgumentNotNull(visitor, "visitor");

            // The identifier name is reported first, before the additional properties, in their
            // original order.
            visitor.AddPropertyIfRequired(
                required, Property.Identifier, _identifier.Name);
            foreach (PropertyDataSet property in _properties)
            {
                visitor.AddPropertyIfRequired(required, property);
            }
        }

        #endregion

        #region IReadOnlyCollection<PropertyDataSet>

        int IReadOnlyCollection<PropertyDataSet>.Count
        {
            get
            {
                return _properties.Length;
            }
        }

        #endregion

        #region IReadOnlyList<PropertyDataSet>

        PropertyDataSet IReadOnlyList<PropertyDataSet>.this[int index]
        {
            get
            {
                return _properties[index];
            }
        }

        #endregion

        #region IEnumerable<PropertyDataSet>

        IEnumerator<PropertyDataSet> IEnumerable<PropertyDataSet>.GetEnumerator()
        {
            // The generic enumerator goes over the array snapshot; the non-generic one uses the
            // array's own enumerator. Both yield the same order.
            return new Common.Collections.ArrayEnumerator<PropertyDataSet>(_properties);
        }

        #endregion

        #region IEnumerable

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return _properties.GetEnumerator();
        }

        #endregion
    }
}
