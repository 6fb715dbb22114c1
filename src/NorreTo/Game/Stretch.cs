/*
 * Stretch modes: None or Vertical.
 */
namespace NorreTo.Game
{
	public enum Stretch
	{
		None,
		Vertical
	}
}
