/*
 * Runs a UDP stream against a plain UdpClient on loopback, sending a datagram each way, and checks
 * that a bad broadcast address fails when the stream is created. Loopback supplies the timeout and
 * helpers for encoding and taking received text.
 */
using System;
using System.Net;
using System.Net.Sockets;
using Lanrotor.Common.Io;
using Lanrotor.Common.Io.Extensions;
using Lanrotor.Common.Logging;
using Xunit;

namespace Tests.LanrotorCommonIo
{
    public class UdpStreamTests
    {
        [Fact]
        public void StreamSendsAndReceivesDatagramsOnLoopback()
        {
            using (var peer = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
            {
                // With a receive timeout, a datagram that never arrives fails the test instead of
                // blocking it.
                peer.Client.ReceiveTimeout = (int)Loopback.Timeout.TotalMilliseconds;
                var peerPort = ((IPEndPoint)peer.Client.LocalEndPoint).Port;
                // Transmit to the peer; receive on a port the system picks.
                var context = new StreamCreateContext
                {
                    Port = peerPort,
                    BindingInterface = IPAddress.Loopback,
                    ConfigurationOfUdpSocket = new UdpConfiguration(null, 0, UdpConfigurationFlags.None)
                };
                using (var stream = StreamFactory.CreateUdpStream("127.0.0.1", LogWriter.Default, context))
                {
                    var connected = new System.Threading.ManualResetEventSlim();
                    stream.Connected += (s, e) => connected.Set();
                    var received = Loopback.ReceivedText(stream);
                    Assert.True(connected.Wait(Loopback.Timeout));

                    stream.Write(Loopback.Bytes("datagram"));
                    // Receive fills `from` with the stream's sending endpoint, and the peer's
                    // replies are sent back to that endpoint.
                    var from = new IPEndPoint(IPAddress.Any, 0);
                    Assert.Equal("datagram", System.Text.Encoding.ASCII.GetString(peer.Receive(ref from)));

                    // An empty datagram is data too, and leaves the shared socket open.
                    peer.Send(new byte[0], 0, from);
                    peer.Send(Loopback.Bytes("reply"), 5, from);
                    // The empty datagram comes out as an empty string before "reply", so the two
                    // datagrams keep their order.
                    Assert.Equal("", Loopback.Take(received));
                    Assert.Equal("reply", Loopback.Take(received));
                }
            }
        }

        [Fact]
        public void RefusedBroadcastAddressLeavesNoStreamForTheReconnectTimer()
        {
            var context = new StreamCreateContext
            {
                ConfigurationOfUdpSocket = new UdpConfiguration(null, 0, UdpConfigurationFlags.UseBroadcastOnWrite, "300.1.2.3")
            };
            Assert.Throws<ArgumentException>(() => StreamFactory.CreateUdpStream("127.0.0.1", LogWriter.Default, context));
            // The reconnect timer ticks each second; connecting a half-built stream would end the
            // process.
            System.Threading.Thread.Sleep(TimeSpan.FromSeconds(2.5));
        }
    }
}
