/*
 * Pins the packed-integer encoding from three sides: the exact bytes for a few values, a round
 * trip of many values written back to back into one stream, and refusal of input that ends too
 * soon.
 */
using System;
using System.IO;
using NorreTo.Library;
using Xunit;

namespace MatchSolitaire.Tests
{
    /// <summary>
    /// The packed integers that every saved file and every message to the game server is made of.
    /// </summary>
    public class LibraryTests
    {
        /// <summary>
        /// Exact bytes for a few values, zero, positive and negative, of one and two bytes.
        /// </summary>
        [Theory]
        [InlineData(0, new byte[] { 0x00 })]
        [InlineData(63, new byte[] { 0x3f })]
        [InlineData(-1, new byte[] { 0x40 })]
        [InlineData(100, new byte[] { 0x80, 0x64 })]
        [InlineData(-65, new byte[] { 0xc0, 0x40 })]
        public void PackedIntHasTheDocumentedLayout(int value, byte[] expected)
        {
            var stream = new MemoryStream();
            PackedIntEncoding.WritePackedInt(stream, value);
            Assert.Equal(expected, stream.ToArray());
        }

        [Fact]
        public void PackedIntsReadBackAcrossEveryLength()
        {
            // Values come in pairs one apart across each jump, such as 63 and 64 or 0x1fff and
            // 0x2000, together with both int extremes and several negatives.
            int[] values = { 0, 1, 63, 64, 0x1fff, 0x2000, 0xfffff, 0x100000, 0x7ffffff, 0x8000000, int.MaxValue, -1, -64, -65, -0x2001, int.MinValue };
            var stream = new MemoryStream();
            foreach (int value in values)
                PackedIntEncoding.WritePackedInt(stream, value);

            stream.Position = 0;
            foreach (int value in values)
                Assert.Equal(value, PackedIntEncoding.ReadPackedInt(stream));
            // The stream must end exactly where the last read stopped, so each read took as many
            // bytes as its write produced.
            Assert.Equal(stream.Length, stream.Position);
        }

        [Fact]
        public void PackedIntCutShortIsRefused()
        {
            // A one-byte stream that is cut short and an empty stream both throw
            // InvalidOperationException instead of returning a value.
            Assert.Throws<InvalidOperationException>(() => PackedIntEncoding.ReadPackedInt(new MemoryStream(new byte[] { 0x81 })));
            Assert.Throws<InvalidOperationException>(() => PackedIntEncoding.ReadPackedInt(new MemoryStream()));
        }
    }
}
