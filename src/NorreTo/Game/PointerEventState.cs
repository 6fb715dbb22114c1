/*
 * Pointer phases with explicit numbers: Moved is 1, Began is 2 and Ended is 3. No member is 0.
 */
namespace NorreTo.Game
{
	public enum PointerEventState
	{
		Began = 2,
		Moved = 1,
		Ended = 3
	}
}
