/*
 * Hosts one codec stream over one transport stream chosen from the settings. That is a virtual
 * stream when requested or when no address is configured; otherwise it is a serial, TCP, volatile
 * TCP, UDP or multicast stream built from a shared create context. The constructor first fills
 * gaps in that context from the settings and the protocol description. It then wraps the stream in
 * a CodecStream that decodes with the given decoder and passes messages to the handler. Stream
 * connect, disconnect and disposing events become node notifications on the base host, while
 * writes and disconnects go straight to the stream.
 */
namespace Lanrotor.Protocol.Impl
{
    using Lanrotor.Common.Extensions;
    using Lanrotor.Common.Io;
    using Lanrotor.Common.Logging;
    using Lanrotor.Common.Validation;
    using Lanrotor.Protocol.Core;
    using System.Linq;

    internal sealed class CodecStreamHost<TDecodedMessage> : Protocol.CodecStreamHost
        where TDecodedMessage : DecodedMessage
    {
        private readonly Stream _stream;
        private readonly CodecStream _node;

        public CodecStreamHost(
            ProtocolDescription description,
            IReadOnlySettings settings, 
            IMessageHandler<CodecStream, TDecodedMessage> handler, 
            IMessageDecoder<CodecStream, TDecodedMessage> decoder, 
            ILogWriter logger,
            StreamCreateContext context)
        {
            // Serial, multicast and virtual streams use only this first address; TCP and UDP
            // streams receive the whole list.
            string addressOrPort = settings.AddressList.FirstOrDefault();

            if (settings.StreamType == StreamType.Virtual ||
                addressOrPort.IsNullOrEmpty())
            {
                // The flag tells whether an address was given, so an empty list gives ("", false)
                // and "node1" gives ("node1", true).
                _stream = StreamFactory.CreateVirtualStream(addressOrPort ?? string.Empty, !addressOrPort.IsNullOrEmpty(), logger);
            }
            else
            {
                // Values the caller already set in the context win; settings only fill entries
                // left null.
                if (context.ConfigurationOfSerialPort == null &&
                    settings.ConfigurationOfSerialPort != null)
                {
                    context.ConfigurationOfSerialPort = settings.ConfigurationOfSerialPort;
                }

                if (context.ConfigurationOfUdpSocket == null &&
                    settings.ConfigurationOfUdp != null)
                {
                    context.ConfigurationOfUdpSocket = settings.ConfigurationOfUdp;
                }

                // The protocol's described port is the fallback when the caller supplied none.
                if (!context.Port.HasValue)
                {
                    context.Port = description.Port;
                }

                switch (settings.StreamType)
                {
                    case StreamType.Serial:
                        _stream = StreamFactory.CreateSerialStream(addressOrPort, logger, context);
                        break;

                    case StreamType.TcpIp:
                        _stream = StreamFactory.CreateTcpStream(settings.AddressList, logger, context);
                        break;

                    case StreamType.VolatileTcpIp:
                        _stream = StreamFactory.CreateVolatileTcpStream(settings.AddressList, logger, context);
                        break;

                    case StreamType.Udp:
                        _stream = StreamFactory.CreateUdpStream(settings.AddressList, logger, context);
                        break;

                    case StreamType.Multicast:
                        _stream = StreamFactory.CreateMulticastStream(addressOrPort, logger, context);
                        break;

                    default:
                        break;
                }
            }

            _node = new CodecStream<TDecodedMessage>(_stream, handler, decoder, addressOrPort);

            // Handlers are hooked only after _node exists, since each of them passes _node to the
            // notifications.
            _stream.Connected += Stream_Connected;
            _stream.Disconnected += Stream_Disconnected;
            _stream.Disposing += Stream_Disposing;
        }

        public override bool IsProxy => false;

        public override IOperationStateProvider State => OperationStateProvider.Default;

        public override void Write(StreamBuffer buffer)
        {
            _stream.Write(buffer);
        }

        public override void Disconnect()
        {
            _stream.Disconnect();
        }

        /// <summary>
        /// The codec stream is detached from the transport before the transport itself is disposed.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);

            _node.Detach();

            _stream.Disconnected -= Stream_Disconnected;
            _stream.Connected -= Stream_Connected;
            // Disposing stays hooked through Dispose, so if the stream raises it there, the node
            // is still reported disconnected. Disconnected is already unhooked, so that path
            // cannot report it a second time.
            _stream.Dispose();
            _stream.Disposing -= Stream_Disposing;
        }

        private void Stream_Disposing(object sender, StreamDisposingEventArgs e)
        {
            // Disposal and disconnection lead to the same notification for the single node.
            NotifyStreamNodeDisconnected(_node);
        }

        private void Stream_Disconnected(object sender, StreamDisconnectedEventArgs e)
        {
            NotifyStreamNodeDisconnected(_node);
        }

        private void Stream_Connected(object sender, StreamConnectedEventArgs e)
        {
            // The remote address comes from the event as text and is reported with the node.
            NotifyStreamNodeConnected(_node, e.AddressAsString);
        }
    }
}
