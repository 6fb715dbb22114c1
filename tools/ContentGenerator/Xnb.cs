/*
 * Packs game content into XNB files: Write serialises the header fields and the caller's payload
 * into memory, then writes the file header and either the raw body or an LZ4 block of it.
 * WriteTexture, WriteSilentSound and WriteEffect each supply only their reader's payload. Image
 * keeps pixels premultiplied so WriteTexture can copy them as they are. Lz4 is used only by Write,
 * for bodies over the size limit.
 */
using System;
using System.IO;
using System.Text;

namespace ContentGenerator
{
    /// <summary>
    /// Writes MonoGame 3.8.1 XNB files (little-endian, DesktopGL platform 'd', version 5): a
    /// header, the one type reader, no shared resources, and the object's payload; larger files
    /// are LZ4-compressed (flag 0x40, one raw LZ4 block after the header).
    /// </summary>
    internal static class Xnb
    {
        public const string Texture2DReader = "Microsoft.Xna.Framework.Content.Texture2DReader";
        public const string SoundEffectReader = "Microsoft.Xna.Framework.Content.SoundEffectReader";
        public const string EffectReader = "Microsoft.Xna.Framework.Content.EffectReader";
        public const string BitmapFontReader = "NorreTo.GameEngine.BitmapFontReader";

        /// <summary>
        /// A body of exactly 65536 bytes is still written raw; only larger ones are compressed, and
        /// only when the caller allows it.
        /// </summary>
        const int CompressAbove = 64 * 1024;

        public static void Write(string path, string readerName, Action<BinaryWriter> writePayload, bool compress = true)
        {
            // The body is built first because the header must hold its length before it.
            byte[] body;
            using (var stream = new MemoryStream())
            {
                using (var writer = new BinaryWriter(stream, Encoding.UTF8, leaveOpen: true))
                {
                    // Count of type readers, followed by the reader's name and an int32 reader
                    // version.
                    Write7BitEncodedInt(writer, 1);
                    writer.Write(readerName);
                    writer.Write(0);
                    // No shared resources; the 1 that follows is the 1-based index of the reader
                    // for the main object, where 0 would mean null.
                    Write7BitEncodedInt(writer, 0);
                    Write7BitEncodedInt(writer, 1);
                    writePayload(writer);
                }
                // The inner writer has been disposed and flushed by now; leaveOpen keeps the
                // stream readable here.
                body = stream.ToArray();
            }

            Directory.CreateDirectory(Path.GetDirectoryName(path));
            using (var file = new BinaryWriter(File.Create(path)))
            {
                file.Write(new[] { (byte)'X', (byte)'N', (byte)'B', (byte)'d', (byte)5 });
                if (compress && body.Length > CompressAbove)
                {
                    byte[] compressed = Lz4.EncodeBlock(body);
                    file.Write((byte)0x40);
                    // 14 = 5 magic/platform/version bytes, the flag, this 4-byte file size and the
                    // 4-byte decompressed size.
                    file.Write(14 + compressed.Length);
                    file.Write(body.Length);
                    file.Write(compressed);
                }
                else
                {
                    file.Write((byte)0);
                    // 10 = the 5 leading bytes, the flag and this 4-byte size.
                    file.Write(10 + body.Length);
                    file.Write(body);
                }
            }
        }

        /// <summary>
        /// Writes 7 bits per byte, lowest first, with the high bit set on every byte but the last:
        /// 300 becomes 0xAC 0x02. A negative value, taken as uint, takes five bytes.
        /// </summary>
        static void Write7BitEncodedInt(BinaryWriter writer, int value)
        {
            uint v = (uint)value;
            while (v >= 0x80)
            {
                writer.Write((byte)(v | 0x80));
                v >>= 7;
            }
            writer.Write((byte)v);
        }

        /// <summary>
        /// A Color (premultiplied RGBA8) texture with one mip level.
        /// </summary>
        public static void WriteTexture(string path, Image image)
        {
            Write(path, Texture2DReader, w =>
            {
                w.Write(0);                 // SurfaceFormat.Color
                w.Write(image.Width);
                w.Write(image.Height);
                // Mip level count; the next two fields are that level's byte count and bytes.
                w.Write(1);
                w.Write(image.Pixels.Length);
                w.Write(image.Pixels);
            });
        }

        /// <summary>
        /// Silent 16-bit mono PCM; the loop covers the whole clip.
        /// </summary>
        public static void WriteSilentSound(string path, int sampleRate, int sampleCount)
        {
            Write(path, SoundEffectReader, w =>
            {
                // 18 is the size of the format block that follows: tag, channels, rate, byte rate,
                // block align, bits, extra size.
                w.Write(18);                // WAVEFORMATEX
                w.Write((short)1);          // PCM
                w.Write((short)1);          // mono
                w.Write(sampleRate);
                // One 2-byte sample per frame, so byte rate is twice the sample rate and block
                // align is 2.
                w.Write(sampleRate * 2);
                w.Write((short)2);
                w.Write((short)16);
                w.Write((short)0);
                w.Write(sampleCount * 2);
                w.Write(new byte[sampleCount * 2]);
                w.Write(0);                 // loop start
                w.Write(sampleCount);       // loop length
                // Duration in milliseconds, computed in long so sampleCount * 1000 cannot
                // overflow; 22050 samples at 44100 Hz give 500.
                w.Write((int)((long)sampleCount * 1000 / sampleRate));
            });
        }

        public static void WriteEffect(string path, byte[] mgfx)
        {
            Write(path, EffectReader, w =>
            {
                w.Write(mgfx.Length);
                w.Write(mgfx);
            }, compress: false);
        }
    }

    /// <summary>
    /// Premultiplied RGBA8 pixels.
    /// </summary>
    internal sealed class Image
    {
        public readonly int Width;
        public readonly int Height;
        public readonly byte[] Pixels;

        public Image(int width, int height)
        {
            Width = width;
            Height = height;
            // Four bytes per pixel, in row-major order.
            Pixels = new byte[width * height * 4];
        }

        /// <summary>
        /// Colour components are straight (not premultiplied); alpha 0-255.
        /// </summary>
        public void Fill(int x, int y, int width, int height, byte r, byte g, byte b, byte a)
        {
            // Premultiplies with truncation: r 200 at alpha 128 gives 25600 / 255 = 100.
            byte pr = (byte)(r * a / 255), pg = (byte)(g * a / 255), pb = (byte)(b * a / 255);
            // The rectangle is clipped to the image; a zero or negative width or height fills
            // nothing.
            for (int row = Math.Max(0, y); row < Math.Min(Height, y + height); row++)
            {
                for (int column = Math.Max(0, x); column < Math.Min(Width, x + width); column++)
                {
                    int i = (row * Width + column) * 4;
                    Pixels[i] = pr;
                    Pixels[i + 1] = pg;
                    Pixels[i + 2] = pb;
                    Pixels[i + 3] = a;
                }
            }
        }

        public static Image Solid(int width, int height, byte r, byte g, byte b, byte a)
        {
            var image = new Image(width, height);
            image.Fill(0, 0, width, height, r, g, b, a);
            return image;
        }
    }

    /// <summary>
    /// A plain greedy LZ4 block encoder (4-byte hash of the last position); placeholder images
    /// are mostly one colour, which this packs to a few bytes per 255.
    /// </summary>
    internal static class Lz4
    {
        const int MinMatch = 4;
        const int LastLiterals = 5;
        const int MatchSearchLimit = 12;

        public static byte[] EncodeBlock(byte[] source)
        {
            var output = new MemoryStream(source.Length / 64 + 64);
            // Maps a 16-bit hash of four bytes to the last position that had it; -1 marks an empty
            // slot.
            var table = new int[1 << 16];
            for (int i = 0; i < table.Length; i++)
                table[i] = -1;

            int anchor = 0;
            int position = 0;
            // Matches start no later than 12 bytes before the end, so an input shorter than 13
            // bytes becomes one literal run.
            int matchLimit = source.Length - MatchSearchLimit;

            while (position < matchLimit)
            {
                // Multiplicative hash of the four bytes at position, keeping the top 16 bits of
                // the 32-bit product.
                int hash = (int)((BitConverter.ToUInt32(source, position) * 2654435761u) >> 16);
                int candidate = table[hash];
                table[hash] = position;

                // The offset must fit in two bytes, and the bytes are compared because different
                // inputs can share a hash.
                if (candidate >= 0 && position - candidate <= 0xFFFF &&
                    BitConverter.ToUInt32(source, candidate) == BitConverter.ToUInt32(source, position))
                {
                    int length = MinMatch;
                    int end = source.Length - LastLiterals;
                    // The match may overlap the bytes it copies, so a run of one colour can become
                    // a single long match, and it stops 5 bytes before the end so the block ends
                    // in literals.
                    while (position + length < end && source[candidate + length] == source[position + length])
                        length++;

                    WriteSequence(output, source, anchor, position - anchor, position - candidate, length);
                    position += length;
                    anchor = position;
                }
                else
                {
                    position++;
                }
            }

            // Closing literal-only sequence, which carries every byte after the last match.
            WriteSequence(output, source, anchor, source.Length - anchor, 0, 0);
            return output.ToArray();
        }

        static void WriteSequence(MemoryStream output, byte[] source, int literalStart, int literalLength, int offset, int matchLength)
        {
            // Token: literal count in the high nibble, match length minus 4 in the low one, each
            // capped at 15 and continued by WriteLength.
            int matchCode = matchLength == 0 ? 0 : matchLength - MinMatch;
            output.WriteByte((byte)((Math.Min(literalLength, 15) << 4) | Math.Min(matchCode, 15)));
            WriteLength(output, literalLength);
            output.Write(source, literalStart, literalLength);
            if (matchLength == 0)
                return;
            // Offset, low byte first.
            output.WriteByte((byte)offset);
            output.WriteByte((byte)(offset >> 8));
            WriteLength(output, matchCode);
        }

        static void WriteLength(MemoryStream output, int length)
        {
            // A length of 15 or more writes 255 bytes and then the remainder: 300 becomes 255, 30,
            // and exactly 15 writes a single 0.
            if (length < 15)
                return;
            length -= 15;
            while (length >= 255)
            {
                output.WriteByte(255);
                length -= 255;
            }
            output.WriteByte((byte)length);
        }
    }
}
