/*
 * Scroll orientations numbered 1 and 2. No member is 0.
 */
namespace NorreTo.Game.Controls
{
	public enum ScrollOrientation
	{
		Vertical = 1,
		Horizontal = 2
	}
}
