/*
 * Base for multicast streams that fixes the group, the local binding address and the port at
 * construction from a StreamCreateContext.
 */
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;

using Lanrotor.Common.Logging;
using Lanrotor.Common.Validation;

namespace Lanrotor.Common.Io
{
    public abstract class MulticastStream : Stream
    {
        protected MulticastStream(IPAddress multicastGroup, ILogWriter logger, StreamCreateContext context)
            : base(logger, true)
        {
            // Unset context values become IPAddress.Any and port 0; the context itself must not be
            // null because its members are read directly.
            this.Binding = context.BindingInterface ?? IPAddress.Any;
            this.Port = context.Port.GetValueOrDefault(0);
            this.Group = multicastGroup;
        }

        public int Port { get; }

        public IPAddress Group { get; }

        public IPAddress Binding { get; }
    }
}
