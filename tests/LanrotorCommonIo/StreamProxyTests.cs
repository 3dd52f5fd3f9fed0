/*
 * Tests the proxies that StreamProxyFactory builds for TCP and UDP on a loopback port. Each
 * connected client or remote sender becomes a StreamProxyNode. Data from a client reaches only its
 * node, a node's Write reaches only its client, and the proxy's own Write reaches every node.
 * Handlers fill per-node text queues and a queue of nodes, which the tests read with bounded
 * waits.
 */
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using Lanrotor.Common.Io;
using Lanrotor.Common.Io.Extensions;
using Lanrotor.Common.Logging;
using Xunit;

namespace Tests.LanrotorCommonIo
{
    public class TcpStreamProxyTests
    {
        [Fact]
        public void ListeningProxyAcceptsClientsAndKeepsTheirTrafficApart()
        {
            var port = Loopback.FreeTcpPort();
            var context = new StreamCreateContext { Port = port, BindingInterface = IPAddress.Loopback };
            using (var proxy = StreamProxyFactory.Create(StreamType.TcpIp, LogWriter.Default, context))
            {
                var nodes = new BlockingCollection<StreamProxyNode>();
                var received = new ConcurrentDictionary<StreamProxyNode, BlockingCollection<string>>();
                proxy.ProxyNodeRegistered += (s, e) =>
                {
                    // The node's queue is added before the node is announced, so the queue exists
                    // by the time the test takes the node and looks it up.
                    received[e.Node] = Loopback.ReceivedText(e.Node);
                    nodes.Add(e.Node);
                };

                // The stream manager starts listening a few seconds after creation.
                var a = ConnectWhenListening(port);
                var nodeA = Loopback.Take(nodes);
                var b = ConnectWhenListening(port);
                var nodeB = Loopback.Take(nodes);
                // A node's Address is the client's end of the connection, which tells the two
                // nodes apart.
                Assert.Equal(a.LocalEndPoint.ToString(), nodeA.Address);
                Assert.Equal(b.LocalEndPoint.ToString(), nodeB.Address);
                Assert.Equal(2, proxy.Count);

                a.Send(Loopback.Bytes("from-a"));
                b.Send(Loopback.Bytes("from-b"));
                Assert.Equal("from-a", Loopback.Take(received[nodeA]));
                Assert.Equal("from-b", Loopback.Take(received[nodeB]));

                nodeB.Write(Loopback.Bytes("to-b"));
                proxy.Write(new StreamBuffer(Loopback.Bytes("all!")));
                Assert.Equal("all!", Loopback.ReadText(a, 4));
                // b gets its own write first and then the broadcast, 8 bytes in all, while a gets
                // only the 4-byte broadcast.
                Assert.Equal("to-ball!", Loopback.ReadText(b, 8));

                // A client that leaves takes only its own node away.
                var unregistered = new BlockingCollection<StreamProxyNode>();
                // Subscribing only at this point keeps earlier node changes out of this queue.
                proxy.ProxyNodeUnregistered += (s, e) => unregistered.Add(e.Node);
                a.Close();
                Assert.Same(nodeA, Loopback.Take(unregistered));
                Assert.Equal(1, proxy.Count);
                b.Close();
            }
        }

        /// <summary>
        /// Retries with a fresh socket every 100 ms while the listener is not up yet; once the
        /// deadline passes, the filter no longer catches, and the SocketException fails the test.
        /// </summary>
        private static Socket ConnectWhenListening(int port)
        {
            var deadline = System.DateTime.UtcNow + Loopback.Timeout;
            while (true)
            {
                var socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                try
                {
                    socket.Connect(new IPEndPoint(IPAddress.Loopback, port));
                    return socket;
                }
                catch (SocketException) when (System.DateTime.UtcNow < deadline)
                {
                    // A socket whose connect failed is disposed and not reused.
                    socket.Dispose();
                    System.Threading.Thread.Sleep(100);
                }
            }
        }
    }

    public class UdpStreamProxyTests
    {
        [Fact]
        public void ProxyCreatesANodePerRemoteEndpointAndKeepsTheirTrafficApart()
        {
            var port = Loopback.FreeUdpPort();
            var context = new StreamCreateContext { Port = port, BindingInterface = IPAddress.Loopback };
            using (var proxy = StreamProxyFactory.Create(StreamType.Udp, LogWriter.Default, context))
            using (var a = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
            using (var b = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
            {
                // Receive throws after the timeout instead of blocking forever.
                a.Client.ReceiveTimeout = b.Client.ReceiveTimeout = (int)Loopback.Timeout.TotalMilliseconds;
                var registered = new BlockingCollection<StreamProxyNodeRegisteredEventArgs>();
                var received = new ConcurrentDictionary<StreamProxyNode, BlockingCollection<string>>();
                proxy.ProxyNodeRegistered += (s, e) =>
                {
                    received[e.Node] = Loopback.ReceivedText(e.Node);
                    registered.Add(e);
                };

                // The stream manager opens the gateway a few seconds after creation; datagrams
                // sent before that are lost, so the first one is repeated until a node appears.
                var target = new IPEndPoint(IPAddress.Loopback, port);
                StreamProxyNodeRegisteredEventArgs first;
                var deadline = System.DateTime.UtcNow + Loopback.Timeout;
                do
                {
                    // Fails the test when no node appears within the timeout.
                    Assert.True(System.DateTime.UtcNow < deadline);
                    a.Send(Loopback.Bytes("hello-a"), 7, target);
                }
                while (!registered.TryTake(out first, 200));
                // The registration carries the datagram that created the node.
                Assert.Equal("hello-a", System.Text.Encoding.ASCII.GetString(first.Data));
                Assert.Equal(a.Client.LocalEndPoint.ToString(), first.Node.Address);

                // A sender on a different local port is a new remote endpoint, so it gets its own
                // node.
                b.Send(Loopback.Bytes("hello-b"), 7, target);
                var second = Loopback.Take(registered);
                Assert.Equal("hello-b", System.Text.Encoding.ASCII.GetString(second.Data));
                Assert.Equal(b.Client.LocalEndPoint.ToString(), second.Node.Address);
                Assert.Equal(2, proxy.Count);

                // Later datagrams go to the node of their sender only.
                a.Send(Loopback.Bytes("more-a"), 6, target);
                b.Send(Loopback.Bytes("more-b"), 6, target);
                // Repeats of the first datagram may still reach node a before it.
                string more;
                while ((more = Loopback.Take(received[first.Node])) == "hello-a") { }
                Assert.Equal("more-a", more);
                Assert.Equal("more-b", Loopback.Take(received[second.Node]));

                second.Node.Write(Loopback.Bytes("to-b"));
                var from = new IPEndPoint(IPAddress.Any, 0);
                Assert.Equal("to-b", System.Text.Encoding.ASCII.GetString(b.Receive(ref from)));
                // The reply comes from the proxy's port, so the node answers from the address the
                // client sent to.
                Assert.Equal(target, from);
                // Nothing was queued for a, so the node's write reached b only.
                Assert.Equal(0, a.Available);

                // The broadcast goes to each node as its own datagram.
                proxy.Write(new StreamBuffer(Loopback.Bytes("all")));
                Assert.Equal("all", System.Text.Encoding.ASCII.GetString(a.Receive(ref from)));
                Assert.Equal("all", System.Text.Encoding.ASCII.GetString(b.Receive(ref from)));
            }
        }
    }
}
