/*
 * Easing modes. None is 0, the default.
 */
namespace NorreTo.Game
{
	public enum EasingMode
	{
		None,
		EaseOut,
		EaseIn,
		EaseInOut,
		EaseOutIn
	}
}
