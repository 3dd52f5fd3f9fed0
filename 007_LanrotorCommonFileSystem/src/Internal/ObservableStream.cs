/*
 * Wraps a stream, passing every member straight through to it, and lets its owner observe the
 * close. When the wrapper is disposed, Disposing is raised while the inner stream is still open,
 * and only after that is the inner stream disposed. State carries a value of the owner's choice,
 * so a handler can tell from the event args which stream it got and what it belongs to.
 */
using System;
using System.IO;
using Lanrotor.Common.Extensions;

namespace Lanrotor.Common.FileSystem.Internal
{
    /// <summary>
    /// Forwards to an inner stream and raises <see cref="Disposing"/> before the inner stream is
    /// closed, so handlers can still rewind and read it.
    /// </summary>
    internal sealed class ObservableStream<T> : Stream
    {
        public sealed class DisposingEventArgs : EventArgs
        {
            public DisposingEventArgs(ObservableStream<T> stream)
            {
                Stream = stream;
            }

            public ObservableStream<T> Stream { get; }
        }

        private readonly Stream _inner;
        private bool _disposed;

        public ObservableStream(Stream inner)
        {
            _inner = inner;
        }

        public event EventHandler<DisposingEventArgs> Disposing;

        /// <summary>
        /// Free slot for the owner, read back by Disposing handlers through the event args; the
        /// stream itself never reads or sets it.
        /// </summary>
        public T State { get; set; }

        public override bool CanRead => _inner.CanRead;

        public override bool CanSeek => _inner.CanSeek;

        public override bool CanWrite => _inner.CanWrite;

        public override long Length => _inner.Length;

        public override long Position
        {
            get { return _inner.Position; }
            set { _inner.Position = value; }
        }

        public override void Flush()
        {
            _inner.Flush();
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            return _inner.Read(buffer, offset, count);
        }

        public override long Seek(long offset, SeekOrigin origin)
        {
            return _inner.Seek(offset, origin);
        }

        public override void SetLength(long value)
        {
            _inner.SetLength(value);
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            _inner.Write(buffer, offset, count);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && !_disposed)
            {
                // Set before raising, so a second Dispose, including one made from inside a
                // handler, neither raises again nor disposes the inner stream twice.
                _disposed = true;
                try
                {
                    Disposing.Raise(this, new DisposingEventArgs(this));
                }
                finally
                {
                    // Runs even when a handler throws, so the inner stream is closed in any case.
                    _inner.Dispose();
                }
            }
            base.Dispose(disposing);
        }
    }
}
