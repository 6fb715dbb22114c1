/*
 * Pooled storyboard for float segments: Interpolate turns the elapsed frame fraction into a value
 * between the segment's start and end.
 */
using Microsoft.Xna.Framework;

namespace NorreTo.Game
{
	internal class FloatStoryboard : Storyboard<FloatAnimations, float>, ITrackingPoolable<FloatStoryboard>
	{
		public bool IsAllocatedFromPool {
			get { return CurrentlyAllocated; }
			set { CurrentlyAllocated = value; }
		}

		public override float Interpolate (FloatAnimations animation, float amount)
		{
			// Use an Easing Function.
			if (animation.EasingFunction != null) {
				// The easing reshapes the fraction before the lerp.
				amount = (float)animation.EasingFunction.Ease (amount);
			} 

			return MathHelper.Lerp (animation.StartValue, animation.EndValue, amount);
		}
	}
}
