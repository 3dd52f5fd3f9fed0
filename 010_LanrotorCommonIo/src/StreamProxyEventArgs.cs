using System;
using Lanrotor.Common;
using Lanrotor.Common.Extensions;
using Lanrotor.Common.Logging;
using Lanrotor.Common.Encoding;
using Lanrotor.Common.Validation;
using Ext = Lanrotor.Common.Extensions.ObjectExtension;


namespace Lanrotor.Common.Io
{
    #region event hooks
    /// <summary>
    /// A proxy stream event arguments.
    /// </summary>
    public class StreamProxyEventArgs : EventArgs
    {
        /// <summary>
        /// constructor
        /// </summary>
        protected internal StreamProxyEventArgs(StreamProxy proxy) { Proxy = proxy; }

        /// <summary>
        /// Gets the proxy.
        /// </summary>
        /// <value>The proxy.</value>
        public StreamProxy Proxy { get; private set; }
    }
    #endregion


    #region StreamProxyFactory
    /// <summary>
    /// Factory to create a stream-proxy.
    /// </summary>
    public static class StreamProxyFactory
    {
        /// <summary>
        /// Creates a stream-proxy of a given type.
        /// </summary>
        /// <param name="type">The type (e.g. StreamType.Tcp).</param>
        /// <param name="logger">The logger.</param>
        /// <param name="context">The create context.</param>
        public static StreamProxy Create(StreamType type, ILogWriter logger, StreamCreateContext context)
        {
            // Both the context and its port are checked before the switch, so an invalid argument
            // is reported even when the type is unsupported.
            Contract.ArgumentNotNull(context, "context");
            Contract.Argument(context.Port.HasValue, "Port");

            Contract.ArgumentNotNull(logger, "logger");
            // The port must lie in 1..65535; zero is rejected here even though the UDP factory
            // tolerates a missing port.
            Contract.ArgumentWithinRange(context.Port.Value, 1, UInt16.MaxValue, "Port");

            switch (type)
            {
                case StreamType.TcpIp:
                    return CreateTcpProxy(logger, context);
                case StreamType.Udp:
                    return CreateUdpProxy(logger, context);
                default:
                    // Only TcpIp and Udp are supported; any other StreamType value lands here.
                    throw new ArgumentException("type must be either StreamType.TcpIp or StreamType.Udp", "type");
            }
        }

        /// <summary>
        /// Creates TCP stream-proxy.
        /// </summary>
        /// <param name="logger">The logger.</param>
        /// <param name="context">The create context.</param>
        public static StreamProxy CreateTcpProxy(ILogWriter logger, StreamCreateContext context)
        {
            Contract.ArgumentNotNull(logger, "logger");
            Contract.ArgumentNotNull(context, "context");
            Contract.Argument(context.Port.HasValue, "Port");
            // A TCP proxy always needs an explicit port in 1..65535, because it listens for client
            // connections.
            Contract.ArgumentWithinRange(context.Port.Value, 1, UInt16.MaxValue, "Port");

            return new Impl.TcpStreamProxy(logger, context);
        }

        /// <summary>
        /// Creates UDP stream-proxy.
        /// </summary>
        /// <param name="logger">The logger.</param>
        /// <param name="context">The create context.</param>
        public static StreamProxy CreateUdpProxy(ILogWriter logger, StreamCreateContext context)
        {
            Contract.ArgumentNotNull(logger, "logger");
            Contract.ArgumentNotNull(context, "context");

            // For UDP the port is optional; it is range-checked only when it is given, and a
            // missing port is passed through to the UDP proxy.
            if (context.Port.HasValue)
            {
                Contract.ArgumentWithinRange(context.Port.Value, 1, UInt16.MaxValue, "Port");
            }

            return new Impl.UdpStreamProxy(logger, context);
        }
    }
    #endregion
}
