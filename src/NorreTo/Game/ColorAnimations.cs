/*
 * One segment of a color storyboard: the two colors to blend and its length in frames;
 * Storyboard.ResetAnimations fills StartTick and EndTick when the storyboard begins.
 */
using System;
using Microsoft.Xna.Framework;

namespace NorreTo.Game
{
	public struct ColorAnimations : IStoryboardAnimation
	{
		public ColorAnimations(Color start_value, Color end_value, TimeSpan duration, EasingFunctionBase easing_function = null)
		{
			StartValue = start_value;
			EndValue = end_value;
			// Truncated, so 500 ms at 16 ms per frame gives 31 frames.
			NumberTicks = StoryboardManager.GetNumberFramesForDuration(duration);
			StartTick = 0;
			EndTick = 0;
			EasingFunction = easing_function;
		}

		public EasingFunctionBase EasingFunction {
			get;
			set;
		}

		public uint NumberTicks {
			get;
			set;
		}

		public ulong StartTick {
			get;
			set;
		}

		public ulong EndTick {
			get;
			set;
		}

		public Color StartValue;
		public Color EndValue;
	}
}
