using System;
using System.Net.Sockets;


namespace Lanrotor.Common.Io
{
    #region StreamReceivedCallback & StreamReceiveEventArgs
    /// <summary>
    /// A set of stream receive event arguments.
    /// </summary>
    public sealed class StreamReceiveEventArgs : StreamEventArgs
    {
        /// <summary>
        /// constructor
        /// </summary>
        internal StreamReceiveEventArgs(Stream stream, Byte[] buffer, Int32 offset, Int32 length, String source)
            : base(stream)
        {
            // The array is stored by reference; only Offset..Offset+Length is valid data.
            Buffer = buffer;
            Offset = offset;
            Length = length;
            Source = source;
        }


        /// <summary>
        /// Gets the received buffer.
        /// </summary>
        public Byte[] Buffer { get; private set; }

        /// <summary>
        /// Gets the buffer offset.
        /// </summary>
        public Int32 Offset { get; private set; }

        /// <summary>
        /// Gets the length of valid bytes in the buffer from the <c>offset</c>.
        /// </summary>
        public Int32 Length { get; private set; }

        /// <summary>
        /// Gets the source of the receive.
        /// </summary>
        public String Source { get; private set; }
    }
    #endregion


    #region proxy & node events
    /// <summary>
    /// A set of stream proxy node event arguments.
    /// </summary>
    public sealed class StreamProxyNodeRegisteredEventArgs : StreamProxyEventArgs
    {
        /// <summary>
        /// constructor
        /// </summary>
        internal StreamProxyNodeRegisteredEventArgs(StreamProxy proxy, StreamProxyNode node, Byte[] data) : base(proxy)
        {
            Node = node;
            Data = data;
        }

        /// <summary>
        /// Gets the node owner.
        /// </summary>
        public StreamProxyNode Node { get; private set; }

        /// <summary>
        /// Gets the received data.
        /// </summary>
        public Byte[] Data { get; private set; }
        
        /// <summary>
        /// Gets a flag to see if tere is data to process.
        /// </summary>
        public Boolean HasData { get { return (Data != null) && (Data.Length > 0); } }
    }

    /// <summary>
    /// A set of stream proxy node unregistration event arguments.
    /// </summary>
    public sealed class StreamProxyNodeUnregisteredEventArgs : StreamProxyEventArgs
    {
        /// <summary>
        /// constructor
        /// </summary>
        internal StreamProxyNodeUnregisteredEventArgs(StreamProxy proxy, StreamProxyNode node) : base(proxy)
        {
            Node = node;
        }

        /// <summary>
        /// Gets the node owner.
        /// </summary>
        public StreamProxyNode Node { get; private set; }
    }
    #endregion
}
