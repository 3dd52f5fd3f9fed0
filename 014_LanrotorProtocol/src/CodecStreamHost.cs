using System;
using Lanrotor.Common.Io;

namespace Lanrotor.Protocol
{
    /// <summary>
    /// Owns the stream (or stream proxy) of a driver and reports each stream node that connects or
    /// disconnects. The events are raised on the stream's threads.
    /// </summary>
    internal abstract class CodecStreamHost : IDisposable
    {
        public event Action<CodecStream, string> StreamNodeConnected;

        public event Action<CodecStream> StreamNodeDisconnected;

        public abstract bool IsProxy { get; }

        public abstract IOperationStateProvider State { get; }

        public abstract void Write(StreamBuffer buffer);

        public abstract void Disconnect();

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
        }

        protected void NotifyStreamNodeConnected(CodecStream node, string address)
        {
            var handler = StreamNodeConnected;
            if (handler != null)
            {
                handler(node, address);
            }
        }

        protected void NotifyStreamNodeDisconnected(CodecStream node)
        {
            var handler = StreamNodeDisconnected;
            if (handler != null)
            {
                handler(node);
            }
        }
    }
}
