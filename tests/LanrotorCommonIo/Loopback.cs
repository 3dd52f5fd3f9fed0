/*
 * Helpers the network tests use to pick free loopback ports, to wait on queues fed by event
 * handlers, and to read a given number of bytes from a socket, with every wait limited by the
 * shared Timeout.
 */
using System;
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Lanrotor.Common.Io;

namespace Tests.LanrotorCommonIo
{
    /// <summary>
    /// Waiting and port helpers shared by the network tests; every wait is bounded.
    /// </summary>
    internal static class Loopback
    {
        public static readonly TimeSpan Timeout = TimeSpan.FromSeconds(10);

        public static int FreeTcpPort()
        {
            // Port 0 lets the system choose a free port; the listener is then stopped so the
            // caller can bind that port itself.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        public static int FreeUdpPort()
        {
            using (var client = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
            {
                return ((IPEndPoint)client.Client.LocalEndPoint).Port;
            }
        }

        public static T Take<T>(BlockingCollection<T> queue)
        {
            T item;
            // A missing item throws rather than returning default, so a test fails with a clear
            // message instead of asserting on null.
            if (!queue.TryTake(out item, Timeout))
            {
                throw new TimeoutException("Nothing arrived in time.");
            }
            return item;
        }

        /// <summary>
        /// Queues a copy of every received buffer as text.
        /// </summary>
        public static BlockingCollection<string> ReceivedText(Stream stream)
        {
            var queue = new BlockingCollection<string>();
            // Only the received range of the buffer is decoded, into a new string.
            stream.Receive += (s, e) => queue.Add(System.Text.Encoding.ASCII.GetString(e.Buffer, e.Offset, e.Length));
            return queue;
        }

        public static string ReadText(Socket socket, int length)
        {
            var buffer = new byte[length];
            var read = 0;
            socket.ReceiveTimeout = (int)Timeout.TotalMilliseconds;
            while (read < length)
            {
                var count = socket.Receive(buffer, read, length - read, SocketFlags.None);
                // Receive may return fewer bytes than asked for, so the loop continues; a count of
                // 0 means the peer closed, and the partial text is returned for the assert to
                // report.
                if (count == 0)
                {
                    break;
                }
                read += count;
            }
            return System.Text.Encoding.ASCII.GetString(buffer, 0, read);
        }

        public static byte[] Bytes(string text) => System.Text.Encoding.ASCII.GetBytes(text);
    }
}
