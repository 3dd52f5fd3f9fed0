/*
 * Represents one remote Ember+ provider, addressed by host and port, as the top item of a tree.
 * Open creates a Port and subscribes to its message and state events. The Request methods turn
 * tree actions into commands written to that port, and do nothing while no port is open. Incoming
 * messages reach the visitor methods: Ember messages are merged into Root on the dispatcher
 * thread, and keep-alive requests are answered at once. Port state changes are remapped, applied
 * on the dispatcher, and may clear the tree depending on application settings.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Windows.Threading;
using Ember.Dtd.Glow;
using Ember.Framing.S101;
using EmberPlusView;
using EmberPlusView.Model;
using EmberPlusView.Model.Serialization;
using EmberPlusView.Remote;
using EmberPlusView.Settings;
using Lanrotor.Common;
using Lanrotor.Common.Aop.ComponentModel;
using Lanrotor.Common.Io;
using Lanrotor.Common.Types;
using Lanrotor.Protocol;
using Lanrotor.Protocol.Drivers;
using Lanrotor.Protocol.Drivers.EmberPlus.Consumer.Commands;
using Lanrotor.Protocol.Drivers.EmberPlus.Transport;
using GetDirectory = Lanrotor.Protocol.Drivers.EmberPlus.Consumer.Commands.GetDirectory;
using Root = EmberPlusView.Model.Root;

namespace EmberPlusView.Remote
{
    [NotifyPropertyChanged]
    internal sealed class Endpoint : VisualItem, IMessageVisitor<Unit, Unit>, IDisposable
    {
        /// <summary>
        /// Root and PortState changes from port events are marshalled through this dispatcher with
        /// Invoke, so they run on the dispatcher's thread.
        /// </summary>
        private readonly Dispatcher _dispatcher;
        /// <summary>
        /// May be null; every use either checks it or uses ?. before writing.
        /// </summary>
        private readonly TextWriter _logger;

        /// <summary>
        /// Wraps Root; its Walk merges each received element tree into the existing model.
        /// </summary>
        private readonly RootHolder _rootHolder;
        /// <summary>
        /// Used only to encode keep-alive frames, which go to the port as raw StreamBuffers rather
        /// than as command objects.
        /// </summary>
        private readonly Writer<ElementRoot, Ember.Dtd.Glow.Writer<Ember.Ber.Encoder>> _emberWriter;
        /// <summary>
        /// Null before Open and after Close, so requests made then are silently dropped through the
        /// ?. calls.
        /// </summary>
        private Port _port;
        private bool _disposed = false;

        public Endpoint(string host, int port, Dispatcher dispatcher, TextWriter logger)
        {
            Host = host;
            Port = port;
            PathAsString = $"{Host}:{Port}";
            Root = new Root(this);
            PortState = PortState.Closed;
            _dispatcher = dispatcher;
            _logger = logger;
            _rootHolder = new RootHolder(Root);

            _emberWriter = new Writer<ElementRoot, Ember.Dtd.Glow.Writer<Ember.Ber.Encoder>>(
                Ember.Dtd.Type.Glow,
                Ember.Dtd.Glow.Version.Default,
                (encoder) => new Ember.Dtd.Glow.Writer<Ember.Ber.Encoder>(encoder)
            );
        }

        public string Host { get; }
        public int Port { get; }
        public string PathAsString { get; }
        public Root Root { get; }
        [IsDependentOn(nameof(Root))]
        public bool HasChildren => Root != null;
        /// <summary>
        /// Reads 0 while no port exists.
        /// </summary>
        public int LastTrafficTicks => _port?.LastTrafficTicks ?? 0;
        [NotifyOff]
        public bool AutoQueryDirectory { get; set; }
        [NotifyOff]
        public DirFieldMask QueryProperties { get; set; }


        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private PortState _portState;
        public PortState PortState
        {
            get { return _portState; }
            // Raises PropertyChanged only when the value actually differs.
            private set
            {
                if (!_portState.Equals(value))
                {
                    _portState = value;
                    OnPropertyChanged(nameof(PortState));
                }
            }
        }

        #region Requests

        public void RequestGetDirectory()
        {
            // Sends no path, so it queries the root using the current QueryProperties mask.
            _port?.Write(new GetDirectory(QueryProperties));
        }

        public void RequestGetDirectory(int[] path, EntityType type = EntityType.Node)
        {
            _port?.Write(new GetDirectory(type, path, QueryProperties));
        }

        public void RequestGetDirectoryForMatrix(int[] path)
        {
            _port?.Write(new GetDirectory(EntityType.MatrixNode, path, QueryProperties));
        }

        public void RequestGetDirectory(int[] path, DirFieldMask properties)
        {
            // Uses the given mask instead of QueryProperties.
            _port?.Write(new GetDirectory(path, properties));
        }

        public void RequestSetParameter(int[] path, Variant value)
        {
            _port?.Write(new SetParameter(path, value));
        }

        public void RequestSubscribe(int[] path)
        {
            _port?.Write(new Subscribe(path));
        }

        public void RequestUnsubscribe(int[] path)
        {
            _port?.Write(new Unsubscribe(path));
        }

        public void RequestInvoke(int[] path, int invocationId, Variant[] arguments)
        {
            if (_port == null)
            {
                return;
            }

            // Null arguments become an empty array, so Invoke always receives an array.
            if (arguments == null)
            {
                _port.Write(new Invoke(path, invocationId, new Variant[] { }));
                return;
            }

            _port.Write(new Invoke(path, invocationId, arguments));
        }
        #endregion

        #region KeepAlive
        public void RequestKeepAliveRequest()
        {
            // The encoder hands the finished frame to this callback; if no port is open, the frame
            // is discarded.
            _emberWriter.EncodeKeepAliveRequest((buffer, offset, length, _) =>
            {
                _port?.Write(new StreamBuffer(buffer, offset, length));
            });
        }

        public void RequestKeepAliveResponse()
        {
            _emberWriter.EncodeKeepAliveResponse((buffer, offset, length, _) =>
            {
                _port?.Write(new StreamBuffer(buffer, offset, length));
            });
        }
        #endregion

        public void RequestConnect(int[] path, int target, int[] sources, ConnectionOperationType operationType)
        {
            _port?.Write(new Connect(path, target, sources, operationType));
        }

        public void Open()
        {
            // Reopening closes the old port first, so its handlers are removed and it is disposed
            // before being replaced.
            if (_port != null)
            {
                Close();
            }

            // PortState is not set here; it changes only when the new port raises
            // PortStateChanged.
            _port = new Port(Host, Port);
            _port.MessageReceived += Port_MessageReceived;
            _port.PortStateChanged += Port_StateChanged;
        }

        public void Close()
        {
            if (_port != null)
            {
                // Handlers are removed before Dispose so the old port raises no further events
                // into this endpoint.
                _port.MessageReceived -= Port_MessageReceived;
                _port.PortStateChanged -= Port_StateChanged;
                _port.Dispose();
                _port = null;
                PortState = PortState.Closed;
            }

            // This runs even when no port was open, so Close also clears an already closed
            // endpoint's tree if the setting is on.
            if (ApplicationSettings.Instance.IsTreeClearedOnDisconnect)
            {
                Root.ClearSubnodes();
            }
        }

        protected override IEnumerable<VisualItem> SubItems
        {
            get
            {
                yield return Root;
            }
        }

        private void Port_MessageReceived(Message message)
        {
            message.Accept(this, Unit.Ignore);
        }

        private void Port_StateChanged(PortState newState)
        {
            // PortState is read here, outside the dispatcher, and compared with the incoming
            // state. For example, if the current state is Disconnected and another Disconnected
            // arrives, Connecting is shown instead. A Disconnected that arrives while Connecting
            // stays Disconnected.
            var previousState = PortState;
            if (newState == PortState.Disconnected)
            {
                if (previousState == PortState.Disconnected)
                {
                    newState = PortState.Connecting;
                }
                else if (previousState == PortState.Connecting)
                {
                    newState = PortState.Disconnected;
                }
            }

            // Skips the update only when shutdown has both started and finished.
            if (!_dispatcher.HasShutdownStarted || !_dispatcher.HasShutdownFinished)
            {
                // Invoke blocks until the delegate has run, so the state and tree are updated
                // before this handler returns.
                _dispatcher.Invoke(() =>
                {
                    PortState = newState;
                    // Only Disconnected and Error clear the tree here; Closed is cleared by Close
                    // itself.
                    if (newState == PortState.Disconnected || 
                        newState == PortState.Error)
                    {
                        if (ApplicationSettings.Instance.IsTreeClearedOnDisconnect)
                        {
                            Root.ClearSubnodes();
                        }
                    }
                });
            }
        }

        private void Dispose(bool disposing)
        {
            // Only the first call with disposing true disposes the port; later calls do nothing.
            if (!_disposed && disposing)
            {
                _disposed = true;
                _port?.Dispose();
            }
        }

        Unit IMessageVisitor<Unit, Unit>.Visit(EmBerMessage message, Unit state)
        {
            // The walk finishes on the dispatcher thread before the message is logged, so logging
            // never runs ahead of the tree update.
            _dispatcher.Invoke(() => _rootHolder.Walk(message.Root));

            if (ApplicationSettings.Volatile.IsXmlConsoleOutputEnabled)
            {
                if (_logger != null)
                {
                    // Export failures are caught and written to the same logger, so they never
                    // escape the visitor.
                    try
                    {
                        _logger.WriteLine($"{Environment.NewLine}[{DateTime.Now.ToString("hh:mm:ss:ffff")}] Received Ember Message from {PathAsString}:");
                        GlowXmlExporter.ToXml(message.Root, _logger);
                    }
                    catch (Exception ex)
                    {
                        _logger.WriteLine($"Error converting to XML: {ex.Message}");
                    }
                }
            }
            return Unit.Ignore;
        }

        Unit IMessageVisitor<Unit, Unit>.Visit(KeepAliveRequestMessage message, Unit state)
        {
            _logger?.WriteLine($"Received Keep-Alive Request from {PathAsString}");
            // A keep-alive request is answered immediately with an encoded response on the same
            // port.
            RequestKeepAliveResponse();
            return Unit.Ignore;
        }

        Unit IMessageVisitor<Unit, Unit>.Visit(KeepAliveResponseMessage message, Unit state)
        {
            _logger?.WriteLine($"Received Keep-Alive Response from {PathAsString}");
            return Unit.Ignore;
        }

        Unit IMessageVisitor<Unit, Unit>.Visit(ProviderStateMessage message, Unit state)
        {
            // Provider state messages are accepted and ignored.
            return Unit.Ignore;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
