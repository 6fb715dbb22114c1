/*
 * Writes a PNG file of one flat colour. The raw scanlines are built with a zero filter byte each
 * and compressed as a single zlib stream. They are written after the signature, framed by IHDR,
 * IDAT and IEND chunks. WriteChunk frames each chunk with a big-endian length and a Crc32
 * checksum.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace ContentGenerator
{
    /// <summary>
    /// Writes an opaque single-colour PNG (8-bit RGB, one zlib stream, no filters).
    /// </summary>
    internal static class Png
    {
        public static void WriteSolid(string path, int width, int height, byte r, byte g, byte b)
        {
            // Each row is one filter byte, left zero for no filter, then three bytes per pixel; a
            // 16x16 image gives 16 rows of 49 bytes, 784 in all.
            var raw = new byte[height * (1 + width * 3)];
            for (int y = 0; y < height; y++)
            {
                int row = y * (1 + width * 3);
                for (int x = 0; x < width; x++)
                {
                    raw[row + 1 + x * 3] = r;
                    raw[row + 2 + x * 3] = g;
                    raw[row + 3 + x * 3] = b;
                }
            }

            byte[] compressed;
            using (var stream = new MemoryStream())
            {
                // Disposing the zlib stream before ToArray flushes its last block and checksum;
                // leaveOpen keeps the memory stream readable after that.
                using (var zlib = new ZLibStream(stream, CompressionLevel.Optimal, leaveOpen: true))
                    zlib.Write(raw, 0, raw.Length);
                compressed = stream.ToArray();
            }

            // Bytes 10 to 12 stay zero: deflate compression, standard filtering, no interlace.
            var header = new byte[13];
            WriteBigEndian(header, 0, width);
            WriteBigEndian(header, 4, height);
            header[8] = 8;      // bit depth
            header[9] = 2;      // colour type RGB

            Directory.CreateDirectory(Path.GetDirectoryName(path));
            using (var file = File.Create(path))
            {
                file.Write(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G', 0x0D, 0x0A, 0x1A, 0x0A });
                WriteChunk(file, "IHDR", header);
                WriteChunk(file, "IDAT", compressed);
                WriteChunk(file, "IEND", Array.Empty<byte>());
            }
        }

        static void WriteChunk(Stream stream, string type, byte[] data)
        {
            var length = new byte[4];
            WriteBigEndian(length, 0, data.Length);
            stream.Write(length);
            var typeAndData = new byte[4 + data.Length];
            Encoding.ASCII.GetBytes(type, 0, 4, typeAndData, 0);
            Buffer.BlockCopy(data, 0, typeAndData, 4, data.Length);
            stream.Write(typeAndData);
            var crc = new byte[4];
            // The checksum covers type and data but not the length; the cast to int keeps all 32
            // bits for WriteBigEndian.
            WriteBigEndian(crc, 0, (int)Crc32(typeAndData));
            stream.Write(crc);
        }

        static void WriteBigEndian(byte[] buffer, int offset, int value)
        {
            buffer[offset] = (byte)(value >> 24);
            buffer[offset + 1] = (byte)(value >> 16);
            buffer[offset + 2] = (byte)(value >> 8);
            buffer[offset + 3] = (byte)value;
        }

        /// <summary>
        /// The bitwise CRC-32 PNG requires, with the reflected polynomial, starting from all ones
        /// and inverted at the end.
        /// </summary>
        static uint Crc32(byte[] data)
        {
            uint crc = 0xFFFFFFFF;
            foreach (byte b in data)
            {
                crc ^= b;
                for (int k = 0; k < 8; k++)
                    crc = (crc & 1) != 0 ? 0xEDB88320 ^ (crc >> 1) : crc >> 1;
            }
            return ~crc;
        }
    }
}
