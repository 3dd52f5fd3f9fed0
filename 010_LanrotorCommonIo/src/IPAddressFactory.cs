/*
 * Parses a literal IP address string and returns IPAddress.None for text that does not parse
 * instead of throwing; no DNS lookup is done here.
 */
using System.Net;
using System.Net.Sockets;

using Lanrotor.Common.Extensions;
using Lanrotor.Common.Validation;

namespace Lanrotor.Common.Io
{
    public static class IPAddressFactory
    {
        public static IPAddress Parse(string address)
        {
            Contract.Argument(address.IsVisible(), "address", "address must be a visible string.");
            IPAddress addr = null;
            if (IPAddress.TryParse(address, out addr))
            {
                return addr;
            }
            return IPAddress.None;
        }
    }
}
