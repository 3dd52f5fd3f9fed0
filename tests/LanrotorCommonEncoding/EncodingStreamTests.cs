/*
 * Checks that a DynamicEncodingStream and a DecodingStream with little-endian traits agree: each
 * value written is read back in the same order, at the same width and with the same padding. It
 * also checks that Variants encode at their natural or given width. Finally, it checks that views
 * on a decoding stream start from its window or from its cursor without moving the cursor.
 */
using Lanrotor.Common.Encoding;
using Lanrotor.Common.Encoding.Extensions;
using Lanrotor.Common.Types;
using Xunit;

namespace Tests.LanrotorCommonEncoding
{
    public class EncodingStreamTests
    {
        private static readonly IEncodingTraits Traits = new LittleEndianTraits();

        [Fact]
        public void EncodedValuesDecodeBackInOrder()
        {
            var raw = new byte[] { 9, 8, 7, 6 };
            var encoder = new DynamicEncodingStream(Traits)
                .Encode((byte)0xAB).Encode('Z').Encode((short)-2).Encode((ushort)65000)
                .Encode(-123456).Encode(4000000000u).Encode(long.MinValue).Encode(ulong.MaxValue)
                .Encode(1.5f).Encode(-2.25).Encode(-5L, 3).Pad(2).Encode(raw, 1, 2);

            var bytes = encoder.ToArray();

            // The expected length adds up each width, 49 bytes in all; the char takes one byte.
            Assert.Equal(1 + 1 + 2 + 2 + 4 + 4 + 8 + 8 + 4 + 8 + 3 + 2 + 2, encoder.Length);
            Assert.Equal(encoder.Length, bytes.Length);

            var decoder = new DecodingStream(Traits, bytes, 0, bytes.Length);
            Assert.Equal(0xAB, decoder.Decode(default(byte)));
            Assert.Equal('Z', decoder.Decode(default(char)));
            Assert.Equal(-2, decoder.Decode(default(short)));
            Assert.Equal(65000, decoder.Decode(default(ushort)));
            Assert.Equal(-123456, decoder.Decode(default(int)));
            Assert.Equal(4000000000u, decoder.Decode(default(uint)));
            Assert.Equal(long.MinValue, decoder.Decode(default(long)));
            Assert.Equal(ulong.MaxValue, decoder.Decode(default(ulong)));
            Assert.Equal(1.5f, decoder.Decode(default(float)));
            Assert.Equal(-2.25, decoder.Decode(default(double)));
            // Reading the 3 bytes back as a long gives -5, so the sign is restored from the short
            // form.
            Assert.Equal(-5L, decoder.Decode(0L, 3));
            var target = new byte[2];
            // Pad skips the 2 padding bytes, and Decode returns the count copied.
            Assert.Equal(2, decoder.Pad(2).Decode(target, 0, 2));
            Assert.Equal(new byte[] { 8, 7 }, target);
            // A remaining length of zero shows the reads consumed exactly what was written.
            Assert.Equal(0, decoder.Length);
        }

        [Fact]
        public void VariantsEncodeAtTheirWidth()
        {
            var target = new byte[8];

            Assert.Equal(1, Traits.Encode(new Variant(true), target, 0));
            Assert.Equal(4, Traits.Encode(new Variant(-7), target, 1));
            // 300 is written in 2 bytes at offset 5, so the 7 bytes decoded below hold 1 + 4 + 2
            // bytes.
            Assert.Equal(2, Traits.Encode(new Variant(300), 2, target, 5));

            var decoder = new DecodingStream(Traits, target, 0, 7);
            Assert.Equal(1, decoder.Decode(default(byte)));
            Assert.Equal(-7, decoder.Decode(default(int)));
            Assert.Equal(300L, decoder.Decode(0L, 2));
        }

        // Views count from the start of the stream's window (Absolute) or from its cursor
        // (Relative), also when the window does not start at the beginning of the array.
        [Fact]
        public void ViewsStartWhereTheirOriginSays()
        {
            var source = new byte[] { 0xEE, 0xEE, 1, 2, 3, 4, 5, 6, 0xEE };
            // The window is source bytes 2..7, holding values 1 to 6. Decoding a short moves the
            // cursor past 1 and 2.
            var stream = new DecodingStream(Traits, source, 2, 6);
            stream.Decode(default(short));

            Assert.Equal(6, stream.ViewLength(ViewOrigin.Absolute, 0));
            // Absolute from 0 spans the whole 6-byte window. Relative from 1 skips value 3,
            // leaving 3 of the 4 unread bytes.
            Assert.Equal(3, stream.ViewLength(ViewOrigin.Relative, 1));
            Assert.Equal(1, stream.View(ViewOrigin.Absolute, 0, 2).Decode(default(byte)));
            Assert.Equal(4, stream.View(ViewOrigin.Relative, 1, 2).Decode(default(byte)));
            // The cursor still points at 3, so taking views does not advance it.
            Assert.Equal(3, stream.Decode(default(byte)));
        }
    }
}
