using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Lanrotor.Common;
using Lanrotor.Common.Extensions;
using Lanrotor.Common.Io;
using Lanrotor.Common.Threading;
using Lanrotor.Common.Types;
using Lanrotor.Common.Validation;
using Lanrotor.Protocol.Drivers;

namespace Lanrotor.Protocol.Framework.Binding
{
    /// <summary>
    /// An abstract collection of Protocol bindings.
    /// </summary>
    /// <typeparam name="TBinding">Type of the individual protocol binding.</typeparam>
    /// <typeparam name="TContext">Type of the optional binding context type.</typeparam>
    public abstract class ProtocolBindings<TBinding, TContext>
        : IDisposable where TBinding : Binding<TContext>
    {
        /// <summary>
        /// Represents a dispatcher object used to synchronize <see cref="Protocol"/> event
        /// dispatcher
        /// </summary>
        private readonly IAgent _dispatcher;
        /// <summary>
        /// Keyed by protocol handle. Writes happen on the dispatcher through Post, but the async
        /// event handlers read it from the protocol's threads, so a concurrent dictionary is used.
        /// </summary>
        private readonly ConcurrentDictionary<Guid, TBinding> _bindings = new ConcurrentDictionary<Guid, TBinding>();
        private readonly VariantType[] _types;
        private readonly ProtocolTable _table;
        private readonly Action<TBinding> _initializer;
        private bool _disposed;

        protected internal ProtocolBindings(
            bool synchronizeProtocolEvents,
            IAgent dispatcher,
            ProtocolTable table,
            IEnumerable<VariantType> types,
            Action<TBinding> bindingInitializer
        )
        {
            Contract.ArgumentNotNull(dispatcher, "dispatcher");
            Contract.ArgumentNotNull(table, "table");
            Contract.ArgumentNotNull(types, "types");
            IsSynchronizingProtocolEvents = synchronizeProtocolEvents;
            _table = table;
            // Subscribing before the initial scan below means a protocol loaded during the scan
            // can be queued twice; TryAdd in AddBinding drops the duplicate.
            _table.ProtocolRegistered += Table_ProtocolRegistered;
            _table.ProtocolUnregistered += Table_ProtocolUnregistered;
            _table.ProtocolLoaded += Table_ProtocolLoaded;
            _table.ProtocolUnloaded += Table_ProtocolUnloaded;
            _types = types.ToArray();
            _dispatcher = dispatcher;
            // A no-op initializer replaces null so AddBinding can call it without a check.
            _initializer = bindingInitializer ?? (_ => { });
            foreach (var entry in table.GetMappings())
            {
                // Only valid, loaded entries whose key type matches one of _types are bound; the
                // binding itself is created later on the dispatcher, not in the constructor.
                if (entry.IsValid && entry.Protocol != null && IsMember(entry.Key))
                {
                    AddBinding(entry.Key, entry.Protocol);
                }
            }
        }

        /// <summary>
        /// Event information to a subscription to the model dataChanged event.
        /// </summary>
        public sealed class ModelDataChangedEventArgs : EventArgs
        {
            internal ModelDataChangedEventArgs(TBinding binding, bool isSynchronized,
                Drivers.ModelDataChangedEventArgs e)
            {
                IsSynchronized = isSynchronized;
                Binding = binding;
                EventArgs = e;
            }

            /// <summary>
            /// Gets the information about being synchronized with the dispatcher.
            /// </summary>
            public bool IsSynchronized { get; }
            /// <summary>
            /// Gets the protocol binding.
            /// </summary>
            public TBinding Binding { get; }
            /// <summary>
            /// Gets the protocol events.
            /// </summary>
            public Drivers.ModelDataChangedEventArgs EventArgs { get; }
        }

        /// <summary>
        /// Event information to a subscription to the online state changed event.
        /// </summary>
        public sealed class OnlineStateChangedEventArgs : EventArgs
        {
            internal OnlineStateChangedEventArgs(TBinding binding, bool isSynchronized,
                OperationStateChangedEventArgs e)
            {
                IsSynchronized = isSynchronized;
                Binding = binding;
                EventArgs = e;
            }

            /// <summary>
            /// Gets the information about being synchronized with the dispatcher.
            /// </summary>
            public bool IsSynchronized { get; }
            /// <summary>
            /// Gets the protocol binding.
            /// </summary>
            public TBinding Binding { get; }
            /// <summary>
            /// Gets the protocol events.
            /// </summary>
            public OperationStateChangedEventArgs EventArgs { get; }
        }
        
        /// <summary>
        /// Event arguments to a subscription to the BindingAdded and BindingRemoved events.
        /// </summary>
        public sealed class BindingEventArgs : EventArgs
        {
            internal BindingEventArgs(TBinding binding)
            {
                Binding = binding;
            }

            /// <summary>
            /// Gets the protocol binding.
            /// </summary>
            public TBinding Binding { get; }
        }

        /// <summary>
        /// Gets a value indicating whether protocol events of any kind will be
        /// synchronized with the dispatcher thread.
        /// </summary>
        public bool IsSynchronizingProtocolEvents { get; }
        /// <summary>
        /// Represents an event of the bindings that notifies about the DeviceModelData has been
        /// changed. 
        /// </summary>
        public event EventHandler<ModelDataChangedEventArgs> ModelDataChanged;
        /// <summary>
        /// Represents an event of the bindings that notifies about the online state has been
        /// changed. 
        /// </summary>
        public event EventHandler<OnlineStateChangedEventArgs> OnlineStateChanged;
        /// <summary>
        /// Represents an event that notifies about the add action of a Binding.
        /// </summary>
        public event EventHandler<BindingEventArgs> BindingAdded;
        /// <summary>
        /// Represents an event that notifies about the remove action of a Binding.
        /// </summary>
        public event EventHandler<BindingEventArgs> BindingRemoved;

        /// <summary>
        /// Gets the protocol bindings that are currently valid.
        /// </summary>
        /// <returns>An ennumerable list of protocol bindings.</returns>
        /// <remarks>
        ///     This method must be called within the dispatcher thread.
        /// </remarks>
        public IEnumerable<TBinding> Bindings
        {
            get
            {
                AssertIsWithinDispatchter();
                AssertNotDisposed();
                // Returns a snapshot array so callers can iterate while bindings are added or
                // removed.
                return _bindings.Values.ToArray();
            }
        }

        /// <summary>
        ///     Gets the protocol binding associated with the specified protocol <paramref name="handle" />.
        /// </summary>
        /// <param name="handle">Protocol handle to return the binding of.</param>
        /// <param name="binding">
        ///     When this method returns, the binding with the specified protocol <paramref name="handle" />;
        ///     otherwise,
        ///     <c>null</c>. This parameter is passed uninitialized.
        /// </param>
        /// <returns>
        ///     <c>true</c> if the binding can be returned; othwerwise, <c>false</c>.
        /// </returns>
        public bool TryGetBinding(Guid handle, out TBinding binding)
        {
            AssertNotDisposed();
            AssertIsWithinDispatchter();
            return _bindings.TryGetValue(handle, out binding);
        }

        /// <summary>
        /// Every lookup must run on the dispatcher thread, the same thread that applies additions
        /// and removals, so readers never see a half-applied change.
        /// </summary>
        protected void AssertIsWithinDispatchter()
        {
            Contract.IsTrue<InvalidOperationException>(
                !_dispatcher.IsInvokeRequired,
                () => new InvalidOperationException("The method must not be called outside the Dispatcher thread."));
        }

        /// <summary>
        ///     Asserts that the adapter has not been disposed.
        /// </summary>
        protected void AssertNotDisposed()
        {
            Contract.NotDisposed(_disposed, this);
        }
        
        protected abstract TBinding CreateBinding(Variant value, IProtocol protocol);
        protected abstract void OnAddBinding(TBinding binding);

        protected abstract void OnRemoveBinding(TBinding binding);

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void Dispose(bool disposing)
        {
            // Dispose can run more than once; only the first call detaches from the table.
            // Existing bindings are detached from their providers as well.
            if (!_disposed)
            {
                _disposed = true;
                _table.ProtocolRegistered -= Table_ProtocolRegistered;
                _table.ProtocolUnregistered -= Table_ProtocolUnregistered;
                _table.ProtocolLoaded -= Table_ProtocolLoaded;
                _table.ProtocolUnloaded -= Table_ProtocolUnloaded;
                foreach (var binding in _bindings.Values)
                {
                    var provider = binding.Protocol.QueryInterface<IDeviceModelProvider>();
                    if (provider != null)
                    {
                        provider.ModelDataChanged -= DeviceModelProvider_ModelDataChangedSynchronized;
                        provider.OperationStateChanged -= DeviceModelProvider_OperationStateChangedSynchronized;
                        provider.ModelDataChanged -= DeviceModelProvider_ModelDataChangedAsync;
                        provider.OperationStateChanged -= DeviceModelProvider_OperationStateChangedAsync;
                    }
                }
            }
        }

        /// <summary>
        /// Work queued after the dispatcher is disposed is silently dropped, so late table events
        /// during shutdown are ignored.
        /// </summary>
        private void Post(Action task)
        {
            try
            {
                _dispatcher.InvokeAsync(task);
            }
            catch (ObjectDisposedException)
            {
            }
        }

        private bool IsMember(Variant key)
        {
            return _types.Any(type => type == key.Type);
        }

        private void RemoveBinding(Guid handle)
        {
            // Removal runs on the dispatcher in the same queue as additions, so an add and remove
            // for one handle are applied in the order they were posted.
            Post(() =>
            {
                TBinding binding;
                if (_bindings.TryRemove(handle, out binding))
                {
                    var provider = binding.Protocol.QueryInterface<IDeviceModelProvider>();
                    if (provider != null)
                    {
                        // Unsubscribe events
                        provider.ModelDataChanged -= DeviceModelProvider_ModelDataChangedSynchronized;
                        // Both handler pairs are removed because unsubscribing a handler that was
                        // never attached has no effect, so the mode chosen at add time need not be
                        // known.
                        provider.OperationStateChanged -= DeviceModelProvider_OperationStateChangedSynchronized;
                        provider.ModelDataChanged -= DeviceModelProvider_ModelDataChangedAsync;
                        provider.OperationStateChanged -= DeviceModelProvider_OperationStateChangedAsync;
                    }

                    // The derived maps are cleared before BindingRemoved is raised, so handlers
                    // see the binding already gone from lookups.
                    OnRemoveBinding(binding);
                    // Raise BindingRemoved event
                    BindingRemoved.Raise(this, new BindingEventArgs(binding));
                }
            });
        }

        private void AddBinding(Variant value, IProtocol protocol)
        {
            Post(() =>
            {
                // The binding is created before TryAdd, so for a duplicate handle the new object
                // is discarded; IdentifierBinding's constructor still queues its root query in
                // that case.
                var binding = CreateBinding(value, protocol);
                // Add the binding to the internal cache
                if (_bindings.TryAdd(protocol.Handle, binding))
                {
                    var provider = protocol.QueryInterface<IDeviceModelProvider>();
                    if (provider != null)
                    {
                        if (IsSynchronizingProtocolEvents)
                        {
                            provider.ModelDataChanged += DeviceModelProvider_ModelDataChangedSynchronized;
                            provider.OperationStateChanged += DeviceModelProvider_OperationStateChangedSynchronized;
                        }
                        else
                        {
                            provider.ModelDataChanged += DeviceModelProvider_ModelDataChangedAsync;
                            provider.OperationStateChanged += DeviceModelProvider_OperationStateChangedAsync;
                        }
                    }

                    // The initializer runs before the derived maps and the BindingAdded event, so
                    // handlers see the binding with its context already set.
                    _initializer.Invoke(binding);
                    OnAddBinding(binding);
                    // Raise BindingAdded event
                    BindingAdded.Raise(this, new BindingEventArgs(binding));
                }
            });
        }

        private void Table_ProtocolUnloaded(object sender, ProtocolTable.ProtocolStateChangedEventArgs e)
        {
            if (IsMember(e.Key))
            {
                RemoveBinding(e.Handle);
            }
        }

        private void Table_ProtocolUnregistered(object sender, ProtocolTable.ProtocolUnregisteredEventArgs e)
        {
            if (IsMember(e.Key))
            {
                RemoveBinding(e.Handle);
            }
        }

        private void Table_ProtocolLoaded(object sender, ProtocolTable.ProtocolStateChangedEventArgs e)
        {
            if (IsMember(e.Key))
            {
                AddBinding(e.Key, e.Protocol);
            }
        }

        private void Table_ProtocolRegistered(object sender, ProtocolTable.ProtocolRegisteredEventArgs e)
        {
            // A registered protocol is bound only if already loaded; otherwise the later
            // ProtocolLoaded event adds it.
            if (e.IsLoaded && IsMember(e.Key))
            {
                AddBinding(e.Key, e.Protocol);
            }
        }

        /// <summary>
        /// Raised on the provider's own thread, with IsSynchronized false; the binding may be
        /// missing if removal has already run, in which case nothing is raised.
        /// </summary>
        private void DeviceModelProvider_ModelDataChangedAsync(object sender, Drivers.ModelDataChangedEventArgs e)
        {
            TBinding binding;
            if (_bindings.TryGetValue(e.Provider.Handle, out binding))
            {
                // Raise ModelDataChanged event
                ModelDataChanged.Raise(this, new ModelDataChangedEventArgs(binding, false, e));
            }
        }

        private void DeviceModelProvider_OperationStateChangedAsync(object sender, OperationStateChangedEventArgs e)
        {
            // Events whose source is not an IProtocol carry no handle to match, so they are
            // ignored.
            if (e.HasEventSourceOfType<IProtocol>())
            {
                var protocol = e.GetEventSource<IProtocol>();
                TBinding binding;
                if (_bindings.TryGetValue(protocol.Handle, out binding))
                {
                    // Raise OnlineStateChanged
                    OnlineStateChanged.Raise(this, 
                        new OnlineStateChangedEventArgs(binding, false, e));
                }
            }
        }

        private void DeviceModelProvider_ModelDataChangedSynchronized(object sender, Drivers.ModelDataChangedEventArgs e)
        {
            // The event data is made immutable on the raising thread, before the post, so the
            // provider can reuse its data while the dispatcher handles the copy later.
            var immutableEventArgs = new Drivers.ModelDataChangedEventArgs(e.Provider, e.EventData.MakeImmutable());
            Post(() =>
            {
                TBinding binding;
                // The lookup is repeated on the dispatcher because the binding may have been
                // removed between raising and dispatching.
                if (_bindings.TryGetValue(e.Provider.Handle, out binding))
                {
                    // Raise ModelDataChanged event
                    ModelDataChanged.Raise(this, new ModelDataChangedEventArgs(binding, true, immutableEventArgs));
                }
            });
        }

        private void DeviceModelProvider_OperationStateChangedSynchronized(object sender,
            OperationStateChangedEventArgs e)
        {
            Post(() =>
            {
                if (e.HasEventSourceOfType<IProtocol>())
                {
                    var protocol = e.GetEventSource<IProtocol>();
                    TBinding binding;
                    if (_bindings.TryGetValue(protocol.Handle, out binding))
                    {
                        // Raise OnlineStateChanged event
                        OnlineStateChanged.Raise(this, 
                            new OnlineStateChangedEventArgs(binding, true, e));
                    }
                }
            });
        }
    }
}
