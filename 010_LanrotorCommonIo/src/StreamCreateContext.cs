/*
 * Settings passed when creating a stream; when Port or BindingInterface is null, MulticastStream
 * uses port 0 and IPAddress.Any.
 */
using System.Net;

namespace Lanrotor.Common.Io
{
    public sealed class StreamCreateContext
    {
        public SerialConfiguration ConfigurationOfSerialPort { get; set; }

        public UdpConfiguration ConfigurationOfUdpSocket { get; set; }

        public int? Port { get; set; }

        public IPAddress BindingInterface { get; set; }
    }
}
