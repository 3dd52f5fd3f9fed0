/*
 * Turns address or host name strings into IP endpoints and splits them into host and port parts.
 * Parse accepts a bracketed port range after the host and expands it into one endpoint per port;
 * otherwise it and ParseSingle build a single endpoint from an optional host:port form. Host names
 * go through a DNS lookup that keeps only the first IPv4 result.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Sockets;

using Lanrotor.Common.Extensions;
using Lanrotor.Common.Validation;

namespace Lanrotor.Common.Io
{
    public static class IPEndPointFactory
    {
        /// <summary>
        /// Takes the text after the last colon as the port, or the whole string when there is no
        /// colon; defaultPort is the fallback handed to the converter, so "host:8080" gives 8080.
        /// </summary>
        public static int ParsePort(string addressOrHostname, int defaultPort)
        {
            Contract.Argument(addressOrHostname.IsVisible(), "addressOrHostname");
            var colonAt = addressOrHostname.LastIndexOf(':');
            if (colonAt > -1)
            {
                return StringConverter.ToInt(addressOrHostname.Substring(1 + colonAt), defaultPort, NumberStyles.Any);
            }
            return StringConverter.ToInt(addressOrHostname, defaultPort, NumberStyles.Any);
        }

        /// <summary>
        /// Cuts at the first colon, so "host:8080" gives "host".
        /// </summary>
        public static string ParseAddressOrHostname(string addressOrHostname)
        {
            Contract.ArgumentNotNull(addressOrHostname, "addressOrHostname");
            var colonAt = addressOrHostname.IndexOf(':');
            if (colonAt > -1)
            {
                return addressOrHostname.Substring(0, colonAt);
            }
            return addressOrHostname;
        }

        public static IEnumerable<IPEndPoint> Parse(string addressOrHostname, int defaultPort)
        {
            Contract.Argument(addressOrHostname.IsVisible(), "addressOrHostname");
            var bracketAt = addressOrHostname.IndexOf('[');
            if (bracketAt > -1)
            {
                var bracketEndAt = addressOrHostname.IndexOf(']');
                if (bracketEndAt > bracketAt)
                {
                    var length = bracketEndAt - bracketAt - 1;
                    var rangeParts = addressOrHostname
                        .Substring(1 + bracketAt, length)
                        .Split(new[] { ',', '-', ' ' }, StringSplitOptions.RemoveEmptyEntries);
                    if (rangeParts.Length == 2)
                    {
                        var a = StringConverter.ToInt(rangeParts[0], 0, NumberStyles.Any);
                        var b = StringConverter.ToInt(rangeParts[1], 0, NumberStyles.Any);
                        // The bounds are ordered, so [8010-8000] gives the same range as
                        // [8000-8010]; a bound that does not parse falls back to 0.
                        var min = Math.Min(a, b);
                        var max = Math.Max(a, b);
                        var actual = addressOrHostname.Substring(0, bracketAt - 1);
                        var ip = StringToIpAddress(actual);
                        return
                            Enumerable
                                .Range(min, max - min + 1)
                                .Select(port => new IPEndPoint(ip, port))
                                .ToArray();
                    }
                }
                // Reached when the closing bracket is missing or comes first, or when the range
                // does not split into exactly two parts.
                throw new FormatException(string.Format("The addressOrHostname parameter has an invalid format ({0})", addressOrHostname));
            }
            return new IPEndPoint[] { StringToIpEndPoint(addressOrHostname, defaultPort) };
        }

        public static IPEndPoint ParseSingle(string addressOrHostname, int defaultPort)
        {
            Contract.Argument(addressOrHostname.IsVisible(), "addressOrHostname");
            return StringToIpEndPoint(addressOrHostname, defaultPort);
        }

        private static IPEndPoint StringToIpEndPoint(string addressOrHostname, int defaultPort)
        {
            var parts = addressOrHostname.Split(':');
            var ip = StringToIpAddress(parts.FirstOrDefault());
            // A port is read only when splitting on colons gives exactly two parts; otherwise
            // defaultPort is used.
            var port = parts.Length == 2
                ? StringConverter.ToInt(parts[1], 0, NumberStyles.Any)
                : defaultPort;
            return new IPEndPoint(ip, port);
        }

        private static IPAddress StringToIpAddress(string addressOrHostname)
        {
            try
            {
                IPAddress address = null;
                if (IPAddress.TryParse(addressOrHostname, out address))
                {
                    return address;
                }
                // For a host name, the first IPv4 address from DNS is used, with IPAddress.Any
                // given to the Try extension as its fallback; any exception during parsing or
                // lookup yields IPAddress.None.
                return Dns.GetHostAddresses(addressOrHostname)
                    .Where(m => m.AddressFamily == AddressFamily.InterNetwork)
                    .FirstOrDefault()
                    .Try(ip => ip, IPAddress.Any);
            }
            catch
            {
                return IPAddress.None;
            }
        }
    }
}
