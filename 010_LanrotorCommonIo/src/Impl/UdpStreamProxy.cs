/*
 * Implements stream types over UDP, TCP and no transport. UdpStreamProxy takes a UdpGateway for
 * one bound address and port. For each datagram from a sender that has no node yet, it creates a
 * UdpStreamProxyNode; the node registers itself, then receives that sender's later traffic and
 * writes back to it through the same gateway. Each node calls Acquire on the gateway and Release
 * on dispose, and a closed gateway closes the proxy and disposes its nodes. VolatileTcpStream
 * rotates through a ring of endpoints, connects asynchronously via SocketTask, and queues writes
 * while a connect or an earlier send is outstanding; VirtualStream and VoidStream only count or
 * drop writes.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;

using Lanrotor.Common.Collections;
using Lanrotor.Common.Extensions;
using Lanrotor.Common.Logging;
using Lanrotor.Common.Memory;

namespace Lanrotor.Common.Io.Impl
{
    internal sealed class UdpStreamProxy : StreamProxy
    {
        private readonly string _toString;
        /// <summary>
        /// Local port the gateway binds to: OverrideRxPort if set, otherwise the context Port (0
        /// when that is absent).
        /// </summary>
        private readonly Int32 _bindingPort;
        /// <summary>
        /// Kept nullable so nodes get an override port only when both the flag and a value are set.
        /// </summary>
        private readonly Int32? _overrideTxPort;
        private readonly UdpConfigurationFlags _flags;
        private readonly IPAddress _binding;
        /// <summary>
        /// Destination of broadcast writes; its port is the transmit port (OverrideTxPort, else the
        /// context port).
        /// </summary>
        private readonly IPEndPoint _broadcast;
        /// <summary>
        /// Touched only through GatewayAtomic or Interlocked.Exchange, so connect, close and write
        /// threads see a consistent reference.
        /// </summary>
        private UdpGateway _gateway;
        /// <summary>
        /// Counters passed to the gateway for broadcast writes made by the proxy itself.
        /// </summary>
        private readonly Statistics _statistics = new Statistics();
        /// <summary>
        /// Maps a remote sender endpoint to its node; Gateway_Receive checks it to decide whether a
        /// new node is needed.
        /// </summary>
        private readonly ConcurrentDictionary<IPEndPoint, UdpStreamProxyNode> _nodeMap = new ConcurrentDictionary<IPEndPoint, UdpStreamProxyNode>();

        /// <summary>
        /// Captured once at construction and used to drop datagrams this host sent to itself.
        /// </summary>
        private readonly IPAddress[] _localIps = Adapter.GetLocalIpAddresses().ToArray();

        public UdpStreamProxy(ILogWriter logger, StreamCreateContext context) : base(logger)
        {
            // A missing UDP configuration falls back to UdpConfiguration.Default.
            var configuration = context.ConfigurationOfUdpSocket ?? UdpConfiguration.Default;
            Int32 port = context.Port.GetValueOrDefault();

            // Example: Port 5000 with OverrideRxPort 6000 and no OverrideTxPort gives rx 6000 and
            // tx 5000, so the gateway binds port 6000 while broadcasts go to port 5000.
            Int32 rx = configuration.OverrideRxPort.GetValueOrDefault(port);
            Int32 tx = configuration.OverrideTxPort.GetValueOrDefault(port);

            IPAddress broadcast;

            _binding = context.BindingInterface ?? IPAddress.Any;
            _bindingPort = rx;
            _overrideTxPort = configuration.OverrideTxPort;
            _flags = configuration.Flags;
            _toString = String.Format("StreamProxy<Udp, {0}>", _bindingPort);

            if (configuration.BroadcastAddress != null && IPAddress.TryParse(configuration.BroadcastAddress, out broadcast))
            {
                _broadcast = new IPEndPoint(broadcast, tx);
            }
            else
            {
                _broadcast = new IPEndPoint(IPAddress.Broadcast, tx);
            }
        }

        /// <summary>
        /// Adds or replaces the node for an endpoint; the latest registration wins.
        /// </summary>
        public void Register(IPEndPoint endpoint, UdpStreamProxyNode node)
        {
            _nodeMap.AddOrUpdate(endpoint, node, (_1, _2) => { return node; });
        }
        
        /// <summary>
        /// Removes the entry for the endpoint whichever node it currently holds; the node argument
        /// is not consulted.
        /// </summary>
        public void Unregister(IPEndPoint endpoint, UdpStreamProxyNode node)
        {
            _nodeMap.TryRemove(endpoint);
        }

        /// <summary>
        /// Connected exactly while a gateway is held.
        /// </summary>
        public override Boolean IsConnected
        {
            get { return GatewayAtomic != null; }
        }

        public override String ToString()
        {
            return _toString;
        }

        protected override void ConnectOverride()
        {
            // Closing first means a reconnect releases any gateway already held and unhooks its
            // events before a new one is taken.
            Close();

            UdpGateway gateway;

            // On failure the proxy stays without a gateway, raises no connected notification and
            // only logs.
            if (UdpGateway.TryGet(_binding, _bindingPort, Logger, out gateway) == true)
            {
                // Stored before the events are hooked up, so a Receive callback already sees
                // IsConnected as true.
                GatewayAtomic = gateway;

                gateway.Receive += Gateway_Receive;
                gateway.Closed += Gateway_Closed;

                NotifyConnected();
            }
            else
            {
                Log(Severity.Critical, "Connect failed, unable to obtain a UdpGateway.\r\n");
            }
        }

        protected override void CloseOverride()
        {
            // The atomic swap to null lets only one concurrent close release the gateway and raise
            // the disconnect notification.
            UdpGateway gateway = Interlocked.Exchange(ref _gateway, null);

            if (gateway != null)
            {
                gateway.Receive -= Gateway_Receive;
                gateway.Closed -= Gateway_Closed;
                gateway.Release();
                NotifyDisconnected();
            }
        }

        protected override void DisposeOverride()
        {
        }

        public override void Write(StreamBuffer buffer)
        {
            // With UseBroadcastOnWrite set, the proxy itself sends every buffer to the broadcast
            // endpoint; otherwise the base proxy handles the write.
            if ((_flags & UdpConfigurationFlags.UseBroadcastOnWrite) != 0)
            {
                // Read once so a concurrent close cannot null the gateway between the check and
                // the call; with no gateway the buffer is dropped without a log.
                var gateway = GatewayAtomic;

                if (gateway != null)
                {
                    try
                    {
                        gateway.Write(buffer, _broadcast, _statistics);
                    }
                    catch (InvalidOperationException e)
                    {
                        // A failed write is treated as fatal: it is logged and the proxy closes,
                        // releasing the gateway.
                        Log(Severity.Critical, "Write failed (Message = {0}).\r\n", e.Message);
                        Close();
                    }
                }
            }
            else
            {
                base.Write(buffer);
            }
        }

        #region Private

        private UdpGateway GatewayAtomic
        {
            // CompareExchange with null for both value and comparand is an atomic read that leaves
            // the field unchanged.
            get { return Interlocked.CompareExchange(ref _gateway, null, null); }
            set { Interlocked.Exchange(ref _gateway, value); }
        }

        /// <summary>
        /// When the shared gateway closes, the proxy closes too, which unhooks and releases it.
        /// </summary>
        private void Gateway_Closed(Object sender, UdpGateway.ClosedEventArgs e)
        {
            Close();
        }

        private void Gateway_Receive(Object sender, UdpGateway.ReceiveEventArgs e)
        {
            // Ignores broadcast packets echoed back from a local address (self).

            if (e.Source.Port != e.Target.Port || _localIps.Any(ip => ip.Equals(e.Source.Address)) == false)
            {
                UdpStreamProxyNode node;

                // Known senders are skipped here because their node listens on the same gateway
                // and handles the datagram itself.
                if (_nodeMap.TryGetValue(e.Source, out node) == false)
                {
                    // Copied into its own array so the first datagram outlives this callback; the
                    // node hands it to the base proxy.
                    Byte[] data = Segment.CopyToNewArray(e.Buffer, e.Offset, e.Length);
                    // Nodes use the override transmit port only when UseOverrideTxPortInProxyNodes
                    // is set; otherwise they reply to the sender's own port.
                    Int32? overrideTx = (_flags & UdpConfigurationFlags.UseOverrideTxPortInProxyNodes) != 0 ? _overrideTxPort : null;

                    // The node's constructor registers it in the map and with the base proxy, so
                    // no local reference needs to be kept.
                    node = new UdpStreamProxyNode(this, e.Gateway, e.Source, overrideTx, data, Logger);
                }
            }
        }

        #endregion
    }

    internal sealed class UdpStreamProxyNode : StreamProxyNode
    {
        private readonly UdpStreamProxy _proxy;
        /// <summary>
        /// Write target: the sender's address with the override port, or the sender endpoint
        /// itself.
        /// </summary>
        private readonly IPEndPoint _targetOverride;
        /// <summary>
        /// The gateway's local endpoint, used to keep only datagrams addressed to this gateway.
        /// </summary>
        private readonly IPEndPoint _source;
        /// <summary>
        /// Sender endpoint the node was created for; it is both the map key and the receive filter.
        /// </summary>
        private readonly IPEndPoint _target;
        private readonly UdpGateway _gateway;
        private readonly String _targetAsString;
        private readonly String _toString;

        public UdpStreamProxyNode(UdpStreamProxy proxy, UdpGateway gateway, IPEndPoint target, Int32? overrideTx, Byte[] data, ILogWriter logger) : base(proxy, logger)
        {
            _gateway = gateway;
            _gateway.Closed += Gateway_Closed;
            _gateway.Receive += Gateway_Receive;
            // Takes a hold on the shared gateway that DisposeOverride gives back with Release.
            _gateway.Acquire();

            _source = gateway.LocalEndPoint;
            _target = target;
            _targetOverride = overrideTx.HasValue ? new IPEndPoint(target.Address, overrideTx.Value) : target;
            _proxy = proxy;
            // Keyed by the sender rather than the override target, because incoming datagrams
            // carry the sender endpoint.
            _proxy.Register(target, this);
            // Passes the first datagram, which arrived before this node existed, on to the base
            // proxy.
            _proxy.RegisterNode(this, data);

            _targetAsString = _targetOverride.ToString();
            _toString = String.Format("StreamProxyNode<Udp, {0}>", _targetAsString);
        }

        public override String Address
        {
            // Reports the write target, so with an override port it differs from the sender
            // endpoint.
            get { return _targetOverride.ToString(); }
        }

        public override Boolean IsConnected
        {
            get { return _gateway != null; }
        }

        protected override void WriteOverride(StreamBuffer buffer)
        {
            // Sends through the shared gateway to the write target, counting into this node's
            // Statistics.
            _gateway.Write(buffer, _targetOverride, Statistics);
        }

        public override String ToString()
        {
            return _toString;
        }

        protected override void DisposeOverride()
        {
            // Undoes the constructor in turn: unmaps the sender, detaches events, releases the
            // gateway hold, then reports disconnection under the sender's address.
            _proxy.Unregister(_target, this);

            _gateway.Receive -= Gateway_Receive;
            _gateway.Closed -= Gateway_Closed;
            _gateway.Release();

            NotifyDisconnected(_target.ToString());
        }

        protected override void ConnectOverride()
        {
        }

        private void Gateway_Receive(Object sender, UdpGateway.ReceiveEventArgs e)
        {
            // Every node sees every datagram on the gateway, so it keeps only those from its own
            // sender to this gateway's local endpoint.
            if (e.Target.Equals(_source) && e.Source.Equals(_target))
            {
                // Received data is reported under the write-target text, which includes an
                // override port when one applies.
                NotifyReceive(e.Buffer, e.Offset, e.Length, _targetAsString);
            }
        }

        private void Gateway_Closed(Object sender, UdpGateway.ClosedEventArgs e)
        {
            // A closed gateway disposes the node, which releases its hold and removes it from the
            // map.
            Dispose();
        }
    }

    /// <summary>
    /// Stream with no transport: after a connect it reports the fixed state given at construction
    /// and only counts written bytes.
    /// </summary>
    internal sealed class VirtualStream : Stream
    {
        private readonly String _toString;
        private readonly String _address;
        /// <summary>
        /// Set by the first connect and cleared by disconnect, so the state notification is raised
        /// once per connect cycle.
        /// </summary>
        private Boolean _initialized;
        private Boolean _connected;

        public VirtualStream(String address, Boolean connected, ILogWriter logger) : base(logger, true)
        {
            _address = address;
            _toString = String.Format("Stream<Virtual, {0}>", _address);
            _connected = connected;
        }

        public override Boolean IsConnected
        {
            // Needs both a connect call and a true connected argument; example: created with
            // connected false, it never reports connected.
            get { return _initialized && _connected; }
        }

        public override String ToString()
        {
            return _toString;
        }

        protected override void DisconnectOverride()
        {
            _initialized = false;
        }

        protected override void DisposeOverride(Boolean disposing)
        {
        }

        protected override void ConnectOverride()
        {
            if (_initialized == false)
            {
                _initialized = true;

                if (_connected)
                {
                    NotifyConnected(_address);
                }
                else
                {
                    NotifyDisconnected(_address);
                }
            }
        }

        protected override void WriteOverride(StreamBuffer buffer)
        {
            // Writes go nowhere; only the byte and call counters change.
            Statistics.BytesWritten += buffer.Length;
            Statistics.WriteCount++;
        }
    }

    /// <summary>
    /// Shared sink that always reports connected and discards everything written.
    /// </summary>
    internal sealed class VoidStream : Stream
    {
        #region Instance

        /// <summary>
        /// The single instance; the private constructor keeps other code from creating more.
        /// </summary>
        public static readonly Stream Instance = new VoidStream();

        private VoidStream() : base(Logging.LogWriter.Default, false)
        {
        }

        #endregion

        public override Boolean IsConnected
        {
            get { return true; }
        }

        public override String ToString()
        {
            return "Stream<Void>";
        }

        protected override void DisconnectOverride()
        {
        }

        protected override void DisposeOverride(Boolean disposing)
        {
        }

        protected override void ConnectOverride()
        {
        }

        protected override void WriteOverride(StreamBuffer buffer)
        {
        }
    }

    /// <summary>
    /// TCP client stream that connects asynchronously, also connects on demand when written to
    /// without a socket, and moves to the next endpoint on each connect.
    /// </summary>
    internal sealed class VolatileTcpStream : Stream, ISocketHolder
    {
        /// <summary>
        /// Each connect takes the head and then advances the ring, so a failed endpoint is followed
        /// by the next one.
        /// </summary>
        private readonly ConcurrentRingBuffer<IPEndPoint> _endpoints;
        private readonly IPAddress _binding;
        /// <summary>
        /// Cached text of the current endpoint, used as the address in receive and disconnect
        /// notifications.
        /// </summary>
        private String _currentEndpointAsString;
        private IPEndPoint _currentEndpoint;
        /// <summary>
        /// True from a successful connect completion until a notifying close; backs IsConnected.
        /// </summary>
        private Boolean _isOperational;
        private System.Net.Sockets.Socket _socket = null;
        /// <summary>
        /// Buffers waiting for a connect to finish or for an earlier send to complete; guarded by
        /// _sync.
        /// </summary>
        private readonly Queue<StreamBuffer> _packets = new Queue<StreamBuffer>();
        private readonly Object _sync = new Object();
        /// <summary>
        /// True from the start of a connect until its completion or failure; writes seen meanwhile
        /// are queued.
        /// </summary>
        private Boolean _connecting = false;

        public VolatileTcpStream(IPEndPoint endpoint, ILogWriter logger, StreamCreateContext context) : this(endpoint.ToEnumerable(), logger, context)
        {
        }

        public VolatileTcpStream(IEnumerable<IPEndPoint> endpoints, ILogWriter logger, StreamCreateContext context) : base(logger, register: true)
        {
            // A null context or binding leaves the socket unbound.
            _binding = context?.BindingInterface;
            _endpoints = new ConcurrentRingBuffer<IPEndPoint>(endpoints);
            // Peeks without advancing, so the first connect uses this same head endpoint.
            _currentEndpoint = _endpoints.Peek;
            _currentEndpointAsString = _currentEndpoint.ToString();
        }

        public override Boolean IsConnected
        {
            get { return _isOperational; }
        }

        public override String ToString()
        {
            return String.Concat("Stream<VolatileTcp, ", Endpoint, ">");
        }

        protected override void WriteOverride(StreamBuffer buffer)
        {
            // Only one send is outstanding at a time: with a socket and no connect in flight a
            // buffer goes out directly only if the queue is empty; otherwise it joins the queue
            // that SendCompleted drains.
            var sock = SocketAtomic;

            if (sock != null && _connecting == false)
            {
                lock (_sync)
                {
                    // Queuing behind existing entries keeps writes in their original order.
                    if (_packets.Count > 0)
                    {
                        _packets.Enqueue(buffer);
                        return;
                    }
                }

                Write(sock, buffer);
            }
            else
            {
                // Without a socket, or while connecting, the buffer waits; a connect starts unless
                // one is already in flight.
                lock (_sync)
                    _packets.Enqueue(buffer);

                if (_connecting == false)
                {
                    ConnectOverride();
                }
            }
        }

        protected override void DisposeOverride(Boolean disposing)
        {
            Close(notifyAndMarkDisconnected: true);
        }

        protected override void ConnectOverride()
        {
            // Take the head, then advance; example: with a ring of A, B, C, successive connects
            // target A, B, C, then A again.
            _currentEndpoint = _endpoints.Peek;
            _currentEndpointAsString = _currentEndpoint.ToString();
            _endpoints.Move();

            // The flag is set before the socket is stored, so that writes that arrive before
            // completion go to the queue.
            _connecting = true;

            try
            {
                // IPv4 TCP socket with Nagle's algorithm disabled, so small writes go out without
                // delay.
                SocketAtomic = new System.Net.Sockets.Socket(System.Net.Sockets.AddressFamily.InterNetwork, System.Net.Sockets.SocketType.Stream, System.Net.Sockets.ProtocolType.Tcp);
                SocketAtomic.NoDelay = true;

                // note loopback addresses cannot be bound to and should not
                if (_binding != null && _currentEndpoint.Address.Equals(IPAddress.Loopback) == false)
                {
                    // Local port 0 lets the system choose an ephemeral port on the binding
                    // interface.
                    SocketAtomic.Bind(new IPEndPoint(_binding, 0));
                }
            }
            catch (System.Net.Sockets.SocketException e)
            {
                // Setup failure clears the connect flag, closes the socket and reports
                // disconnection; Close also discards queued writes.
                Log(Severity.Critical, "Connect failed (Message = {0})", e.Message);
                _connecting = false;
                Close(notifyAndMarkDisconnected: true);
                return;
            }

            try
            {
                // Completion arrives through ConnectCompleted on this holder.
                SocketTask.ConnectAsync(this, SocketAtomic, Endpoint).ScheduleAsynchronously();
            }
            catch (ObjectDisposedException)
            {
            }
            catch (SocketTaskException e)
            {
                // Scheduling failure closes with notification; Close also clears the connect flag
                // because a socket is stored by now.
                Log(Severity.Critical, "Connect failed (Message = {0})", e.Message);
                Close(notifyAndMarkDisconnected: true);
                return;
            }
        }

        protected override void DisconnectOverride()
        {
            Close(notifyAndMarkDisconnected: true);
        }

        internal override Boolean IsPending
        {
            // Pending while a socket exists but no connect has completed successfully.
            get { return SocketAtomic != null && IsConnected == false; }
        }

        private IPEndPoint Endpoint
        {
            get
            {
                return _currentEndpoint;
            }
        }

        private System.Net.Sockets.Socket SocketAtomic
        {
            // Atomic read; CompareExchange with null and null never changes the field.
            get { return Interlocked.CompareExchange(ref _socket, null, null); }
            set { Interlocked.Exchange(ref _socket, value); }
        }

        private void Close(Boolean notifyAndMarkDisconnected)
        {
            // The atomic swap lets only the first caller shut the socket down and notify, so
            // repeated closes do nothing.
            var socket = Interlocked.Exchange(ref _socket, null);

            if (socket != null)
            {
                try
                {
                    // Errors from an already broken or disposed socket are swallowed; the finally
                    // still clears the connect flag.
                    socket.Shutdown(System.Net.Sockets.SocketShutdown.Both);
                    socket.Close();
                }
                catch (ObjectDisposedException)
                {
                }
                catch (System.Net.Sockets.SocketException)
                {
                }
                finally
                {
                    _connecting = false;
                }

                // The notifying path also drops queued writes; the silent path leaves both the
                // queue and _isOperational as they are.
                if (notifyAndMarkDisconnected == true)
                {
                    _isOperational = false;

                    lock (_sync)
                        _packets.Clear();

                    NotifyDisconnected(_currentEndpointAsString);
                }
            }
        }

        private void ReceiveAsync(SocketTask task)
        {
            try
            {
                // The pending counter rises before scheduling and falls in ReceiveCompleted.
                Statistics.PendingReceiveCount++;
                task.ScheduleAsynchronously();
            }
            catch (ObjectDisposedException)
            {
            }
            catch (SocketTaskException e)
            {
                Log(Severity.Critical, "Receive failed (Message = {0})", e.Message);
                Close(notifyAndMarkDisconnected: true);
                return;
            }
        }

        private void Write(System.Net.Sockets.Socket socket, StreamBuffer buffer)
        {
            try
            {
                // The pending counter rises before scheduling and falls in SendCompleted.
                Statistics.PendingWriteCount++;
                SocketTask.SendAsync(this, socket, buffer).ScheduleAsynchronously();
            }
            catch (ObjectDisposedException)
            {
            }
            catch (SocketTaskException e)
            {
                Log(Severity.Critical, "Write failed (Message = {0})", e.Message);
                Close(notifyAndMarkDisconnected: true);
                return;
            }
        }

        /// <summary>
        /// Sends the next queued buffer if there is one; called after a connect and after each
        /// successful send, so the queue drains one buffer at a time.
        /// </summary>
        private void WritePendingPacket()
        {
            StreamBuffer buffer = default(StreamBuffer);

            var sock = SocketAtomic;
            if (sock != null)
            {
                Boolean hasPacket = false;

                // Dequeues under the lock but sends outside it, so the socket call never runs
                // while _sync is held.
                lock (_sync)
                {
                    if (_packets.Count > 0)
                    {
                        buffer = _packets.Dequeue();
                        hasPacket = true;
                    }
                }

                if (hasPacket)
                {
                    Write(sock, buffer);
                }
            }
        }

        #region ISocketHolder

        System.Net.Sockets.Socket ISocketHolder.Socket
        {
            get { return SocketAtomic; }
        }

        #region Receive

        void ISocketHolder.ReceiveCompleted(SocketTask task, Byte[] buffer, Int32 count, System.Net.Sockets.SocketError error)
        {
            Statistics.PendingReceiveCount--;
            Statistics.ReceiveCount++;
            Statistics.BytesReceived += count;

            if (error == System.Net.Sockets.SocketError.Success)
            {
                // A successful zero-byte receive means the remote side has finished sending; the
                // socket is closed without notification.
                if (count > 0)
                {
                    NotifyReceive(buffer, 0, count, _currentEndpointAsString);
                    // Reuses the same task for the next receive, keeping one receive outstanding.
                    ReceiveAsync(task);
                }
                else
                {
                    Log(Severity.Critical, "Receive completed with zero bytes, the Stream will be closed.\r\n");
                    Close(notifyAndMarkDisconnected: false);
                    // note not releasing task
                }
            }
            else
            {
                // On error the task is released before closing with notification.
                task.Release();

                Log(Severity.Critical, "Receive failed (Error = {0}).\r\n", error);
                Close(notifyAndMarkDisconnected: true);
            }
        }

        void ISocketHolder.ReceiveFromCompleted(SocketTask task, Byte[] buffer, Int32 count, IPEndPoint endpoint, System.Net.Sockets.SocketError error)
        {
            throw new NotSupportedException(); // cannot be fired for TCP
        }

        #endregion

        #region Send

        void ISocketHolder.SendCompleted(SocketTask task, Int32 count, System.Net.Sockets.SocketError error)
        {
            Statistics.WriteCount++;
            Statistics.BytesWritten += count;
            Statistics.PendingWriteCount--;

            // Each send task is released whatever the result.
            task.Release();

            if (error == System.Net.Sockets.SocketError.Success)
            {
                // Success moves on to the next queued buffer.
                WritePendingPacket();
            }
            else
            {
                Log(Severity.Critical, "Write failed (Error = {0}).\r\n", error);
                Close(notifyAndMarkDisconnected: true);
            }
        }

        void ISocketHolder.SendToCompleted(SocketTask task, Int32 count, IPEndPoint endpoint, System.Net.Sockets.SocketError error)
        {
            throw new NotSupportedException(); // cannot be fired for TCP
        }
        #endregion

        #region Connect

        void ISocketHolder.ConnectCompleted(SocketTask task, IPEndPoint endpoint, System.Net.Sockets.SocketError error)
        {
            // Cleared first so writes arriving after completion take the direct socket path.
            _connecting = false;

            if (error == System.Net.Sockets.SocketError.Success)
            {
                // Connected is announced only on the transition; after a silent close,
                // _isOperational is still true, so a reconnect does not announce it again.
                if (_isOperational == false)
                {
                    _isOperational = true;
                    NotifyConnected(endpoint.ToString());
                }

                // Starts the receive loop before draining writes that queued during the connect.
                ReceiveAsync(SocketTask.ReceiveAsync(this, SocketAtomic));
                WritePendingPacket();
            }
            else
            {
                // Failure closes with notification, which discards queued writes; the next connect
                // uses the following endpoint.
                task.Release();

                Log(Severity.Critical, "Connect failed (Error = {0}).\r\n", error);
                Close(notifyAndMarkDisconnected: true);
            }
        }
        #endregion

        void ISocketHolder.AcceptCompleted(SocketTask task, System.Net.Sockets.Socket acceptSocket, System.Net.Sockets.SocketError error)
        {
            throw new NotSupportedException(); // cannot be fired for TCP
        }

        void ISocketHolder.DisconnectCompleted(SocketTask task, System.Net.Sockets.SocketError error)
        {
            throw new NotSupportedException();
        }

        #endregion
    }
}
