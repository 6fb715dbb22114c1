/*
 * Tick-based timing for a storyboard animation: start, end, tick count and easing function.
 */
namespace NorreTo.Game
{
	internal interface IStoryboardAnimation
	{
        ulong StartTick { get; set; }
		ulong EndTick { get; set; }
        uint NumberTicks { get; set; }
        
		EasingFunctionBase EasingFunction { get; set; }
	}
}
