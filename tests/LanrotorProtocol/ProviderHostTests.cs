/*
 * Integration test that hosts a TCP and a UDP ProviderDriver on the same loopback port, inside one
 * thread-based agent and one shared ProtocolTable, and then acts as their consumer with plain
 * sockets. FreePort finds a port that both transports can bind. CreateProvider builds each driver
 * from settings that pin the stream type, address and binding interface. The Exchange helpers send
 * one line and return the reply. WaitFor polls a condition every 10 ms for up to 10 seconds and
 * then asserts it, so timing-dependent steps fail instead of hanging.
 */
using System;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Lanrotor.Common.Io;
using Lanrotor.Common.Logging;
using Lanrotor.Common.Threading;
using Lanrotor.Protocol;
using Xunit;

namespace Tests.LanrotorProtocol
{
    public sealed class ProviderHostTests
    {
        private static int FreePort()
        {
            // A port that is free for both TCP and UDP, so both providers can listen on it.
            while (true)
            {
                // Port 0 makes the OS pick an ephemeral TCP port, which is read back from
                // LocalEndpoint.
                var listener = new TcpListener(IPAddress.Loopback, 0);
                listener.Start();
                var port = ((IPEndPoint)listener.LocalEndpoint).Port;
                try
                {
                    // Binding UDP to the same number throws SocketException if that port is taken,
                    // and the loop then tries another one; the UdpClient is disposed before the
                    // port is returned, so the provider can bind it.
                    using (new UdpClient(new IPEndPoint(IPAddress.Loopback, port)))
                    {
                        return port;
                    }
                }
                catch (SocketException)
                {
                }
                finally
                {
                    // Runs on both paths, releasing the TCP port before a provider binds it.
                    listener.Stop();
                }
            }
        }

        private static void WaitFor(Func<bool> condition)
        {
            var watch = Stopwatch.StartNew();
            while (!condition() && watch.ElapsedMilliseconds < 10000)
            {
                Thread.Sleep(10);
            }
            // The condition is checked once more after the loop, so one that turns true at the
            // deadline still passes and one that never does fails the test.
            Assert.True(condition());
        }

        private static ProviderDriver CreateProvider(Agent agent, ProtocolTable table, StreamType type, int port)
        {
            var settings = new Settings(ProviderDriver.Description, table);
            settings.SetStreamType(type);
            settings.SetAddressList(new[] { "127.0.0.1:" + port });
            settings.SetBindingInterface("127.0.0.1");
            return new ProviderDriver(new CreateContext(Guid.NewGuid(), agent, settings, LogWriter.Default, null));
        }

        private static string ExchangeUdp(int port, string line)
        {
            var bytes = Encoding.ASCII.GetBytes(line + "\n");
            // Each call binds a new ephemeral port, so each exchange reaches the provider as a new
            // consumer node, and the reply datagram comes back to this client.
            using (var client = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
            {
                // With this timeout, Receive throws a SocketException after 5 seconds instead of
                // blocking forever.
                client.Client.ReceiveTimeout = 5000;
                client.Send(bytes, bytes.Length, new IPEndPoint(IPAddress.Loopback, port));
                var remote = new IPEndPoint(IPAddress.Any, 0);
                return Encoding.ASCII.GetString(client.Receive(ref remote)).TrimEnd('\n');
            }
        }

        private static string ExchangeTcp(ProviderDriver driver, int port, string line)
        {
            var bytes = Encoding.ASCII.GetBytes(line + "\n");
            // Taken before connecting, so the wait below detects this connection and not an
            // earlier one.
            var connected = driver.ConnectedCount;
            using (var client = new TcpClient())
            {
                client.Connect(IPAddress.Loopback, port);
                client.ReceiveTimeout = 5000;

                // The proxy node starts receiving before it is registered, so the consumer waits
                // until the provider saw it connect.
                WaitFor(() => driver.ConnectedCount > connected);
                client.GetStream().Write(bytes, 0, bytes.Length);
                // ReadLine reads up to the newline the provider appends and returns the text
                // without it.
                return new System.IO.StreamReader(client.GetStream(), Encoding.ASCII).ReadLine();
            }
        }

        [Fact]
        public void ProviderAnswersEachConsumerOnItsOwnNodeIncludingTheFirstDatagram()
        {
            var port = FreePort();
            using (var agent = Agent.CreateThreadBasedAgent(TaskExecutionStrategy.ContinueOnUnhandledExceptions))
            using (var table = new ProtocolTable())
            {
                var tcp = CreateProvider(agent, table, StreamType.TcpIp, port);
                // The same port number as the TCP provider; only the stream type differs.
                var udp = CreateProvider(agent, table, StreamType.Udp, port);
                try
                {
                    // The proxies open their sockets on a later stream manager tick.
                    WaitFor(() => tcp.OperationState == OperationState.Valid && udp.OperationState == OperationState.Valid);

                    Assert.Equal("re:first", ExchangeTcp(tcp, port, "first"));
                    Assert.Equal("re:second", ExchangeTcp(tcp, port, "second"));
                    // Each ExchangeTcp opens its own TcpClient, so the two exchanges produce two
                    // connected nodes.
                    Assert.Equal(2, tcp.ConnectedCount);

                    // A UDP consumer's first datagram registers it and must be decoded as well.
                    Assert.Equal("re:one", ExchangeUdp(port, "one"));
                    Assert.Equal("re:two", ExchangeUdp(port, "two"));
                    Assert.Equal(2, udp.ConnectedCount);

                    // UDP nodes live until the provider closes; each is still reported once.
                    udp.Dispose();
                    // Disposing the provider closes both UDP nodes, which are counted once each.
                    Assert.Equal(2, udp.DisconnectedCount);
                }
                finally
                {
                    tcp.Dispose();
                    udp.Dispose();
                }
            }
        }
    }
}
