/*
 * Easing curve that maps a normalized time to an eased value, with a settable mode.
 */
namespace NorreTo.Game
{
	public interface IEasingFunction
	{
		float Ease(float normalizedTime);
		EasingMode EasingMode { get; set; }
	}
}
