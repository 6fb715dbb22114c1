/*
 * Drives horizontal scrolling of an IScrollingRegion from pointer input: dragging the bottom bar,
 * touch or mouse drags with momentum, wheel steps, and snapping to snap points. The pointer
 * handlers set flags (_touchDown, _isDragging, _isScrollThumbTracking) and record origins. Update
 * then turns those flags into motion: it applies any running animation, smooths or decays
 * velocity, clamps to the range plus a bounce margin, springs back into range, and rebuilds the
 * bar rectangles that Draw paints with a fading alpha. On release, a tap returns to the remembered
 * snap point, while a drag asks the region for the next snap point in the direction of motion.
 */
using System;
using Microsoft.Xna.Framework;

namespace NorreTo.Game.Controls;

public class HorizontalScrollController : Control
{
	/// <summary>
	/// Drives the scrollbar alpha; Draw skips the bars once this reaches 0.
	/// </summary>
	private readonly FloatAnimation _fadeAnimation = new FloatAnimation(new CubicEase(EasingMode.EaseOut));
	private IScrollingRegion _scrollingRegion;
	private const int ScrollBarWidth = 20;
	private const int TouchBarWidth = 1;
	private const int TouchThumbWidth = 3;
	private bool _isHorizontalScrollBarVisible;
	private Rectangle _horizontalMouseBarBounds;
	private Rectangle _horizontalMouseThumbBounds;
	private Rectangle _horizontalTouchBarBounds;
	private Rectangle _horizontalTouchThumbBounds;
	private float _horizontalScrollMinValue;
	private float _horizontalScrollMaxValue;
	private bool _isScrollThumbTracking;
	private bool _isMouseMode;
	private bool _resetInactivityTimer;
	/// <summary>
	/// Position may overshoot the scroll range by up to this much before Update clamps it hard;
	/// inside this margin it springs back by animation.
	/// </summary>
	private const float bounceDistance = 200f;
	private bool _touchDown;
	private bool _isMultitouch;
	private Vector2 _dragTouchOrigin;
	private Vector2 _dragScrollOrigin;
	/// <summary>
	/// Pixels the pointer must move from the press point before a press turns into a drag.
	/// </summary>
	private float _minimumDragDelta = 10f;
	private bool _isDragging;
	/// <summary>
	/// Release velocity is turned into a constant deceleration that would bring it to zero over
	/// this span.
	/// </summary>
	private readonly TimeSpan _timeToCoast = TimeSpan.FromMilliseconds(1500.0);
	private Vector2 _lastScrollPosition;
	/// <summary>
	/// In scroll units per millisecond; its sign is the scroll direction.
	/// </summary>
	private float _velocity;
	private float _deceleration;

	private readonly Vector2Animation _horizontalScrollAnimation = new Vector2Animation(new CubicEase(EasingMode.EaseOut)
	{
		EasingMode = EasingMode.EaseOut
	});

	/// <summary>
	/// NaN coordinates mean no snap point is remembered; IsValidSnapPoint tests for this.
	/// </summary>
	private Vector2 _currentSnapPoint = InvalidSnapPoint;

	private static readonly Vector2 InvalidSnapPoint = new Vector2(float.NaN, float.NaN);

	public event EventHandler<PointerEventArgs> Pressed;

	public event EventHandler Released;

	public event EventHandler<PointerEventArgs> Tapped;

	public event EventHandler<ScrolledToSnapPointEventArgs> ScrolledToSnapPoint;

	public HorizontalScrollController(IScrollingRegion scrollingRegion)
	{
		if (scrollingRegion == null)
		{
			throw new ArgumentNullException("scrollingRegion");
		}
		_scrollingRegion = scrollingRegion;
		HitTestVisible = true;
		SmallIncrement = Vector2.One;
		ShowTouchScrollbars = true;
	}

	public Rectangle HorizontalScrollBarBounds
	{
		get
		{
			Rectangle renderBounds = RenderBounds;
			// A strip ScrollBarWidth tall along the bottom edge of the control.
			return new Rectangle(renderBounds.Left, renderBounds.Bottom - ScrollBarWidth, renderBounds.Width, ScrollBarWidth);
		}
	}

	public Vector2 SmallIncrement { get; set; }

	public bool ShowTouchScrollbars { get; set; }

	/// <summary>
	/// Returns to position zero with all input state cleared, and remembers the snap point nearest
	/// zero, picked by the midpoint rule because velocity is zero.
	/// </summary>
	public void Reset()
	{
		StopAnimationInternal();
		_scrollingRegion.Position = Vector2.Zero;
		_touchDown = false;
		_isDragging = false;
		_velocity = 0f;
		_isMouseMode = false;
		_isScrollThumbTracking = false;
		_currentSnapPoint = InvalidSnapPoint;
		if (_scrollingRegion.TryFindNearestSnapPoint(Vector2.Zero, Vector2.Zero, out var snapPosition, out var _))
		{
			_currentSnapPoint = snapPosition;
		}
	}

	public override void Update(GameTime gameTime)
	{
		base.Update(gameTime);
		// A pending reset restarts the fade instead of advancing it; the third argument is the
		// hold before fading, 5 s for mouse and 1 s for touch.
		if (_resetInactivityTimer)
		{
			if (_isMouseMode)
			{
				_fadeAnimation.Start(1f, 0f, TimeSpan.FromMilliseconds(5000.0), TimeSpan.FromMilliseconds(500.0));
			}
			else
			{
				_fadeAnimation.Start(1f, 0f, TimeSpan.FromMilliseconds(1000.0), TimeSpan.FromMilliseconds(500.0));
			}
			_resetInactivityTimer = false;
		}
		else if (_fadeAnimation.IsRunning)
		{
			_fadeAnimation.Update(gameTime);
		}
		// A running animation overwrites the position before the drag or momentum code below reads
		// it.
		if (_horizontalScrollAnimation.IsRunning)
		{
			_horizontalScrollAnimation.Update(gameTime);
			_scrollingRegion.Position = _horizontalScrollAnimation.Value;
		}
		float elapsedMilliseconds = (float)gameTime.ElapsedGameTime.TotalMilliseconds;
		if (_isDragging)
		{
			// Velocity is the position change since last frame per millisecond, smoothed 20/80;
			// e.g. old 0.5 and 30 px in 16 ms (1.875) give 0.1 + 1.5 = 1.6.
			float dragVelocity = (_scrollingRegion.Position.X - _lastScrollPosition.X) / elapsedMilliseconds;
			_velocity = 0.2f * _velocity + 0.8f * dragVelocity;
			_lastScrollPosition = _scrollingRegion.Position;
		}
		else if (_velocity != 0f)
		{
			// _deceleration has the opposite sign to the velocity at release, so adding it shrinks
			// the magnitude; a step that would cross zero stops instead. E.g. 3 gives -0.002/ms,
			// leaving 2.968 after 16 ms.
			float velocityChange = _deceleration * elapsedMilliseconds;
			if (Math.Sign(_velocity) == Math.Sign(_velocity + velocityChange))
			{
				_velocity += velocityChange;
				if (Math.Abs(_velocity) < 0.001f)
				{
					_velocity = 0f;
				}
				// Keeps the scrollbars shown while coasting.
				_resetInactivityTimer = true;
			}
			else
			{
				_velocity = 0f;
			}
			_scrollingRegion.Position = new Vector2(_scrollingRegion.Position.X + _velocity * elapsedMilliseconds, _scrollingRegion.Position.Y);
		}
		Rectangle renderBounds = RenderBounds;
		Rectangle virtualBounds = _scrollingRegion.VirtualBounds;
		// Range runs from the virtual left to virtual width minus viewport width, never below the
		// minimum; e.g. 1000 wide in 400 gives a maximum of 600.
		_horizontalScrollMinValue = virtualBounds.Left;
		_horizontalScrollMaxValue = virtualBounds.Width - renderBounds.Width;
		if (_horizontalScrollMaxValue < _horizontalScrollMinValue)
		{
			_horizontalScrollMaxValue = _horizontalScrollMinValue;
		}
		// Hard limit on overshoot; hitting it kills the momentum.
		float minPosition = _horizontalScrollMinValue - bounceDistance;
		float maxPosition = _horizontalScrollMaxValue + bounceDistance;
		if (_scrollingRegion.Position.X < minPosition)
		{
			_scrollingRegion.Position = new Vector2(minPosition, _scrollingRegion.Position.Y);
			_velocity = 0f;
		}
		else if (_scrollingRegion.Position.X > maxPosition)
		{
			_scrollingRegion.Position = new Vector2(maxPosition, _scrollingRegion.Position.Y);
			_velocity = 0f;
		}
		// Once not held and slower than 2 units/ms, an out-of-range position animates back to the
		// nearer bound in 250 ms.
		if (!_isDragging && Math.Abs(_velocity) < 2f && !_isScrollThumbTracking)
		{
			if (_scrollingRegion.Position.X < _horizontalScrollMinValue)
			{
				_velocity = 0f;
				if (!_horizontalScrollAnimation.IsRunning)
				{
					AnimateToPosition(new Vector2(_horizontalScrollMinValue, 0f));
				}
			}
			else if (_scrollingRegion.Position.X > _horizontalScrollMaxValue)
			{
				_velocity = 0f;
				if (!_horizontalScrollAnimation.IsRunning)
				{
					AnimateToPosition(new Vector2(_horizontalScrollMaxValue, 0f));
				}
			}
		}
		_horizontalMouseBarBounds = HorizontalScrollBarBounds;
		// The touch bar is a 1 px line through the vertical centre of the mouse bar.
		_horizontalTouchBarBounds = new Rectangle(renderBounds.Left, _horizontalMouseBarBounds.Center.Y, renderBounds.Width, TouchBarWidth);
		if (virtualBounds.Width > renderBounds.Width)
		{
			// The thumb width is the visible fraction of the bar, at least 50; e.g. 400 of 1000
			// gives 160. At position 300 of max 600 its left edge is 0.5 × 240 = 120.
			int thumbWidth = (int)((float)renderBounds.Width / (float)virtualBounds.Width * (float)renderBounds.Width);
			if (thumbWidth < 50)
			{
				thumbWidth = 50;
			}
			int thumbLeft = (int)(_scrollingRegion.Position.X / _horizontalScrollMaxValue * (float)(renderBounds.Width - thumbWidth));
			_horizontalMouseThumbBounds = new Rectangle(thumbLeft, _horizontalMouseBarBounds.Top, thumbWidth, _horizontalMouseBarBounds.Height);
			_horizontalTouchThumbBounds = new Rectangle(thumbLeft, _horizontalTouchBarBounds.Center.Y - 1, thumbWidth, TouchThumbWidth);
			_isHorizontalScrollBarVisible = true;
		}
		else
		{
			_isHorizontalScrollBarVisible = false;
		}
	}

	/// <summary>
	/// Both styles scale alpha by the fade value; touch bars are drawn only when
	/// ShowTouchScrollbars is set.
	/// </summary>
	public override void Draw(DrawContext context, GameTime gameTime)
	{
		base.Draw(context, gameTime);
		if (!_isHorizontalScrollBarVisible)
		{
			return;
		}
		float value = _fadeAnimation.Value;
		if (value > 0f)
		{
			if (_isMouseMode)
			{
				context.DrawRectangle(_horizontalMouseBarBounds, Color.FromNonPremultiplied(0, 0, 0, (int)(64f * value)));
				context.DrawRectangle(_horizontalMouseThumbBounds, Color.FromNonPremultiplied(255, 255, 255, (int)(128f * value)));
			}
			else if (ShowTouchScrollbars)
			{
				context.DrawRectangle(_horizontalTouchBarBounds, Color.FromNonPremultiplied(0, 0, 0, (int)(64f * value)));
				context.DrawRectangle(_horizontalTouchThumbBounds, Color.FromNonPremultiplied(255, 255, 255, (int)(128f * value)));
			}
		}
	}

	/// <summary>
	/// Stopping the animation here cancels any snap, bounce or peek, so the content stays under the
	/// pointer.
	/// </summary>
	public override bool HandlePointerPressed(PointerEventArgs e)
	{
		_resetInactivityTimer = true;
		_touchDown = true;
		_isMultitouch = e.IsMultitouch;
		_isDragging = false;
		_velocity = 0f;
		_dragTouchOrigin = e.GetPosition(this);
		_dragScrollOrigin = _scrollingRegion.Position;
		_lastScrollPosition = _scrollingRegion.Position;
		UpdateMouseMode(e);
		StopAnimationInternal();
		Vector2 position = e.GetPosition(this);
		// A press on the bar jumps straight to the matching position and tracks the thumb; any
		// other press is reported through Pressed.
		if (_horizontalMouseBarBounds.Contains(position))
		{
			CapturePointer(e.PointerId);
			_isScrollThumbTracking = true;
			UpdateScrollPosition(position);
		}
		else
		{
			_isScrollThumbTracking = false;
			OnPress(e);
		}
		return true;
	}

	public override bool HandlePointerMoved(PointerEventArgs e)
	{
		UpdateMouseMode(e);
		_resetInactivityTimer = true;
		// Hovering only scrolls by wheel, one animated step of delta × SmallIncrement.X.
		if (e.IsHovering)
		{
			if (e.ScrollWheelDelta != 0f)
			{
				ScrollByValue(new Vector2(e.ScrollWheelDelta * SmallIncrement.X, 0f));
			}
			return base.HandlePointerMoved(e);
		}
		// The content moves opposite to the pointer, measured from the press origins and not frame
		// to frame.
		if (_isDragging)
		{
			float dragOffset = e.GetPosition(this).X - _dragTouchOrigin.X;
			_scrollingRegion.Position = new Vector2(_dragScrollOrigin.X - dragOffset, 0f);
		}
		else if (_isScrollThumbTracking)
		{
			UpdateScrollPosition(e.GetPosition(this));
		}
		else if (_touchDown)
		{
			float dragOffset = e.GetPosition(this).X - _dragTouchOrigin.X;
			// Passing the threshold captures the pointer and raises Released, so Pressed listeners
			// see the press end as a drag begins.
			if (Math.Abs(dragOffset) > _minimumDragDelta)
			{
				CapturePointer(e.PointerId);
				_isDragging = true;
				_scrollingRegion.Position = new Vector2(_dragScrollOrigin.X - dragOffset, _scrollingRegion.Position.Y);
				OnRelease();
			}
		}
		return true;
	}

	public override bool HandlePointerReleased(PointerEventArgs e)
	{
		ReleasePointer(e.PointerId);
		OnRelease();
		// A tap is a single-pointer press that never dragged or tracked the thumb.
		bool isTap = _touchDown && !_isDragging && !_isScrollThumbTracking && !_isMultitouch;
		_touchDown = false;
		_isDragging = false;
		_isScrollThumbTracking = false;
		if (isTap)
		{
			_velocity = 0f;
			StopAnimationInternal();
			ReturnToSnapPoint();
			OnTap(e);
		}
		else
		{
			// If ScrollToSnapPoint finds a point it zeroes velocity, so coasting with this
			// deceleration happens only when the region reports no snap point.
			_deceleration = (0f - _velocity) / (float)_timeToCoast.TotalMilliseconds;
			ScrollToSnapPoint();
		}
		return true;
	}

	public override void HandlePointerCaptureLost(int pointerId)
	{
		HandlePointerLost();
	}

	/// <summary>
	/// Velocity is zeroed first, so the snap point is chosen by position alone.
	/// </summary>
	public override void HandlePointerLost()
	{
		_touchDown = false;
		_isDragging = false;
		_velocity = 0f;
		StopAnimationInternal();
		ScrollToSnapPoint();
		OnRelease();
	}

	private void UpdateScrollPosition(Vector2 position)
	{
		// Maps the pointer X across the bar width linearly onto the range; e.g. x 100 on a
		// 400-wide bar lands a quarter of the way from min to max.
		float ratio = position.X / (float)_horizontalMouseBarBounds.Width;
		_scrollingRegion.Position = new Vector2(_horizontalScrollMinValue + ratio * (_horizontalScrollMaxValue - _horizontalScrollMinValue), _scrollingRegion.Position.Y);
	}

	private void UpdateMouseMode(PointerEventArgs e)
	{
		if (e.IsMouse)
		{
			_isMouseMode = true;
		}
		else if (_isMouseMode && (_fadeAnimation.Value == 0f || !_isHorizontalScrollBarVisible))
		{
			_isMouseMode = false;
		}
	}

	private void ScrollByValue(Vector2 value)
	{
		float newX = _scrollingRegion.Position.X + value.X;
		// Wheel steps are clamped to the range, unlike drags, which may overshoot.
		newX = MathHelper.Clamp(newX, _horizontalScrollMinValue, _horizontalScrollMaxValue);
		Vector2 target = new Vector2(newX, _scrollingRegion.Position.Y);
		_horizontalScrollAnimation.Start(_scrollingRegion.Position, target, TimeSpan.Zero, TimeSpan.FromMilliseconds(100.0));
	}

	private void AnimateToPosition(Vector2 newPosition)
	{
		// Skips starting when already there, so repeated calls from Update do not restart the
		// animation.
		if (!(newPosition == _scrollingRegion.Position))
		{
			_horizontalScrollAnimation.Start(_scrollingRegion.Position, newPosition, TimeSpan.Zero, TimeSpan.FromMilliseconds(250.0));
		}
	}

	/// <summary>
	/// Animates to position after delay, waits 250 ms, returns over 250 ms, then repeats with
	/// interval as the delay until repeatCount reaches zero.
	/// </summary>
	public void PeekToPosition(Vector2 position, TimeSpan delay, TimeSpan interval, int repeatCount)
	{
		if (repeatCount <= 0)
		{
			return;
		}
		Vector2 startPosition = _scrollingRegion.Position;
		_horizontalScrollAnimation.Start(startPosition, position, delay, TimeSpan.FromMilliseconds(250.0), delegate
		{
			_horizontalScrollAnimation.Start(_scrollingRegion.Position, startPosition, TimeSpan.FromMilliseconds(250.0), TimeSpan.FromMilliseconds(250.0), delegate
			{
				PeekToPosition(position, interval, interval, repeatCount - 1);
			});
		});
	}

	private void StopAnimationInternal()
	{
		_horizontalScrollAnimation.Stop();
	}

	private static bool IsValidSnapPoint(Vector2 snapPoint)
	{
		if (!float.IsNaN(snapPoint.X))
		{
			return !float.IsNaN(snapPoint.Y);
		}
		return false;
	}

	/// <summary>
	/// Used for taps, returning to the last snap point reached rather than searching again.
	/// </summary>
	private void ReturnToSnapPoint()
	{
		_velocity = 0f;
		if (IsValidSnapPoint(_currentSnapPoint))
		{
			AnimateToPosition(_currentSnapPoint);
		}
	}

	private void ScrollToSnapPoint()
	{
		// Velocity direction decides the snap point; a hit is remembered and reported with its
		// index.
		if (_scrollingRegion.TryFindNearestSnapPoint(_scrollingRegion.Position, new Vector2(_velocity, 0f), out var snapPosition, out var snapIndex))
		{
			_currentSnapPoint = snapPosition;
			_velocity = 0f;
			AnimateToPosition(snapPosition);
			this.ScrolledToSnapPoint?.Invoke(this, new ScrolledToSnapPointEventArgs(snapIndex));
		}
	}

	private void OnPress(PointerEventArgs e)
	{
		this.Pressed?.Invoke(this, e);
	}

	private void OnRelease()
	{
		this.Released?.Invoke(this, GameBase.EmptyEventArgs);
	}

	private void OnTap(PointerEventArgs e)
	{
		this.Tapped?.Invoke(this, e);
	}

	/// <summary>
	/// Relies on snapPoints being in ascending X order. Lower becomes the last point at or left of
	/// position, and upper the first at or right of it, each falling back to an end point. Negative
	/// velocity picks lower and positive picks upper; zero picks by midpoint. For X 0, 300, 600 at
	/// 350, the midpoint 450 gives 300, index 1. On null or empty input it returns false with
	/// position and -1.
	/// </summary>
	public static bool TryFindNearestSnapPoint(System.Collections.Generic.IEnumerable<Vector2> snapPoints, Vector2 position, Vector2 velocity, out Vector2 snapPosition, out int snapIndex)
	{
		snapPosition = position;
		snapIndex = -1;
		if (snapPoints == null)
		{
			return false;
		}
		bool found = false;
		Vector2 lowerSnapPoint = Vector2.Zero;
		int lowerIndex = -1;
		Vector2 upperSnapPoint = Vector2.Zero;
		int upperIndex = -1;
		int index = -1;
		foreach (Vector2 snapPoint in snapPoints)
		{
			index++;
			if (!found)
			{
				lowerSnapPoint = snapPoint;
				lowerIndex = index;
				upperSnapPoint = snapPoint;
				upperIndex = index;
				found = true;
			}
			if (snapPoint.X <= position.X)
			{
				lowerSnapPoint = snapPoint;
				lowerIndex = index;
			}
			upperSnapPoint = snapPoint;
			upperIndex = index;
			if (snapPoint.X >= position.X)
			{
				break;
			}
		}
		if (found)
		{
			if (velocity.X < 0f)
			{
				snapPosition = lowerSnapPoint;
				snapIndex = lowerIndex;
			}
			else if (velocity.X > 0f)
			{
				snapPosition = upperSnapPoint;
				snapIndex = upperIndex;
			}
			else
			{
				float midpoint = lowerSnapPoint.X + (upperSnapPoint.X - lowerSnapPoint.X) / 2f;
				if (position.X < midpoint)
				{
					snapPosition = lowerSnapPoint;
					snapIndex = lowerIndex;
				}
				else
				{
					snapPosition = upperSnapPoint;
					snapIndex = upperIndex;
				}
			}
		}
		return found;
	}
}
