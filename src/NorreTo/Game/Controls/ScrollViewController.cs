/*
 * Turns pointer, wheel and per-frame timing input into scroll positions for an IScrollingRegion
 * along one axis, and draws a fading scroll bar over it. Pointer handlers record the gesture
 * origin and switch between tap, drag and scroll-bar tracking. Update then derives a smoothed
 * velocity while dragging, coasts after release, caps overscroll and animates back to the limits,
 * and recomputes the bar and thumb rectangles that Draw reads. Snap points come from the region,
 * each snap runs through one shared position animation, and IScrollingEvents and
 * ScrolledToSnapPoint receive the chosen index.
 */
using Microsoft.Xna.Framework;
using System;
using System.Collections.Generic;
using System.Linq;

namespace NorreTo.Game.Controls
{
    internal sealed class ScrollViewController : Control
    {
        /// <summary>
        /// Raised from HandlePointerPressed for a press that does not land on the mouse scroll bar,
        /// which the handler leaves unconsumed.
        /// </summary>
        public event EventHandler<PointerEventArgs> Pressed;
        /// <summary>
        /// Raised when a drag begins, on every captured release and whenever the pointer is lost,
        /// so one gesture can raise it more than once.
        /// </summary>
        public event EventHandler Released;
        /// <summary>
        /// Raised on release only when the gesture never dragged, never tracked the bar and was not
        /// multitouch.
        /// </summary>
        public event EventHandler<PointerEventArgs> Tapped;
        /// <summary>
        /// Raised by wheel snapping and by release snapping, but not by Reset, which only notifies
        /// IScrollingEvents.
        /// </summary>
        public event EventHandler<ScrolledToSnapPointEventArgs> ScrolledToSnapPoint;

        private IScrollingRegion _scrollingRegion;
        /// <summary>
        /// The region cast to IScrollingEvents, or null when the region does not implement it, so
        /// every notification checks it first.
        /// </summary>
        private IScrollingEvents _scrollingEvents;
        /// <summary>
        /// Opacity of the scroll bar, running from 1 down to 0; Draw multiplies alpha by its value,
        /// so a value of 0 hides the bar.
        /// </summary>
        private FloatAnimation _fadeAnimation = new FloatAnimation(new CubicEase(EasingMode.EaseOut));
        private const int ScrollBarWidth = 20;
        /// <summary>
        /// Widths in pixels of the thin line and thumb drawn in touch mode, compared with
        /// ScrollBarWidth for the mouse bar.
        /// </summary>
        private const int TouchBarWidth = 1;
        private const int TouchThumbWidth = 3;
        private bool _isVerticalScrollBarVisible;
        private Rectangle _verticalMouseBarBounds;
        private Rectangle _verticalMouseThumbBounds;
        private Rectangle _verticalTouchBarBounds;
        private Rectangle _verticalTouchThumbBounds;
        private bool _isScrollThumbTracking;
        private bool _isMouseMode;
        /// <summary>
        /// Set by input and by coasting; the next Update restarts the fade instead of advancing it,
        /// so the bar stays fully shown while activity continues.
        /// </summary>
        private bool _resetInactivityTimer;
        /// <summary>
        /// How far past either scroll limit the position may go before Update pins it there; the
        /// overshoot is then animated back to the limit.
        /// </summary>
        private const float bounceheight = 200f;
        /// <summary>
        /// Scroll limits along Orientation, recomputed on every Update; in horizontal mode these
        /// hold the X limits.
        /// </summary>
        private float _verticalScrollMinValue;
        private float _verticalScrollMaxValue;
        /// <summary>
        /// Drives every programmatic scroll, including snaps, springback and peeks; Update copies
        /// its value into the region while it runs.
        /// </summary>
        private readonly Vector2Animation _verticalScrollAnimation = new Vector2Animation(new CubicEase(EasingMode.EaseOut) { EasingMode = EasingMode.EaseOut });
        /// <summary>
        /// NaN in both components means no snap point is known; IsValidSnapPoint checks for this.
        /// </summary>
        private Vector2 _currentSnapPoint = InvalidSnapPoint;
        /// <summary>
        /// Pointer whose move and release events this controller handles; set to NoPointerId once
        /// the pointer is released or lost.
        /// </summary>
        private int _capturedPointerId;
        private bool _isMultitouch;
        /// <summary>
        /// Distance the pointer must move along the axis before a press becomes a drag.
        /// </summary>
        private float _minimumDragDelta = 10;
        /// <summary>
        /// Pointer and scroll positions captured at press time; a drag sets the position to the
        /// scroll origin minus the pointer travel, so the content follows the finger.
        /// </summary>
        private Vector2 _dragTouchOrigin;
        private Vector2 _dragScrollOrigin;
        private bool _isDragging;
        private Vector2 _lastScrollPosition;
        /// <summary>
        /// Scroll speed along the axis in position units per millisecond, because Update divides by
        /// elapsed milliseconds.
        /// </summary>
        private float _velocity;
        /// <summary>
        /// Change per millisecond applied to _velocity while coasting; set at release so the
        /// release speed would reach zero after _timeToCoast.
        /// </summary>
        private float _deceleration;
        private readonly TimeSpan _timeToCoast = TimeSpan.FromMilliseconds(1500d);
        private static readonly Vector2 InvalidSnapPoint = new Vector2(float.NaN, float.NaN);
        public readonly ScrollOrientation Orientation;
        private const int NoPointerId = -1;
        private float _cumulativeWheelDelta;

        /// <summary>
        /// Only Vertical and Horizontal are accepted. Scroll bars start shown, and each wheel delta
        /// step moves one unit.
        /// </summary>
        public ScrollViewController(IScrollingRegion scrollingRegion, ScrollOrientation orientation = ScrollOrientation.Vertical)
        {
            if (scrollingRegion == null)
            {
                throw new ArgumentNullException("scrollingRegion");
            }
            if (orientation != ScrollOrientation.Vertical && orientation != ScrollOrientation.Horizontal)
            {
                throw new ArgumentOutOfRangeException("orientation");
            }
            _scrollingRegion = scrollingRegion;
            _scrollingEvents = scrollingRegion as IScrollingEvents;
            Orientation = orientation;
            HitTestVisible = true;
            SmallIncrement = Vector2.One;
            ShowScrollbars = true;
            ShowTouchScrollbars = true;
        }

        /// <summary>
        /// A ScrollBarWidth-wide strip along the right edge of RenderBounds at full height; Update
        /// uses it as the mouse bar and hit area in both orientations.
        /// </summary>
        public Rectangle VerticalScrollBarBounds
        {
            get
            {
                var renderBounds = RenderBounds;
                return new Rectangle(renderBounds.Right - ScrollBarWidth, renderBounds.Top, ScrollBarWidth, renderBounds.Height);
            }
        }

        public Vector2 SmallIncrement { get; set; }
        public bool ShowScrollbars { get; set; }
        public bool ShowTouchScrollbars { get; set; }

        /// <summary>
        /// Returns to position zero with no gesture and no momentum, then records the snap point
        /// nearest the origin without animating to it. Only IScrollingEvents is told about it, not
        /// the ScrolledToSnapPoint event.
        /// </summary>
        public void Reset()
        {
            StopAnimationInternal();
            _scrollingRegion.Position = Vector2.Zero;
            _capturedPointerId = NoPointerId;
            _isDragging = false;
            _velocity = 0;
            _isMouseMode = false;
            _isScrollThumbTracking = false;
            _currentSnapPoint = InvalidSnapPoint;
            if (_scrollingRegion.TryFindNearestSnapPoint(Vector2.Zero, Vector2.Zero, out var snapPosition, out var snapIndex))
            {
                _currentSnapPoint = snapPosition;
                if (_scrollingEvents != null)
                {
                    _scrollingEvents.OnScrolledToSnapPoint(new ScrolledToSnapPointEventArgs(snapIndex));
                }
            }
        }

        /// <summary>
        /// Must run every frame. It advances the animations, applies momentum, enforces the limits
        /// and then rebuilds the bar rectangles that Draw uses, in that order so the rectangles
        /// reflect this frame's position.
        /// </summary>
        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);

            // Update the state of the animations.
            if (_resetInactivityTimer)
            {
                // Mouse users get a 5000 ms hold before the 500 ms fade-out, touch users a 1000 ms
                // hold; starting again resets the bar to full opacity.
                if (_isMouseMode)
                {
                    _fadeAnimation.Start(1, 0, TimeSpan.FromMilliseconds(5000), TimeSpan.FromMilliseconds(500), null, null);
                }
                else
                {
                    _fadeAnimation.Start(1, 0, TimeSpan.FromMilliseconds(1000), TimeSpan.FromMilliseconds(500), null, null);
                }
                _resetInactivityTimer = false;
            }
            else
            {
                _fadeAnimation.Update(gameTime);
            }

            if (_verticalScrollAnimation.IsRunning)
            {
                _verticalScrollAnimation.Update(gameTime);
                // While a scroll animation runs, its value overrides any position written by input
                // earlier in the frame.
                _scrollingRegion.Position = _verticalScrollAnimation.Value;
            }

            var elapsedTimeSpan = gameTime.ElapsedGameTime;
            var elapsedTime = (float)elapsedTimeSpan.TotalMilliseconds;
            if (_isDragging)
            {
                // If we're dragging, compute the velocity in our scroll orientation as average of current velocity and new velocity.
                // These are smoothed values, which help to alleviate inconsistencies in event timings across hardware.
                if (Orientation == ScrollOrientation.Vertical)
                {
                    // Example: a previous _velocity of 1 and a measured 2 units/ms give 0.2 × 1 +
                    // 0.8 × 2 = 1.8.
                    var verticalVelocity = (_scrollingRegion.Position.Y - _lastScrollPosition.Y) / elapsedTime;
                    _velocity = (0.2f * _velocity) + (0.8f * verticalVelocity);
                    _lastScrollPosition = _scrollingRegion.Position;
                }
                else
                {
                    var horizontalVelocity = (_scrollingRegion.Position.X - _lastScrollPosition.X) / elapsedTime;
                    _velocity = (0.2f * _velocity) + (0.8f * horizontalVelocity);
                    _lastScrollPosition = _scrollingRegion.Position;
                }
            }
            else if (_velocity != 0)
            {
                // If the user released their finger (not dragging) AND our velocity is not zero:
                // Update the velocity based on the deceleration value, ensuring:
                // 1) We don't cross zero (so it doesn't oscillate)
                // 2) We don't go below a specified threshold (becomes zero)
                var deceleration = _deceleration * elapsedTime;
                // The sign test rejects any step that would flip direction. With a release
                // _velocity of 3, _timeToCoast of 1500 ms gives a _deceleration of -0.002, so a 16
                // ms frame subtracts 0.032 until the next step would cross zero, at which point
                // _velocity becomes 0.
                if (Math.Sign(_velocity) == Math.Sign(_velocity + deceleration))
                {
                    _velocity += deceleration;
                    if (Math.Abs(_velocity) < 0.001f)
                    {
                        _velocity = 0;
                    }
                    // Keeps the bar visible for as long as coasting continues.
                    _resetInactivityTimer = true;
                }
                else
                {
                    _velocity = 0;
                }

                // Update our scroll position based on the new velocity.
                if (Orientation == ScrollOrientation.Vertical)
                {
                    _scrollingRegion.Position = new Vector2(_scrollingRegion.Position.X, _scrollingRegion.Position.Y + _velocity * elapsedTime);
                }
                else
                {
                    _scrollingRegion.Position = new Vector2(_scrollingRegion.Position.X + _velocity * elapsedTime, _scrollingRegion.Position.Y);
                }
            }

            // Retrieve the render bounds and virtual bounds.
            var renderBounds = RenderBounds;
            var virtualBounds = _scrollingRegion.VirtualBounds;
            if (Orientation == ScrollOrientation.Vertical)
            {
                // The maximum is content size minus viewport size, raised to the minimum if lower.
                // Content 1600 tall with Top 0 in a 400 viewport scrolls from 0 to 1200; content
                // shorter than the viewport gives a zero-width range.
                _verticalScrollMinValue = virtualBounds.Top;
                _verticalScrollMaxValue = virtualBounds.Height - renderBounds.Height;
                if (_verticalScrollMaxValue < _verticalScrollMinValue)
                {
                    _verticalScrollMaxValue = _verticalScrollMinValue;
                }

                // Overscroll is capped at bounceheight beyond either limit, and momentum is killed
                // at the cap.
                var minViewPos = _verticalScrollMinValue - bounceheight;
                var maxViewPos = _verticalScrollMaxValue + bounceheight;
                if (_scrollingRegion.Position.Y < minViewPos)
                {
                    _scrollingRegion.Position = new Vector2(_scrollingRegion.Position.X, minViewPos);
                    _velocity = 0;
                }
                else if (_scrollingRegion.Position.Y > maxViewPos)
                {
                    _scrollingRegion.Position = new Vector2(_scrollingRegion.Position.X, maxViewPos);
                    _velocity = 0;
                }

                // Once the pointer is up, the thumb is not being tracked and the speed is below 2
                // units/ms, any overscroll springs back to the violated limit over 250 ms, unless
                // an animation is already running.
                if (!_isDragging && Math.Abs(_velocity) < 2 && !_isScrollThumbTracking)
                {
                    if (_scrollingRegion.Position.Y < _verticalScrollMinValue)
                    {
                        _velocity = 0;
                        if (!_verticalScrollAnimation.IsRunning)
                        {
                            AnimateToPosition(new Vector2(0, _verticalScrollMinValue));
                        }
                    }
                    else if (_scrollingRegion.Position.Y > _verticalScrollMaxValue)
                    {
                        _velocity = 0;
                        if (!_verticalScrollAnimation.IsRunning)
                        {
                            AnimateToPosition(new Vector2(0, _verticalScrollMaxValue));
                        }
                    }
                }

                _verticalMouseBarBounds = VerticalScrollBarBounds;
                // In touch mode the bar is a 1-pixel line running down the centre of the mouse
                // bar.
                _verticalTouchBarBounds = new Rectangle(_verticalMouseBarBounds.Center.X, renderBounds.Top, TouchBarWidth, renderBounds.Height);
                // The bar is shown only when the content is taller than the viewport.
                if (virtualBounds.Height > renderBounds.Height)
                {
                    // Thumb length is the viewport's share of the track, at least 50. A viewport
                    // of 400 over content of 1600 gives 100; at position 600 of maximum 1200,
                    // thumbTop is 0.5 × 300 = 150.
                    var thumbHeight = (int)(((float)renderBounds.Height / (float)virtualBounds.Height) * renderBounds.Height);
                    if (thumbHeight < 50)
                    {
                        thumbHeight = 50;
                    }
                    var thumbTop = (int)((_scrollingRegion.Position.Y / _verticalScrollMaxValue) * (renderBounds.Height - thumbHeight));
                    _verticalMouseThumbBounds = new Rectangle(_verticalMouseBarBounds.Left, thumbTop, _verticalMouseBarBounds.Width, thumbHeight);
                    _verticalTouchThumbBounds = new Rectangle(_verticalTouchBarBounds.Center.X - TouchThumbWidth / 2, thumbTop, TouchThumbWidth, thumbHeight);
                    _isVerticalScrollBarVisible = true;
                }
                else
                {
                    _isVerticalScrollBarVisible = false;
                }
            }
            else
            {
                // Horizontal mode repeats the vertical steps using X coordinates and widths.
                _verticalScrollMinValue = virtualBounds.Left;
                _verticalScrollMaxValue = virtualBounds.Width - renderBounds.Width;
                if (_verticalScrollMaxValue < _verticalScrollMinValue)
                {
                    _verticalScrollMaxValue = _verticalScrollMinValue;
                }

                var minViewPos = _verticalScrollMinValue - bounceheight;
                var maxViewPos = _verticalScrollMaxValue + bounceheight;
                if (_scrollingRegion.Position.X < minViewPos)
                {
                    _scrollingRegion.Position = new Vector2(minViewPos, _scrollingRegion.Position.Y);
                    _velocity = 0;
                }
                else if (_scrollingRegion.Position.X > maxViewPos)
                {
                    _scrollingRegion.Position = new Vector2(maxViewPos, _scrollingRegion.Position.Y);
                    _velocity = 0;
                }

                if (!_isDragging && Math.Abs(_velocity) < 2 && !_isScrollThumbTracking)
                {
                    if (_scrollingRegion.Position.X < _verticalScrollMinValue)
                    {
                        _velocity = 0;
                        if (!_verticalScrollAnimation.IsRunning)
                        {
                            AnimateToPosition(new Vector2(_verticalScrollMinValue, 0));
                        }
                    }
                    else if (_scrollingRegion.Position.X > _verticalScrollMaxValue)
                    {
                        _velocity = 0;
                        if (!_verticalScrollAnimation.IsRunning)
                        {
                            AnimateToPosition(new Vector2(_verticalScrollMaxValue, 0));
                        }
                    }
                }

                _verticalMouseBarBounds = VerticalScrollBarBounds;
                // In horizontal mode the touch line runs across the full width, through the
                // vertical centre of the mouse bar rectangle.
                _verticalTouchBarBounds = new Rectangle(renderBounds.Left, _verticalMouseBarBounds.Center.Y, renderBounds.Width, TouchBarWidth);
                if (virtualBounds.Width > renderBounds.Width)
                {
                    // Uses the same proportion as the vertical thumb, applied to widths.
                    var thumbWidth = (int)(((float)renderBounds.Width / (float)virtualBounds.Width) * renderBounds.Width);
                    if (thumbWidth < 50)
                    {
                        thumbWidth = 50;
                    }
                    var thumbTop = (int)((_scrollingRegion.Position.X / _verticalScrollMaxValue) * (renderBounds.Width - thumbWidth));
                    _verticalMouseThumbBounds = new Rectangle(thumbTop, _verticalMouseBarBounds.Top, thumbWidth, _verticalMouseBarBounds.Height);
                    _verticalTouchThumbBounds = new Rectangle(thumbTop, _verticalTouchBarBounds.Center.Y - TouchThumbWidth / 2, thumbWidth, TouchThumbWidth);
                    _isVerticalScrollBarVisible = true;
                }
                else
                {
                    _isVerticalScrollBarVisible = false;
                }
            }
        }

        /// <summary>
        /// Draws nothing unless Update found scrollable content and the fade is above zero. Mouse
        /// mode draws the wide bar; touch mode draws the thin line, and only when
        /// ShowTouchScrollbars is set.
        /// </summary>
        public override void Draw(DrawContext context, GameTime gameTime)
        {
            base.Draw(context, gameTime);
            if (ShowScrollbars && _isVerticalScrollBarVisible)
            {
                var fade = _fadeAnimation.Value;
                if (fade > 0)
                {
                    if (_isMouseMode)
                    {
                        // Alpha scales with the fade, up to 64 for the bar and up to 128 for the
                        // thumb.
                        context.DrawRectangle(_verticalMouseBarBounds, Color.FromNonPremultiplied(0, 0, 0, (int)(64f * fade)));
                        context.DrawRectangle(_verticalMouseThumbBounds, Color.FromNonPremultiplied(255, 255, 255, (int)(128f * fade)));
                    }
                    else if (ShowTouchScrollbars)
                    {
                        context.DrawRectangle(_verticalTouchBarBounds, Color.FromNonPremultiplied(0, 0, 0, (int)(64f * fade)));
                        context.DrawRectangle(_verticalTouchThumbBounds, Color.FromNonPremultiplied(255, 255, 255, (int)(128f * fade)));
                    }
                }
            }
        }

        /// <summary>
        /// Only the first touch, with TouchIndex 0, starts a gesture. It stops momentum and any
        /// running animation, and stores origins for a later drag. The event is consumed only when
        /// a mouse press lands on the scroll bar, which jumps the position there and starts
        /// tracking.
        /// </summary>
        public override bool HandlePointerPressed(PointerEventArgs e)
        {
            if (e.TouchIndex != 0)
            {
                return false;
            }
            _resetInactivityTimer = true;

            // Record details of the touch.
            _capturedPointerId = e.PointerId;
            _isMultitouch = e.IsMultitouch;
            _isDragging = false;
            _velocity = 0;
            _dragTouchOrigin = e.GetPosition(this);
            _dragScrollOrigin = _scrollingRegion.Position;
            _lastScrollPosition = _scrollingRegion.Position;

            // Update the current mouse mode.
            UpdateMouseMode(e);

            // Stop any ongoing animations.
            StopAnimationInternal();

            // Check the position of the touch.
            var position = e.GetPosition(this);
            // The hit test uses rectangles from the last Update and applies only in mouse mode, so
            // a touch on the bar falls through to a normal press.
            if (_isMouseMode
                && _verticalMouseBarBounds.Contains(position))
            {
                CapturePointer(e.PointerId);
                _isScrollThumbTracking = true;
                UpdateScrollPosition(position);
                return true;
            }

            // Set a sentinel bool indicating if we tapped on the thumb.
            _isScrollThumbTracking = false;

            // Raise the press event.
            OnPress(e);
            // Returning false lets other controls also handle the press.
            return false;
        }

        /// <summary>
        /// Hover moves handle only the wheel and are never consumed here. Captured moves either
        /// drag, track the bar, or test whether the drag threshold has been crossed.
        /// </summary>
        public override bool HandlePointerMoved(PointerEventArgs e)
        {
            // Update the current mouse mode.
            UpdateMouseMode(e);
            _resetInactivityTimer = true;

            if (e.IsHovering)
            {
                if (e.ScrollWheelDelta != 0)
                {
                    // Scroll if we received any mouse wheel events.
                    ScrollByWheelDelta(e.ScrollWheelDelta);
                }

                // IMPORTANT: DO NOT mark these mouse events as stopping further propagation!
                // Because we want the mouse to cause other controls to unhighlight (e.g. labels, etc.)
                return base.HandlePointerMoved(e);
            }

            // Moves from any pointer other than the captured one are ignored.
            if (e.PointerId != _capturedPointerId)
            {
                return false;
            }

            var shouldStopPropagation = false;

            // At this point we have received a _captured_ mouse or touch movement event.
            if (Orientation == ScrollOrientation.Vertical)
            {
                if (_isDragging)
                {
                    // Update the scroll position.
                    var verticalDelta = e.GetPosition(this).Y - _dragTouchOrigin.Y;
                    // The position is recomputed from the press origins rather than accumulated,
                    // so dropped move events do not make it drift.
                    _scrollingRegion.Position = new Vector2(0, _dragScrollOrigin.Y - verticalDelta);
                    shouldStopPropagation = true;
                }
                else if (_isScrollThumbTracking)
                {
                    UpdateScrollPosition(e.GetPosition(this));
                    shouldStopPropagation = true;
                }
                else
                {
                    // Check to see if the touch movement is sufficient to trigger dragging.
                    var verticalDragDelta = e.GetPosition(this).Y - _dragTouchOrigin.Y;
                    // Example: a press at Y 100 followed by a move to Y 85 gives a delta of -15,
                    // which exceeds 10, so dragging starts and the position becomes the origin
                    // plus 15 at once.
                    if (Math.Abs(verticalDragDelta) > _minimumDragDelta)
                    {
                        // Capture the pointer.
                        CapturePointer(e.PointerId);
                        _isDragging = true;
                        _scrollingRegion.Position = new Vector2(_scrollingRegion.Position.X, _dragScrollOrigin.Y - verticalDragDelta);
                        // Released is raised as the press turns into a drag, so press listeners
                        // see the press end before scrolling takes over.
                        OnRelease();
                        shouldStopPropagation = true;
                    }
                }
            }
            else
            {
                if (_isDragging)
                {
                    // Update the scroll position.
                    var horizontalDelta = e.GetPosition(this).X - _dragTouchOrigin.X;
                    _scrollingRegion.Position = new Vector2(_dragScrollOrigin.X - horizontalDelta, 0);
                    shouldStopPropagation = true;
                }
                else if (_isScrollThumbTracking)
                {
                    UpdateScrollPosition(e.GetPosition(this));
                    shouldStopPropagation = true;
                }
                else
                {
                    // Check to see if the touch movement is sufficient to trigger dragging.
                    var horizontalDragDelta = e.GetPosition(this).X - _dragTouchOrigin.X;
                    if (Math.Abs(horizontalDragDelta) > _minimumDragDelta)
                    {
                        // Capture the pointer.
                        CapturePointer(e.PointerId);
                        _isDragging = true;
                        _scrollingRegion.Position = new Vector2(_dragScrollOrigin.X - horizontalDragDelta, _scrollingRegion.Position.Y);
                        OnRelease();
                        shouldStopPropagation = true;
                    }
                }
            }
            return shouldStopPropagation;
        }

        /// <summary>
        /// Ends the gesture for the captured pointer. A tap discards momentum, settles back on the
        /// current snap point and raises Tapped. A drag or bar tracking sets the coasting
        /// deceleration, snaps in the direction of the release velocity and consumes the event.
        /// </summary>
        public override bool HandlePointerReleased(PointerEventArgs e)
        {
            if (e.PointerId != _capturedPointerId)
            {
                return false;
            }

            // Release capture.
            ReleasePointer(e.PointerId);
            OnRelease();
            // The flags are read here before they are cleared below.
            var shouldTap = !_isDragging && !_isScrollThumbTracking && !_isMultitouch;
            _capturedPointerId = NoPointerId;
            _isDragging = false;
            _isScrollThumbTracking = false;
            var shouldStopPropagation = false;

            // Check to see if we should switch to tap mode.
            if (shouldTap)
            {
                _velocity = 0;
                StopAnimationInternal();
                ReturnToSnapPoint();
                OnTap(e);
            }
            else
            {
                // Set so that the release velocity would reach zero after _timeToCoast. If the
                // region reports a snap point, ScrollToSnapPoint zeroes _velocity and the
                // animation takes the place of coasting.
                _deceleration = -_velocity / (float)_timeToCoast.TotalMilliseconds;
                ScrollToSnapPoint();
                shouldStopPropagation = true;
            }
            return shouldStopPropagation;
        }

        public override void HandlePointerCaptureLost(int pointerId)
        {
            HandlePointerLost();
        }

        /// <summary>
        /// Also called when capture is lost. An interrupted drag discards its velocity, so the snap
        /// target is the nearest point by distance. Released is raised whether or not a drag was
        /// active.
        /// </summary>
        public override void HandlePointerLost()
        {
            _capturedPointerId = NoPointerId;
            if (_isDragging)
            {
                _isDragging = false;
                _velocity = 0;
                StopAnimationInternal();
                ScrollToSnapPoint();
            }
            OnRelease();
        }

        /// <summary>
        /// Maps a pointer coordinate along the bar onto the scroll range without clamping. With a
        /// bar height of 400, a Y of 100 and a range of 0 to 1200, this gives 0.25 × 1200 = 300;
        /// Update caps any overshoot at bounceheight.
        /// </summary>
        private void UpdateScrollPosition(Vector2 position)
        {
            if (Orientation == ScrollOrientation.Vertical)
            {
                var virtualPosition = position.Y / _verticalMouseBarBounds.Height;
                _scrollingRegion.Position = new Vector2(_scrollingRegion.Position.X, _verticalScrollMinValue + virtualPosition * (_verticalScrollMaxValue - _verticalScrollMinValue));
            }
            else
            {
                var virtualPosition = position.X / _verticalMouseBarBounds.Width;
                _scrollingRegion.Position = new Vector2(_verticalScrollMinValue + virtualPosition * (_verticalScrollMaxValue - _verticalScrollMinValue), _scrollingRegion.Position.Y);
            }
        }

        /// <summary>
        /// Any mouse event enters mouse mode. A non-mouse event leaves it only once the bar has
        /// faded out or is hidden, so the bar style does not switch while the bar is visible.
        /// </summary>
        private void UpdateMouseMode(PointerEventArgs e)
        {
            if (e.IsMouse)
            {
                _isMouseMode = true;
            }
            else if (_isMouseMode)
            {
                // Only time the mouse mode out if we're not actively fading in/showing the scroll bar.
                if (_fadeAnimation.Value == 0 || !_isVerticalScrollBarVisible)
                {
                    _isMouseMode = false;
                }
            }
        }

        /// <summary>
        /// Without snapping, the position moves by delta × SmallIncrement and is clamped to the
        /// limits. With snapping, deltas accumulate until the total's magnitude exceeds 1, and then
        /// the next snap point in the wheel's direction is animated to.
        /// </summary>
        private void ScrollByWheelDelta(float delta)
        {
            // Calculate the new normalized position.
            if (_scrollingRegion.IsSnapEnabled)
            {
                // If the sign of the wheel delta has switched, reset the cumulative delta.
                if (Math.Sign(delta) != Math.Sign(_cumulativeWheelDelta))
                {
                    _cumulativeWheelDelta = 0;
                }
                if (_verticalScrollAnimation.IsRunning)
                {
                    _cumulativeWheelDelta = 0;
                }
                else
                {
                    _cumulativeWheelDelta += delta;
                }
                if (_cumulativeWheelDelta > 1f || _cumulativeWheelDelta < -1f)
                {
                    _cumulativeWheelDelta = 0;

                    Vector2 velocity;
                    if (Orientation == ScrollOrientation.Vertical)
                    {
                        velocity = new Vector2(0, delta);
                    }
                    else
                    {
                        velocity = new Vector2(delta, 0);
                    }

                    // We dynamically search for snapPoints.
                    if (_scrollingRegion.TryFindNearestSnapPoint(_scrollingRegion.Position, velocity, out var snapPosition, out var snapIndex) && snapPosition != _currentSnapPoint)
                    {
                        _currentSnapPoint = snapPosition;
                        _velocity = 0;
                        AnimateToPosition(snapPosition);
                        if (_scrollingEvents != null)
                        {
                            _scrollingEvents.OnScrolledToSnapPoint(new ScrolledToSnapPointEventArgs(snapIndex));
                        }
                        ScrolledToSnapPoint?.Invoke(this, new ScrolledToSnapPointEventArgs(snapIndex));
                    }
                }
            }
            else
            {
                if (Orientation == ScrollOrientation.Vertical)
                {
                    // Clip the new position.
                    var virtualPosition = _scrollingRegion.Position.Y + (delta * SmallIncrement.Y);
                    // Example: position 300, delta -2 and SmallIncrement.Y 1 give 298, which is
                    // then clamped into the limits from the last Update.
                    virtualPosition = MathHelper.Clamp(virtualPosition, _verticalScrollMinValue, _verticalScrollMaxValue);
                    var newPosition = new Vector2(_scrollingRegion.Position.X, virtualPosition);
                    _scrollingRegion.Position = newPosition;
                }
                else
                {
                    // Clip the new position.
                    var virtualPosition = _scrollingRegion.Position.X + (delta * SmallIncrement.X);
                    virtualPosition = MathHelper.Clamp(virtualPosition, _verticalScrollMinValue, _verticalScrollMaxValue);
                    var newPosition = new Vector2(virtualPosition, _scrollingRegion.Position.Y);
                    _scrollingRegion.Position = newPosition;
                }
            }
        }

        /// <summary>
        /// Default 250 ms animation used for snaps and springback.
        /// </summary>
        private void AnimateToPosition(Vector2 newPosition)
        {
            AnimateToPosition(newPosition, TimeSpan.FromMilliseconds(250));
        }

        private void AnimateToPosition(Vector2 newPosition, TimeSpan duration)
        {
            // A request to move to the current position leaves any running animation untouched.
            if (newPosition == _scrollingRegion.Position)
            {
                return;
            }
            _verticalScrollAnimation.Start(_scrollingRegion.Position, newPosition, TimeSpan.Zero, duration, null, null);
        }

        /// <summary>
        /// After the delay, animates to the position over 250 ms, waits 250 ms, animates back over
        /// 250 ms, then recurses with interval as the delay and one fewer repeat, stopping at zero.
        /// The start position is captured once per call, so each round returns to where that round
        /// began.
        /// </summary>
        public void PeekToPosition(Vector2 position, TimeSpan delay, TimeSpan interval, int repeatCount)
        {
            if (repeatCount <= 0)
            {
                return;
            }

            var startPosition = _scrollingRegion.Position;
            _verticalScrollAnimation.Start(startPosition, position, delay, TimeSpan.FromMilliseconds(250), () =>
            {
                _verticalScrollAnimation.Start(_scrollingRegion.Position, startPosition, TimeSpan.FromMilliseconds(250), TimeSpan.FromMilliseconds(250), () =>
                {
                    PeekToPosition(position, interval, interval, repeatCount - 1);
                }, null);
            }, null);
        }

        private void StopAnimationInternal()
        {
            _verticalScrollAnimation.Stop();
        }

        /// <summary>
        /// A NaN in either component marks the snap point as invalid.
        /// </summary>
        private static bool IsValidSnapPoint(Vector2 snapPoint)
        {
            return !(float.IsNaN(snapPoint.X) || float.IsNaN(snapPoint.Y));
        }

        /// <summary>
        /// Records the snap point and clears momentum. A non-default duration animates there;
        /// otherwise the position is set immediately. No snap events are raised.
        /// </summary>
        public void PositionAtSnapPoint(Vector2 snapPoint, TimeSpan duration = default)
        {
            _currentSnapPoint = snapPoint;
            _velocity = 0;
            if (duration != default)
            {
                AnimateToPosition(snapPoint, duration);
            }
            else
            {
                _scrollingRegion.Position = snapPoint;
            }
        }

        /// <summary>
        /// Used after a tap; when no snap point is recorded, the position stays where it is.
        /// </summary>
        private void ReturnToSnapPoint()
        {
            _velocity = 0;
            if (IsValidSnapPoint(_currentSnapPoint))
            {
                AnimateToPosition(_currentSnapPoint);
            }
        }

        /// <summary>
        /// The sign of the velocity picks the direction: positive goes to the next snap point at or
        /// past the position, negative to the previous one at or before it, and zero to whichever
        /// is nearer by the midpoint.
        /// </summary>
        private void ScrollToSnapPoint()
        {
            Vector2 velocity;
            if (Orientation == ScrollOrientation.Vertical)
            {
                velocity = new Vector2(0, _velocity);
            }
            else
            {
                velocity = new Vector2(_velocity, 0);
            }

            // Scroll to the nearest snap point.
            if (_scrollingRegion.TryFindNearestSnapPoint(_scrollingRegion.Position, velocity, out var snapPosition, out var snapIndex))
            {
                _currentSnapPoint = snapPosition;
                _velocity = 0;
                AnimateToPosition(snapPosition);

                if (_scrollingEvents != null)
                {
                    _scrollingEvents.OnScrolledToSnapPoint(new ScrolledToSnapPointEventArgs(snapIndex));
                }
                ScrolledToSnapPoint?.Invoke(this, new ScrolledToSnapPointEventArgs(snapIndex));
            }
        }

        private void OnPress(PointerEventArgs e)
        {
            Pressed?.Invoke(this, e);
        }

        private void OnRelease()
        {
            Released?.Invoke(this, GameBase.EmptyEventArgs);
        }

        private void OnTap(PointerEventArgs e)
        {
            Tapped?.Invoke(this, e);
        }

        /// <summary>
        /// Dispatches on orientation; any value other than Vertical uses the X search.
        /// </summary>
        public static bool TryFindNearestSnapPoint(ScrollOrientation orientation, IEnumerable<Vector2> snapPoints, Vector2 position, Vector2 velocity, out Vector2 snapPosition, out int snapIndex)
        {
            if (orientation == ScrollOrientation.Vertical)
            {
                return TryFindNearestSnapPointVertical(snapPoints, position, velocity, out snapPosition, out snapIndex);
            }
            return TryFindNearestSnapPointHorizontal(snapPoints, position, velocity, out snapPosition, out snapIndex);
        }

        /// <summary>
        /// Expects points sorted ascending by Y. It walks until the first point at or beyond the
        /// position, keeping the last point at or before it as previous. Example: with Y values 0,
        /// 500 and 1000 at position 700, previous is 500 and next is 1000; zero velocity compares
        /// against the midpoint 750, so 500 wins. Past the last point, previous and next are both
        /// the last point.
        /// </summary>
        private static bool TryFindNearestSnapPointVertical(IEnumerable<Vector2> snapPoints, Vector2 position, Vector2 velocity, out Vector2 snapPosition, out int snapIndex)
        {
            snapPosition = position;
            snapIndex = -1;
            // A null list returns false. A non-null empty list returns true, with snapPosition
            // equal to position and snapIndex -1.
            if (snapPoints == null)
            {
                return false;
            }

            var isAnyFound = false;
            var previousPoint = Vector2.Zero;
            var previousIndex = -1;
            var nextPoint = Vector2.Zero;
            var nextIndex = -1;
            var index = -1;
            foreach (var item in snapPoints)
            {
                index++;
                // The first item seeds both sides, so a position before the first point yields
                // that point whatever the velocity.
                if (!isAnyFound)
                {
                    previousPoint = item;
                    previousIndex = index;
                    nextPoint = item;
                    nextIndex = index;
                    isAnyFound = true;
                }
                if (item.Y <= position.Y)
                {
                    previousPoint = item;
                    previousIndex = index;
                }
                nextPoint = item;
                nextIndex = index;
                if (item.Y >= position.Y)
                {
                    break;
                }
            }
            if (isAnyFound)
            {
                if (velocity.Y < 0)
                {
                    snapPosition = previousPoint;
                    snapIndex = previousIndex;
                }
                else if (velocity.Y > 0)
                {
                    snapPosition = nextPoint;
                    snapIndex = nextIndex;
                }
                else
                {
                    var delta = (nextPoint.Y - previousPoint.Y) / 2;
                    if (position.Y < previousPoint.Y + delta)
                    {
                        snapPosition = previousPoint;
                        snapIndex = previousIndex;
                    }
                    else
                    {
                        snapPosition = nextPoint;
                        snapIndex = nextIndex;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Performs the same search as the vertical version, using X coordinates.
        /// </summary>
        private static bool TryFindNearestSnapPointHorizontal(IEnumerable<Vector2> snapPoints, Vector2 position, Vector2 velocity, out Vector2 snapPosition, out int snapIndex)
        {
            snapPosition = position;
            snapIndex = -1;
            if (snapPoints == null)
            {
                return false;
            }

            var isAnyFound = false;
            var previousPoint = Vector2.Zero;
            var previousIndex = -1;
            var nextPoint = Vector2.Zero;
            var nextIndex = -1;
            var index = -1;
            foreach (var item in snapPoints)
            {
                index++;
                if (!isAnyFound)
                {
                    previousPoint = item;
                    previousIndex = index;
                    nextPoint = item;
                    nextIndex = index;
                    isAnyFound = true;
                }
                if (item.X <= position.X)
                {
                    previousPoint = item;
                    previousIndex = index;
                }
                nextPoint = item;
                nextIndex = index;
                if (item.X >= position.X)
                {
                    break;
                }
            }
            if (isAnyFound)
            {
                if (velocity.X < 0)
                {
                    snapPosition = previousPoint;
                    snapIndex = previousIndex;
                }
                else if (velocity.X > 0)
                {
                    snapPosition = nextPoint;
                    snapIndex = nextIndex;
                }
                else
                {
                    var delta = (nextPoint.X - previousPoint.X) / 2;
                    if (position.X < previousPoint.X + delta)
                    {
                        snapPosition = previousPoint;
                        snapIndex = previousIndex;
                    }
                    else
                    {
                        snapPosition = nextPoint;
                        snapIndex = nextIndex;
                    }
                }
            }
            return true;
        }
    }
}
