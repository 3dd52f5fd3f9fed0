namespace Lanrotor.Protocol
{
    using System;
    using System.Collections;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Linq;
    using Lanrotor.Common.Extensions;
    using Lanrotor.Common.Types;
    using Lanrotor.Common.Validation;
    using Lanrotor.Protocol.Extensions;
    using Lanrotor.Protocol.Serialization;

    /// <summary>
    /// Contains a map of <see cref="Variant"/> to protocol handle and methods to access protocols of type <see cref="ProtocolFactoryType"/></summary>
    public sealed class ProtocolTable : IEnumerable<ProtocolTableEntry>, IDisposable
    {
        /// <summary>Occurs when a new mapping for a previously unloaded protocol becomes loaded</summary>
        public event EventHandler<ProtocolStateChangedEventArgs> ProtocolLoaded;

        /// <summary>Occurs when a mapping to a previously loaded protocol becomes unloaded</summary>
        public event EventHandler<ProtocolStateChangedEventArgs> ProtocolUnloaded;

        /// <summary>Occurs when a new mapping is registered</summary>
        public event EventHandler<ProtocolRegisteredEventArgs> ProtocolRegistered;

        /// <summary>Occurs when a mapping of an unspecified state is removed</summary>
        public event EventHandler<ProtocolUnregisteredEventArgs> ProtocolUnregistered;

        /// <summary>Prevents overlapping calls of Dispose</summary>
        private bool _disposed = false;

        /// <summary>Initializes a new instance of the <see cref="ProtocolTable"/> class</summary>
        /// <param name="contract">Source for mappings</param>
        public ProtocolTable(ProtocolTableContract contract)
            : this(AssertContract(contract).Mappings)
        {
        }

        /// <summary>Initializes a new instance of the <see cref="ProtocolTable"/> class</summary>
        /// <param name="mappings">Source for mappings</param>
        public ProtocolTable(IEnumerable<ProtocolTableEntryContract> mappings)
            : this()
        {
            Contract.ArgumentNotNull(mappings, nameof(mappings));

            foreach (var mapping in mappings)
            {
                // Mappings go through Register with overriding on. A later mapping with the same
                // key replaces an earlier one, and a mapping that reuses a handle is skipped. No
                // listener can be attached yet, so the events raised here reach nobody.
                this.Register(mapping.Key.ToVariant(), mapping.Handle);
            }
        }

        /// <summary>Key-value pairs that contain the map</summary>
        private readonly ConcurrentDictionary<Variant, Guid> _handles = new ConcurrentDictionary<Variant, Guid>(new VariantEqualityComparer());

        /// <summary>Initializes a new instance of the <see cref="ProtocolTable"/> class that is empty</summary>
        public ProtocolTable()
        {
            // The manager is a singleton that keeps this table reachable through these handlers
            // until Dispose removes them.
            ProtocolManager.Instance.Registered += this.ProtocolManager_ProtocolRegistered;
            ProtocolManager.Instance.Unregistered += this.ProtocolManager_ProtocolUnregistered;
        }

        /// <summary>
        /// Adds a <see cref="ProtocolTableEntry"/> for the specified <see cref="Variant"/> and the specified handle to the table
        /// </summary>
        /// <param name="key">Key with that the protocol table entry will be associated</param>
        /// <param name="handle">Protocol handle of a protocol instance that is stored within a <see cref="ProtocolManager"/> object.</param>
        /// <param name="overrideExistingMapping">Determines whether to override mappings with the same key</param>
        public bool Register(Variant key, Guid handle, bool overrideExistingMapping = true)
        {
            var result = false;

            // protocol handles must not be used more than once
            if (_handles.Values.Contains(handle))
            {
                // This also rejects registering a pair that is already present, so the call
                // returns false and raises no event.
                return false;
            }

            if (overrideExistingMapping)
            {
                // AddOrUpdate returns the handle now stored under the key, replacing any earlier
                // one. If K maps to H1, Register(K, H2) leaves K mapped to H2 and raises
                // ProtocolRegistered for H2 only. No ProtocolUnregistered is raised for H1.
                result = _handles.AddOrUpdate(key, handle, (_1, _2) => handle) == handle;
            }
            else
            {
                // TryAdd fails when the key already exists, and the existing mapping is kept.
                result = _handles.TryAdd(key, handle);
            }

            if (result)
            {
                // The protocol passed along is whatever the manager holds for the handle at this
                // moment. IsLoaded on the args tells listeners whether one was found.
                ProtocolRegistered.Raise(
                         this, new ProtocolRegisteredEventArgs(key, handle, ProtocolManager.Instance.TryGetProtocol(handle)));
            }

            return result;
        }

        /// <summary>Removes the entry that is associated with the specified key</summary>
        /// <param name="key">Key to locate</param>
        /// <returns>Returns <c>true</c> if the table contains an element with the specified key; otherwise, <c>false</c>.</returns>
        public bool Unregister(Variant key)
        {
            Guid handle = default(Guid);
            var result = _handles.TryRemove(key, out handle);

            if (result)
            {
                // The event is raised only when a mapping was actually removed, and it carries the
                // handle that was stored under the key.
                ProtocolUnregistered.Raise(
                         this, new ProtocolUnregisteredEventArgs(key, handle, ProtocolManager.Instance.TryGetProtocol(handle)));
            }

            return result;
        }

        /// <summary>Adds items from the contract to this <see cref="ProtocolTable"/> instance and removes items not included in the contract</summary>
        /// <param name="contract">Contract to adjust to</param>
        public void RegisterAndUnregisterFromContract(ProtocolTableContract contract)
        {
            if (this.IsEqualTo(contract))
            {
                return;
            }
            else
            {
                Func<Tuple<Variant, Guid>, Tuple<Variant, Guid>, bool> isEqual = (x, y) =>
                    x.Item1.Equals(y.Item1) && x.Item2.Equals(y.Item2);

                // Both sides are copied up front, so the comparisons in both loops see the table
                // as it was before any change made here.
                Tuple<Variant, Guid>[] source = (from pair in _handles
                                                 select Tuple.Create(pair.Key, pair.Value)).ToArray();

                Tuple<Variant, Guid>[] target = (from mapping in contract.Mappings
                                                 select Tuple.Create(mapping.Key.ToVariant(), mapping.Handle)).ToArray();

                // Stale pairs are removed before new ones are added because Register refuses a
                // handle that is still mapped to any key. If the contract moves handle H from key
                // A to key B, unregistering A first is what lets B be registered.
                foreach (var e in source)
                {
                    // A key whose handle differs from the contract counts as missing. It is
                    // unregistered here and registered again with the new handle below, raising
                    // both events.
                    if (target.Any(other => isEqual(e, other)) == false)
                    {
                        this.Unregister(e.Item1);
                    }
                }

                foreach (var other in target)
                {
                    if (source.Any(e => isEqual(e, other)) == false)
                    {
                        this.Register(other.Item1, other.Item2);
                    }
                }
            }
        }

        /// <summary>Determines whether the specified key, handle pair has been registered before</summary>
        /// <param name="key">Key that is mapped</param>
        /// <param name="handle">Protocol handle that is mapped to</param>
        /// <returns>True if the pair is registered, false otherwise</returns>
        public bool IsMappingRegistered(Variant key, Guid handle)
        {
            Guid value = default(Guid);
            // A missing key gives false even when the handle passed in is the default Guid,
            // because TryGetValue must succeed first.
            return _handles.TryGetValue(key, out value) && value == handle;
        }

        /// <summary>Releases or resets unmanaged and - optionally - managed resources</summary>
        /// <param name="disposing">Whether managed resources should be disposed</param>
        private void Dispose(bool disposing)
        {
            // dispose once
            if (_disposed == false)
            {
                // The flag is set before unsubscribing, so a second Dispose call does nothing.
                // After disposal the table still holds its mappings but no longer raises
                // ProtocolLoaded or ProtocolUnloaded.
                _disposed = true;

                // release managed resources
                if (disposing)
                {
                    ProtocolManager.Instance.Registered -= this.ProtocolManager_ProtocolRegistered;
                    ProtocolManager.Instance.Unregistered -= this.ProtocolManager_ProtocolUnregistered;
                }
            }
        }

        /// <summary>Asserts that the contract has a value</summary>
        /// <param name="contract">value to check</param>
        /// <returns>
        /// <c>contract</c>
        /// </returns>
        private static ProtocolTableContract AssertContract(ProtocolTableContract contract)
        {
            // This runs in the constructor initializer, so a null contract is rejected before its
            // Mappings property is read.
            Contract.ArgumentNotNull(contract, nameof(contract));

            return contract;
        }

        /// <summary>Determines whether the specified contract contains the same mapping definitions as this instance</summary>
        /// <param name="contract">Source to compare against</param>
        /// <returns>True if the arguments are equal, false otherwise</returns>
        private bool IsEqualTo(ProtocolTableContract contract)
        {
            // A null contract or null mapping list never equals the table, even when the table is
            // empty.
            if (contract != null && contract.Mappings != null && _handles.Count == contract.Mappings.Length)
            {
                var matches = 0;

                foreach (var pair in _handles)
                {
                    var currentKey = pair.Key.AsString();
                    var currentValueType = pair.Key.Type;

                    foreach (var mapping in contract.Mappings)
                    {
                        // Keys are compared by their string form and value type, which is how the
                        // contract stores them, rather than through the table's Variant comparer.
                        if (mapping.Key.ValueAsString == currentKey &&
                            mapping.Key.ValueType == currentValueType &&
                            mapping.Handle == pair.Value)
                        {
                            matches++;
                            break;
                        }
                    }
                }

                return matches == _handles.Count;
            }
            else
            {
                return false;
            }
        }

        /// <summary>Called when a protocol becomes loaded</summary>
        /// <param name="sender">Source of the event</param>
        /// <param name="e">Event args containing information about the event</param>
        private void ProtocolManager_ProtocolRegistered(object sender, ProtocolManagerEventArgs e)
        {
            // Register keeps each handle on at most one key, so the first match is the only one.
            // When nothing matches, FirstOrDefault yields a pair whose Key is null, and the event
            // is skipped.
            var affectedMapping = this._handles.FirstOrDefault(pair => pair.Value == e.Protocol.Handle);

            if (affectedMapping.Key != null)
            {
                this.ProtocolLoaded.Raise(this, new ProtocolStateChangedEventArgs(
                                       affectedMapping.Key, affectedMapping.Value, e.Protocol));
            }
        }

        /// <summary>Called when a protocol becomes unloaded</summary>
        /// <param name="sender">Sourve of the event</param>
        /// <param name="e">Event args containing information about the event</param>
        private void ProtocolManager_ProtocolUnregistered(object sender, ProtocolManagerEventArgs e)
        {
            var affectedMapping = this._handles.FirstOrDefault(pair => pair.Value == e.Protocol.Handle);

            if (affectedMapping.Key != null)
            {
                this.ProtocolUnloaded.Raise(this, new ProtocolStateChangedEventArgs(
                                         affectedMapping.Key, affectedMapping.Value, e.Protocol));
            }
        }

        #region inner types

        /// <summary>Contains event arguments for protocol registration events</summary>
        public class EventArgs : System.EventArgs
        {
            /// <summary>Initializes a new instance of the EventArgs class</summary>
            /// <param name="key">Key to which the protocol has been mapped</param>
            /// <param name="handle">Handle of the protocol involved in the event</param>
            /// <param name="protocol">Protocol that was bound</param>
            protected internal EventArgs(Variant key, Guid handle, IProtocol protocol)
            {
                Key = key;
                Handle = handle;
                Protocol = protocol;
            }

            /// <summary>Gets the key to which the protocol has been mapped</summary>
            public Variant Key
            {
                get;
            }

            /// <summary>Gets the handle of the protocol involved in the event</summary>
            public Guid Handle
            {
                get;
            }

            /// <summary>Gets the protocol that was bound (if any)</summary>
            public IProtocol Protocol
            {
                get;
            }

            /// <summary>Gets a value indicating whether the Protocol property contains a protocol</summary>
            public bool IsLoaded
            {
                // Registration events can carry a handle whose protocol is not loaded yet, and
                // this property is how listeners tell the two cases apart.
                get { return this.Protocol != null; }
            }
        }

        /// <summary>Event args for ProtocolStateChanged events</summary>
        public sealed class ProtocolStateChangedEventArgs : EventArgs
        {
            internal ProtocolStateChangedEventArgs(Variant key, Guid handle, IProtocol protocol)
                : base(key, handle, protocol)
            {
            }
        }

        /// <summary>Event args for ProtocolRegistered events</summary>
        public sealed class ProtocolRegisteredEventArgs : EventArgs
        {
            internal ProtocolRegisteredEventArgs(Variant key, Guid handle, IProtocol protocol)
                : base(key, handle, protocol)
            {
            }
        }

        /// <summary>Event args for ProtocolUnregisteredEvents</summary>
        public sealed class ProtocolUnregisteredEventArgs : EventArgs
        {
            internal ProtocolUnregisteredEventArgs(Variant key, Guid handle, IProtocol protocol)
                : base(key, handle, protocol)
            {
            }
        }

        #endregion

        #region IEnumerable<ProtocolTableEntry>, IDisposable, IEnumerable explicit implementation

        /// <summary>Gets a snapshot of the mappings as <see cref="ProtocolTableEntry"/> items</summary>
        /// <returns>
        /// An <see cref="IEnumerable{ProtocolTableEntry}"/> that can be used to iterate through the collection.
        /// </returns>
        public IEnumerable<ProtocolTableEntry> GetMappings()
        {
            // ToArray takes a snapshot, so callers can enumerate while other threads change the
            // table.
            return (from pair in _handles
                    select new ProtocolTableEntry(pair.Key, pair.Value)).ToArray();
        }

        /// <summary>Returns an enumerator that iterates through the collection.</summary>
        /// <returns>
        /// An <see cref="T:System.Collections.IEnumerator" /> that can be used to iterate through the collection.
        /// </returns>
        IEnumerator<ProtocolTableEntry> IEnumerable<ProtocolTableEntry>.GetEnumerator()
        {
            return this.GetMappings().GetEnumerator();
        }

        /// <summary>Returns an enumerator that iterates through a collection.</summary>
        /// <returns>An <see cref="T:System.Collections.IEnumerator" /> object that can be used to iterate through the collection.</returns>
        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.GetMappings().GetEnumerator();
        }

        /// <summary>Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.</summary>
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion
    }
}
