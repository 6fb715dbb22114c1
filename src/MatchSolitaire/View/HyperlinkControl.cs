/*
 * Opens its URL when tapped. A press records where it started and captures the pointer. Moving
 * more than PressJitter along either axis cancels the press, and releasing a still-pressed,
 * captured pointer opens the link. Every event is still passed on to the base control.
 */
using NorreTo.Game;
using Microsoft.Xna.Framework;
using System;

namespace MatchSolitaire.View
{
    public class HyperlinkControl : Control
    {
        public HyperlinkControl(string url)
        {
            if (url == null)
                throw new ArgumentNullException(nameof(url));

            _url = url;
            HitTestVisible = true;
        }

        private void OnTapped()
        {
            UriNavigator.NavigateToUrl(_url);
        }

        public override bool HandlePointerEvent(PointerEventArgs e)
        {
            switch (e.State)
            {
                case PointerEventState.Began:
                    // A single-touch press always restarts tracking; an extra finger is ignored
                    // while one is already down.
                    if (!e.IsMultitouch || !_isPointerDown)
                    {
                        _touchOrigin = e.GetPosition(this);
                        _isPointerDown = true;
                        CapturePointer(e.PointerId);
                    }
                    break;
                case PointerEventState.Moved:
                    if (!e.IsHovering)
                    {
                        if (e.IsPointerCaptured && _isPointerDown)
                        {
                            var point = e.GetPosition(this);
                            // For example, with the press at (10,10), a move to (16,12) cancels it
                            // because the X offset 6 exceeds 5, while a move to (14,14) keeps it.
                            if (Math.Abs(point.X - _touchOrigin.X) > PressJitter || Math.Abs(point.Y - _touchOrigin.Y) > PressJitter)
                            {
                                _isPointerDown = false;
                                ReleasePointer(e.PointerId);
                            }
                        }
                    }
                    break;
                case PointerEventState.Ended:
                    if (e.IsPointerCaptured)
                    {
                        // Capture is released before OnTapped runs, even when the press was
                        // already cancelled.
                        ReleasePointer(e.PointerId);
                        if (_isPointerDown)
                        {
                            OnTapped();
                            _isPointerDown = false;
                        }
                    }
                    break;
            }

            return base.HandlePointerEvent(e);
        }

        private string _url;
        private const int PressJitter = 5;
        private Vector2 _touchOrigin;
        private bool _isPointerDown;
    }
}
