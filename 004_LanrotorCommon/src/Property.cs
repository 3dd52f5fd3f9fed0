namespace Lanrotor.Common
{
    using System;
    using System.Collections.Generic;
    using Lanrotor.Common.Validation;

    /// <summary>
    /// Provides basic support for a single property which can be observered by its owner.
    /// </summary>
    /// <typeparam name="T">The property value type.</typeparam>
    public sealed class Property<T>
    {
        private readonly string _name;

        private readonly Action<string> _callback;

        private readonly IEqualityComparer<T> _comparer;

        private T _value;


        /// <summary>
        /// Initializes a new instance of the <see cref="Property{T}"/> class.
        /// </summary>
        /// <param name="name">The name of the property.</param>
        /// <param name="value">The initial value of the property.</param>
        /// <param name="callback">The callback to call if the value changed and must be signalized.</param>
        /// <exception cref="ArgumentNullException">name or callback is null.</exception>
        public Property(string name, T value, Action<string> callback)
            : this(name, value, callback, new EqualityComparer<T>((x, y) => x.Equals(y)))
        { }

        /// <summary>
        /// Initializes a new instance of the <see cref="Property{T}"/> class.
        /// </summary>
        /// <param name="name">The name of the property.</param>
        /// <param name="value">The initial value of the property.</param>
        /// <param name="callback">The callback to call if the value changed and must be signalized.</param>
        /// <param name="comparer">The comparer to use when comparing values.</param>
        /// <exception cref="ArgumentNullException">name, callback or comparer is null.</exception>
        public Property(string name, T value, Action<string> callback, IEqualityComparer<T> comparer)
        {
            Contract.ArgumentNotNull(name, nameof(name));
            Contract.ArgumentNotNull(callback, nameof(callback));
            Contract.ArgumentNotNull(comparer, nameof(comparer));
            _name = name;
            _value = value;
            _callback = callback;
            _comparer = comparer;
        }


        /// <summary>
        /// Gets or sets the property value. The registered callback will be raised if
        /// the value has changed.
        /// </summary>
        public T Value
        {
            get { return _value; }
            set
            {
                // A null current value always counts as a change, even when the new value is also
                // null; this also keeps the default comparer from calling Equals on null.
                if (_value == null || !_comparer.Equals(_value, value))
                {
                    _value = value;
                    // The value is stored before the callback runs, so handlers reading Value see
                    // the new value.
                    _callback.Invoke(_name);
                }
            }
        }

        /// <summary>
        /// Gets the name of the property.
        /// </summary>
        public string Name
        {
            get { return _name; }
        }


        /// <summary>
        /// Gets the value of the property.
        /// </summary>
        public static implicit operator T(Property<T> value)
        {
            // Lets a null reference convert to default(T) instead of throwing.
            if (value == null)
            {
                return default(T);
            }

            return value.Value;
        }
    }
}
