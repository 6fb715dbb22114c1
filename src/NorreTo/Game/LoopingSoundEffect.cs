using System;
using Microsoft.Xna.Framework.Audio;

namespace NorreTo.Game
{
    /// <summary>
    /// 16-bit PCM data with a loop: played from the start (or a given time) to LoopEnd, then over
    /// and over from LoopStart to LoopEnd. Positions are byte offsets into Data, whole sample frames.
    /// </summary>
    internal sealed class LoopingSoundEffect
    {
        /// <summary>
        /// Each buffer handed to the player holds this much sound.
        /// </summary>
        static readonly TimeSpan BufferDuration = TimeSpan.FromMilliseconds(100);

        readonly int _blockAlignment;

        public LoopingSoundEffect(WaveAudioFormat format, byte[] data, AudioMarker loopStart, AudioMarker loopEnd)
        {
            if (data == null)
                throw new ArgumentNullException(nameof(data));
            if (format.FormatTag != WaveFormatTag.Pcm || format.BitsPerSample != 16)
                throw new ArgumentException("Looping sounds need 16-bit PCM data.", nameof(format));
            if (format.Channels < 1 || format.Channels > 2)
                throw new ArgumentException("Looping sounds are mono or stereo.", nameof(format));

            SampleRate = format.SampleRate;
            Channels = format.Channels == 2 ? AudioChannels.Stereo : AudioChannels.Mono;
            Data = data;
            _blockAlignment = 2 * format.Channels;

            int dataEnd = data.Length - data.Length % _blockAlignment;

            // A marker past the data is clamped to the data's end, so a short clip loops over what
            // it has instead of asking the player for bytes it does not hold.
            LoopEnd = Math.Min(GetByteOffset(loopEnd), dataEnd);
            if (LoopEnd <= 0)
                LoopEnd = dataEnd;
            LoopStart = GetByteOffset(loopStart);
            if (LoopStart >= LoopEnd)
                LoopStart = 0;

            BufferSize = Math.Max(_blockAlignment, (int)(SampleRate * BufferDuration.TotalSeconds) * _blockAlignment);
        }

        public int SampleRate { get; private set; }

        public AudioChannels Channels { get; private set; }

        public byte[] Data { get; private set; }

        /// <summary>
        /// Bytes handed to the player at most per buffer.
        /// </summary>
        public int BufferSize { get; private set; }

        public int LoopStart { get; private set; }

        public int LoopEnd { get; private set; }

        public LoopingSoundEffectInstance CreateInstance()
        {
            return new LoopingSoundEffectInstance(this);
        }

        /// <summary>
        /// The byte offset that plays at the given time; a time past LoopEnd lands where the loop
        /// would have got to by then.
        /// </summary>
        public int GetBufferPosition(TimeSpan time)
        {
            if (time <= TimeSpan.Zero)
                return 0;

            long position = (long)(time.TotalSeconds * SampleRate) * _blockAlignment;
            if (position >= LoopEnd)
                position = LoopStart + (position - LoopStart) % (LoopEnd - LoopStart);
            return (int)position;
        }

        int GetByteOffset(AudioMarker marker)
        {
            if (marker.SampleRate == 0)
                return 0;
            long offset = (long)AudioMarker.GetSample(marker, SampleRate) * _blockAlignment;
            return (int)Math.Min(Math.Max(offset, 0), int.MaxValue - int.MaxValue % _blockAlignment);
        }
    }
}
