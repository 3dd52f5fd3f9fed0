/*
 * Exercises the S101 framing layer. A writer cuts an encoded Glow root or a control message into
 * frames, and a reader rebuilds roots from those frames and raises one event per message. Each
 * test captures the frames from _writer through Frames, joins them and parses them with _reader,
 * whose handlers log events into _events and decoded roots into _roots. Roots are compared through
 * their BER bytes, and the reader's handling of stray octets and damaged frames is also checked.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ember.Ber;
using Ember.Dtd.Glow;
using Ember.Framing.S101;
using Xunit;
using GlowReader = Ember.Dtd.Glow.Reader;

namespace Tests.EmberFramingS101
{
    public class S101Tests
    {
        /// <summary>
        /// The factory wraps the encoder that the framing supplies in a Glow writer, so a root is
        /// BER-encoded straight into frames.
        /// </summary>
        private readonly Writer<ElementRoot, Writer<Encoder>> _writer = new Writer<ElementRoot, Writer<Encoder>>(
            Ember.Dtd.Type.Glow, Ember.Dtd.Glow.Version.Default, encoder => new Writer<Encoder>(encoder));
        private readonly Reader<ElementRoot, GlowReader> _reader = new Reader<ElementRoot, GlowReader>();
        private readonly List<string> _events = new List<string>();
        private readonly List<ElementRoot> _roots = new List<ElementRoot>();

        public S101Tests()
        {
            // Each handler logs a line with the event's slot, so a test compares the exact
            // sequence and count of events. xUnit builds a new instance per test, so these lists
            // start empty.
            _reader.DocumentTypeDefinitionReady += (s, e) => { _events.Add($"root {e.Slot}"); _roots.Add(e.Root); };
            _reader.KeepAliveRequest += (s, e) => _events.Add($"keep-alive request {e.Slot}");
            _reader.KeepAliveResponse += (s, e) => _events.Add($"keep-alive response {e.Slot}");
            _reader.ProviderState += (s, e) => _events.Add($"provider state {e.Slot} {e.State}");
        }

        private static ElementRoot CreateRoot(int count)
        {
            // Negative integers and octets put 0xF8..0xFF octets into the payload, which the
            // framing must escape.
            return Root.Create(Enumerable.Range(1, count).Select(i => (Element)new Parameter(new[] { 1, 2, i })
            {
                Identifier = $"parameter{i}",
                Description = new string('d', 40),
                Value = i % 2 == 0 ? new Value(-i) : new Value(new Octets(new byte[] { 0xF8, 0xFD, 0xFE, 0xFF })),
            }));
        }

        private static byte[] Ber(ElementRoot root)
        {
            var writer = new Writer<MemoryEncoder>(new MemoryEncoder());
            writer.Encode(root);
            return writer.Encoder.Memory.ToArray();
        }

        /// <summary>
        /// Runs one encode call and copies each slice it hands back at once, so later writes to the
        /// same buffer cannot change a captured frame. The flag argument is ignored.
        /// </summary>
        private List<byte[]> Frames(Action<Action<byte[], int, int, bool>> encode)
        {
            var frames = new List<byte[]>();
            encode((buffer, offset, length, _) => frames.Add(buffer.Skip(offset).Take(length).ToArray()));
            return frames;
        }

        [Theory]
        [InlineData(1, false)]
        [InlineData(1, true)]
        [InlineData(200, false)]
        [InlineData(200, true)]
        public void GlowRoot_RoundTrip(int count, bool byteByByte)
        {
            var root = CreateRoot(count);
            var frames = Frames(write => _writer.Encode(root, write));
            // Concatenating the frames gives the byte stream a transport would carry.
            var input = frames.SelectMany(frame => frame).ToArray();

            // Parsing one byte at a time makes every header, escape sequence and CRC straddle
            // Parse calls.
            if (byteByByte)
            {
                for (var i = 0; i < input.Length; ++i)
                    _reader.Parse(input, i, 1);
            }
            else
            {
                _reader.Parse(input, 0, input.Length);
            }

            // One parameter fits in a single frame while 200 need several, yet either way only one
            // root event is raised.
            Assert.Equal(count > 1, frames.Count > 1);
            Assert.Equal(new[] { "root 0" }, _events);
            // The decoded root is compared with the source through their BER encodings.
            Assert.Equal(Ber(root), Ber(_roots[0]));
        }

        [Fact]
        public void Writer_IsReusable()
        {
            var root = CreateRoot(3);
            var first = Frames(write => _writer.Encode(root, write));
            var second = Frames(write => _writer.Encode(root, write));

            // Equal frames from two runs show that one message leaves no state in the writer that
            // changes the next.
            Assert.Equal(first, second);
        }

        [Fact]
        public void ControlMessages_RaiseTheirEvents()
        {
            var frames = Frames(write => _writer.EncodeKeepAliveRequest(write))
                .Concat(Frames(write => _writer.EncodeKeepAliveResponse(write)))
                .Concat(Frames(write => _writer.EncodeProviderState(ProviderState.Active, write)))
                .Concat(Frames(write => _writer.EncodeProviderState(ProviderState.Inactive, write)))
                .ToList();
            var input = frames.SelectMany(frame => frame).ToArray();
            // Parsing all four messages in one call checks that the reader separates them and
            // raises events in input order.
            _reader.Parse(input, 0, input.Length);

            // Keep-alive request as publicly specified, with the CRC-16 (X.25) low octet first.
            Assert.Equal("FE000E010194E4FF", Convert.ToHexString(frames[0]));
            Assert.Equal(new[]
            {
                "keep-alive request 0", "keep-alive response 0",
                "provider state 0 Active", "provider state 0 Inactive",
            }, _events);
        }

        [Fact]
        public void BadFrames_AreDroppedOrReported_AndTheNextFrameDecodes()
        {
            // The keep-alive request's first frame is reused below, both unchanged and damaged.
            var keepAlive = Frames(write => _writer.EncodeKeepAliveRequest(write))[0];
            var message = Frames(write => _writer.Encode(CreateRoot(1), write)).SelectMany(frame => frame).ToArray();

            // Stray octets before BOF, even 0xFD and 0xFF, are skipped.
            var stray = new byte[] { 0x12, 0xFD, 0xFF, 0x00 }.Concat(keepAlive).ToArray();
            _reader.Parse(stray, 0, stray.Length);
            Assert.Equal(new[] { "keep-alive request 0" }, _events);

            // A frame with a wrong CRC amid the packets of a message drops that message, the rest
            // of the input is still decoded, and then DecodingException is raised for
            // Transport/Decoding.cs to catch.
            var frames = Frames(write => _writer.Encode(CreateRoot(200), write));
            // A keep-alive copy with bit 0 of its fourth octet flipped becomes the second frame of
            // the 200-parameter message, so its CRC no longer matches.
            frames.Insert(1, keepAlive.Select((octet, i) => i == 3 ? (byte)(octet ^ 0x01) : octet).ToArray());
            var input = frames.SelectMany(frame => frame).Concat(message).ToArray();
            Assert.Throws<DecodingException>(() => _reader.Parse(input, 0, input.Length));
            // The keep-alive line comes from the earlier Parse call. The damaged frame raises
            // nothing and the 200-parameter message yields no root, so only the trailing
            // one-parameter message arrives.
            Assert.Equal(new[] { "keep-alive request 0", "root 0" }, _events);
            Assert.Equal(Ber(CreateRoot(1)), Ber(Assert.Single(_roots)));
        }
    }
}
