/*
 * Records each BER decoder callback as one line of text in a list that the decoder passes along as
 * its state. Decode feeds a single decoder the input in pieces cut at the given offsets, so a test
 * can check that a split decode logs the same lines as a whole one.
 */
using System;
using System.Collections.Generic;
using Ember.Ber;

namespace Tests.EmberBer
{
    /// <summary>
    /// Logs every decoder callback as one line, so two decodes can be compared as a whole.
    /// </summary>
    internal sealed class Recorder : IDecodedElementProcessor<List<string>>
    {
        /// <summary>
        /// The split offsets must rise and stay within the input. With splits {3, 7} on 10 bytes,
        /// the decoder parses 0..3, 3..7 and 7..10.
        /// </summary>
        public static List<string> Decode(byte[] input, params int[] splits)
        {
            var log = new List<string>();
            var decoder = new Decoder<List<string>>(new Recorder());
            var offset = 0;
            foreach (var end in splits)
            {
                decoder.Parse(input, offset, end - offset, log);
                offset = end;
            }

            // The part after the last split is parsed here, so an empty splits array gives a
            // single whole-input parse.
            decoder.Parse(input, offset, input.Length - offset, log);
            return log;
        }

        public void EnterContainer(Tag tag, UniversalType type, List<string> state) => state.Add($"enter {tag} {type}");
        public void EnterContainer(Tag tag, ApplicationType type, List<string> state) => state.Add($"enter {tag} {type}");
        public void LeaveContainer(List<string> state) => state.Add("leave");
        public void Leaf(Tag tag, IType type, bool value, List<string> state) => Add(state, tag, type, value);
        public void Leaf(Tag tag, IType type, long value, List<string> state) => Add(state, tag, type, value);
        /// <summary>
        /// The bit pattern is logged beside the number, so doubles that print alike but differ in
        /// bits, such as NaNs with other payloads, still give different lines.
        /// </summary>
        public void Leaf(Tag tag, IType type, double value, List<string> state) => Add(state, tag, type, BitConverter.DoubleToInt64Bits(value).ToString("X16") + " " + value);
        public void Leaf(Tag tag, IType type, string value, List<string> state) => Add(state, tag, type, value);
        public void Leaf(Tag tag, IType type, ObjectIdentifier value, List<string> state) => Add(state, tag, type, string.Join(".", value.AsArray));
        public void Leaf(Tag tag, IType type, RelativeObjectIdentifier value, List<string> state) => Add(state, tag, type, string.Join(".", value.AsArray));
        public void Leaf(Tag tag, IType type, Octets value, List<string> state) => Add(state, tag, type, Convert.ToHexString(value.AsArray));

        private static void Add(List<string> state, Tag tag, IType type, object value) => state.Add($"leaf {tag} {type} {value}");
    }
}
