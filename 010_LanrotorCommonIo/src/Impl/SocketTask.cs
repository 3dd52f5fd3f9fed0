/*
 * Wraps each kind of socket operation (connect, accept, disconnect, send, send-to, receive,
 * receive-from) in its own SocketAsyncEventArgs subclass that reports its result to an
 * ISocketHolder. A factory method builds the task and ScheduleAsynchronously starts it. When the
 * socket call returns false the operation finished at once and OnCompleted is not raised, so the
 * holder callback is called directly; otherwise the framework calls OnCompleted, which forwards
 * the same values. If starting fails, the task releases itself and throws a SocketTaskException,
 * or rethrows an ObjectDisposedException. After a completion the holder owns the task and must
 * Release or reschedule it.
 */
using Lanrotor.Common.Logging;
using System;
using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Security;

namespace Lanrotor.Common.Io.Impl
{
    /// <summary>
    /// One instance serves one operation at a time; scheduling it again while pending makes the
    /// socket call throw InvalidOperationException.
    /// </summary>
    internal abstract class SocketTask : SocketAsyncEventArgs
    {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        protected SocketTask(ISocketHolder holder, Socket socket, object userToken)
        {
            // Holder and Socket are fixed for the task's life, so a task rescheduled later still
            // runs on the socket it was made for.
            this.Holder = holder;
            this.Socket = socket;
            // UserToken is the SocketAsyncEventArgs slot for caller data; the non-generic
            // factories pass null.
            this.UserToken = userToken;
        }

        protected ISocketHolder Holder { get; }

        protected Socket Socket { get; }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static SocketTask ConnectAsync(ISocketHolder holder, Socket socket, IPEndPoint endpoint)
        {
            // The endpoint becomes RemoteEndPoint, and ConnectCompleted gets it back as an
            // IPEndPoint.
            return new SocketTask.Connect(holder, socket, endpoint, null);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static SocketTask ConnectAsync<T>(ISocketHolder holder, Socket socket, IPEndPoint endpoint, T userToken)
        {
            // The generic overload stores the token as an object, so a value type is boxed.
            return new SocketTask.Connect(holder, socket, endpoint, userToken);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static SocketTask AcceptAsync(ISocketHolder holder, Socket socket)
        {
            // No AcceptSocket is set, so the accept creates the new socket and hands it to
            // AcceptCompleted.
            return new SocketTask.Accept(holder, socket, null);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static SocketTask AcceptAsync<T>(ISocketHolder holder, Socket socket, T userToken)
        {
            return new SocketTask.Accept(holder, socket, userToken);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static SocketTask DisconnectAsync(ISocketHolder holder, Socket socket)
        {
            // Completion goes to DisconnectCompleted with only the error code.
            return new SocketTask.Disconnect(holder, socket, null);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static SocketTask DisconnectAsync<T>(ISocketHolder holder, Socket socket, T userToken)
        {
            return new SocketTask.Disconnect(holder, socket, userToken);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static SocketTask SendAsync(ISocketHolder holder, Socket socket, StreamBuffer buffer)
        {
            // The task points at the StreamBuffer's array, so those bytes must stay unchanged
            // until SendCompleted.
            return new SocketTask.Send(holder, socket, buffer, null);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static SocketTask SendAsync<T>(ISocketHolder holder, Socket socket, StreamBuffer buffer, T userToken)
        {
            return new SocketTask.Send(holder, socket, buffer, userToken);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static SocketTask SendToAsync(ISocketHolder holder, Socket socket, StreamBuffer buffer, IPEndPoint endpoint)
        {
            // Like SendAsync, but with the target endpoint set as RemoteEndPoint.
            return new SocketTask.SendTo(holder, socket, buffer, endpoint, null);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static SocketTask SendToAsync<T>(ISocketHolder holder, Socket socket, StreamBuffer buffer, IPEndPoint endpoint, T userToken)
        {
            return new SocketTask.SendTo(holder, socket, buffer, endpoint, userToken);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static SocketTask ReceiveFromAsync(ISocketHolder holder, Socket socket)
        {
            // Creates a task with its own 4096-byte buffer and an any-address endpoint that the
            // receive fills with the sender.
            return new SocketTask.ReceiveFrom(holder, socket, null);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static SocketTask ReceiveFromAsync<T>(ISocketHolder holder, Socket socket, T userToken)
        {
            return new SocketTask.ReceiveFrom(holder, socket, userToken);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static SocketTask ReceiveAsync(ISocketHolder holder, Socket socket)
        {
            // Creates a task with its own 4096-byte buffer, which stays with the task across
            // reschedules.
            return new SocketTask.Receive(holder, socket, null);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static SocketTask ReceiveAsync<T>(ISocketHolder holder, Socket socket, T userToken)
        {
            return new SocketTask.Receive(holder, socket, userToken);
        }

        /// <summary>
        /// Clearing the buffer first drops the reference to a caller's send array; Dispose then
        /// frees the SocketAsyncEventArgs. A released task must not be scheduled again.
        /// </summary>
        public void Release()
        {
            this.SetBuffer(null, 0, 0);
            this.Dispose();
        }

        /// <summary>
        /// Starts the operation; the result arrives through the holder either inside this call or
        /// later on a completion thread.
        /// </summary>
        public abstract void ScheduleAsynchronously();

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        protected void ReleaseAndThrow(string message, Exception innerException)
        {
            this.Release();
            // The task is released before the throw, so the caller must not release it again.
            throw new SocketTaskException(message, innerException);
        }

        private sealed class Connect : SocketTask
        {
            public Connect(ISocketHolder holder, Socket socket, IPEndPoint endpoint, object userToken) : base(holder, socket, userToken)
            {
                // ConnectAsync on the socket reads the target from RemoteEndPoint, which is why it
                // is set here.
                this.RemoteEndPoint = endpoint;
            }

            public override void ScheduleAsynchronously()
            {
                try
                {
                    // False means the connect already finished, so OnCompleted will not run and
                    // the holder is called here on the caller's thread.
                    if (this.Socket.ConnectAsync(this) != true)
                    {
                        this.Holder.ConnectCompleted(this, this.RemoteEndPoint as IPEndPoint, this.SocketError);
                    }
                }
                catch (ObjectDisposedException)
                {
                    this.Release();
                    // The disposed-socket exception is rethrown unwrapped so callers can catch it
                    // apart from real failures.
                    throw;
                }
                catch (NullReferenceException e)
                {
                    this.ReleaseAndThrow("The Socket is null", e);
                }
                catch (ArgumentNullException e)
                {
                    this.ReleaseAndThrow("The remote endpoint must not be null", e);
                }
                catch (ArgumentException e)
                {
                    // Catch order matters: ArgumentNullException derives from ArgumentException,
                    // so it is handled by the clause above.
                    this.ReleaseAndThrow("The BufferList of the AsyncEventArgs must be null", e);
                }
                catch (InvalidOperationException e)
                {
                    this.ReleaseAndThrow("Another operation is already pending with the same instance", e);
                }
                catch (SocketException e)
                {
                    this.ReleaseAndThrow("The socket access failed", e);
                }
                catch (SecurityException e)
                {
                    this.ReleaseAndThrow("Operation not permitted", e);
                }
            }

            protected override void OnCompleted(SocketAsyncEventArgs e)
            {
                base.OnCompleted(e);
                // base.OnCompleted still raises the Completed event for any subscribers before the
                // holder is told.
                this.Holder.ConnectCompleted(this, this.RemoteEndPoint as IPEndPoint, e.SocketError);
            }
        }

        private sealed class Receive : SocketTask
        {
            /// <summary>
            /// Allocated once per task, so a receive loop that reuses the task also reuses this
            /// buffer.
            /// </summary>
            private readonly byte[] _buffer = new byte[4096];

            public Receive(ISocketHolder holder, Socket socket, object userToken) : base(holder, socket, userToken)
            {
                // The whole buffer is offered, so one receive returns 0 to 4096 bytes.
                this.SetBuffer(_buffer, 0, _buffer.Length);
            }

            public override void ScheduleAsynchronously()
            {
                try
                {
                    if (this.Socket.ReceiveAsync(this) != true)
                    {
                        // On a synchronous finish the holder gets the buffer and BytesTransferred
                        // here, on this thread.
                        this.Holder.ReceiveCompleted(this, this._buffer, this.BytesTransferred, this.SocketError);
                    }
                }
                catch (ObjectDisposedException)
                {
                    this.Release();
                    throw;
                }
                catch (NullReferenceException e)
                {
                    this.ReleaseAndThrow("The Socket is null", e);
                }
                catch (ArgumentNullException e)
                {
                    this.ReleaseAndThrow("The RemoteEndPoint cannot be null", e);
                }
                catch (InvalidOperationException e)
                {
                    this.ReleaseAndThrow("Another operation is already pending with the same instance", e);
                }
                catch (SocketException e)
                {
                    this.ReleaseAndThrow("The socket access failed", e);
                }
            }

            protected override void OnCompleted(SocketAsyncEventArgs e)
            {
                base.OnCompleted(e);
                // The holder gets the task itself, so it can start the next receive with the same
                // buffer.
                this.Holder.ReceiveCompleted(this, _buffer, this.BytesTransferred, this.SocketError);
            }
        }

        private sealed class ReceiveFrom : SocketTask
        {
            private readonly byte[] _buffer = new byte[4096];
            /// <summary>
            /// ReceiveFromAsync needs a non-null RemoteEndPoint of the socket's address family; an
            /// IPv4 any-address with port 0 serves as the slot that gets the sender.
            /// </summary>
            private IPEndPoint _endpoint = new IPEndPoint(IPAddress.Any, 0);

            public ReceiveFrom(ISocketHolder holder, Socket socket, object userToken)
                : base(holder, socket, userToken)
            {
                this.SetBuffer(_buffer, 0, _buffer.Length);
                // After each receive RemoteEndPoint holds the sender, which is passed on as an
                // IPEndPoint.
                this.RemoteEndPoint = _endpoint;
            }

            public override void ScheduleAsynchronously()
            {
                try
                {
                    if (this.Socket.ReceiveFromAsync(this) != true)
                    {
                        // SocketError here is the task's own SocketError property.
                        this.Holder.ReceiveFromCompleted(this, _buffer, this.BytesTransferred, this.RemoteEndPoint as IPEndPoint, SocketError);
                    }
                }
                catch (ObjectDisposedException)
                {
                    this.Release();
                    throw;
                }
                catch (NullReferenceException e)
                {
                    this.ReleaseAndThrow("The Socket is null", e);
                }
                catch (ArgumentNullException e)
                {
                    this.ReleaseAndThrow("The RemoteEndPoint cannot be null", e);
                }
                catch (InvalidOperationException e)
                {
                    this.ReleaseAndThrow("Another operation is already pending with the same instance", e);
                }
                catch (SocketException e)
                {
                    this.ReleaseAndThrow("The socket access failed", e);
                }
            }

            protected override void OnCompleted(SocketAsyncEventArgs e)
            {
                base.OnCompleted(e);
                this.Holder.ReceiveFromCompleted(this, _buffer, this.BytesTransferred, this.RemoteEndPoint as IPEndPoint, SocketError);
            }
        }

        private sealed class Send : SocketTask
        {
            public Send(ISocketHolder holder, Socket socket, StreamBuffer buffer, object userToken) : base(holder, socket, userToken)
            {
                // Only the StreamBuffer's range is sent: Offset and Length pick the part of the
                // array.
                this.SetBuffer(buffer.Buffer, buffer.Offset, buffer.Length);
            }

            public override void ScheduleAsynchronously()
            {
                try
                {
                    if (this.Socket.SendAsync(this) != true)
                    {
                        // BytesTransferred can be less than the requested length; the holder gets
                        // that count.
                        this.Holder.SendCompleted(this, this.BytesTransferred, this.SocketError);
                    }
                }
                catch (ObjectDisposedException)
                {
                    this.Release();
                    throw;
                }
                catch (NullReferenceException e)
                {
                    this.ReleaseAndThrow("The Socket is null", e);
                }
                catch (InvalidOperationException e)
                {
                    this.ReleaseAndThrow("Another operation is already pending with the same instance", e);
                }
                catch (SocketException e)
                {
                    this.ReleaseAndThrow("The socket access failed", e);
                }
            }

            protected override void OnCompleted(SocketAsyncEventArgs e)
            {
                base.OnCompleted(e);
                this.Holder.SendCompleted(this, this.BytesTransferred, this.SocketError);
            }
        }

        private sealed class SendTo : SocketTask
        {
            public SendTo(ISocketHolder holder, Socket socket, StreamBuffer buffer, IPEndPoint endpoint, object userToken) : base(holder, socket, userToken)
            {
                this.SetBuffer(buffer.Buffer, buffer.Offset, buffer.Length);
                // RemoteEndPoint is the destination for SendToAsync; a null endpoint leads to the
                // ArgumentNullException path below.
                this.RemoteEndPoint = endpoint;
            }

            public override void ScheduleAsynchronously()
            {
                try
                {
                    if (this.Socket.SendToAsync(this) != true)
                    {
                        // The destination endpoint is handed back so the holder can tell which
                        // send finished.
                        this.Holder.SendToCompleted(this, this.BytesTransferred, this.RemoteEndPoint as IPEndPoint, this.SocketError);
                    }
                }
                catch (ObjectDisposedException)
                {
                    this.Release();
                    throw;
                }
                catch (NullReferenceException e)
                {
                    this.ReleaseAndThrow("The Socket is null", e);
                }
                catch (ArgumentNullException e)
                {
                    this.ReleaseAndThrow("The remote endpoint must not be null", e);
                }
                catch (InvalidOperationException e)
                {
                    this.ReleaseAndThrow("Another operation is already pending with the same instance", e);
                }
                catch (SocketException e)
                {
                    this.ReleaseAndThrow("The socket access failed", e);
                }
            }

            protected override void OnCompleted(SocketAsyncEventArgs e)
            {
                base.OnCompleted(e);
                this.Holder.SendToCompleted(this, this.BytesTransferred, this.RemoteEndPoint as IPEndPoint, this.SocketError);
            }
        }

        private sealed class Accept : SocketTask
        {
            public Accept(ISocketHolder holder, Socket socket, object userToken) : base(holder, socket, userToken)
            {
            }

            public override void ScheduleAsynchronously()
            {
                try
                {
                    if (this.Socket.AcceptAsync(this) != true)
                    {
                        // AcceptSocket holds the accepted connection when the error is Success.
                        this.Holder.AcceptCompleted(this, this.AcceptSocket, this.SocketError);
                    }
                }
                catch (ObjectDisposedException)
                {
                    this.Release();
                    throw;
                }
                catch (NullReferenceException e)
                {
                    this.ReleaseAndThrow("The Socket is null", e);
                }
                catch (ArgumentException e)
                {
                    // ArgumentException also covers ArgumentNullException here, since no separate
                    // clause exists for it.
                    this.ReleaseAndThrow("The BufferList of the AsyncEventArgs must be null", e);
                }
                catch (InvalidOperationException e)
                {
                    this.ReleaseAndThrow("Another operation is already pending with the same instance", e);
                }
                catch (SocketException e)
                {
                    this.ReleaseAndThrow("The socket access failed", e);
                }
                catch (SecurityException e)
                {
                    this.ReleaseAndThrow("Operation not permitted", e);
                }
            }

            protected override void OnCompleted(SocketAsyncEventArgs e)
            {
                base.OnCompleted(e);
                this.Holder.AcceptCompleted(this, this.AcceptSocket, this.SocketError);
            }
        }

        private sealed class Disconnect : SocketTask
        {
            public Disconnect(ISocketHolder holder, Socket socket, object userToken) : base(holder, socket, userToken)
            {
            }

            public override void ScheduleAsynchronously()
            {
                try
                {
                    if (this.Socket.DisconnectAsync(this) != true)
                    {
                        // Only the error code is reported; the socket itself stays with the
                        // holder.
                        this.Holder.DisconnectCompleted(this, this.SocketError);
                    }
                }
                catch (ObjectDisposedException)
                {
                    this.Release();
                    throw;
                }
                catch (NullReferenceException e)
                {
                    this.ReleaseAndThrow("The Socket is null", e);
                }
                catch (InvalidOperationException e)
                {
                    this.ReleaseAndThrow("Another operation is already pending with the same instance", e);
                }
                catch (SocketException e)
                {
                    this.ReleaseAndThrow("The socket access failed", e);
                }
            }

            protected override void OnCompleted(SocketAsyncEventArgs e)
            {
                base.OnCompleted(e);
                // Like the other tasks, the sync and async paths give the holder the same values.
                this.Holder.DisconnectCompleted(this, this.SocketError);
            }
        }
    }
}
