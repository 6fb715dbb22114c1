/*
 * Callbacks a tap gesture uses to capture and release pointers, hit-test input and report the
 * gesture's start, end and taps.
 */
using NorreTo.Game;

namespace MatchSolitaire.View
{
	public interface ITapGestureDelegate
	{
		void CapturePointer(int pointerId);
		void ReleasePointer(int pointerId);
		bool HitTest(PointerEventArgs e);

		void OnBeginGesture();
		void OnEndGesture();
		void OnTapped(TappedEventArgs e);
	}
}
