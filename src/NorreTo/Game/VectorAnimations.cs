/*
 * One segment of a Vector2 storyboard: start and end positions plus a frame count from the
 * duration; its tick range stays zero until Storyboard.ResetAnimations lays segments end to end.
 */
using System;
using Microsoft.Xna.Framework;

namespace NorreTo.Game
{
	public struct VectorAnimations : IStoryboardAnimation
	{
		public VectorAnimations(Vector2 start_value, Vector2 end_value, TimeSpan duration, EasingFunctionBase easing_function = null)
		{
			StartValue = start_value;
			EndValue = end_value;
			// Truncated, so durations shorter than one frame give zero.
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

		public Vector2 StartValue;
		public Vector2 EndValue;
	}
}
