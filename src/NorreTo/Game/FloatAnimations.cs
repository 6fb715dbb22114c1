using System;
using Microsoft.Xna.Framework;

namespace NorreTo.Game
{
	/// <summary>
	/// One step of a float storyboard, measured in frames rather than time, so its real length
	/// depends on the frame rate.
	/// </summary>
	public struct FloatAnimations : IStoryboardAnimation
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="NorreTo.Game.FloatAnimations"/> struct.
		/// </summary>
		/// <param name="start_value">The start value of the float variable.</param>
		/// <param name="end_value">The final value of the float variable.</param>
		/// <param name="duration">The duration of this animation.</param>
		/// <param name="easing_function">Optional call that uses a user supplied easing function, can be null.</param>
		public FloatAnimations(float start_value, float end_value, TimeSpan duration, EasingFunctionBase easing_function = null)
		{
			StartValue = start_value;
			EndValue = end_value;
			// Rounded down to whole frames, so a 50 ms duration at 16 ms per frame gives 3 ticks.
			NumberTicks = StoryboardManager.GetNumberFramesForDuration(duration);
			StartTick = 0;
			// Zero until the owning storyboard lays out its animations in ResetAnimations.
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

		public float StartValue;
		public float EndValue;
	}
}
