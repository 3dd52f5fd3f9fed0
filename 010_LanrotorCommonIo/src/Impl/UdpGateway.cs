/*
 * Shares one bound UDP socket among all users of the same binding address and port, keeping live
 * instances in a static list with a reference count each. TryGet returns an existing gateway with
 * its count raised, or binds a new one. Release lowers the count and, at zero, unregisters and
 * disposes the gateway. The constructor starts a receive loop that raises Receive for each
 * datagram, and sends go out through Write. A failed receive, send or scheduling call raises Error
 * and then disposes the gateway, which raises Closed. The list and the count changes are guarded
 * by one static lock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Lanrotor.Common.Extensions;
using Lanrotor.Common.Logging;
using Lanrotor.Common.Logging.Extensions;

namespace Lanrotor.Common.Io.Impl
{
    internal sealed class UdpGateway : ISocketHolder
    {
        #region Public
        /// <summary>
        /// Carries one received datagram: the bytes at Offset and Length in Buffer, the sender as
        /// Source, and the gateway's own local endpoint as Target.
        /// </summary>
        public sealed class ReceiveEventArgs : EventArgs
        {
            internal ReceiveEventArgs(UdpGateway gateway, byte[] buffer, int offset, int length, IPEndPoint source)
            {
                Gateway = gateway;
                Buffer = buffer;
                Offset = offset;
                Length = length;
                Source = source;
                Target = gateway.LocalEndPoint;
            }

            public UdpGateway Gateway { get; }

            public byte[] Buffer { get; }

            public int Offset { get; }

            public int Length { get; }

            public IPEndPoint Target { get; }

            public IPEndPoint Source { get; }
        }

        public sealed class ErrorEventArgs : EventArgs
        {
            internal ErrorEventArgs(UdpGateway socket, string message)
            {
                Gateway = socket;
                Message = message;
            }

            public UdpGateway Gateway { get; }

            public string Message { get; }
        }

        public sealed class ClosedEventArgs : EventArgs
        {
            internal ClosedEventArgs(UdpGateway socket)
            {
                Gateway = socket;
            }

            public UdpGateway Gateway { get; }
        }

        /// <summary>
        /// Lookup and creation happen under the same lock, so two callers asking for one port
        /// cannot both bind it. Only positive ports are looked up: a request for port 0 always
        /// binds a new socket on a port the system picks. A reused gateway has its count raised,
        /// and a new one starts at 1. Socket or security errors while binding are logged and give
        /// false with a null gateway.
        /// </summary>
        public static bool TryGet(IPAddress binding, int port, ILogWriter logger, out UdpGateway gateway)
        {
            lock (s_sync)
            {
                gateway = port > 0 ? s_gateways.FirstOrDefault(socket => socket._port == port && socket._binding.Equals(binding)) : null;

                if (gateway == null)
                {
                    try
                    {
                        gateway = new UdpGateway(binding, port);
                    }
                    catch (SocketException e)
                    {
                        logger.Write(Severity.Error, "A UDP socket could not be created (Port = {0}, Message = {1}).\r\n", port, e.Message);
                        gateway = null;
                    }
                    catch (System.Security.SecurityException e)
                    {
                        logger.Write(Severity.Error, "A UDP socket could not be created (Port = {0}, Message = {1}).\r\n", port, e.Message);
                        gateway = null;
                    }
                }
                else
                {
                    gateway.Acquire();
                }
            }

            return gateway != null;
        }

        public IPEndPoint LocalEndPoint => _localEndpoint;

        public event EventHandler<ReceiveEventArgs> Receive;
        public event EventHandler<ClosedEventArgs> Closed;
        public event EventHandler<ErrorEventArgs> Error;

        /// <summary>
        /// Returns the new count; each call needs a matching Release.
        /// </summary>
        public long Acquire()
        {
            var result = 0L;

            lock (s_sync)
            {
                result = ++_references;
            }

            return result;
        }

        /// <summary>
        /// The count never goes below 0. Reaching 0 removes the gateway from the list under the
        /// lock, so TryGet cannot hand it out again, and disposes it outside the lock. For example,
        /// two TryGet calls for one port give a count of 2: the first Release leaves 1 and the
        /// socket open, and the second closes it. A further Release stays at 0, and the _disposed
        /// check makes disposal do nothing.
        /// </summary>
        public void Release()
        {
            var references = 0L;

            lock (s_sync)
            {
                references = _references <= 0 ? 0 : --_references;

                if (references == 0)
                {
                    UnregisterGateway(this);
                }
            }

            if (references == 0)
            {
                InternalDispose();
            }
        }

        /// <summary>
        /// Nothing is sent once the gateway is disposed. The caller's Statistics go to the send
        /// task, and SendToCompleted reads them back from its UserToken to settle the pending count
        /// and totals.
        /// </summary>
        public void Write(StreamBuffer buffer, IPEndPoint target, Statistics statistics)
        {
            if (_disposed)
            {
                return;
            }

            try
            {
                statistics.PendingWriteCount++;
                SocketTask.SendToAsync(this, _socket, buffer, target, statistics).ScheduleAsynchronously();
            }
            catch (ObjectDisposedException)
            {
            }
            catch (SocketTaskException e)
            {
                Error.Raise(this, new ErrorEventArgs(this, e.Message));
                InternalDispose();
            }
        }
        #endregion

        #region Private
        private UdpGateway(IPAddress binding, int port)
        {
            _binding = binding;
            _socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);

            _socket.EnableBroadcast = true;
            // Broadcast is enabled so writes to a broadcast address are allowed. Exclusive use is
            // turned off before Bind, because this option can only be changed on an unbound
            // socket.
            _socket.ExclusiveAddressUse = false;
            _socket.Bind(new IPEndPoint(binding, port));

            _localEndpoint = _socket.LocalEndPoint as IPEndPoint;
            // The port is read back from the bound socket, so a request for port 0 records the
            // port the system assigned.
            _port = ((_socket.LocalEndPoint as IPEndPoint)?.Port).GetValueOrDefault(port);

            // TryGet already holds s_sync when it runs this constructor; taking the lock again
            // inside RegisterGateway works because C# locks are reentrant.
            RegisterGateway(this);

            ReceiveFromAsync(SocketTask.ReceiveFromAsync(this, _socket));
        }

        /// <summary>
        /// _disposed is set first, so a second call returns at once, for example from a Closed
        /// handler that releases the gateway again. Closed is raised after the socket is closed but
        /// before the gateway leaves the list and the socket is disposed.
        /// </summary>
        private void InternalDispose()
        {
            if (!_disposed)
            {
                _disposed = true;

                try { _socket.Shutdown(SocketShutdown.Both); } catch { }
                try { _socket.Close(); } catch { }

                Closed.Raise(this, new ClosedEventArgs(this));
                UnregisterGateway(this);
                _socket.Dispose();
            }
        }

        private void ReceiveFromAsync(SocketTask task)
        {
            try
            {
                task.ScheduleAsynchronously();
            }
            catch (ObjectDisposedException)
            {
            }
            catch (SocketTaskException e)
            {
                Error.Raise(this, new ErrorEventArgs(this, e.Message));
                InternalDispose();
            }
        }

        private static void RegisterGateway(UdpGateway gateway)
        {
            lock (s_sync)
            {
                s_gateways.Add(gateway);
            }
        }

        private static void UnregisterGateway(UdpGateway gateway)
        {
            lock (s_sync)
            {
                s_gateways.Remove(gateway);
            }
        }
        #endregion

        #region ISocketHolder
        Socket ISocketHolder.Socket => _socket;

        void ISocketHolder.ReceiveCompleted(SocketTask task, byte[] buffer, int count, SocketError error) => throw new NotSupportedException();

        /// <summary>
        /// On success the same task is rescheduled, so one receive runs at a time; handlers get the
        /// datagram at offset 0 with the received count.
        /// </summary>
        void ISocketHolder.ReceiveFromCompleted(SocketTask task, byte[] buffer, int count, IPEndPoint endpoint, SocketError error)
        {
            // A receive error closes the gateway instead of reading again.
            if (error == SocketError.Success)
            {
                Receive.Raise(this, new ReceiveEventArgs(this, buffer, 0, count, endpoint));
                ReceiveFromAsync(task);
            }
            else
            {
                task.Release();
                Error.Raise(this, new ErrorEventArgs(this, $"ReceiveFrom failed (Error = {error}, Endpoint = {endpoint})"));
                InternalDispose();
            }
        }

        void ISocketHolder.SendCompleted(SocketTask task, int count, SocketError error) => throw new NotSupportedException();

        /// <summary>
        /// The pending count falls whenever a Statistics is attached, but totals grow only on
        /// success. Any error disposes the gateway, which closes it for every stream that shares
        /// it.
        /// </summary>
        void ISocketHolder.SendToCompleted(SocketTask task, int count, IPEndPoint endpoint, SocketError error)
        {
            var statistics = task.UserToken as Statistics;
            
            task.Release();

            if (statistics != null)
            {
                statistics.PendingWriteCount--;

                if (error == SocketError.Success)
                {
                    statistics.WriteCount++;
                    statistics.BytesWritten += count;
                }
            }
            
            if (error != SocketError.Success)
            {
                Error.Raise(this, new ErrorEventArgs(this, $"Write failed (Error = {error}, Endpoint = {endpoint})"));
                InternalDispose();
            }
        }

        void ISocketHolder.ConnectCompleted(SocketTask task, IPEndPoint endpoint, SocketError error) => throw new NotSupportedException();
        void ISocketHolder.AcceptCompleted(SocketTask task, Socket acceptSocket, SocketError error) => throw new NotSupportedException();
        void ISocketHolder.DisconnectCompleted(SocketTask task, SocketError error) => throw new NotSupportedException();
        #endregion


        #region Private
        /// <summary>
        /// Holds every live gateway for TryGet to search; it is only touched under s_sync.
        /// </summary>
        private static readonly List<UdpGateway> s_gateways = new List<UdpGateway>();
        private static readonly object s_sync = new object();

        private readonly Socket _socket;
        private readonly IPEndPoint _localEndpoint;
        private readonly IPAddress _binding;
        private readonly int _port;
        /// <summary>
        /// Starts at 1 for the TryGet caller that created the gateway.
        /// </summary>
        private long _references = 1;
        private bool _disposed;
        #endregion
    }
}
