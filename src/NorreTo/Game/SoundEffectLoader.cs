/*
 * Reads the sound-effect object of an XNB file by hand and converts its wave data to 16-bit
 * little-endian PCM. LoadFromXnb checks the XNB header and, if the body is LZ4-compressed, decodes
 * it into memory with DecodeLz4Block. It then hands the body to ReadSoundEffect, which skips the
 * type-reader table and returns the wave format, the raw data and the loop length.
 * ConvertWaveToPcm16 is a separate step the caller runs on that format and data. It picks a
 * converter by format tag; each converter writes its samples through Clamp16 and WriteSample.
 */
using System;
using System.IO;
using Microsoft.Xna.Framework;

namespace NorreTo.Game
{
    /// <summary>
    /// Reads the wave data of a SoundEffect .xnb without the content manager, for sounds that are
    /// streamed by hand, and turns any wave format the XNB may hold into 16-bit PCM.
    /// </summary>
    internal static class SoundEffectLoader
    {
        /// <summary>
        /// Bits of the XNB flags byte. LZX bodies are refused, while LZ4 bodies are decoded into a
        /// MemoryStream before parsing.
        /// </summary>
        const byte CompressedLzx = 0x80;
        const byte CompressedLz4 = 0x40;

        /// <summary>
        /// Opens the file as the content manager does (relative to the application folder) and
        /// returns the wave format, the raw data and the loop length in samples that the XNB stores.
        /// </summary>
        internal static void LoadFromXnb(string path, out WaveAudioFormat format, out byte[] data, out int loopLength)
        {
            if (path == null)
                throw new ArgumentNullException(nameof(path));

            using (var stream = TitleContainer.OpenStream(path))
            using (var reader = new BinaryReader(stream))
            {
                // The magic letters are read one at a time, and the check stops at the first byte
                // that does not match.
                if (reader.ReadByte() != 'X' || reader.ReadByte() != 'N' || reader.ReadByte() != 'B')
                    throw new InvalidDataException(string.Format("'{0}' is not an XNB file.", path));

                reader.ReadByte(); // target platform
                int version = reader.ReadByte();
                // Only XNB versions 4 and 5 are accepted; any other value throws before the flags
                // or size are read.
                if (version != 5 && version != 4)
                    throw new InvalidDataException(string.Format("'{0}' has the unknown XNB version {1}.", path, version));

                byte flags = reader.ReadByte();
                // The size of the whole file, header included; the LZ4 branch needs it to know how
                // many compressed bytes follow.
                int fileSize = reader.ReadInt32();

                BinaryReader content = reader;
                if ((flags & CompressedLzx) != 0)
                {
                    throw new NotSupportedException(string.Format("'{0}' is LZX-compressed; only uncompressed and LZ4-compressed sounds can be streamed.", path));
                }
                if ((flags & CompressedLz4) != 0)
                {
                    int decompressedSize = reader.ReadInt32();
                    // The 14 header bytes already read are subtracted: 3 magic, 1 platform, 1
                    // version, 1 flags, 4 file size and 4 decompressed size. A 1014-byte file
                    // therefore has 1000 compressed bytes.
                    byte[] compressed = reader.ReadBytes(fileSize - 14);
                    content = new BinaryReader(new MemoryStream(DecodeLz4Block(compressed, decompressedSize)));
                }

                // For an uncompressed file, content is the outer reader, and using a null resource
                // disposes nothing. Only the MemoryStream reader made for LZ4 is disposed here,
                // and the outer using closes the file.
                using (content == reader ? null : content)
                {
                    ReadSoundEffect(content, path, out format, out data, out loopLength);
                }
            }
        }

        /// <summary>
        /// The reader must sit just past the XNB header. Fields are read strictly in file order:
        /// type readers, shared resource count, object type index, then the sound effect's format,
        /// data and loop fields.
        /// </summary>
        static void ReadSoundEffect(BinaryReader reader, string path, out WaveAudioFormat format, out byte[] data, out int loopLength)
        {
            // Type readers: names and versions; the sound effect is the only object.
            int readerCount = Read7BitEncodedInt(reader);
            for (int i = 0; i < readerCount; i++)
            {
                reader.ReadString();
                reader.ReadInt32();
            }
            Read7BitEncodedInt(reader); // shared resources
            // The primary object is preceded by its type-reader index, and an index of 0 marks a
            // null object.
            if (Read7BitEncodedInt(reader) == 0)
                throw new InvalidDataException(string.Format("'{0}' holds no sound.", path));

            // WAVEFORMATEX
            int formatSize = reader.ReadInt32();
            // Any bytes past the first 16, such as a format extension, are consumed here but not
            // parsed. ReadBytes returns fewer bytes only when the stream ends, and that case fails
            // the length check.
            byte[] formatBytes = reader.ReadBytes(formatSize);
            if (formatBytes.Length < 16)
                throw new InvalidDataException(string.Format("'{0}' has a wave format of {1} bytes.", path, formatBytes.Length));

            format = new WaveAudioFormat
            {
                FormatTag = (WaveFormatTag)BitConverter.ToUInt16(formatBytes, 0),
                Channels = BitConverter.ToInt16(formatBytes, 2),
                SampleRate = BitConverter.ToInt32(formatBytes, 4),
                AverageBytesPerSecond = BitConverter.ToInt32(formatBytes, 8),
                BlockAlignment = BitConverter.ToInt16(formatBytes, 12),
                BitsPerSample = BitConverter.ToInt16(formatBytes, 14),
            };

            int dataSize = reader.ReadInt32();
            data = reader.ReadBytes(dataSize);
            // ReadBytes stops silently at the end of the stream, so a truncated file is detected
            // by comparing lengths.
            if (data.Length != dataSize)
                throw new EndOfStreamException(string.Format("'{0}' ends inside its wave data.", path));

            // Loop start and duration are read only to move past them; of the loop fields, only
            // the length is returned.
            reader.ReadInt32(); // loop start
            loopLength = reader.ReadInt32();
            reader.ReadInt32(); // duration in milliseconds
        }

        /// <summary>
        /// Seven bits per byte, least significant group first, with the high bit meaning another
        /// byte follows. Bytes 0x96 0x01 give 0x16 | (1 &lt;&lt; 7) = 150.
        /// </summary>
        static int Read7BitEncodedInt(BinaryReader reader)
        {
            int result = 0;
            int shift = 0;
            byte b;
            do
            {
                b = reader.ReadByte();
                result |= (b & 0x7F) << shift;
                shift += 7;
            }
            while ((b & 0x80) != 0);
            return result;
        }

        /// <summary>
        /// One raw LZ4 block, as the content pipeline writes after the XNB header.
        /// </summary>
        static byte[] DecodeLz4Block(byte[] source, int decompressedSize)
        {
            // The output is sized from the header's stated length, and the final check requires
            // decoding to fill it exactly.
            var output = new byte[decompressedSize];
            int sourceIndex = 0;
            int outputIndex = 0;

            while (sourceIndex < source.Length)
            {
                int token = source[sourceIndex++];

                // The token's high nibble is the literal count. A value of 15 means extra bytes
                // are added until one is below 255, so 0xF0 followed by 255 and 10 gives 15 + 255
                // + 10 = 280 literals.
                int literalLength = token >> 4;
                if (literalLength == 15)
                {
                    int b;
                    do
                    {
                        b = source[sourceIndex++];
                        literalLength += b;
                    }
                    while (b == 255);
                }
                Buffer.BlockCopy(source, sourceIndex, output, outputIndex, literalLength);
                sourceIndex += literalLength;
                outputIndex += literalLength;

                // The last sequence has literals only.
                if (sourceIndex >= source.Length || outputIndex >= decompressedSize)
                    break;

                // The match offset is a 16-bit little-endian distance back from the current output
                // position.
                int offset = source[sourceIndex] | (source[sourceIndex + 1] << 8);
                sourceIndex += 2;

                int matchLength = token & 0x0F;
                if (matchLength == 15)
                {
                    int b;
                    do
                    {
                        b = source[sourceIndex++];
                        matchLength += b;
                    }
                    while (b == 255);
                }
                // The low nibble stores the match length minus 4, and 15 extends it in the same
                // way as literals. A low nibble of 2 copies 6 bytes.
                matchLength += 4;

                // Byte by byte, since a match may overlap the bytes it is copying.
                int matchIndex = outputIndex - offset;
                // With offset 1 and length 10, this loop repeats the last output byte ten times.
                for (int i = 0; i < matchLength; i++)
                    output[outputIndex++] = output[matchIndex++];
            }

            // Catches a block that ends early or a header size that disagrees with the data.
            if (outputIndex != decompressedSize)
                throw new InvalidDataException("The LZ4 block does not decode to its stated size.");
            return output;
        }

        /// <summary>
        /// Returns 16-bit PCM of the same rate and channels: 8, 16, 24 and 32-bit PCM, 32 and 64-bit
        /// IEEE float, Microsoft ADPCM and IMA ADPCM are converted.
        /// </summary>
        internal static void ConvertWaveToPcm16(WaveAudioFormat format, byte[] data, out WaveAudioFormat convertedFormat, out byte[] convertedData)
        {
            if (data == null)
                throw new ArgumentNullException(nameof(data));

            // Each converter returns samples for the same channel count and rate; only the sample
            // encoding changes.
            switch (format.FormatTag)
            {
                case WaveFormatTag.Pcm:
                    convertedData = ConvertPcm(format, data);
                    break;
                case WaveFormatTag.Ieee:
                    convertedData = ConvertIeeeFloat(format, data);
                    break;
                case WaveFormatTag.MsAdpcm:
                    convertedData = ConvertMsAdpcm(format, data);
                    break;
                case WaveFormatTag.Ima4:
                    convertedData = ConvertImaAdpcm(format, data);
                    break;
                default:
                    throw new NotSupportedException(string.Format("Wave format {0} cannot be converted to PCM.", (int)format.FormatTag));
            }

            // The resulting format is always 16-bit PCM. For example, stereo at 44100 Hz gives a
            // block alignment of 4 and 176400 bytes per second.
            convertedFormat = new WaveAudioFormat
            {
                FormatTag = WaveFormatTag.Pcm,
                Channels = format.Channels,
                SampleRate = format.SampleRate,
                BitsPerSample = 16,
                BlockAlignment = (short)(2 * format.Channels),
                AverageBytesPerSecond = 2 * format.Channels * format.SampleRate,
            };
        }

        static byte[] ConvertPcm(WaveAudioFormat format, byte[] data)
        {
            switch (format.BitsPerSample)
            {
                case 16:
                    // 16-bit data is returned as the same array, not a new one.
                    return data;
                case 8:
                {
                    // 8-bit PCM is unsigned, centred on 128.
                    var result = new byte[data.Length * 2];
                    for (int i = 0; i < data.Length; i++)
                        WriteSample(result, i, (short)((data[i] - 128) << 8));
                    return result;
                }
                case 24:
                case 32:
                {
                    // The two most significant bytes of each little-endian sample are kept.
                    int bytesPerSample = format.BitsPerSample / 8;
                    // A trailing partial sample is dropped by the integer division. For 24-bit
                    // data, bytes lo, mid, hi become mid, hi, so the lowest byte is discarded.
                    int count = data.Length / bytesPerSample;
                    var result = new byte[count * 2];
                    for (int i = 0; i < count; i++)
                    {
                        result[i * 2] = data[i * bytesPerSample + bytesPerSample - 2];
                        result[i * 2 + 1] = data[i * bytesPerSample + bytesPerSample - 1];
                    }
                    return result;
                }
                default:
                    throw new NotSupportedException(string.Format("{0}-bit PCM cannot be converted.", format.BitsPerSample));
            }
        }

        static byte[] ConvertIeeeFloat(WaveAudioFormat format, byte[] data)
        {
            // Any bit depth other than 64 is read as 32-bit float.
            int bytesPerSample = format.BitsPerSample == 64 ? 8 : 4;
            int count = data.Length / bytesPerSample;
            var result = new byte[count * 2];
            for (int i = 0; i < count; i++)
            {
                double value = bytesPerSample == 8 ? BitConverter.ToDouble(data, i * 8) : BitConverter.ToSingle(data, i * 4);
                // Full scale ±1.0 maps to ±32767, and values outside that range saturate in
                // Clamp16. 0.5 gives 16383.5, which truncates to 16383.
                WriteSample(result, i, Clamp16(value * short.MaxValue));
            }
            return result;
        }

        /// <summary>
        /// The adaptation table is indexed by the unsigned nibble; the two coefficient tables are
        /// indexed by the block's predictor byte.
        /// </summary>
        static readonly int[] MsAdpcmAdaptation = { 230, 230, 230, 230, 307, 409, 512, 614, 768, 614, 512, 409, 307, 230, 230, 230 };
        static readonly int[] MsAdpcmCoefficient1 = { 256, 512, 0, 192, 240, 460, 392 };
        static readonly int[] MsAdpcmCoefficient2 = { 0, -256, 0, 64, 0, -208, -232 };

        static byte[] ConvertMsAdpcm(WaveAudioFormat format, byte[] data)
        {
            int channels = format.Channels;
            int blockAlign = format.BlockAlignment;
            int headerSize = 7 * channels;
            if (channels < 1 || channels > 2 || blockAlign <= headerSize)
                throw new InvalidDataException("The ADPCM format is not valid.");

            // Each data byte holds two samples, and the header adds two more per channel. Mono
            // with a 256-byte block gives (256 - 7) * 2 + 2 = 500 samples; stereo with 512 bytes
            // also gives 500 per channel.
            int samplesPerBlock = (blockAlign - headerSize) * 2 / channels + 2;
            // Only whole blocks are decoded; trailing bytes shorter than a block are dropped.
            int blockCount = data.Length / blockAlign;
            var result = new byte[blockCount * samplesPerBlock * channels * 2];
            int outputSample = 0;

            var predictor = new int[channels];
            var delta = new int[channels];
            var sample1 = new int[channels];
            var sample2 = new int[channels];

            for (int block = 0; block < blockCount; block++)
            {
                int offset = block * blockAlign;
                for (int c = 0; c < channels; c++)
                    predictor[c] = Math.Min((int)data[offset++], MsAdpcmCoefficient1.Length - 1);
                for (int c = 0; c < channels; c++, offset += 2)
                    delta[c] = BitConverter.ToInt16(data, offset);
                for (int c = 0; c < channels; c++, offset += 2)
                    sample1[c] = BitConverter.ToInt16(data, offset);
                for (int c = 0; c < channels; c++, offset += 2)
                    sample2[c] = BitConverter.ToInt16(data, offset);

                // The header's two samples come first, the older one first.
                for (int c = 0; c < channels; c++)
                    WriteSample(result, outputSample++, (short)sample2[c]);
                for (int c = 0; c < channels; c++)
                    WriteSample(result, outputSample++, (short)sample1[c]);

                int end = (block + 1) * blockAlign;
                int channel = 0;
                for (; offset < end; offset++)
                {
                    // The high nibble is decoded first. In stereo, channels alternate nibble by
                    // nibble, so each byte holds one left and one right sample.
                    for (int shift = 4; shift >= 0; shift -= 4)
                    {
                        int nibble = (data[offset] >> shift) & 0x0F;
                        int signedNibble = nibble >= 8 ? nibble - 16 : nibble;
                        int p = predictor[channel];
                        // Each sample is predicted from the two before it with the predictor's
                        // coefficient pair, in 8.8 fixed point. The signed nibble times the
                        // current delta is then added.
                        int value = ((sample1[channel] * MsAdpcmCoefficient1[p]) + (sample2[channel] * MsAdpcmCoefficient2[p])) / 256;
                        value += signedNibble * delta[channel];
                        short clamped = Clamp16(value);

                        sample2[channel] = sample1[channel];
                        sample1[channel] = clamped;
                        // The step adapts to the unsigned nibble: large nibbles grow it and small
                        // ones shrink it, with a floor of 16 so it never collapses to zero.
                        delta[channel] = Math.Max(16, (MsAdpcmAdaptation[nibble] * delta[channel]) / 256);

                        WriteSample(result, outputSample++, clamped);
                        channel = (channel + 1) % channels;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// The index table is indexed by nibble and moves the step index. The step table holds the
        /// step size for each index, and the index stays clamped to its range.
        /// </summary>
        static readonly int[] ImaIndexTable = { -1, -1, -1, -1, 2, 4, 6, 8, -1, -1, -1, -1, 2, 4, 6, 8 };
        static readonly int[] ImaStepTable =
        {
            7, 8, 9, 10, 11, 12, 13, 14, 16, 17, 19, 21, 23, 25, 28, 31, 34, 37, 41, 45, 50, 55, 60, 66, 73, 80, 88, 97,
            107, 118, 130, 143, 157, 173, 190, 209, 230, 253, 279, 307, 337, 371, 408, 449, 494, 544, 598, 658, 724, 796,
            876, 963, 1060, 1166, 1282, 1411, 1552, 1707, 1878, 2066, 2272, 2499, 2749, 3024, 3327, 3660, 4026, 4428,
            4871, 5358, 5894, 6484, 7132, 7845, 8630, 9493, 10442, 11487, 12635, 13899, 15289, 16818, 18500, 20350,
            22385, 24623, 27086, 29794, 32767,
        };

        static byte[] ConvertImaAdpcm(WaveAudioFormat format, byte[] data)
        {
            int channels = format.Channels;
            int blockAlign = format.BlockAlignment;
            int headerSize = 4 * channels;
            // The data after the header must split into whole 4-byte groups per channel, because
            // decoding proceeds group by group.
            if (channels < 1 || channels > 2 || blockAlign <= headerSize || (blockAlign - headerSize) % (4 * channels) != 0)
                throw new InvalidDataException("The IMA ADPCM format is not valid.");

            // The header holds one sample per channel, and each data byte holds two. Mono with a
            // 36-byte block gives (36 - 4) * 2 + 1 = 65 samples.
            int samplesPerBlock = (blockAlign - headerSize) * 2 / channels + 1;
            int blockCount = data.Length / blockAlign;
            var result = new byte[blockCount * samplesPerBlock * channels * 2];

            var predictor = new int[channels];
            var index = new int[channels];

            for (int block = 0; block < blockCount; block++)
            {
                int offset = block * blockAlign;
                int firstSample = block * samplesPerBlock * channels;
                for (int c = 0; c < channels; c++, offset += 4)
                {
                    predictor[c] = BitConverter.ToInt16(data, offset);
                    // The header is a 16-bit first sample, a step index and one more byte that is
                    // skipped by the offset += 4.
                    index[c] = Math.Min(Math.Max((int)data[offset + 2], 0), ImaStepTable.Length - 1);
                    WriteSample(result, firstSample + c, (short)predictor[c]);
                }

                // Each channel's data comes in 4-byte groups of eight samples, low nibble first.
                int groups = (blockAlign - headerSize) / (4 * channels);
                for (int group = 0; group < groups; group++)
                {
                    for (int c = 0; c < channels; c++)
                    {
                        for (int i = 0; i < 8; i++)
                        {
                            // Even values of i take the low nibble and odd values the high nibble
                            // of byte i / 2 in the group.
                            int nibble = (data[offset + i / 2] >> ((i & 1) * 4)) & 0x0F;
                            int step = ImaStepTable[index[c]];
                            // The difference is built from step fractions chosen by the nibble's
                            // low three bits, and bit 3 makes it negative. With step 7 and nibble
                            // 3, the difference is 0 + 1 + 3 = 4.
                            int diff = step >> 3;
                            if ((nibble & 1) != 0) diff += step >> 2;
                            if ((nibble & 2) != 0) diff += step >> 1;
                            if ((nibble & 4) != 0) diff += step;
                            if ((nibble & 8) != 0) diff = -diff;
                            predictor[c] = Clamp16(predictor[c] + diff);
                            index[c] = Math.Min(Math.Max(index[c] + ImaIndexTable[nibble], 0), ImaStepTable.Length - 1);

                            int sampleIndex = 1 + group * 8 + i;
                            // Output is interleaved by frame. Sample 0 of each channel comes from
                            // the header, and group g, position i is frame 1 + 8g + i.
                            WriteSample(result, firstSample + sampleIndex * channels + c, (short)predictor[c]);
                        }
                        offset += 4;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// In-range values are truncated toward zero by the cast, so 12.9 becomes 12 and -12.9
        /// becomes -12.
        /// </summary>
        static short Clamp16(double value)
        {
            if (value > short.MaxValue)
                return short.MaxValue;
            if (value < short.MinValue)
                return short.MinValue;
            return (short)value;
        }

        /// <summary>
        /// Written little-endian: -2 is stored as bytes 0xFE, 0xFF.
        /// </summary>
        static void WriteSample(byte[] buffer, int sampleIndex, short value)
        {
            buffer[sampleIndex * 2] = (byte)value;
            buffer[sampleIndex * 2 + 1] = (byte)(value >> 8);
        }
    }
}
