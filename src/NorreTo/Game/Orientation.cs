/*
 * Orientation flags. Default is 0, and Portrait and Landscape can combine.
 */
using System;

namespace NorreTo.Game
{
	[Flags]
	public enum Orientation
	{
		Default = 0,
		Portrait = 1,
		Landscape = 2
	}
}
