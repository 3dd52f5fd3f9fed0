/*
 * Event data that carries a single Stream, set once at construction.
 */
using System;

namespace Lanrotor.Common.Io
{
    public class StreamEventArgs : EventArgs
    {
        protected internal StreamEventArgs(Stream stream)
        {
            Stream = stream;
        }

        public Stream Stream { get; }
    }
}
