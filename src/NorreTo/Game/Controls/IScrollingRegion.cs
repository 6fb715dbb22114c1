/*
 * Scrollable region with a settable position and virtual bounds. When snapping is enabled, it
 * finds the nearest snap point from a position and velocity.
 */
using Microsoft.Xna.Framework;

namespace NorreTo.Game.Controls
{
	public interface IScrollingRegion
	{
		Vector2 Position { get; set; }
		Rectangle VirtualBounds { get; }
		
		bool IsSnapEnabled { get; }
		bool TryFindNearestSnapPoint(Vector2 position, Vector2 velocity, out Vector2 snapPosition, out int snapIndex);
	}
}
