/*
 * Test provider driver that splits incoming bytes into line messages with LineDecoder and answers
 * each accepted message on the same CodecStream it came from. It also counts stream connect and
 * disconnect callbacks, so tests can wait until a consumer node is registered and check how many
 * nodes were closed.
 */
using System;
using System.Text;
using Lanrotor.Common.Io;
using Lanrotor.Protocol;
using Lanrotor.Protocol.Scheduling;

namespace Tests.LanrotorProtocol
{
    /// <summary>
    /// Provider that answers every line "x" with "re:x" on the stream node it came from.
    /// </summary>
    public sealed class ProviderDriver : ProtocolWithScheduler<LineMessage>
    {
        /// <summary>
        /// Settings are built from this description; ProviderHostTests overrides the TcpIp stream
        /// type per instance through Settings.SetStreamType.
        /// </summary>
        public static readonly ProtocolDescription Description = new ProtocolDescription(ProtocolDriverType.Provider, new Guid("0E0C8A53-5E43-4C36-9D1B-8E51D8A1B004"), 0)
        {
            ProtocolName = "LineProvider",
            StreamType = StreamType.TcpIp
        };

        public ProviderDriver(CreateContext context) : base(context, new MessageSchedulerFactory<AsyncMessageScheduler>())
        {
            ApplySettingsAndRegister();
        }

        /// <summary>
        /// Incremented once per connected stream node; ExchangeTcp polls it from the test thread
        /// before writing.
        /// </summary>
        public int ConnectedCount { get; private set; }

        public int DisconnectedCount { get; private set; }

        protected override void OnAcceptOverride(CodecStream stream, LineMessage message)
        {
            // For example, a message with text "first" is answered with the ASCII bytes of
            // "re:first\n", which the consumer side reads back as one line.
            stream.Write(new StreamBuffer(Encoding.ASCII.GetBytes("re:" + message.Text + "\n")));
        }

        protected override void OnStreamConnected(CodecStream stream)
        {
            ConnectedCount++;
        }

        protected override void OnStreamDisconnected(CodecStream stream)
        {
            DisconnectedCount++;
        }

        protected override IMessageDecoder<CodecStream, LineMessage> OnCreateDecoding()
        {
            return new LineDecoder();
        }
    }
}
