/*
 * Wave audio format fields: format tag, channels, sample rate, bits per sample, block alignment
 * and average bytes per second.
 */
namespace NorreTo.Game
{
	internal struct WaveAudioFormat
	{
        public int AverageBytesPerSecond;
        public short BitsPerSample;
        public short BlockAlignment;
        public short Channels;
        public WaveFormatTag FormatTag;
        public int SampleRate;
    }
}
