/*
 * Receives a notice when scrolling settles on a snap point.
 */
namespace NorreTo.Game.Controls
{
	public interface IScrollingEvents
	{
		void OnScrolledToSnapPoint(ScrolledToSnapPointEventArgs snapPointEventArgs);
	}
}
