using Lanrotor.Common.Io;

namespace Lanrotor.Protocol
{
    /// <summary>
    /// One connected stream node as a driver sees it: the state its decoder passes along with each
    /// message and the writer for answers. Write is thread-safe and throws
    /// <see cref="System.ObjectDisposedException"/> once the node is detached.
    /// </summary>
    public abstract class CodecStream : ISubscriber, IStreamWriter
    {
        protected CodecStream(string address)
        {
            Address = address;
        }

        /// <summary>
        /// The remote address, or the first configured address; may be null.
        /// </summary>
        public string Address { get; private set; }

        public abstract void Write(StreamBuffer buffer);

        /// <summary>
        /// Stops decoding and writing; the underlying stream is left to its owner.
        /// </summary>
        internal abstract void Detach();

        /// <summary>
        /// Decodes bytes that did not arrive through the stream's receive event.
        /// </summary>
        internal abstract void Parse(byte[] buffer, int offset, int length);

        public override string ToString()
        {
            return string.Format("CodecStream<{0}>", Address);
        }
    }
}
