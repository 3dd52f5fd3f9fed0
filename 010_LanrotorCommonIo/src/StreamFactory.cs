/*
 * Builds the library's Stream objects for TCP, volatile TCP, UDP, serial, multicast and named
 * virtual transports, each public method checking its arguments through Contract before
 * constructing the implementation. Host strings are turned into IPEndPoint values by
 * IPEndPointFactory using the port from the optional StreamCreateContext, or 0 when the context or
 * its Port is null. A FormatException from parsing is rethrown as an ArgumentException that names
 * the host parameter and keeps the original as inner exception. Overloads taking IPEndPoint values
 * skip parsing and pass the endpoints straight through.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO.Ports;
using System.Linq;
using System.Net;

using Lanrotor.Common.Io.Impl;
using Lanrotor.Common.Logging;
using Lanrotor.Common.Validation;

namespace Lanrotor.Common.Io
{
    public static class StreamFactory
    {
        [SuppressMessage("Microsoft.Usage", "CA2214:DoNotCallOverridableMethodsInConstructors", Justification = "TODO")]
        public static Stream CreateTcpStream(string addressOrHostname, ILogWriter logger, StreamCreateContext context = null)
        {
            Contract.ArgumentNotNull(addressOrHostname, nameof(addressOrHostname));
            Contract.ArgumentNotNull(logger, nameof(logger));
            // Because of the null-conditional, a null context or a null Port passes without
            // dereferencing context; otherwise Port must be zero or more.
            Contract.Argument(context?.Port == null || context.Port >= 0, nameof(context.Port), "port must be greater than zero.");

            IPEndPoint[] endpoints = null;
            try
            {
                // ToArray enumerates the parsed endpoints inside the try, so a parse failure
                // during enumeration is caught here rather than inside TcpStream.
                endpoints = IPEndPointFactory.Parse(
                    addressOrHostname,
                    context?.Port ?? 0).ToArray();
            }
            catch (FormatException e)
            {
                // The caller sees an ArgumentException for addressOrHostname; the parser's
                // FormatException stays available as InnerException.
                throw new ArgumentException("Invalid address or hostname", nameof(addressOrHostname), e);
            }

            return new TcpStream(endpoints, logger, context);
        }

        [SuppressMessage("Microsoft.Usage", "CA2214:DoNotCallOverridableMethodsInConstructors", Justification = "TODO")]
        public static Stream CreateTcpStream(
            IEnumerable<string> addressOrHostnames,
            ILogWriter logger,
            StreamCreateContext context = null)
        {
            Contract.ArgumentNotNull(addressOrHostnames, nameof(addressOrHostnames));
            Contract.ArgumentNotNull(logger, nameof(logger));
            Contract.Argument(context?.Port == null || context.Port >= 0, nameof(context.Port), "port must be greater than zero.");

            IPEndPoint[] endpoints = null;
            try
            {
                // Every host in the list is parsed with this one port, e.g. Port 502 on the
                // context gives each parse call 502, and no context gives 0.
                int port = context?.Port ?? 0;
                // SelectMany is lazy, so the lambda runs only when ToArray enumerates it; that
                // keeps every parse inside the try and flattens per-host results into one array,
                // e.g. two hosts resolving to two and one endpoints give three.
                endpoints = addressOrHostnames
                    .SelectMany(addressOrHostname => IPEndPointFactory.Parse(addressOrHostname, port))
                    .ToArray();
            }
            catch (FormatException e)
            {
                throw new ArgumentException("Invalid address or hostname", nameof(addressOrHostnames), e);
            }

            return new TcpStream(endpoints, logger, context);
        }

        /// <summary>
        /// The endpoint already holds its port, so context is not checked here and is passed to
        /// TcpStream as given.
        /// </summary>
        public static Stream CreateTcpStream(
            IPEndPoint endpoint,
            ILogWriter logger,
            StreamCreateContext context = null)
        {
            Contract.ArgumentNotNull(endpoint, nameof(endpoint));
            Contract.ArgumentNotNull(logger, nameof(logger));

            return new TcpStream(endpoint, logger, context);
        }

        public static Stream CreateTcpStream(
            IEnumerable<IPEndPoint> endpoints,
            ILogWriter logger,
            StreamCreateContext context = null)
        {
            Contract.ArgumentNotNull(endpoints, nameof(endpoints));
            Contract.ArgumentNotNull(logger, nameof(logger));

            return new TcpStream(endpoints, logger, context);
        }

        /// <summary>
        /// Readonly static, so every access returns the same VoidStream.Instance object.
        /// </summary>
        public static readonly Stream Void = VoidStream.Instance;

        [SuppressMessage("Microsoft.Usage", "CA2214:DoNotCallOverridableMethodsInConstructors", Justification = "TODO")]
        public static Stream CreateVolatileTcpStream(
            IEnumerable<string> addressOrHostnames,
            ILogWriter logger,
            StreamCreateContext context = null)
        {
            Contract.ArgumentNotNull(addressOrHostnames, nameof(addressOrHostnames));
            Contract.ArgumentNotNull(logger, nameof(logger));
            Contract.Argument(context?.Port == null || context.Port >= 0, nameof(context.Port), "port must be greater than zero.");

            IPEndPoint[] endpoints = null;
            try
            {
                int port = context?.Port ?? 0;
                endpoints = addressOrHostnames
                    .SelectMany(addressOrHostname => IPEndPointFactory.Parse(addressOrHostname, port))
                    .ToArray();
            }
            catch (FormatException e)
            {
                throw new ArgumentException("Invalid address or hostname", nameof(addressOrHostnames), e);
            }

            return new VolatileTcpStream(endpoints, logger, context);
        }

        [SuppressMessage("Microsoft.Usage", "CA2214:DoNotCallOverridableMethodsInConstructors", Justification = "TODO")]
        public static Stream CreateUdpStream(string addressOrHostname, ILogWriter logger, StreamCreateContext context = null)
        {
            Contract.ArgumentNotNull(addressOrHostname, nameof(addressOrHostname));
            Contract.ArgumentNotNull(logger, nameof(logger));
            Contract.Argument(context?.Port == null || context.Port >= 0, nameof(context.Port), "port must be greater than zero.");

            int port = context?.Port ?? 0;
            try
            {
                // ParseSingle yields one endpoint; because the UdpStream is also built inside the
                // try, a FormatException from its constructor is rewrapped as well, while any
                // ArgumentException passes up unchanged.
                return new UdpStream(IPEndPointFactory.ParseSingle(addressOrHostname, port), logger, context);
            }
            catch (FormatException e)
            {
                throw new ArgumentException("Invalid address or hostname", nameof(addressOrHostname), e);
            }
            catch (ArgumentException)
            {
                throw;
            }
        }

        [SuppressMessage("Microsoft.Usage", "CA2214:DoNotCallOverridableMethodsInConstructors", Justification = "TODO")]
        public static Stream CreateUdpStream(IEnumerable<string> addressOrHostnames, ILogWriter logger, StreamCreateContext context = null)
        {
            Contract.ArgumentNotNull(addressOrHostnames, nameof(addressOrHostnames));
            Contract.ArgumentNotNull(logger, nameof(logger));
            Contract.Argument(context?.Port == null || context.Port >= 0, nameof(context.Port), "port must be greater than zero.");

            IPEndPoint[] endpoints = null;
            try
            {
                int port = context?.Port ?? 0;
                endpoints = addressOrHostnames
                    .SelectMany(addressOrHostname => IPEndPointFactory.Parse(addressOrHostname, port))
                    .ToArray();
            }
            catch (FormatException e)
            {
                throw new ArgumentException("Invalid address or hostname", nameof(addressOrHostnames), e);
            }

            // Construction here happens after the try, so only parsing errors are rewrapped,
            // unlike the single-host overload.
            return new UdpStream(endpoints, logger, context);
        }

        public static Stream CreateUdpStream(IPEndPoint endpoint, ILogWriter logger, StreamCreateContext context = null)
        {
            Contract.ArgumentNotNull(endpoint, nameof(endpoint));
            Contract.ArgumentNotNull(logger, nameof(logger));
            Contract.Argument(context?.Port == null || context.Port >= 0, nameof(context.Port), "port must be greater than zero.");

            return new UdpStream(endpoint, logger, context);
        }

        public static Stream CreateSerialStream(string port, ILogWriter logger, StreamCreateContext context = null)
        {
            Contract.ArgumentNotNull(port, nameof(port));
            Contract.ArgumentNotNull(logger, nameof(logger));

            // Only the serial settings are taken from the context; a null context or null
            // ConfigurationOfSerialPort falls back to SerialConfiguration.Default.
            return new SerialStream(port, logger, context?.ConfigurationOfSerialPort ?? SerialConfiguration.Default);
        }

        public static Stream CreateMulticastStream(IPAddress group, ILogWriter logger, StreamCreateContext context = null)
        {
            // A given Port must fall within 0 to 65535, the full range of a 16-bit port number; a
            // null context or Port passes both checks.
            Contract.Argument(context?.Port == null || context.Port >= 0, nameof(context.Port));
            Contract.Argument(context?.Port == null || context.Port <= 65535, nameof(context.Port));
            return new Impl.MulticastStream(group, logger, context);
        }

        public static Stream CreateMulticastStream(string group, ILogWriter logger, StreamCreateContext context = null)
        {
            // The group string is parsed with port 0 and only its Address is kept; the stream's
            // port still comes from context.
            var endpoint = IPEndPointFactory.ParseSingle(group, 0);
            return CreateMulticastStream(endpoint.Address, logger, context);
        }

        public static Stream CreateVirtualStream(string name, bool connected, ILogWriter logger)
        {
            Contract.ArgumentNotNull(name, nameof(name));
            Contract.ArgumentNotNull(logger, nameof(logger));

            // name, connected and logger go to VirtualStream unchanged after the null checks.
            return new VirtualStream(name, connected, logger);
        }
    }
}
