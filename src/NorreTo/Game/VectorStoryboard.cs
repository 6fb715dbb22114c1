/*
 * Pooled storyboard for Vector2 segments; Interpolate eases the elapsed fraction when the segment
 * has an easing function, then lerps each component between start and end.
 */
using Microsoft.Xna.Framework;

namespace NorreTo.Game
{
	internal class VectorStoryboard : Storyboard<VectorAnimations, Vector2>, ITrackingPoolable<VectorStoryboard>
	{
		public override Vector2 Interpolate (VectorAnimations animation, float amount)
		{
			// Use an Easing Function.
			if (animation.EasingFunction != null) {
				amount = (float)animation.EasingFunction.Ease (amount);
			} 

			return Vector2.Lerp (animation.StartValue, animation.EndValue, amount);
		}

		public bool IsAllocatedFromPool {
			get { return CurrentlyAllocated; }
			set { CurrentlyAllocated = value; }
		}
	}
}
