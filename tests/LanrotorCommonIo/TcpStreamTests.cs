/*
 * Checks a TCP client stream from StreamFactory against a test listener. The stream connects by
 * itself, exchanges bytes both ways, reports Disconnected when the peer closes, and reconnects
 * once a listener is back on the same port. A second test expects writes after Dispose to throw.
 */
using System.Collections.Concurrent;
using System.Threading.Tasks;
using System.Net;
using System.Net.Sockets;
using Lanrotor.Common.Io;
using Lanrotor.Common.Io.Extensions;
using Lanrotor.Common.Logging;
using Xunit;

namespace Tests.LanrotorCommonIo
{
    public class TcpStreamTests
    {
        [Fact]
        public async Task ClientStreamExchangesBytesAndReconnectsAfterListenerRestart()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            // ReuseAddress lets the port be bound again after this listener is stopped and
            // replaced below.
            listener.Server.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;

            using (var stream = StreamFactory.CreateTcpStream("127.0.0.1", LogWriter.Default, new StreamCreateContext { Port = port }))
            {
                var states = new BlockingCollection<OperationState>();
                // States are queued in order, so each transition can be awaited one at a time.
                stream.OperationStateChanged += (s, e) => states.Add(e.State);
                var received = Loopback.ReceivedText(stream);

                // The stream manager opens the connection.
                var server = await listener.AcceptSocketAsync().WaitAsync(Loopback.Timeout);
                Assert.Equal(OperationState.Connected, Loopback.Take(states));
                Assert.True(stream.IsOnline());

                stream.Write(Loopback.Bytes("ping"));
                Assert.Equal("ping", Loopback.ReadText(server, 4));
                server.Send(Loopback.Bytes("pong"));
                Assert.Equal("pong", Loopback.Take(received));

                // The listener goes away: the stream sees the peer close.
                server.Close();
                listener.Stop();
                Assert.Equal(OperationState.Disconnected, Loopback.Take(states));
                Assert.False(stream.IsConnected);

                // This is the same port as before, so the stream, still set to that port, connects
                // to it again without the test calling anything.
                listener = new TcpListener(IPAddress.Loopback, port);
                listener.Server.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
                listener.Start();
                server = await listener.AcceptSocketAsync().WaitAsync(Loopback.Timeout);
                Assert.Equal(OperationState.Connected, Loopback.Take(states));

                stream.Write(Loopback.Bytes("again"));
                Assert.Equal("again", Loopback.ReadText(server, 5));
                server.Close();
            }
            // listener now refers to the second listener; the first was stopped above.
            listener.Stop();
        }

        [Fact]
        public void WritingToADisposedStreamThrows()
        {
            // Port 1 is only a target, since the stream is disposed before anything is expected of
            // the connection.
            var stream = StreamFactory.CreateTcpStream("127.0.0.1", LogWriter.Default, new StreamCreateContext { Port = 1 });
            stream.Dispose();

            Assert.Throws<System.ObjectDisposedException>(() => stream.Write(Loopback.Bytes("x")));
        }
    }
}
