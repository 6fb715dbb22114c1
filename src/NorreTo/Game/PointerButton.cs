/*
 * Pointer buttons. None is 0, Left is 1 and Right is 2.
 */
namespace NorreTo.Game
{
	public enum PointerButton
	{
		None = 0,
		Left = 1,
		Right = 2
	}
}
