/*
 * Pooled storyboard for Color segments: Interpolate blends start and end colors linearly by the
 * elapsed frame fraction, and the pool flag lives in CurrentlyAllocated.
 */
using Microsoft.Xna.Framework;

namespace NorreTo.Game
{
	internal class ColorStoryboard : Storyboard<ColorAnimations, Color>, ITrackingPoolable<ColorStoryboard>
	{
		public override Color Interpolate (ColorAnimations animation, float amount)
		{
			return Color.Lerp (animation.StartValue, animation.EndValue, amount);
		}

		public bool IsAllocatedFromPool {
			get { return CurrentlyAllocated; }
			set { CurrentlyAllocated = value; }
		}
	}
}
