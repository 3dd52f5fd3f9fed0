/*
 * Connects to a TCP host and port, hands each received chunk to an Ember+ transport decoder, and
 * raises MessageReceived for each message the decoder delivers back through Accept. The port state
 * is Connected or Disconnected from the stream's events and Valid once a message has decoded, and
 * every change is reported through PortStateChanged. Received data also updates LastTrafficTicks.
 * Outgoing messages go straight to the same stream, and Dispose closes it.
 */
#region Using Directives

using System;

using Lanrotor.Common.Io;
using Lanrotor.Common.Logging;
using Lanrotor.Protocol;
using Lanrotor.Protocol.Drivers.EmberPlus.Transport;
using Lanrotor.Protocol.Extensions;

#endregion

namespace EmberPlusView.Remote
{
    internal sealed class Port : IMessageHandler<Lanrotor.Common.Io.Stream, Message>, IDisposable
    {
        private readonly Lanrotor.Common.Io.Stream _stream;
        private readonly IMessageDecoder<Lanrotor.Common.Io.Stream, Message> _decoding;
        private bool _disposed = false;

        /// <summary>
        /// Starts at the enum default. The stream handler sets Connected or Disconnected, and
        /// Accept raises it to Valid when a message decodes.
        /// </summary>
        private PortState _state;

        public Port(string host, int port)
        {
            _stream = StreamFactory.CreateTcpStream(host, LogWriter.Default, new StreamCreateContext { Port = port });
            _stream.OperationStateChanged += Stream_OperationStateChanged;
            _stream.Receive += Stream_Receive;
            _decoding = new Lanrotor.Protocol.Drivers.EmberPlus.Transport.Decoding<Lanrotor.Common.Io.Stream>(LogWriter.Default);
        }

        /// <summary>
        /// Environment.TickCount at the last received chunk, in milliseconds. Comparing it with the
        /// current tick count gives the idle time of the link.
        /// </summary>
        public int LastTrafficTicks { get; private set; }

        public void Write(IEncodableMessage message)
        {
            // The message is handed the stream so that it encodes and writes itself.
            message.Dispatch(_stream);
        }

        public void Write(StreamBuffer message)
        {
            _stream.Write(message);
        }

        public delegate void MessageReceivedEventHandler(Message message);
        public event MessageReceivedEventHandler MessageReceived;

        public delegate void PortStateChangedEventHandler(PortState state);
        public event PortStateChangedEventHandler PortStateChanged;

        private void Stream_OperationStateChanged(object sender, OperationStateChangedEventArgs e)
        {
            switch (e.State)
            {
                case OperationState.Connected:
                {
                    _state = PortState.Connected;
                }
                break;

                case OperationState.Disconnected:
                {
                    _state = PortState.Disconnected;
                }
                break;
            }
            // Raised for every stream state change. States other than the two above leave _state
            // unchanged, so the event reports the previous state again.
            PortStateChanged?.Invoke(_state);
        }

        private void Stream_Receive(object sender, StreamReceiveEventArgs e)
        {
            LastTrafficTicks = Environment.TickCount;
            // Passing this object as the handler means each message the decoder completes arrives
            // through Accept.
            _decoding.Parse(e.Buffer, e.Offset, e.Length, e.Stream, this);
        }

        void IMessageHandler<Lanrotor.Common.Io.Stream, Message>.Accept(Message message, Lanrotor.Common.Io.Stream state)
        {
            // Only the first message after a connect changes the state, so Valid is reported once
            // rather than for every message. A reconnect sets the state back to Connected, and the
            // next message reports Valid again.
            if (_state != PortState.Valid)
            {
                _state = PortState.Valid;
                PortStateChanged?.Invoke(_state);
            }
            MessageReceived?.Invoke(message);
        }

        private void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                    // Set before the stream is disposed, so a second Dispose call does nothing.
                    _disposed = true;
                    _stream.Dispose();
                }
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
