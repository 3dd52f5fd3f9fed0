/*
 * Common base for stream event data; holds the stream passed at construction, read-only.
 */
using System;

namespace Lanrotor.Common.Io
{
    public abstract class StreamEventArgs : EventArgs
    {
        protected StreamEventArgs(Stream stream)
        {
            this.Stream = stream;
        }

        public Stream Stream { get; }
    }
}
