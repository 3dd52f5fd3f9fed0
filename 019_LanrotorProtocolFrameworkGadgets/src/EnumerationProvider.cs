using System;
using System.Collections;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using Lanrotor.Common.Extensions;
using Lanrotor.Common.Validation;

namespace Lanrotor.Protocol.Framework.Gadgets
{
    /// <summary>
    /// Represents a collection of <see cref="EnumerationEntry"/> acting as the provider for an <see cref="Protocol.Drivers.EnumerationMessage"/>.
    /// </summary>
    public interface IEnumerationProvider : IEnumerable<EnumerationEntry>
    {
        /// <summary>
        /// Gets the count of elements in the enumeration.
        /// </summary>
        int Count { get; }

        /// <summary>
        /// Gets or sets the enumeration values of elements in the enumeration.
        /// </summary>
        IEnumerable<EnumerationEntry> Enumeration { get; set; }

        /// <summary>
        /// Gets fired when the enumeration values have been changed.
        /// </summary>
        event EventHandler<EventArgs> EnumerationChanged;
    }

    /// <summary>
    /// Provides simple collection of property enumerations.
    /// </summary>
    public sealed class EnumerationProvider : IEnumerationProvider
    {
        /// <summary>
        /// Holds the entries in the order they were supplied; enumeration and Count follow this
        /// list.
        /// </summary>
        private readonly List<EnumerationEntry> _values;
        /// <summary>
        /// Maps an entry's Index to its position in _values, e.g. entries (a, 5), (b, 2) give {5 →
        /// 0, 2 → 1}.
        /// </summary>
        private readonly Dictionary<int, int> _map;

        /// <summary>
        /// Creates an instance of <see cref="EnumerationProvider"/>.
        /// </summary>
        /// <param name="values">Specifies the collection of values to be associated with the property. This is the shorthand for <paramref name="values"/> to have continuous numerical values for each entry starting from 0.</param>
        public EnumerationProvider(IEnumerable<string> values)
            : this(Contract.ArgumentNotNullPassthrough(values, "values").Select((value, i) => new EnumerationEntry(value, i)))
        {
        }

        /// <summary>
        /// Creates an instance of <see cref="EnumerationProvider"/>.
        /// </summary>
        /// <param name="values">Specifies the collection of values to be associated with the property.</param>
        public EnumerationProvider(IEnumerable<EnumerationEntry> values)
        {
            Contract.ArgumentNotNull(values, "values");

            _values = values.ToList();
            // ToDictionary throws on a repeated Index, so duplicate indices fail construction.
            _map = _values
                .Select((entry, index) => new { Entry = entry, Index = index })
                .ToDictionary(tuple => tuple.Entry.Index, tuple => tuple.Index);
        }

        /// <summary>
        /// Gets fired when the enumeration values have been changed.
        /// </summary>
        public event EventHandler<EventArgs> EnumerationChanged;

        /// <summary>
        /// Attempts to get an entry in the enumeration according to the given index.
        /// </summary>
        /// <param name="index">Specifies the entry index.</param>
        /// <param name="entry">The enumeration entry, if the index was found.</param>
        /// <returns>The value indicating whether the index was found.</returns>
        public bool TryGet(int index, out EnumerationEntry entry)
        {
            var i = 0;
            // Lookup goes by entry Index, not list position, so sparse indices such as 2 and 5 are
            // found directly.
            if (_map.TryGetValue(index, out i))
            {
                entry = _values[i];
                return true;
            }

            entry = null;
            return false;
        }

        #region IEnumerationProvider Members

        /// <summary>
        /// Forwards to the public event, so handlers added through the interface or the class share
        /// one invocation list.
        /// </summary>
        event EventHandler<EventArgs> IEnumerationProvider.EnumerationChanged
        {
            add { EnumerationChanged += value; }
            remove { EnumerationChanged -= value; }
        }


        int IEnumerationProvider.Count
        {
            get { return _values.Count; }
        }

        IEnumerable<EnumerationEntry> IEnumerationProvider.Enumeration
        {
            get
            {
                return _values;
            }
            set
            {
                Contract.ArgumentNotNull(value, "value");

                // Assigning a sequence equal to the current one, element by element, rebuilds
                // nothing and raises no event. The value is enumerated here and again when copied.
                if (!_values.SequenceEqual(value))
                {
                    // Unlike the constructor, a repeated Index does not throw here; the later
                    // entry's position overwrites the earlier one.
                    var entries = value.ToList();
                    _map.Clear();
                    _values.Clear();
                    _values.AddRange(entries);

                    for (var i = 0; i < _values.Count; i++)
                    {
                        _map[_values[i].Index] = i;
                    }

                    // Raised only after both the list and the map are rebuilt, so handlers see a
                    // consistent state.
                    EnumerationChanged.Raise(this, EventArgs.Empty);
                }
            }
        }

        #endregion IEnumerationProvider Members

        #region IEnumerable<EnumerationEntry> Members

        IEnumerator<EnumerationEntry> IEnumerable<EnumerationEntry>.GetEnumerator()
        {
            return _values.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return _values.GetEnumerator();
        }

        #endregion IEnumerable<EnumerationEntry> Members
    }
}
