/*
 * Flip flags. Horizontal and vertical combine to 3 to flip both ways.
 */
using System;

namespace NorreTo.Game
{
	[Flags]
	public enum FlipOptions
	{
		None = 0,
		FlipHorizontally = 1,
		FlipVertically = 2
	}
}
