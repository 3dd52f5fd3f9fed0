using System;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Threading;
using Lanrotor.Common;
using Lanrotor.Common.Logging;
using Lanrotor.Common.Extensions;
using Lanrotor.Common.Threading;


namespace Lanrotor.Common.Io.Impl
{
    #region Impl
    /// <summary>
    /// The implementation of a multicast stream.
    /// </summary>
    /// 
    /// <remarks>
    /// When an IP multicast application uses a port that can also be used by a unicast application, such as UDP port 5004, 
    /// the multicast application should specify a value of True for the ExclusiveAddressUse property. 
    /// This will ensure that multiple unicast applications do not have the same port open, and that multicast gets exclusive access to the port. 
    /// If ExclusiveAddressUse is not set for a multicast application, and a unicast application is bound to the same numbered port, 
    /// datagrams on that port are delivered to both applications, likely with unexpected results.
    /// </remarks>
    /// 
    /// <remarks>
    /// For UDP or TCP, you should create two sockets and bind them to the same local endpoint; 
    /// this will cause the incoming data to be delivered to both sockets. 
    /// For multicast, you should create a single socket, enable ReuseAddress on the socket, and bind that socket to a local endpoint. 
    /// This will cause the incoming data to be delivered to the original socket AND to any other sockets that may be bound on the same port or created afterward.
    /// </remarks>
    /// 
    internal sealed partial class MulticastStream : Lanrotor.Common.Io.MulticastStream, ISocketHolder
    {
        #region fields
        private readonly String _toString;

        private Socket _socket;
        #endregion

        #region constructor & destructor
        /// <summary>
        /// constructor
        /// </summary>
        public MulticastStream(IPAddress multicastGroup, ILogWriter logger, StreamCreateContext context)
            : base(multicastGroup, logger, context)
        {
            // The string is built once here and reused by ToString and the disconnect
            // notification, so it keeps Group and Port as they were at construction.
            _toString = String.Concat("Stream<Multicast, ", Group, ":", Port, ">");
        }
        #endregion

        #region 
        /// <summary>
        /// Gets a flag that indicates if the stream is connected or not.
        /// </summary>
        public override Boolean IsConnected { get { return (SocketAtomic != null); } }

        /// <summary>
        /// Returns a String that represents the current Object.
        /// </summary>
        public override string ToString() { return _toString; }
        #endregion


        #region write
        /// <summary>
        /// Writes a given <see cref="StreamBuffer"/> to the <see href="Stream"/>.
        /// </summary>
        protected sealed override void WriteOverride(StreamBuffer buffer)
        {
            if (!IsConnected)
            {
                return;
            }

            // The destination port is the one this socket is bound to locally, so members of the
            // group listening on that same port receive the datagram.
            Int32 port = (SocketAtomic?.LocalEndPoint as IPEndPoint)?.Port ?? 0;
            // A missing socket or a socket without a local port gives zero, and the write is
            // silently dropped.
            if (port == 0) return;

            try
            {
                // The pending counter is raised before scheduling; SendToCompleted lowers it
                // again.
                Statistics.PendingWriteCount++;
                SocketTask.SendToAsync(this, SocketAtomic, buffer, new IPEndPoint(Group, port)).ScheduleAsynchronously();
            }
            catch (ObjectDisposedException)
            {
                // ignore
            }
            catch (SocketTaskException e)
            {
                Log(Severity.Error, "Write failed (Message = {0}).\r\n", e.Message);
                // A send that cannot be scheduled tears down the whole stream.
                Close();
            }
        }
        #endregion

        #region connect & disconnect
        /// <summary>
        /// Disconnects the Stream.
        /// </summary>
        protected override void DisconnectOverride() { Close(); }

        /// <summary>
        /// Disposes the stream
        /// </summary>
        protected override void DisposeOverride(Boolean disposing) { Close(); }
        #endregion

        #region connect
        /// <summary>
        /// Connects the multicast.
        /// </summary>
        protected override void ConnectOverride()
        {
            Socket socket = null;
            try
            {
                //
                // create socket
                //
                socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
                // ReuseAddress lets other sockets on this host bind the same multicast port; the
                // class remarks explain why multicast needs it.
                socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.Debug, true);
                socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);

                //
                // bind
                // 
                socket.Bind(new IPEndPoint(Binding, Port));

                //
                // join group
                //
                socket.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.MulticastTimeToLive, 2);
                // With loopback off, this host does not receive its own datagrams. Together with a
                // TTL of 2, sent datagrams cross at most one router.
                socket.MulticastLoopback = false;

                // A failed join is only logged inside this call, so the stream can still report
                // connected with no membership at all.
                AddGroupMembership(socket);

                // close any pre-existing socket
                Atomic.InterlockedGetAndSet(ref _socket, socket)
                    .Try(disposable => Close(disposable));

                // gotcha, we're in the house
                NotifyConnected(Group + string.Format(":{0}", Port));
                // The receive uses SocketAtomic rather than the local socket, so it sees null if
                // Close ran in between.
                ReceiveAsync(SocketTask.ReceiveFromAsync(this, SocketAtomic));
            }
            catch (Exception e)
            {
                // Any failure here is logged and swallowed, and the half-built socket is not
                // closed on this path.
                Log(Severity.Error, "Failed to create socket (Message = {0}).\r\n", e.Message);
            }
        }
        #endregion

        #region helpers
        /// <summary>
        /// Gets/sets the socket.
        /// </summary>
        private Socket SocketAtomic
        {
            // A compare-exchange that never changes the field acts as a fenced read of the current
            // socket.
            get { return Interlocked.CompareExchange(ref _socket, null, null); }
            set { Interlocked.Exchange(ref _socket, value); }
        }

        /// <summary>
        /// Receives data from the multicast group.
        /// </summary>
        /// <remarks>This assumes that <see href="Stream.Sync"/> is set.</remarks>
        private void ReceiveAsync(SocketTask task)
        {
            try
            {
                // Each scheduled receive raises the pending count once; ReceiveFromCompleted
                // lowers it again.
                Statistics.PendingReceiveCount++;
                task.ScheduleAsynchronously();
            }
            catch (ObjectDisposedException)
            {
                // ignore
            }
            catch (SocketTaskException e)
            {
                Log(Severity.Error, "Failed receive data (Message = {0}).\r\n", e.Message);
                Close();
            }
        }
        #endregion

        #region close socket
        /// <summary>
        /// Closes the connected socket atomically.
        /// </summary>
        private void Close()
        {
            // atomically clear socket and close it
            Atomic.InterlockedGetAndSet(ref _socket, null)
                .Try(socket => Close(socket));
        }

        /// <summary>
        /// Shuts down and closes the given socket.
        /// </summary>
        /// <param name="socket">The socket.</param>
        private void Close(Socket socket)
        {
            try
            {
                // Shutdown and Close each ignore disposal and socket errors, so closing a socket
                // that is already closed or reset still reaches NotifyDisconnected.
                socket.Shutdown(SocketShutdown.Both);
            }
            catch (ObjectDisposedException)
            {
                // ignore
            }
            catch (SocketException)
            {
                // bummer: SocketException ('An existing connection was forcibly closed by the remote host')
                // should be ignored.
            }
            try
            {
                socket.Close();
            }
            catch (ObjectDisposedException)
            {
                // ignore
            }
            catch (SocketException)
            {
                // bummer: SocketException ('An existing connection was forcibly closed by the remote host')
                // should be ignored.
            }

            // This runs once for each socket actually closed, including a replaced socket during
            // reconnect.
            NotifyDisconnected(ToString());
        }
        #endregion

        private void AddGroupMembership(Socket socket)
        {
            IPAddress[] addresses = null;
            // When bound to any address, the group is joined on every IPv4 unicast address of
            // every local interface.
            if (Binding.Equals(IPAddress.Any))
            {
                addresses = Adapter.GetLocalInterfacesIp4()
                    .SelectMany(
                        nic => nic.GetIPProperties().UnicastAddresses,
                        (nic, addressInfo) => new {nic, addressInfo})
                    .Where(e => (e.addressInfo.Address.AddressFamily == AddressFamily.InterNetwork))
                    .Select(e => e.addressInfo.Address)
                    .ToArray();
            }
            else
            {
                addresses = new[] {Binding};

                // Find corresponding interface and determine its index. 
                // This is required to send multicast packets from this source. 

                // Iterate over all network interfaces 
                IPInterfaceProperties ipProperties = Adapter.GetLocalInterfacesIp4()
                                .Select(nic => new { nic, properties = nic.GetIPProperties() })
                                .Where(e => e.properties.UnicastAddresses.Count > 0)
                                .Where(e => e.properties.UnicastAddresses[0].Address.Equals(Binding))
                                .Select(e => e.properties)
                                .FirstOrDefault();
                if (ipProperties != null)
                {
                    Int32 interfaceIndex = ipProperties.GetIPv4Properties().Index;
                    try
                    {
                        // For MulticastInterface the option takes the interface index in network
                        // byte order, hence the HostToNetworkOrder call.
                        socket.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.MulticastInterface, IPAddress.HostToNetworkOrder(interfaceIndex));
                        Log(Severity.Debug, string.Format("\tAddMembership (Group = {0}, Interface = {1}) is bound to interface {2}.\r\n", Group, Binding, interfaceIndex));
                    }
                    catch (Exception)
                    {
                        Log(Severity.Error, string.Format("\tAddMembership (Group = {0}, Interface = {1}) could not be bound to interface {2}.\r\n", Group, Binding, interfaceIndex));
                    }
                }
            }

            // join multicast group(s)
            foreach (IPAddress address in addresses)
            {
                try
                {
                    // Each interface joins on its own, so one failure does not stop the others.
                    socket.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.AddMembership, new MulticastOption(Group, address));
                    Log(Severity.Debug, string.Format("\tAddMembership (Group = {0}, Interface = {1}).\r\n", Group, address));
                }
                catch
                {
                    Log(Severity.Error, string.Format("\tAddMembership FAILED (Group = {0}, Interface = {1}).\r\n", Group, address));
                }
            }
        }
    }
    #endregion

    #region ISocketHolder
    partial class MulticastStream
    {
        Socket ISocketHolder.Socket { get { return SocketAtomic; } }

        void ISocketHolder.ReceiveCompleted(SocketTask task, byte[] buffer, Int32 count, SocketError error)
        {
            // This stream only uses ReceiveFrom and SendTo, so the connection-style callbacks
            // throw.
            throw new NotSupportedException();
        }

        void ISocketHolder.ReceiveFromCompleted(SocketTask task, byte[] buffer, Int32 count, IPEndPoint endpoint, SocketError error)
        {
            Statistics.PendingReceiveCount--;
            Statistics.ReceiveCount++;
            // Failed receives are counted as well; their count is added to BytesReceived as it
            // stands.
            Statistics.BytesReceived += count;

            if ((error == SocketError.Success) && (count > 0))
            {
                NotifyReceive(buffer, 0, count, endpoint.ToString());
                // The same task is rescheduled, which keeps exactly one receive outstanding.
                ReceiveAsync(task);
            }
            else
            {
                // The task is released only on the failure path, because the success path reuses
                // it.
                task.Release();

                // A zero count is treated as end of stream even when error reports success.
                if (count == 0)
                {
                    Log(Severity.Error, "Receive completed with zero bytes, closing Stream.\r\n");
                }
                else
                {
                    Log(Severity.Error, "Receive failed (Error = {0}).\r\n", error);
                }
                Close();
            }
        }

        void ISocketHolder.SendCompleted(SocketTask task, Int32 count, SocketError error)
        {
            throw new NotSupportedException();
        }

        void ISocketHolder.SendToCompleted(SocketTask task, Int32 count, IPEndPoint endpoint, SocketError error)
        {
            Statistics.WriteCount++;
            Statistics.BytesWritten += count;
            // Counters are updated before the error check, so failed sends also count as writes.
            Statistics.PendingWriteCount--;

            task.Release();

            if (error != SocketError.Success)
            {
                Log(Severity.Error, "Write failed (Error = {0}).\r\n", error);
                Close();
            }
        }

        void ISocketHolder.ConnectCompleted(SocketTask task, IPEndPoint endpoint, SocketError error)
        {
            throw new NotSupportedException();
        }

        void ISocketHolder.AcceptCompleted(SocketTask task, Socket acceptSocket, SocketError error)
        {
            throw new NotSupportedException();
        }

        void ISocketHolder.DisconnectCompleted(SocketTask task, SocketError error)
        {
            throw new NotSupportedException();
        }
    }
    #endregion
}
