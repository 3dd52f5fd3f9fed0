/*
 * Listens for TCP connections on a configured IPv4 address and port and turns each accepted
 * connection into a TcpStreamProxyNode. Connecting binds a listening socket and starts an accept;
 * each successful accept completion builds a node and schedules the next accept. The listening
 * socket lives in one field that the connect, close and accept-completion paths read and swap
 * through Interlocked, because they can run on different threads. Any accept failure closes the
 * whole listener.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Lanrotor.Common.Extensions;
using Lanrotor.Common.Logging;
using Lanrotor.Common.Logging.Extensions;

namespace Lanrotor.Common.Io.Impl
{
    internal sealed class TcpStreamProxy : StreamProxy, ISocketHolder
    {
        #region Public
        public TcpStreamProxy(ILogWriter logger, StreamCreateContext context) : base(logger)
        {
            // A missing port becomes 0, which lets the operating system pick a free port when the
            // socket is bound.
            _port = context.Port.GetValueOrDefault();
            // With no binding interface the listener accepts on every local IPv4 address.
            _binding = context.BindingInterface ?? IPAddress.Any;
            _toString = $"StreamProxy<Tcp, {_port}>";
        }

        /// <summary>
        /// AcceptCompleted checks this to stop accepting once the listener has been closed.
        /// </summary>
        public override bool IsConnected => SocketAtomic.Try(socket => socket.IsBound);

        public override string ToString() => _toString;
        #endregion

        #region Protected
        protected override void ConnectOverride()
        {
            try
            {
                // Close runs first so that a reconnect drops any earlier listener before the port
                // is bound again.
                Close();
                // A Bind or Listen failure throws before the field is set, so the handler below
                // leaves no listener in place.
                SocketAtomic = BindSocket(_binding, _port);
                AcceptAsync();
                NotifyConnected();
            }
            catch (SocketException e)
            {
                Log(Severity.Error, "Connect failed (Message = {0}).\r\n", e.Message);
                Close();
            }
        }

        protected override void CloseOverride()
        {
            // Exchange takes the socket out of the field atomically, so when close paths race only
            // one of them shuts the socket down and the rest pass null, which Close(Socket)
            // ignores.
            Close(Interlocked.Exchange(ref _socket, null));
            NotifyDisconnected();
        }

        protected override void DisposeOverride()
        {
        }
        #endregion

        #region Private
        private Socket SocketAtomic
        {
            // A compare-exchange against null never changes the field and reads it with a full
            // fence, so a socket set on another thread is seen.
            get => Interlocked.CompareExchange(ref _socket, null, null);
            set => Interlocked.Exchange(ref _socket, value);
        }

        private static Socket BindSocket(IPAddress binding, int port)
        {
            var result = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);

            result.Bind(new IPEndPoint(binding, port));
            result.Listen(16);
            result.NoDelay = true;
            result.SendTimeout = 1000;

            return result;
        }

        private static void Close(Socket socket)
        {
            if (socket == null) { return; }

            // Each step has its own catch so the socket is still closed when Shutdown throws, as
            // it can on a listening socket with no connection.
            try { socket.Shutdown(SocketShutdown.Both); } catch { }
            try { socket.Close(); } catch { }
        }

        private void AcceptAsync()
        {
            try
            {
                // An ObjectDisposedException means the listener was closed at the same time and is
                // ignored; a SocketTaskException closes the listener, since no accept would be
                // pending any more.
                SocketTask.AcceptAsync(this, SocketAtomic).ScheduleAsynchronously();
            }
            catch (ObjectDisposedException)
            {
            }
            catch (SocketTaskException e)
            {
                Log(Severity.Error, "Accept failed (Message = {0}).\r\n", e.Message);
                Close();
            }
        }
        #endregion

        #region ISocketHolder
        Socket ISocketHolder.Socket => SocketAtomic;

        void ISocketHolder.ReceiveCompleted(SocketTask task, byte[] buffer, int count, SocketError error) => throw new NotSupportedException();
        void ISocketHolder.ReceiveFromCompleted(SocketTask task, byte[] buffer, int count, IPEndPoint endpoint, SocketError error) => throw new NotSupportedException();
        void ISocketHolder.SendCompleted(SocketTask task, int count, SocketError error) => throw new NotSupportedException();
        void ISocketHolder.SendToCompleted(SocketTask task, int count, IPEndPoint endpoint, SocketError error) => throw new NotSupportedException();
        void ISocketHolder.ConnectCompleted(SocketTask task, IPEndPoint endpoint, SocketError error) => throw new NotSupportedException();

        /// <summary>
        /// A disposed proxy only releases the task. If the accept succeeded and the listener is
        /// still bound, a node is built for the new socket and registers itself with the proxy. A
        /// node whose first read returns 0 bytes is only logged. The task is then released and a
        /// fresh accept is scheduled. An error, or a listener closed in the meantime, releases the
        /// task and closes the listener.
        /// </summary>
        void ISocketHolder.AcceptCompleted(SocketTask task, Socket acceptSocket, SocketError error)
        {
            if (IsDisposed)
            {
                task.Release();
                return;
            }

            var isConnected = IsConnected;

            if (error == SocketError.Success && isConnected)
            {
                try
                {
                    new TcpStreamProxyNode(this, Logger, acceptSocket);
                }
                catch (InvalidOperationException e)
                {
                    Log(Severity.Error, "Accept failed (Message = {0}).\r\n", e.Message);
                }

                task.Release();
                AcceptAsync();
                return;
            }

            task.Release();
            Log(Severity.Error, "Accept failed (Error = {0}, IsConnected = {1}).\r\n", error, isConnected);
            Close();
        }

        void ISocketHolder.DisconnectCompleted(SocketTask task, SocketError error) => throw new NotSupportedException();
        #endregion


        #region Private
        private readonly int _port;
        private readonly IPAddress _binding;
        private readonly string _toString;
        private Socket _socket;
        #endregion
    }
}
