/*
 * Builds a line-based test protocol. LineDecoder turns received bytes into LineMessage objects.
 * LineDriver, built on ProtocolWithScheduler, writes its Greeting setting when the stream connects
 * and answers each decoded line by enqueueing a reply on its scheduler. Its stream and scheduler
 * are exposed for the tests.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Lanrotor.Common.Io;
using Lanrotor.Protocol;
using Lanrotor.Protocol.Extensions;

namespace Tests.LanrotorProtocol
{
    /// <summary>
    /// One text line, terminated by '\n'; every line answers the command sent before it.
    /// </summary>
    public sealed class LineMessage : DecodedMessage
    {
        public LineMessage(byte[] raw) : base(true, raw)
        {
            // raw holds the line without its newline, since the decoder never adds that byte.
            Text = Encoding.ASCII.GetString(raw);
        }

        public string Text { get; }
    }

    /// <summary>
    /// Splits the received bytes into lines, across any split of the input.
    /// </summary>
    public sealed class LineDecoder : IMessageDecoder<CodecStream, LineMessage>
    {
        /// <summary>
        /// Holds the bytes since the last newline and keeps them between Parse calls, so pi
        /// followed by ng and a newline yields the single line ping.
        /// </summary>
        private readonly List<byte> _pending = new List<byte>();

        public void Parse(byte[] input, int offset, int length, CodecStream state, IMessageHandler<CodecStream, LineMessage> handler)
        {
            for (var i = offset; i < offset + length; i++)
            {
                if (input[i] == (byte)'\n')
                {
                    // ToArray copies the pending bytes, so clearing the list afterwards leaves the
                    // message intact.
                    handler.Accept(new LineMessage(_pending.ToArray()), state);
                    _pending.Clear();
                }
                else
                {
                    _pending.Add(input[i]);
                }
            }
        }

        /// <summary>
        /// Drops a partly received line so it can't merge with later input.
        /// </summary>
        public void Discard()
        {
            _pending.Clear();
        }
    }

    /// <summary>
    /// Answers every line "x" with "re:x" through its scheduler.
    /// </summary>
    public sealed class LineDriver : ProtocolWithScheduler<LineMessage>
    {
        public static readonly ProtocolDescription Description = new ProtocolDescription(ProtocolDriverType.Consumer, new Guid("0E0C8A53-5E43-4C36-9D1B-8E51D8A1B001"), 0)
        {
            ProtocolName = "Line",
            Port = 1,
            StreamType = StreamType.TcpIp,
            Options = new[] { ProtocolOption.CreateString("Greeting", "hello", "Sent on connect.") }
        };

        public LineDriver(CreateContext context, IMessageSchedulerFactory factory) : base(context, factory)
        {
            // The tests expect the protocol table to report this driver as loaded once this
            // constructor returns.
            ApplySettingsAndRegister();
        }

        public string Greeting { get; private set; }

        public CodecStream Stream { get; private set; }

        /// <summary>
        /// Makes the base class's Scheduler reachable from the tests.
        /// </summary>
        public new IMessageScheduler Scheduler => base.Scheduler;

        protected override void OnAcceptOverride(CodecStream stream, LineMessage message)
        {
            // Replies go through the scheduler rather than straight to the stream, so they follow
            // the chosen scheduler's handling.
            Scheduler.Enqueue(Encoding.ASCII.GetBytes("re:" + message.Text + "\n"));
        }

        protected override void OnStreamConnected(CodecStream stream)
        {
            Stream = stream;
            // The greeting bypasses the scheduler and is written directly.
            stream.Write(new StreamBuffer(Encoding.ASCII.GetBytes(Greeting + "\n")));
        }

        protected override void OnSettingChanged(IReadOnlySettings settings, string option)
        {
            if (option == "Greeting")
            {
                // "none" is passed as the fallback value to GetSingleOption.
                Greeting = settings.GetSingleOption(option, "none");
            }
        }

        protected override IMessageDecoder<CodecStream, LineMessage> OnCreateDecoding()
        {
            return new LineDecoder();
        }
    }
}
