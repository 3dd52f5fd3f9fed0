/*
 * Checks the BER codec by encoding values with MemoryEncoder, decoding the octets through Recorder
 * into one text line per enter, leaf or leave event, and comparing those lines with expected text.
 * The round-trip test builds a definite-length container by hand through Encoding and
 * IStreamWriter.Append and nests it among containers the encoder closes itself. It then decodes
 * the same input whole, cut at every offset and in single-octet chunks, so the decoder must carry
 * its state across chunk boundaries. The other tests fix the exact octets for INTEGER and REAL,
 * accept forms another encoder may choose, check implicit tagging, and expect DecodingException on
 * broken input.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ember.Ber;
using Xunit;

namespace Tests.EmberBer
{
    public class CodecTests
    {
        /// <summary>
        /// Shorthand for a context-specific tag; numbers from 31 up, such as 31, 200 and 0x4000,
        /// take the multi-octet high tag form, so the tests cover it.
        /// </summary>
        private static Tag C(int number) => new Tag(Class.ContextSpecific, number);

        /// <summary>
        /// Returns the octets the encoder has written so far, as an array.
        /// </summary>
        private static byte[] Bytes(MemoryEncoder encoder) => encoder.Memory.ToArray();

        [Fact]
        public void NestedContainers_RoundTrip_WhateverTheSplit()
        {
            // A definite-length container (headers written through Encoding) holding leaves,
            // inside an indefinite one written by the Encoder, with high tag numbers and a
            // long-form length.
            var inner = new MemoryEncoder();
            inner.Write(C(0), -1L);
            inner.Write(C(1), -0x123456789AL);
            inner.Write(C(31), 0.0);
            inner.Write(C(200), -2.75);
            inner.Write(C(3), 0.1);
            inner.Write(C(4), new string('x', 150) + "äß€");
            var definite = new MemoryEncoder();
            IStreamWriter writer = definite;
            var body = Bytes(inner);
            Ember.Ber.Encoding.Encode(writer, new Tag(Class.Application, 1000).ToContainer());
            // A definite length comes before its contents, so it has to be worked out in advance
            // from the size of the inner Sequence header and the size of the body.
            Ember.Ber.Encoding.Encode(writer, new Length(3 + 2 + body.Length));
            Ember.Ber.Encoding.Encode(writer, UniversalType.Sequence.Tag.ToContainer());
            Ember.Ber.Encoding.Encode(writer, new Length(body.Length));
            // The body goes in after both headers, so each definite length counts the octets that
            // follow it.
            writer.Append(body, 0, body.Length);

            var output = new MemoryEncoder();
            output.WriteEnterContainer(C(0x4000), UniversalType.Set);
            output.Write(C(5), true);
            output.Write(C(6), false);
            output.WriteEnterContainer(C(7), new ApplicationType(40));
            output.Write(C(8), new Octets(new byte[] { 0x00, 0xFF, 0x80 }));
            output.Write(C(10), new RelativeObjectIdentifier(1, 0, 300, 70000, int.MaxValue));
            output.WriteLeaveContainer();
            IStreamWriter outputWriter = output;
            // Puts the hand-built container in as raw octets after C(7) is left and before the
            // outer set is left, so it decodes as the set's next child.
            outputWriter.Append(Bytes(definite).ToArray(), 0, definite.Count);
            output.WriteLeaveContainer();
            var input = Bytes(output);

            // In an enter line, the outer tag is followed by the inner type (U-17 is SET, A-40 an
            // application type). A leaf line also carries the decoded value. REAL lines put the
            // raw IEEE bits in hex before the value, so a wrong sign of zero or a lost bit shows
            // up.
            var expected = new List<string>
            {
                $"enter {C(0x4000)} U-17",
                $"leaf {C(5)} U-1 True",
                $"leaf {C(6)} U-1 False",
                $"enter {C(7)} A-40",
                $"leaf {C(8)} U-4 00FF80",
                $"leaf {C(10)} U-13 1.0.300.70000.{int.MaxValue}",
                "leave",
                $"enter {new Tag(Class.Application, 1000)} U-16",
                $"leaf {C(0)} U-2 -1",
                $"leaf {C(1)} U-2 {-0x123456789AL}",
                $"leaf {C(31)} U-9 0000000000000000 0",
                $"leaf {C(200)} U-9 {BitConverter.DoubleToInt64Bits(-2.75):X16} -2.75",
                $"leaf {C(3)} U-9 {BitConverter.DoubleToInt64Bits(0.1):X16} 0.1",
                $"leaf {C(4)} U-12 {new string('x', 150)}äß€",
                "leave",
                "leave",
            };
            Assert.Equal(expected, Recorder.Decode(input));
            // Every offset from 1 to Length-1 is a boundary, so the input arrives one octet at a
            // time and tags, lengths and contents are all cut at every point.
            Assert.Equal(expected, Recorder.Decode(input, Enumerable.Range(1, input.Length - 1).ToArray()));
            for (var split = 1; split < input.Length; ++split)
            {
                // Two chunks per run, once for each possible cut, so no cut position goes
                // untested.
                Assert.Equal(expected, Recorder.Decode(input, split));
            }
        }

        // Contents and headers as X.690 writes them.
        [Theory]
        [InlineData(127L, "A0030201 7F")]
        [InlineData(128L, "A0040202 0080")]
        [InlineData(-128L, "A0030201 80")]
        [InlineData(-129L, "A0040202 FF7F")]
        [InlineData(long.MinValue, "A00A0208 8000000000000000")]
        [InlineData(long.MaxValue, "A00A0208 7FFFFFFFFFFFFFFF")]
        public void Integer_WireFormat(long value, string hex)
        {
            // An INTEGER takes the fewest two's-complement octets. 127 fits in 7F, but 128 needs
            // 0080 because 80 on its own reads as -128, and -129 needs FF7F. The two extremes of
            // long use all eight octets.
            var encoder = new MemoryEncoder();
            encoder.Write(C(0), value);
            Assert.Equal(hex.Replace(" ", ""), Convert.ToHexString(Bytes(encoder)));
            // The same octets must decode to exactly one leaf whose value prints as the input.
            Assert.Equal($"leaf {C(0)} U-2 {value}", Assert.Single(Recorder.Decode(Bytes(encoder))));
        }

        /// <summary>
        /// REAL contents follow X.690 in base 2. Zero has empty contents; the infinities, NaN and
        /// minus zero use one special octet. Other values have a first octet holding the sign and
        /// the exponent length, then the exponent, then the mantissa. For example 0.5 = 1 × 2^-1 is
        /// written 80 FF 01, and double.Epsilon = 1 × 2^-1074 is written 81 FBCE 01. A null hex
        /// skips the octet check for the largest double and a subnormal, which are only
        /// round-tripped.
        /// </summary>
        [Theory]
        [InlineData(0.0, "A0020900")]
        [InlineData(0.5, "A005 0903 80FF01")]
        [InlineData(-1.0, "A005 0903 C00001")]
        [InlineData(double.PositiveInfinity, "A003 0901 40")]
        [InlineData(double.NegativeInfinity, "A003 0901 41")]
        [InlineData(double.NaN, "A003 0901 42")]
        [InlineData(-0.0, "A003 0901 43")]
        [InlineData(double.Epsilon, "A006 0904 81FBCE01")]
        [InlineData(double.MaxValue, null)]
        [InlineData(-1e-310, null)]
        public void Real_WireFormat_AndRoundTrip(double value, string hex)
        {
            var encoder = new MemoryEncoder();
            encoder.Write(C(0), value);
            if (hex != null)
                Assert.Equal(hex.Replace(" ", ""), Convert.ToHexString(Bytes(encoder)));
            var bits = BitConverter.DoubleToInt64Bits(value);
            // The check compares raw bits rather than doubles, so NaN and -0.0 must come back bit
            // for bit. StartsWith is used because the line goes on with the value's text.
            Assert.StartsWith($"leaf {C(0)} U-9 {bits:X16}", Assert.Single(Recorder.Decode(Bytes(encoder))));
        }

        /// <summary>
        /// Worked cases: BF 81 48 is tag 200 in base-128 octets (1 × 128 + 72). 81 04 is the long
        /// form of length 4. In 2A 86 48, 2A = 1 × 40 + 2 gives the arcs 1 and 2, and 86 48 = 6 ×
        /// 128 + 72 gives 840.
        /// </summary>
        [Theory]
        [InlineData("BF1F 03 0101FF", "leaf Tag (C-31) U-1 True")]
        [InlineData("BF8148 03 0101FF", "leaf Tag (C-200) U-1 True")]
        [InlineData("A0 05 0603 2A8648", "leaf Tag (C-0) U-6 1.2.840")]
        [InlineData("A0 81 04 0202 0100", "leaf Tag (C-0) U-2 256")]
        [InlineData("A0 05 0903 A40103", "leaf Tag (C-0) U-9 4058000000000000 96")]
        public void Decode_ForeignForms(string hex, string expected)
        {
            // Forms other encoders may write: long-form lengths, high tag numbers, OID first
            // arcs, a REAL in base 16 with scale factor 1 (3 * 2 * 16^1).
            Assert.Equal(expected, Assert.Single(Recorder.Decode(Convert.FromHexString(hex.Replace(" ", "")))));
        }

        [Fact]
        public void ImplicitTagging_IndefiniteContainerEndsOnOneEndOfContents()
        {
            // One header per container in implicit mode, so two zero octets close it.
            var input = Convert.FromHexString("3080 3080 020105 0000 0000 020107".Replace(" ", ""));
            // The log shows each 3080 as an enter whose tag and type are both U-16. The INTEGER 7
            // after the two 0000 pairs shows that parsing goes on at the top level once both
            // containers are closed.
            var log = new List<string>();
            // Parse takes the buffer, a start, a count and a caller state, which here is the list
            // the Recorder appends to.
            new Decoder<List<string>>(new Recorder(), Tagging.Implicit).Parse(input, 0, input.Length, log);
            Assert.Equal(new[] { "enter Tag (U-16) U-16", "enter Tag (U-16) U-16", "leaf Tag (U-2) U-2 5", "leave", "leave", "leaf Tag (U-2) U-2 7" }, log);
        }

        [Theory]
        [InlineData("A1 80 31 03 A0 04 0202 0001 00000000")]     // definite container shorter than its content
        [InlineData("0000")]                                     // end-of-contents where no container is open
        [InlineData("BF FFFFFFFFFF7F 03 0101FF")]                // tag number too large
        [InlineData("A0 85 0000000001 0101FF")]                  // too many length octets
        [InlineData("A0 03 0100")]                               // boolean without content
        [InlineData("A0 03 0901 83")]                            // real ending before its exponent-length octet
        public void MalformedInput_RaisesDecodingException(string hex)
        {
            // Assert.Throws wants exactly DecodingException, so a different exception type, or a
            // partial result with no exception, fails the case.
            Assert.Throws<DecodingException>(() => Recorder.Decode(Convert.FromHexString(hex.Replace(" ", ""))));
        }
    }
}
