/*
 * Image stretch modes: None, Fill, UniformFit and UniformFill.
 */
namespace NorreTo.Game.Controls
{
	public enum ImageStretch
	{
		None,
		Fill,
		UniformFit,
		UniformFill
	}
}
