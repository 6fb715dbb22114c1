/*
 * Line breaking at whitespace only, or at any character.
 */
namespace NorreTo.Game.Controls
{
	public enum LineBreakMode
	{
		Whitespace,
		Any
	}
}
