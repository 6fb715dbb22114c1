using System;
using Microsoft.Xna.Framework;
using NorreTo.Game;

namespace MatchSolitaire.View
{
    /// <summary>
    /// Turns the pointer events of one control into a tap gesture: a press that hits the delegate
    /// captures the pointer and begins the gesture, and a release that still hits it ends the
    /// gesture and reports a tap. Moving off the target ends the gesture without a tap; moving more
    /// than PressJitter pixels lets go of the pointer, so a scroll view or flip view beneath carries
    /// on with the drag.
    /// </summary>
    public sealed class TapGestureRecognizer
    {
        /// <summary>
        /// Taps closer together than this count up in TappedEventArgs.TapCount.
        /// </summary>
        private static readonly TimeSpan TapSequenceTime = TimeSpan.FromMilliseconds(400);

        /// <summary>
        /// A press that moves further than this on either axis, in screen pixels, is no tap.
        /// </summary>
        private const int PressJitter = 5;

        private readonly ITapGestureDelegate _delegate;

        private int _pointerId = -1;
        private bool _isInGesture;
        private int _tapCount;
        private DateTime _lastTapTime = DateTime.MinValue;
        private Vector2 _pressOrigin;

        public TapGestureRecognizer(ITapGestureDelegate gestureDelegate)
        {
            _delegate = gestureDelegate ?? throw new ArgumentNullException(nameof(gestureDelegate));
        }

        /// <summary>
        /// The shortest time between two taps; a tap sooner than this after the previous one is
        /// ignored, so a quick double press does not run an action twice. Zero by default.
        /// </summary>
        public TimeSpan MinimumTapTime { get; init; }

        private bool IsTracking => _pointerId >= 0;

        public bool HandlePointerEvent(PointerEventArgs e)
        {
            switch (e.State)
            {
                case PointerEventState.Began:
                    if (IsTracking || !_delegate.HitTest(e))
                        return false;

                    _pointerId = e.PointerId;
                    _pressOrigin = e.ScreenPosition;
                    _delegate.CapturePointer(_pointerId);
                    _isInGesture = true;
                    _delegate.OnBeginGesture();
                    return true;

                case PointerEventState.Moved:
                    if (!IsTracking || e.PointerId != _pointerId)
                        return false;

                    if (Math.Abs(e.ScreenPosition.X - _pressOrigin.X) > PressJitter || Math.Abs(e.ScreenPosition.Y - _pressOrigin.Y) > PressJitter)
                    {
                        // A drag: the pointer is let go to whatever scrolls beneath.
                        StopTracking();
                        return false;
                    }

                    if (_isInGesture && !_delegate.HitTest(e))
                    {
                        // Dragged off the target: the press no longer becomes a tap.
                        _isInGesture = false;
                        _delegate.OnEndGesture();
                    }
                    return true;

                case PointerEventState.Ended:
                    if (!IsTracking || e.PointerId != _pointerId)
                        return false;

                    if (StopTracking() && _delegate.HitTest(e))
                    {
                        OnTapped(e);
                    }
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Lets go of the pointer and ends the gesture; true when the press was still a gesture,
        /// which a release on the target then makes a tap.
        /// </summary>
        private bool StopTracking()
        {
            _delegate.ReleasePointer(_pointerId);
            _pointerId = -1;
            if (!_isInGesture)
                return false;

            _isInGesture = false;
            _delegate.OnEndGesture();
            return true;
        }

        /// <summary>
        /// Ends a tap sequence once no tap followed in time, so the next tap counts from one.
        /// </summary>
        public void Update(GameTime gameTime)
        {
            if (_tapCount > 0 && DateTime.UtcNow - _lastTapTime > TapSequenceTime)
            {
                _tapCount = 0;
            }
        }

        private void OnTapped(PointerEventArgs e)
        {
            var now = DateTime.UtcNow;
            var sinceLastTap = now - _lastTapTime;

            if (MinimumTapTime > TimeSpan.Zero && sinceLastTap < MinimumTapTime)
                return;

            _tapCount = sinceLastTap <= TapSequenceTime ? _tapCount + 1 : 1;
            _lastTapTime = now;

            _delegate.OnTapped(new TappedEventArgs(_tapCount, e));
        }
    }
}
