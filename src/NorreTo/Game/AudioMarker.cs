/*
 * A sample position paired with the sample rate it was counted at; GetSample rescales it to
 * another rate.
 */
using Microsoft.Xna.Framework.Audio;
using Android.Runtime;
using Java.Interop;
using System.Linq.Expressions;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework;

namespace NorreTo.Game
{
	public struct AudioMarker
	{
		public static readonly AudioMarker Zero;
		
		public int Sample;
		public int SampleRate;

		public static AudioMarker Create(int sample, int sampleRate)
		{
			return new AudioMarker { Sample = sample, SampleRate = sampleRate };
		}
		
		internal static int GetSample(AudioMarker marker, int sampleRate)
		{
			// Rounds to nearest: sample 3 at 48000 Hz, asked for at 44100 Hz, gives 2.76 + 0.5, so
			// 3.
			return (int)((double)marker.Sample * sampleRate / marker.SampleRate + 0.5);
		}
	}
}
