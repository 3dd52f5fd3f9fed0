/*
 * Wraps one accepted TCP connection as a node of its proxy. The node registers with the proxy,
 * keeps one receive loop running and sends each write as its own asynchronous send. Receive and
 * send completions come back through the ISocketHolder callbacks. These update the node's
 * Statistics and pass received bytes on. They dispose the node on any socket error or when the
 * peer ends the connection. Disposal shuts down and closes the socket and reports the cached
 * remote address as disconnected.
 */
using System;
using System.Net;
using System.Net.Sockets;
using Lanrotor.Common.Extensions;
using Lanrotor.Common.Logging;

namespace Lanrotor.Common.Io.Impl
{
    internal sealed class TcpStreamProxyNode : StreamProxyNode, ISocketHolder
    {
        #region Public
        public TcpStreamProxyNode(StreamProxy proxy, ILogWriter logger, Socket socket) : base(proxy, logger)
        {
            _socket = socket;
            // The remote address is cached because RemoteEndPoint throws once the socket is
            // disposed, while Address and the disconnect notice still need it.
            _targetAsString = socket.RemoteEndPoint.ToString();
            _toString = $"StreamProxyNode<Tcp, {_targetAsString}>";

            // Registers before the first receive is scheduled: a receive can complete at once with
            // the bytes the client sent right after connecting, and they must find the node's
            // subscribers.
            Proxy.RegisterNode(this, null);

            // If the receive completes at once with 0 bytes, the completion handler disposes this
            // node (which unregisters it) before the next check.
            ReceiveAsync(SocketTask.ReceiveAsync(this, socket));
           
            if (IsDisposed)
            {
                // The caller logs the error.
                throw new InvalidOperationException($"The construction of the {nameof(TcpStreamProxyNode)} failed. The attempt to read data returned immediately with 0 bytes.");
            }
        }

        public override string Address => _targetAsString;

        public override bool IsConnected => _socket.Try(socket => socket.Connected);

        public override string ToString() => _toString;
        #endregion

        #region Protected
        protected override void WriteOverride(StreamBuffer buffer)
        {
            try
            {
                // The pending count rises before scheduling and falls in SendCompleted, whatever
                // the send's outcome.
                Statistics.PendingWriteCount++;
                SocketTask.SendAsync(this, _socket, buffer).ScheduleAsynchronously();
            }
            catch (ObjectDisposedException)
            {
            }
            catch (SocketTaskException e)
            {
                Log(Severity.Error, "Write failed (Message = {0}).\r\n", e.Message);
                Dispose();
            }
        }

        protected override void DisposeOverride()
        {
            // Shutdown can throw if the peer already reset the connection or the socket is
            // disposed; the close and the disconnect notice still run.
            try { _socket.Shutdown(SocketShutdown.Both); } catch (SocketException) { } catch (ObjectDisposedException) { }
            _socket.Close();
            NotifyDisconnected(_targetAsString);
        }

        /// <summary>
        /// An accepted node is already connected, so there is nothing to do here.
        /// </summary>
        protected override void ConnectOverride()
        {
        }
        #endregion

        #region Private
        /// <summary>
        /// The same task is rescheduled after every completed receive. A node therefore has at most
        /// one receive outstanding, and bytes are passed on in arrival order. A receive that cannot
        /// be scheduled disposes the node.
        /// </summary>
        private void ReceiveAsync(SocketTask task)
        {
            try
            {
                Statistics.PendingReceiveCount++;
                task.ScheduleAsynchronously();
            }
            catch (ObjectDisposedException)
            {
            }
            catch (SocketTaskException e)
            {
                Log(Severity.Error, "Receive failed (Message = {0})", e.Message);
                Dispose();
            }
        }
        #endregion

        #region ISocketHolder
        Socket ISocketHolder.Socket => _socket;

        /// <summary>
        /// Counters change before the outcome check, so failed and zero-byte receives count too. A
        /// count of 0 means the peer closed its side. For example, 512 bytes with Success are
        /// passed on as (buffer, 0, 512) and the receive is rearmed. Zero bytes or an error release
        /// the task and dispose the node.
        /// </summary>
        void ISocketHolder.ReceiveCompleted(SocketTask task, byte[] buffer, int count, SocketError error)
        {
            Statistics.PendingReceiveCount--;
            Statistics.ReceiveCount++;
            Statistics.BytesReceived += count;

            if (error != SocketError.Success || count == 0)
            {
                if (count == 0)
                {
                    Log(Severity.Error, "Receive completed with zero bytes, the Stream will be closed.\r\n");
                }
                else
                {
                    Log(Severity.Error, "Receive failed (Error = {0}).\r\n", error);
                }

                task.Release();
                Dispose();
                return;
            }

            NotifyReceive(buffer, 0, count, _targetAsString);
            ReceiveAsync(task);
        }

        void ISocketHolder.ReceiveFromCompleted(SocketTask task, byte[] buffer, int count, IPEndPoint endpoint, SocketError error) => throw new NotSupportedException();
        /// <summary>
        /// Each write has its own send task, which is released here. The write and byte counts grow
        /// even for a failed send, and a failed send then disposes the node.
        /// </summary>
        void ISocketHolder.SendCompleted(SocketTask task, int count, SocketError error)
        {
            Statistics.WriteCount++;
            Statistics.BytesWritten += count;
            Statistics.PendingWriteCount--;

            task.Release();

            if (error != SocketError.Success)
            {
                Log(Severity.Error, "Write failed (Error = {0}).\r\n", error);
                Dispose();
            }
        }

        void ISocketHolder.SendToCompleted(SocketTask task, int count, IPEndPoint endpoint, SocketError error) => throw new NotSupportedException();
        void ISocketHolder.ConnectCompleted(SocketTask task, IPEndPoint endpoint, SocketError error) => throw new NotSupportedException();
        void ISocketHolder.AcceptCompleted(SocketTask task, Socket acceptSocket, SocketError error) => throw new NotSupportedException();
        void ISocketHolder.DisconnectCompleted(SocketTask task, SocketError error) => throw new NotSupportedException();
        #endregion


        #region Private
        private readonly Socket _socket;
        private readonly string _targetAsString;
        private readonly string _toString;
        #endregion
    }
}
