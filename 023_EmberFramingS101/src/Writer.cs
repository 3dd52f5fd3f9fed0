using System;
using System.Collections.Generic;
using Ember.Ber;
using Ember.Dtd;

namespace Ember.Framing.S101
{
    /// <summary>
    /// Frames documents and the S101 control messages. Each frame is handed to the callback as a
    /// new array together with a flag telling whether it is the last frame of the message.
    /// </summary>
    /// <typeparam name="TRoot">The document root type.</typeparam>
    /// <typeparam name="TWriter">The DTD writer that encodes a root to BER.</typeparam>
    public sealed class Writer<TRoot, TWriter> where TWriter : IWriter<TRoot>
    {
        /// <summary>
        /// The most BER octets carried by one packet; longer messages are split.
        /// </summary>
        private const int PacketSize = 1024;

        private readonly MemoryEncoder _encoder = new MemoryEncoder();
        private readonly TWriter _writer;
        private readonly Dtd.Type _type;
        private readonly Dtd.Version _version;

        public Writer(Dtd.Type type, Dtd.Version version, Func<Encoder, TWriter> writerFactory)
        {
            _type = type;
            _version = version;
            _writer = writerFactory(_encoder);
        }

        public void Encode(TRoot root, Action<byte[], int, int, bool> write)
        {
            try
            {
                _writer.Encode(root);

                var payload = _encoder.Memory;
                var offset = 0;
                do
                {
                    var length = Math.Min(PacketSize, payload.Count - offset);
                    var flags = (offset == 0 ? Frame.FirstPacket : 0)
                        | (offset + length == payload.Count ? Frame.LastPacket : 0)
                        | (length == 0 ? Frame.EmptyPacket : 0);
                    var content = Content(Frame.EmBer, (byte)flags, (byte)_type, 2, (byte)_version.Minor, (byte)_version.Major);
                    for(var i = offset; i < offset + length; ++i)
                    {
                        content.Add(payload[i]);
                    }

                    offset += length;
                    Write(content, offset == payload.Count, write);
                }
                while(offset < payload.Count);
            }
            finally
            {
                // The writer is reused, so nothing of this root stays buffered.
                _writer.Discard();
            }
        }

        public void EncodeKeepAliveRequest(Action<byte[], int, int, bool> write)
        {
            Write(Content(Frame.KeepAliveRequest), true, write);
        }

        public void EncodeKeepAliveResponse(Action<byte[], int, int, bool> write)
        {
            Write(Content(Frame.KeepAliveResponse), true, write);
        }

        public void EncodeProviderState(ProviderState state, Action<byte[], int, int, bool> write)
        {
            Write(Content(Frame.ProviderState, (byte)state), true, write);
        }

        private static List<byte> Content(byte command, params byte[] body)
        {
            var content = new List<byte>(PacketSize + 16) { Frame.Slot, Frame.MessageType, command, Frame.Version };
            content.AddRange(body);
            return content;
        }

        private static void Write(List<byte> content, bool isLastPacket, Action<byte[], int, int, bool> write)
        {
            var frame = Frame.Encode(content);
            write(frame, 0, frame.Length, isLastPacket);
        }
    }
}
