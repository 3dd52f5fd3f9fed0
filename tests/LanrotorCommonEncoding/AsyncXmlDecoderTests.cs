/*
 * Checks that the XML decoder rebuilds whole documents from bytes fed in pieces, drops the text
 * between documents and reports each document with the state passed alongside the chunk that
 * completed it.
 */
using System.Collections.Generic;
using System.Text;
using Lanrotor.Common.Encoding;
using Xunit;

namespace Tests.LanrotorCommonEncoding
{
    public class AsyncXmlDecoderTests
    {
        [Fact]
        public void DocumentFedInPiecesIsReportedWhole()
        {
            // The quoted '>' in the attribute and the bare quote in the text content mean the
            // decoder must track quoting to find the document's end.
            const string document = "<?xml version=\"1.0\"?><a x=\"1>\"><b/>5\" wide</a>";
            const string next = "<c/>";
            var bytes = Encoding.UTF8.GetBytes("noise " + document + " \r\n" + next);
            var decoder = new AsyncXmlDecoder<int>(Encoding.UTF8);
            var decoded = new List<(string, int)>();
            decoder.DocumentDecoded += (sender, e) => decoded.Add((e.GetXmlString(), e.State));

            for (var offset = 0; offset < bytes.Length; offset += 5)
            {
                // Feeds 5-byte chunks and passes each chunk's offset as its state, so a reported
                // state shows which chunk finished the document.
                decoder.Parse(bytes, offset, System.Math.Min(5, bytes.Length - offset), offset);
            }

            Assert.Equal(2, decoded.Count);
            Assert.Equal(document, decoded[0].Item1);
            Assert.Equal(next, decoded[1].Item1);
            // This is the start of the final chunk: with 63 bytes, 62 - 62 % 5 = 60, the chunk
            // that brings in the closing "/>" of "<c/>".
            Assert.Equal(bytes.Length - 1 - (bytes.Length - 1) % 5, decoded[1].Item2);
        }

        [Fact]
        public void CommentsAndStrayClosingTagsDoNotStallTheDecoder()
        {
            var bytes = Encoding.UTF8.GetBytes("</x><a><!-- note --></a><!DOCTYPE b><b/>");
            var decoder = new AsyncXmlDecoder<int>(Encoding.UTF8);
            var decoded = new List<string>();
            decoder.DocumentDecoded += (sender, e) => decoded.Add(e.GetXmlString());
            decoder.Parse(bytes, 0, bytes.Length, 0);
            // The stray "</x>" at the start yields no document, the comment stays inside "<a>",
            // and the DOCTYPE is reported together with the element that follows it.
            Assert.Equal(new[] { "<a><!-- note --></a>", "<!DOCTYPE b><b/>" }, decoded);
        }
    }
}
