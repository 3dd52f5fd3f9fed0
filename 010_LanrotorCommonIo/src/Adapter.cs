/*
 * Queries the machine's network interfaces and host name: it lists IPv4-capable interfaces that
 * are up, enumerates every unicast address, and checks whether given addresses belong to this
 * machine. Each interface query goes through a private helper that turns a
 * NetworkInformationException into an empty interface list, so callers see no addresses instead of
 * an error. The IsLocalIpAddress overloads compare against a fresh enumeration of local addresses
 * on every call, so an address added or removed between calls is reflected.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;

using Lanrotor.Common.Extensions;
using Lanrotor.Common.Validation;

namespace Lanrotor.Common.Io
{
    public static class Adapter
    {
        /// <summary>
        /// An interface is kept only if it is up, supports IPv4 and has at least one unicast
        /// address.
        /// </summary>
        public static IEnumerable<NetworkInterface> GetLocalInterfacesIp4()
        {
            return GetNetworkInterfaceCollection()
                .Where(nic => { return nic.OperationalStatus == OperationalStatus.Up; })
                .Where(nic => { return nic.Supports(NetworkInterfaceComponent.IPv4); })
                .Select(nic => new { nic, properties = nic.GetIPProperties() })
                .Where(e => { return e.properties.UnicastAddresses.Any<UnicastIPAddressInformation>(); })
                .Select(e => e.nic);
        }

        /// <summary>
        /// Iterator: interfaces are read when enumeration starts, and the unicast addresses of
        /// every interface are yielded, including interfaces that are down.
        /// </summary>
        public static IEnumerable<IPAddress> GetLocalIpAddresses()
        {
            foreach (var nic in GetNetworkInterfaceCollection())
            {
                foreach (var ip in nic.GetIPProperties().UnicastAddresses)
                {
                    yield return ip.Address;
                }
            }
        }

        public static bool IsLocalIpAddress(string address)
        {
            Contract.Argument(address.IsVisible(), "address", "The specified address must be a visible string.");
            IPAddress ipAddress;
            // Text that does not parse as an IP address gives false rather than an error.
            return IPAddress.TryParse(address, out ipAddress) && IsLocalIpAddress(ipAddress);
        }

        public static bool IsLocalIpAddress(IPAddress address)
        {
            Contract.ArgumentNotNull(address, "address");
            return GetLocalIpAddresses().Contains(address);
        }

        public static bool IsLocalIpAddress(IEnumerable<IPAddress> addresses)
        {
            // True as soon as any local address appears in the given collection.
            return GetLocalIpAddresses().Any(address => addresses.Contains(address));
        }

        public static bool IsLocalIpAddress(IEnumerable<string> addresses)
        {
            Contract.ArgumentNotNull(addresses, "addresses");
            return GetLocalIpAddresses().Select(address => address.ToString()).Any(address => addresses.Contains(address));
        }

        /// <summary>
        /// Tries the DNS host name first, then the machine name, and only then the given default.
        /// </summary>
        public static string GetHostName(string @default = "localhost")
        {
            try
            {
                return Dns.GetHostName();
            }
            catch (Exception)
            {
                try
                {
                    return Environment.MachineName;
                }
                catch (InvalidOperationException)
                {
                    return @default;
                }
            }
        }

        private static NetworkInterface[] GetNetworkInterfaceCollection()
        {
            NetworkInterface[] nics = null;
            try
            {
                nics = NetworkInterface.GetAllNetworkInterfaces();
            }
            catch (NetworkInformationException)
            {
                nics = new NetworkInterface[0];
            }
            return nics;
        }
    }
}
