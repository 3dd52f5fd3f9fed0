/*
 * Hosts one codec stream per peer of a stream proxy, keyed by proxy node in a concurrent map. When
 * the proxy registers a node, a CodecStream with a fresh decoder and the shared handler is
 * created, recorded and announced as connected. Unregistering a node removes it from the map,
 * announces it as disconnected and detaches it. Writes go to the proxy as a whole, Disconnect
 * disposes every current node, and the proxy also serves as the operation state provider.
 */
namespace Lanrotor.Protocol.Impl
{
    using Lanrotor.Common.Extensions;
    using Lanrotor.Common.Io;
    using Lanrotor.Common.Logging;
    using Lanrotor.Common.Validation;
    using Lanrotor.Protocol.Core;
    using System.Collections.Concurrent;
    using System.Linq;

    internal sealed class CodecStreamHostWithProxy<TDecodedMessage> : Protocol.CodecStreamHost
        where TDecodedMessage : DecodedMessage
    {
        private readonly IMessageDecoderFactory<CodecStream, TDecodedMessage> _decoderFactory;
        private readonly IMessageHandler<CodecStream, TDecodedMessage> _handler;
        private readonly StreamProxy _host;
        /// <summary>
        /// Holds exactly the nodes announced as connected and not yet reported disconnected; TryAdd
        /// and TryRemove make each announcement happen once per node.
        /// </summary>
        private readonly ConcurrentDictionary<StreamProxyNode, CodecStream> _map = new ConcurrentDictionary<StreamProxyNode, CodecStream>();

        public CodecStreamHostWithProxy(
            ProtocolDescription description,
            IReadOnlySettings settings, 
            IMessageHandler<CodecStream, TDecodedMessage> handler, 
            IMessageDecoderFactory<CodecStream, TDecodedMessage> decoderFactory, 
            ILogWriter logger,
            StreamCreateContext context)
        {
            _handler = handler;
            _decoderFactory = decoderFactory;

            // The proxy listens on the port of the first address (e.g. "9000" or "0.0.0.0:9000"),
            // else on the protocol's described port, unless the context names one.
            if (!context.Port.HasValue)
            {
                string addressOrPort = settings.AddressList.FirstOrDefault();
                context.Port = addressOrPort.IsNullOrEmpty() ? description.Port : IPEndPointFactory.ParsePort(addressOrPort, description.Port);
            }

            // The settings' stream type selects the proxy kind, and the context must already carry
            // the listening port.
            _host = StreamProxyFactory.Create(settings.StreamType, logger, context);
            _host.ProxyNodeRegistered += Host_ProxyNodeRegistered;
            _host.ProxyNodeUnregistered += Host_ProxyNodeUnregistered;
        }

        public override bool IsProxy => true;

        public override IOperationStateProvider State => _host;

        public override void Write(StreamBuffer buffer)
        {
            _host.Write(buffer);
        }

        public override void Disconnect()
        {
            // ToArray copies the nodes first, so disposing them works on a fixed list.
            foreach (var node in _host.ToArray())
            {
                node.Dispose();
            }
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);

            _host.Dispose();
            _host.ProxyNodeRegistered -= Host_ProxyNodeRegistered;
            _host.ProxyNodeUnregistered -= Host_ProxyNodeUnregistered;

            // The proxy forgets its nodes before disposing them and raises no unregister event for
            // them, so the nodes still mapped are reported and detached here.
            foreach (var node in _map.Values)
            {
                NotifyStreamNodeDisconnected(node);
                node.Detach();
            }

            _map.Clear();
        }

        private void Host_ProxyNodeUnregistered(object sender, StreamProxyNodeUnregisteredEventArgs e)
        {
            CodecStream node = null;

            // Only a node still mapped is reported, so a repeated unregister for the same node
            // does nothing.
            if (_map.TryRemove(e.Node, out node))
            {
                NotifyStreamNodeDisconnected(node);

                node.Detach();
            }
        }

        private void Host_ProxyNodeRegistered(object sender, StreamProxyNodeRegisteredEventArgs e)
        {
            // Each node gets its own decoder from the factory, while the handler is shared by
            // every node.
            CodecStream<TDecodedMessage> node = new CodecStream<TDecodedMessage>(e.Node, _handler, _decoderFactory.Create(), e.Node.Address);

            if (_map.TryAdd(e.Node, node))
            {
                NotifyStreamNodeConnected(node, e.Node.Address);

                // A UDP node is registered together with its first datagram, which never passes
                // through the node's receive event.
                if (e.HasData)
                {
                    node.Parse(e.Data, 0, e.Data.Length);
                }
            }
            else
            {
                // When the node is already mapped, it keeps its first codec stream; the new one is
                // detached and the proxy node is disposed.
                node.Detach();
                e.Node.Dispose();
            }
        }
    }
}
