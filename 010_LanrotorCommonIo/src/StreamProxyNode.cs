using System;
using System.Net.Sockets;
using Ext = Lanrotor.Common.Extensions.ObjectExtension;


namespace Lanrotor.Common.Io
{
    /// <summary>
    /// A stream proxy node that is accepted by a proxy.
    /// </summary>
    public abstract class StreamProxyNode : Stream
    {
        /// <summary>
        /// Gets the address of the node (i.e. network address).
        /// </summary>
        public abstract String Address { get; }

        /// <summary>
        /// Performs node-specific destruction.
        /// </summary>
        protected abstract void DisposeOverride();


        /// <summary>
        /// constructor
        /// </summary>
        protected internal StreamProxyNode(StreamProxy proxy, Logging.ILogWriter logger)
            : base(logger, false)
        {
            Proxy = proxy;
        }


        /// <summary>
        /// Gets the node owner.
        /// </summary>
        public StreamProxy Proxy { get; private set; }


        /// <summary>
        /// Destroys the node.
        /// </summary>
        /// <param name="disposing">True if called by <see cref="Dispose()"/>.</param>
        protected sealed override void DisposeOverride(Boolean disposing)
        {
            // Cleanup runs only on explicit Dispose: the node-specific override first, then the
            // node removes itself from its proxy.
            if (disposing)
            {
                DisposeOverride();
                // Proxy is not null-checked, so a node created without a proxy throws here.
                Proxy.UnregisterNode(this);
            }
        }

        /// <summary>
        /// Disconnects the stream.
        /// </summary>
        protected sealed override void DisconnectOverride()
        {
            // Disconnecting a node disposes it, so a disconnected node cannot be reused.
            Dispose();
        }
    }
}
