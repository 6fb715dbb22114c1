/*
 * Gives ValueAnimation its Vector2 case by blending the two endpoints linearly, each component
 * alike.
 */
using Microsoft.Xna.Framework;

namespace NorreTo.Game
{
	/// <summary>
	/// A time-based tween of a Vector2.
	/// </summary>
	public sealed class Vector2Animation : ValueAnimation<Vector2>
	{
		public Vector2Animation()
		{
		}

		public Vector2Animation(IEasingFunction easingFunction)
			: base(easingFunction)
		{
		}

		protected override Vector2 Interpolate(Vector2 from, Vector2 to, float amount)
		{
			// From (0,0) to (10,4) at amount 0.5 gives (5,2); amounts outside 0 to 1 extrapolate
			// past the endpoints.
			return from + (to - from) * amount;
		}
	}
}
