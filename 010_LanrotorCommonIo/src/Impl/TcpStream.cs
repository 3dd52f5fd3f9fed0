/*
 * Runs a byte stream over an IPv4 TCP connection, trying a ring of endpoints in turn and reporting
 * results through the ISocketHolder callbacks that SocketTask calls. ConnectOverride closes any
 * current socket, takes the next endpoint, builds and optionally binds a socket, and starts a
 * connect task. A successful connect raises the connected notification and starts a receive loop
 * that reschedules one receive task after each read; each write uses a new send task that is
 * released when it completes. The socket field is swapped atomically, and Close takes it out with
 * Interlocked.Exchange, so only the caller that gets a socket shuts it down and raises
 * disconnected.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Lanrotor.Common.Collections;
using Lanrotor.Common.Extensions;
using Lanrotor.Common.Logging;
using Lanrotor.Common.Encoding;

namespace Lanrotor.Common.Io.Impl
{
    internal sealed class TcpStream : Stream, ISocketHolder
    {
        /// <summary>
        /// Holds the candidate endpoints; each connect reads Peek and then calls Move.
        /// </summary>
        private readonly ConcurrentRingBuffer<IPEndPoint> _endpoints;
        /// <summary>
        /// Optional local interface to bind before connecting; null leaves the choice to the
        /// system.
        /// </summary>
        private readonly IPAddress _binding;
        /// <summary>
        /// Cached text of the current endpoint, used as the source in receive and disconnect
        /// notifications.
        /// </summary>
        private string _currentEndpointAsString;
        private IPEndPoint _currentEndpoint;
        private Socket _socket;

        public TcpStream(IPEndPoint endpoint, ILogWriter logger, StreamCreateContext context) : this(endpoint.ToEnumerable(), logger, context)
        {
        }

        public TcpStream(IEnumerable<IPEndPoint> endpoints, ILogWriter logger, StreamCreateContext context) : base(logger, true)
        {
            _binding = context?.BindingInterface;
            _endpoints = new ConcurrentRingBuffer<IPEndPoint>(endpoints);
            _currentEndpoint = _endpoints.Peek;
            // The first endpoint is shown before any connect, so ToString has a value at once.
            _currentEndpointAsString = _currentEndpoint.ToString();
        }

        public override bool IsConnected => SocketAtomic.Try(s => s.Connected, false);

        public override string ToString() => $"Stream<Tcp, {Endpoint}>";

        protected override void WriteOverride(StreamBuffer buffer)
        {
            // Writes made while not connected are dropped without a notice.
            if (!IsConnected) return;
            try
            {
                // Counted before scheduling; SendCompleted takes it back.
                Statistics.PendingWriteCount++;
                SocketTask.SendAsync(this, SocketAtomic, buffer).ScheduleAsynchronously();
            }
            catch (ObjectDisposedException) { }
            catch (SocketTaskException e)
            {
                Log(Severity.Error, "Write failed (Message = {0}).\r\n", e.Message);
                // The send task released itself before the exception, so only the stream is closed
                // here.
                this.Close();
            }
        }

        protected override void DisposeOverride(bool disposing) => Close();

        protected override void ConnectOverride()
        {
            // Close runs before the endpoint changes, so its disconnect notification still names
            // the old endpoint.
            Close();
            _currentEndpoint = _endpoints.Peek;
            _currentEndpointAsString = _currentEndpoint.ToString();
            _endpoints.Move();
            try
            {
                SocketAtomic = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                SocketAtomic.NoDelay = true;
                // Loopback targets skip the binding, which could not reach a loopback address from
                // another interface.
                if (_binding != null && !_currentEndpoint.Address.Equals(IPAddress.Loopback))
                {
                    // Port 0 lets the system pick the local port on the bound interface.
                    SocketAtomic.Bind(new IPEndPoint(_binding, 0));
                }
            }
            catch (ObjectDisposedException) { }
            catch (NullReferenceException e)
            {
                Log(Severity.Error, "Connect failed (Message = {0}).\r\n", e.Message);
                Close();
                return;
            }
            catch (SocketException e)
            {
                Log(Severity.Error, "Connect failed (Message = {0}).\r\n", e.Message);
                Close();
                return;
            }
            try
            {
                // The connect result arrives in ConnectCompleted, either inside this call or
                // later.
                SocketTask.ConnectAsync(this, SocketAtomic, Endpoint).ScheduleAsynchronously();
            }
            catch (ObjectDisposedException) { }
            catch (NullReferenceException e)
            {
                Log(Severity.Error, "Connect failed (Message = {0}).\r\n", e.Message);
                Close();
            }
            catch (SocketTaskException e)
            {
                Log(Severity.Error, "Connect failed (Message = {0}).\r\n", e.Message);
                Close();
            }
        }

        protected override void DisconnectOverride() => Close();

        /// <summary>
        /// True while a socket exists but is not yet connected, that is, while a connect is in
        /// flight.
        /// </summary>
        internal override bool IsPending => SocketAtomic != null && !IsConnected;

        private IPEndPoint Endpoint => _currentEndpoint;

        private Socket SocketAtomic
        {
            // A volatile read serves as a fenced read of the current socket.
            get => Volatile.Read(ref _socket);
            // Exchange publishes the new socket atomically to readers on other threads.
            set => Interlocked.Exchange(ref _socket, value);
        }

        private void Close()
        {
            // The atomic take makes Close idempotent: a second or concurrent call sees null and
            // returns.
            var socket = Interlocked.Exchange(ref _socket, null);
            if (socket == null) return;
            try
            {
                // Shutdown and Close errors are swallowed because the socket is being discarded
                // anyway.
                socket.Shutdown(SocketShutdown.Both);
            }
            catch (ObjectDisposedException) { }
            catch (SocketException) { }
            try
            {
                socket.Close();
            }
            catch (ObjectDisposedException) { }
            catch (SocketException) { }
            // Raised once per socket taken, even when the connection was never established.
            NotifyDisconnected(_currentEndpointAsString);
        }
        
        /// <summary>
        /// Used both for the first receive and for rescheduling a finished task.
        /// </summary>
        private void ReceiveAsync(SocketTask task)
        {
            try
            {
                Statistics.PendingReceiveCount++;
                // On a SocketTaskException the task has already released itself, so only the
                // stream is closed.
                task.ScheduleAsynchronously();
            }
            catch (ObjectDisposedException) { }
            catch (SocketTaskException e)
            {
                Log(Severity.Error, "Receive failed (Message = {0}).\r\n", e.Message);
                Close();
            }
        }

        Socket ISocketHolder.Socket => SocketAtomic;

        void ISocketHolder.ReceiveCompleted(SocketTask task, byte[] buffer, int count, SocketError error)
        {
            Statistics.PendingReceiveCount--;
            Statistics.ReceiveCount++;
            Statistics.BytesReceived += count;
            // Only a successful receive with data goes on; zero bytes on success means the peer
            // closed the connection.
            if (error == SocketError.Success && count > 0)
            {
                // The buffer is the task's own, so it must be used inside NotifyReceive before
                // ReceiveAsync refills it.
                NotifyReceive(buffer, 0, count, _currentEndpointAsString);
                ReceiveAsync(task);
                return;
            }
            // The receive task ends here because the stream is closing.
            task.Release();
            if (count == 0)
            {
                Log(Severity.Error, "Receive completed with zero bytes, closing Stream.\r\n");
            }
            else
            {
                Log(Severity.Error, "Receive failed (Error = {0}).\r\n", error);
            }
            this.Close();
        }

        void ISocketHolder.ReceiveFromCompleted(SocketTask task, byte[] buffer, int count, IPEndPoint endpoint, SocketError error)
        {
            // Receive-from belongs to datagram sockets, which this stream never schedules.
            throw new NotSupportedException();
        }

        void ISocketHolder.SendCompleted(SocketTask task, int count, SocketError error)
        {
            Statistics.WriteCount++;
            Statistics.BytesWritten += count;
            Statistics.PendingWriteCount--;
            // Each send task serves one write, so it is released at once whatever the outcome.
            task.Release();
            if (error != SocketError.Success)
            {
                Log(Severity.Error, "Write failed (Error = {0}).\r\n", error);
                this.Close();
            }
        }

        void ISocketHolder.SendToCompleted(SocketTask task, int count, IPEndPoint endpoint, SocketError error)
        {
            throw new NotSupportedException();
        }

        void ISocketHolder.ConnectCompleted(SocketTask task, IPEndPoint endpoint, SocketError error)
        {
            if (error == SocketError.Success)
            {
                // The endpoint comes back from the connect task, so the text matches the address
                // used.
                NotifyConnected(endpoint.ToString());
                // The receive task is bound to the socket current at this point.
                ReceiveAsync(SocketTask.ReceiveAsync(this, SocketAtomic));
                return;
            }
            // A failed connect closes the socket, raising disconnected for the attempt; a later
            // ConnectOverride moves on to the next endpoint.
            task.Release();
            Log(Severity.Error, "Connect failed (Error = {0}).\r\n", error);
            Close();
        }

        void ISocketHolder.AcceptCompleted(SocketTask task, Socket acceptSocket, SocketError error)
        {
            // This stream never schedules accept or disconnect tasks, so these callbacks throw.
            throw new NotSupportedException();
        }

        void ISocketHolder.DisconnectCompleted(SocketTask task, SocketError error)
        {
            throw new NotSupportedException();
        }
    }
}
