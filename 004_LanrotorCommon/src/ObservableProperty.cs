namespace Lanrotor.Common
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using Lanrotor.Common.Extensions;
    using Lanrotor.Common.Validation;

    /// <summary>
    /// Provides basic support for a single property which can be observered by its owner.
    /// </summary>
    /// <typeparam name="T">The property value type.</typeparam>
    public sealed class ObservableProperty<T> : INotifyPropertyChanged
    {
        /// <summary>
        /// All value storage and change detection are delegated to this property, whose callback
        /// drives notification.
        /// </summary>
        private readonly Property<T> _property;

        /// <summary>
        /// Separate storage for the interface event, kept apart from the public typed event.
        /// </summary>
        private PropertyChangedEventHandler _handler;

        /// <summary>
        /// Occurs when the property value has changed.
        /// </summary>
        public event EventHandler<PropertyChangedEventArgs> PropertyChanged;


        /// <summary>
        /// Initializes a new instance of the <see cref="ObservableProperty{T}"/> class.
        /// </summary>
        /// <param name="name">The name of the property.</param>
        /// <param name="value">The initial value of the property.</param>
        /// <exception cref="ArgumentNullException">name is null.</exception>
        public ObservableProperty(string name, T value)
        {
            Contract.ArgumentNotNull(name, nameof(name));
            // The callback ignores the property name it receives because the event arguments
            // always carry "Value".
            _property = new Property<T>(name, value, _ => NotifyPropertyChanged());
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ObservableProperty{T}"/> class.
        /// </summary>
        /// <param name="name">The name of the property.</param>
        /// <param name="value">The initial value of the property.</param>
        /// <param name="comparer">The comparer to use when comparing values.</param>
        /// <exception cref="ArgumentNullException">name or comparer is null.</exception>
        public ObservableProperty(string name, T value, IEqualityComparer<T> comparer)
        {
            Contract.ArgumentNotNull(name, nameof(name));
            Contract.ArgumentNotNull(comparer, nameof(comparer));
            // The supplied comparer decides whether an assignment counts as a change and so
            // whether events fire.
            _property = new Property<T>(name, value, _ => NotifyPropertyChanged(), comparer);
        }


        /// <summary>
        /// Gets or sets the property value. The PropertyChanged event will be invoked as soon
        /// as the value changes.
        /// </summary>
        public T Value
        {
            get { return _property.Value; }
            // Assigning an equal value raises no event, except when the current value is null,
            // which always notifies.
            set { _property.Value = value; }
        }

        /// <summary>
        /// Gets the name of the property.
        /// </summary>
        public string Name
        {
            get { return _property.Name; }
        }


        /// <summary>
        /// Gets the value of the property.
        /// </summary>
        public static implicit operator T(ObservableProperty<T> value)
        {
            // Lets a null reference convert to default(T) instead of throwing.
            if (value == null)
            {
                return default(T);
            }

            return value.Value;
        }


        /// <summary>
        /// Notifies the observers about the property changed event.
        /// </summary>
        private void NotifyPropertyChanged()
        {
            // One argument object is shared by both events, so both sets of subscribers see the
            // same instance.
            var eventArgs = new PropertyChangedEventArgs(this);

            // The public typed event fires before handlers added through INotifyPropertyChanged.
            PropertyChanged.Raise(this, eventArgs);
            _handler?.Invoke(this, eventArgs);
        }


        /// <summary>
        /// The explicit implementation lets the public event keep its richer EventArgs type while
        /// binding code still gets the standard event.
        /// </summary>
        event PropertyChangedEventHandler INotifyPropertyChanged.PropertyChanged
        {
            add { _handler += value; }
            remove { _handler -= value; }
        }


        public sealed class PropertyChangedEventArgs : System.ComponentModel.PropertyChangedEventArgs
        {
            /// <summary>
            /// PropertyName is always "Value", not the Name given to the constructor.
            /// </summary>
            internal PropertyChangedEventArgs(ObservableProperty<T> property) : base(nameof(Value))
            {
                Property = property;
            }

            public ObservableProperty<T> Property { get; }
        }
    }
}
