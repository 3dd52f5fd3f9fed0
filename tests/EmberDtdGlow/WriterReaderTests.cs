/*
 * Checks that the Glow writer and reader round-trip each sample root whether the bytes arrive
 * whole or in small slices. It also pins the exact bytes of a root GetDirectory command.
 */
using Ember.Dtd.Glow;
using Xunit;

namespace Tests.EmberDtdGlow
{
    public class WriterReaderTests
    {
        /// <summary>
        /// Chunks of 3 and 1 bytes make tags, lengths and values straddle Parse calls.
        /// </summary>
        [Theory]
        [InlineData(int.MaxValue)]
        [InlineData(3)]
        [InlineData(1)]
        public void EveryRootKind_DecodesToTheTreeItWasEncodedFrom(int chunk)
        {
            // Re-encoding the decoded tree gives the same bytes only if every field came back.
            foreach (var root in SampleTrees.AllRoots())
            {
                var bytes = SampleTrees.Encode(root);
                var decoded = SampleTrees.Decode(bytes, chunk);

                Assert.NotNull(decoded);
                // The decoded root must be the same root kind as the source, not only encode to
                // the same bytes.
                Assert.IsType(root.GetType(), decoded);
                Assert.Equal(bytes, SampleTrees.Encode(decoded));
            }
        }

        [Fact]
        public void RootGetDirectory_GoesOnTheWireWithTheDtdTagsAndMaskValue()
        {
            var bytes = SampleTrees.Encode(Root.Create(new Element[] { new Command(CommandType.GetDirectory, DirFieldMask.All) }));

            // Root [APP 0] { RootElementCollection [APP 11] { [0] Command [APP 2] { number [0] 32, dirFieldMask [1] -1 } } }
            Assert.Equal(new byte[]
            {
                0x60, 0x80, 0x6B, 0x80, 0xA0, 0x80, 0x62, 0x80,
                0xA0, 0x03, 0x02, 0x01, 0x20,
                0xA1, 0x03, 0x02, 0x01, 0xFF,
                0, 0, 0, 0, 0, 0, 0, 0,
            }, bytes);
        }
    }
}
