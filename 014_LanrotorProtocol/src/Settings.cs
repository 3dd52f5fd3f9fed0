/*
 * All state sits behind one lock. Each setter compares the new value with the current one and
 * records a name in a change set only when the value differs. Apply takes a snapshot of that set
 * and clears it under the lock, then raises the event after the lock is released. Option names
 * come from three places: the options declared by the description, explicitly set single values,
 * and explicitly set lists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lanrotor.Common.Extensions;
using Lanrotor.Common.Io;
using Lanrotor.Common.Types;
using Lanrotor.Common.Validation;
using Lanrotor.Protocol.Extensions;

namespace Lanrotor.Protocol
{
    /// <summary>
    /// Settings of one driver. Options the description declares read back their default until
    /// set. Values are readable as soon as they are set; <see cref="Apply"/> reports the names
    /// changed since the previous Apply through <see cref="SettingsApplied"/>. Encrypted options
    /// are held in plain text and handed out encrypted by <see cref="GetSingleOption"/>.
    /// </summary>
    public sealed class Settings : ISettings
    {
        /// <summary>
        /// Guards every mutable field below. The event in Apply is raised after this lock is
        /// released, so handlers do not run while other threads are locked out.
        /// </summary>
        private readonly object _sync = new object();
        /// <summary>
        /// Never changed after construction, so the flags and defaults read from it are stable.
        /// </summary>
        private readonly Dictionary<string, ProtocolOption> _declared;
        /// <summary>
        /// Explicitly set values. A name stored here hides its declared default.
        /// </summary>
        private readonly Dictionary<string, Variant> _singles = new Dictionary<string, Variant>();
        private readonly Dictionary<string, List<Variant>> _vectors = new Dictionary<string, List<Variant>>();
        /// <summary>
        /// A set, so a name changed several times between Applies is reported once.
        /// </summary>
        private readonly HashSet<string> _changed = new HashSet<string>();
        private readonly ProtocolTable _table;
        /// <summary>
        /// Starts empty, not null, so an Append can concatenate onto it.
        /// </summary>
        private string[] _addresses = new string[0];
        private StreamType _streamType;
        private SerialConfiguration _serial;
        private UdpConfiguration _udp;
        private string _activeAddress;
        private string _bindingInterface;
        private string _displayName;

        public Settings(ProtocolDescription description, ProtocolTable table = null)
        {
            Contract.ArgumentNotNull(description, nameof(description));

            // ToDictionary throws on a duplicate or null option name, so such a description fails
            // here.
            _declared = (description.Options ?? new ProtocolOption[0]).ToDictionary(option => option.Name);
            // These start values are assigned directly, so they are not recorded as changes and
            // the first Apply does not report them.
            _streamType = description.StreamType;
            _displayName = description.ProtocolName;
            _table = table ?? new ProtocolTable();
        }

        public event EventHandler<SettingsAppliedEventArgs> SettingsApplied;

        public ProtocolTable ProtocolTable => _table;

        public IEnumerable<string> Options
        {
            get
            {
                lock (_sync)
                {
                    // Union removes duplicates, so a declared option that has also been set is
                    // listed once. ToArray takes the snapshot while the lock is held.
                    return _declared.Keys.Union(_singles.Keys).Union(_vectors.Keys).ToArray();
                }
            }
        }

        public IEnumerable<string> AddressList
        {
            // Returns the stored array itself. SetAddressList replaces the array rather than
            // changing it.
            get { lock (_sync) return _addresses; }
        }

        public StreamType StreamType
        {
            get { lock (_sync) return _streamType; }
        }

        public SerialConfiguration ConfigurationOfSerialPort
        {
            get { lock (_sync) return _serial; }
        }

        public UdpConfiguration ConfigurationOfUdp
        {
            get { lock (_sync) return _udp; }
        }

        public string ActiveAddress
        {
            get { lock (_sync) return _activeAddress; }
        }

        public string BindingInterface
        {
            get { lock (_sync) return _bindingInterface; }
        }

        public string DisplayName
        {
            get { lock (_sync) return _displayName; }
        }

        public bool IsVectorOption(string name)
        {
            lock (_sync)
            {
                ProtocolOption option;
                // A name counts as a list if it was set as one or is declared with the List flag.
                // A name that is neither set nor declared is neither kind.
                return _vectors.ContainsKey(name) ||
                       (_declared.TryGetValue(name, out option) && option.Flags.HasFlag(OptionFlags.List));
            }
        }

        public bool IsSingleOption(string name)
        {
            lock (_sync)
            {
                ProtocolOption option;
                return _singles.ContainsKey(name) ||
                       (_declared.TryGetValue(name, out option) && !option.Flags.HasFlag(OptionFlags.List));
            }
        }

        public IEnumerable<Variant> GetVectorOption(string name)
        {
            lock (_sync)
            {
                List<Variant> values;
                // An unset list returns an empty array, not a declared default. The copy keeps
                // callers away from the stored list.
                return _vectors.TryGetValue(name, out values) ? values.ToArray() : new Variant[0];
            }
        }

        public Variant GetSingleOption(string name)
        {
            // The value and the flags are read under two separate locks. This holds because
            // declared flags never change. A Void result is returned without encryption.
            var value = GetSingleOptionDecrypted(name);

            // Encrypted options leave the settings only in their encrypted form.
            if (value.Type != VariantType.Void && GetOptionFlags(name).HasFlag(OptionFlags.IsEncrypted))
            {
                return new Variant(value.AsString().EncyptSingleOption());
            }

            return value;
        }

        public Variant GetSingleOptionDecrypted(string name)
        {
            lock (_sync)
            {
                Variant value;
                if (_singles.TryGetValue(name, out value))
                {
                    return value;
                }

                // An unset declared option reads as its default; the default of an encrypted
                // option is stored encrypted.
                ProtocolOption option;
                if (_declared.TryGetValue(name, out option) && option.Default != null)
                {
                    return option.ToVariantFromString(option.Default, option.Flags.HasFlag(OptionFlags.IsEncrypted));
                }

                // Neither set nor declared with a default.
                return Variant.Void;
            }
        }

        public void SetActiveAddress(string address)
        {
            // Property setters record a fixed property name. Calling one twice with the same value
            // records a change only the first time.
            Set(ref _activeAddress, address, "ActiveAddress");
        }

        public void SetStreamType(StreamType type)
        {
            Set(ref _streamType, type, "StreamType");
        }

        public void SetConfigurationOfSerialPort(SerialConfiguration options)
        {
            Set(ref _serial, options, "ConfigurationOfSerialPort");
        }

        public void SetConfigurationOfUdp(UdpConfiguration options)
        {
            Set(ref _udp, options, "ConfigurationOfUdp");
        }

        public void SetAddressList(IEnumerable<string> addresses, AppendMode mode = AppendMode.Overwrite)
        {
            Contract.ArgumentNotNull(addresses, nameof(addresses));
            lock (_sync)
            {
                // Append keeps duplicates. For example, [a, b] appended with [b] gives [a, b, b],
                // which differs from the current list and is recorded.
                var list = mode == AppendMode.Append ? _addresses.Concat(addresses).ToArray() : addresses.ToArray();
                // Order counts: the same addresses in a different order are a change.
                if (!list.SequenceEqual(_addresses))
                {
                    _addresses = list;
                    _changed.Add("AddressList");
                }
            }
        }

        public void SetBindingInterface(string address)
        {
            Set(ref _bindingInterface, address, "BindingInterface");
        }

        public void SetDisplayName(string displayName)
        {
            Set(ref _displayName, displayName, "DisplayName");
        }

        public void SetSingleOption(string name, Variant value)
        {
            Contract.ArgumentNotNull(name, nameof(name));
            Contract.ArgumentNotNull(value, nameof(value));
            lock (_sync)
            {
                Variant current;
                // Only stored values are compared. Setting an unset option is always recorded,
                // even when the value equals its declared default.
                if (!_singles.TryGetValue(name, out current) || !current.Equals(value))
                {
                    _singles[name] = value;
                    _changed.Add(name);
                }
            }
        }

        public void SetVectorOption(string name, IEnumerable<Variant> values, AppendMode mode = AppendMode.Overwrite)
        {
            Contract.ArgumentNotNull(name, nameof(name));
            Contract.ArgumentNotNull(values, nameof(values));
            lock (_sync)
            {
                List<Variant> current;
                // Append on a name with no stored list behaves like Overwrite.
                var list = mode == AppendMode.Append && _vectors.TryGetValue(name, out current)
                    ? current.Concat(values).ToList()
                    : values.ToList();

                // An empty list is still stored and recorded. After that, IsVectorOption is true,
                // unlike after ResetVectorOption.
                if (!_vectors.TryGetValue(name, out current) || !current.SequenceEqual(list))
                {
                    _vectors[name] = list;
                    _changed.Add(name);
                }
            }
        }

        public void ResetVectorOption(string name)
        {
            lock (_sync)
            {
                // Only a stored list is removed and recorded. Resetting an unset name records
                // nothing.
                if (_vectors.Remove(name))
                {
                    _changed.Add(name);
                }
            }
        }

        public OptionFlags GetOptionFlags(string name)
        {
            lock (_sync)
            {
                ProtocolOption option;
                // Names that are not declared report None even if they have been set, so they are
                // never handed out encrypted.
                return _declared.TryGetValue(name, out option) ? option.Flags : OptionFlags.None;
            }
        }

        public void Apply()
        {
            string[] names;
            lock (_sync)
            {
                // A change made while the handlers run lands in the change set and is reported by
                // the next Apply.
                names = _changed.ToArray();
                _changed.Clear();
            }

            // Nothing changed, so no event is raised.
            if (names.Length > 0)
            {
                SettingsApplied.Raise(this, new SettingsAppliedEventArgs(names));
            }
        }

        private void Set<T>(ref T field, T value, string name)
        {
            lock (_sync)
            {
                // The default comparer handles null on either side, so setting null over null
                // records nothing.
                if (!EqualityComparer<T>.Default.Equals(field, value))
                {
                    field = value;
                    _changed.Add(name);
                }
            }
        }
    }
}
