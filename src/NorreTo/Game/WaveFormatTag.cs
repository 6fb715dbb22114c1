namespace NorreTo.Game
{
	internal enum WaveFormatTag
	{
		/// <summary>
		/// The numbers follow the standard WAVE format tag codes and must not be renumbered.
		/// </summary>
		Pcm = 1,      // PCM
		MsAdpcm = 2,  // Microsoft ADPCM = WAVE_FORMAT_ADPCM,
		Ieee = 3,     // IEEE float
		
		Ima4 = 17,    // IMA ADPCM
	}
}
