using System;
using Lanrotor.Common.Io;
using Lanrotor.Common.Validation;

namespace Lanrotor.Protocol.Core
{
    /// <summary>
    /// Joins a stream with a decoder: received bytes are parsed with this node as the state, and
    /// each decoded message goes to the handler.
    /// </summary>
    internal sealed class CodecStream<TDecodedMessage> : CodecStream
        where TDecodedMessage : DecodedMessage
    {
        // Parsing and writing lock separately, so a write from the dispatcher never waits for a
        // parse on a receive thread.
        private readonly object _readSync = new object();
        private readonly object _writeSync = new object();
        private readonly IMessageHandler<CodecStream, TDecodedMessage> _handler;
        private Stream _stream;
        private IMessageDecoder<CodecStream, TDecodedMessage> _decoder;

        public CodecStream(Stream stream, IMessageHandler<CodecStream, TDecodedMessage> handler, IMessageDecoder<CodecStream, TDecodedMessage> decoder, string address)
            : base(address)
        {
            Contract.ArgumentNotNull(stream, nameof(stream));
            Contract.ArgumentNotNull(handler, nameof(handler));
            Contract.ArgumentNotNull(decoder, nameof(decoder));

            _stream = stream;
            _handler = handler;
            _decoder = decoder;
            _stream.Receive += Stream_Receive;
        }

        public override void Write(StreamBuffer buffer)
        {
            lock (_writeSync)
            {
                if (_stream == null)
                {
                    throw new ObjectDisposedException(ToString());
                }

                _stream.Write(buffer);
            }
        }

        internal override void Detach()
        {
            lock (_readSync)
            {
                lock (_writeSync)
                {
                    if (_stream != null)
                    {
                        _stream.Receive -= Stream_Receive;
                        _stream = null;
                        _decoder.Discard();
                        _decoder = null;
                    }
                }
            }
        }

        internal override void Parse(byte[] buffer, int offset, int length)
        {
            lock (_readSync)
            {
                // Bytes that arrive after Detach are dropped.
                if (_decoder != null)
                {
                    _decoder.Parse(buffer, offset, length, this, _handler);
                }
            }
        }

        private void Stream_Receive(object sender, StreamReceiveEventArgs e)
        {
            Parse(e.Buffer, e.Offset, e.Length);
        }
    }
}
