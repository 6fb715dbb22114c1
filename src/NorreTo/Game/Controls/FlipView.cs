/*
 * Shows FlipViewItem pages side by side on an inner panel and scrolls it horizontally: each Update
 * places the panel at the negated scroll offset. Touch drags, horizontal scroll-wheel gestures,
 * indicator selections and ScrollToPage all animate that offset to a page snap point and report
 * the page change through OnNavigatedToPage. OnNavigatedToPage calls the leaving and entering item
 * hooks and raises NavigatedToPage. The indicator stores the selected page index and the page
 * count. AddChild, SelectedPageIndex and PageCount use the panel or indicator that Load creates.
 * Measure derives the scroll range and bounce limits that dragging and Update clamping rely on.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace NorreTo.Game.Controls
{
    public sealed class FlipView : Control
    {
        private FlipViewPanel _panel;
        private FlipViewIndicator _indicator;
        /// <summary>
        /// Pixels used for the indicator's height, for its vertical placement in Arrange and, by
        /// the panel, subtracted from each item's height.
        /// </summary>
        private int _indicatorHeight = 60;
        private TextureAsset _indicatorTexture;
        private TextureAsset _previousPageTexture;
        private TextureAsset _nextPageTexture;
        private TextureAsset _unselectedIndicatorTexture;
        /// <summary>
        /// While set, OnNavigatedToPage has no previous page to leave, so it skips both the
        /// same-page early return and the OnNavigatedFrom call.
        /// </summary>
        private bool _isFirstNavigation;
        private bool _showIndicator = true;
        private Thickness _indicatorMargin;

        /// <summary>
        /// Pixels the scroll offset may go past either end of the scroll range; Update clamps to
        /// these widened limits.
        /// </summary>
        const float bounceheight = 200.0f;

        /// <summary>
        /// Horizontal offset in pixels of the visible area into the panel; 0 shows the first page,
        /// and Update places the panel at its negation.
        /// </summary>
        private float _scrollPosition;
        private float _scrollMinValue;
        private float _scrollMaxValue;
        private float _bounceMinValue;
        private float _bounceMaxValue;
        /// <summary>
        /// Drag origins are captured when the first touch begins, and every later horizontal delta
        /// is measured from them.
        /// </summary>
        private Vector2 _dragTouchOrigin;
        private float _dragScrollOrigin;
        private bool _isDragging;
        /// <summary>
        /// -1 moves toward higher page indexes, 1 toward lower ones, and 0 means no direction
        /// committed yet; TryFindNearestSnapPoint uses it to pick the target page.
        /// </summary>
        private int _flipDirection;
        /// <summary>
        /// Drag delta at the last direction change; the finger must move more than _touchSlop
        /// beyond it to set or reverse _flipDirection.
        /// </summary>
        private float _fencePosition;
        private readonly float _touchSlop = 30.0f;
        private readonly FloatAnimation _scrollAnimation;

        /// <summary>
        /// Pixels between adjacent items, added to every snap step and to the panel width.
        /// </summary>
        public int ItemGutter;

        /// <summary>
        /// Set when touch index 0 begins and cleared on end or capture loss; Moved events only drag
        /// while it is set.
        /// </summary>
        private bool _isGesturePossible;
        private bool _isHorizontalScrollWheelGestureInProgress;
        private int _pointerId;
        /// <summary>
        /// Hysteresis: a wheel gesture starts at a magnitude of 90 and ends only after falling to
        /// 60 or less, so one swipe flips only one page.
        /// </summary>
        private const float HorizontalScrollWheelStartGestureThreshold = 90.0f;
        private const float HorizontalScrollWheelEndGestureThreshold = 60.0f;

        public event EventHandler<FlipViewNavigationEventArgs> NavigatedToPage;

        public FlipView()
        {
            HitTestVisible = true;
            Clip = true;
            _isFirstNavigation = true;
            // Eases out cubically; the animation value reaches _scrollPosition only through Update
            // while it runs.
            _scrollAnimation = new FloatAnimation(new CubicEase(EasingMode.EaseOut));
        }

        /// <inheritdoc />
        public override void Load()
        {
            base.Load();

            // Panel and indicator are null until here, which is why the property setters check for
            // null and cache their values for this method to apply.
            _panel = new FlipViewPanel();
            // base.AddChild is needed because this class's own AddChild override rejects
            // non-FlipViewItem controls and routes items into the panel.
            base.AddChild(_panel);

            _indicator = new FlipViewIndicator
                         {
                             PageTexture = _indicatorTexture,
                             UnselectedPageTexture = _unselectedIndicatorTexture,
                             NextPageTexture = _nextPageTexture,
                             PreviousPageTexture = _previousPageTexture,
                             ForegroundColor = ForegroundColor,
                             Visible = _showIndicator
                         };
            base.AddChild(_indicator);

            _indicator.PageSelected += Indicator_PageSelected;
        }

        public bool ShowIndicator
        {
            get { return _showIndicator; }
            set
            {
                if (_indicator != null)
                {
                    _indicator.Visible = value;
                }

                _showIndicator = value;
            }
        }

        /// <summary>
        /// Normalized position: with range 0 to 1640, offset 820 gives 0.5. During a bounce the
        /// value leaves 0 to 1, e.g. -100 gives about -0.06. With zero or one page the range is not
        /// positive, so the result is 0.
        /// </summary>
        public float ScrollPosition
        {
            get
            {
                var size = _scrollMaxValue - _scrollMinValue;
                if (size <= 0)
                {
                    return 0f;
                }

                return (_scrollMinValue + _scrollPosition) / size;
            }
        }

        /// <summary>
        /// Gets the index of the currently selected page.
        /// </summary>
        /// <value>The index of the selected page.</value>
        public int SelectedPageIndex
        {
            get { return _indicator.SelectedPageIndex; }
        }

        /// <summary>
        /// Gets the number of pages.
        /// </summary>
        /// <value>The number of pages.</value>
        public int PageCount
        {
            get { return _indicator.PageCount; }
        }

        /// <summary>
        /// When set, this sound plays on indicator selection and at the end of a drag.
        /// </summary>
        public SoundEffectAsset PageSelectedSound { get; set; }

        /// <summary>
        /// Gets or sets the texture to display for the inner pages of a FlipView indicator.
        /// </summary>
        /// <value>The texture to display for the inner pages of a FlipView indicator.</value>
        public TextureAsset IndicatorTexture
        {
            get { return _indicatorTexture; }
            // Cached so Load can apply it when the indicator does not exist yet.
            set
            {
                _indicatorTexture = value;
                if (_indicator != null)
                {
                    _indicator.PageTexture = value;
                }
            }
        }

        public TextureAsset UnselectedIndicatorTexture
        {
            get { return _unselectedIndicatorTexture; }
            set
            {
                _unselectedIndicatorTexture = value;
                if (_indicator != null)
                {
                    _indicator.UnselectedPageTexture = value;
                }
            }
        }

        public int IndicatorHeight
        {
            get { return _indicatorHeight; }
            set
            {
                _indicatorHeight = value;
                // Layout is invalidated so Measure and Arrange recompute the indicator's size and
                // position and the item heights.
                InvalidateLayout();
            }
        }

        /// <summary>
        /// Horizontal margins shrink the indicator's width; vertical margins shrink the panel's
        /// height.
        /// </summary>
        public Thickness IndicatorMargin
        {
            get { return _indicatorMargin; }
            set
            {
                _indicatorMargin = value;
                InvalidateLayout();
            }
        }

        public TextureAsset PreviousPageTexture
        {
            get { return _previousPageTexture; }
            set
            {
                _previousPageTexture = value;
                if (_indicator != null)
                {
                    _indicator.PreviousPageTexture = value;
                }
            }
        }

        public TextureAsset NextPageTexture
        {
            get { return _nextPageTexture; }
            set
            {
                _nextPageTexture = value;
                if (_indicator != null)
                {
                    _indicator.NextPageTexture = value;
                }
            }
        }

        public override Color ForegroundColor
        {
            get { return base.ForegroundColor; }
            set
            {
                base.ForegroundColor = value;
                if (_indicator != null)
                {
                    _indicator.ForegroundColor = value;
                }
            }
        }

        /// <inheritdoc />
        public override void AddChild(Control control)
        {
            // Any other control, including null, fails the cast and gets NotSupportedException
            // rather than ArgumentNullException.
            var item = control as FlipViewItem;
            if (item == null)
            {
                throw new NotSupportedException("FlipView child type must be FlipViewItem.");
            }

            // The static type is now FlipViewItem, so this binds to the typed overload below, not
            // back to this method.
            AddChild(item);
        }

        public void AddChild(FlipViewItem item)
        {
            if (item == null)
            {
                throw new ArgumentNullException("item");
            }

            _panel.AddChild(item);
            // Keeps the indicator's page count equal to the panel's item count; items can only be
            // added, never removed, through this class.
            _indicator.PageCount += 1;
            InvalidateLayout();
        }

        /// <summary>
        /// Plays the sound, animates to the chosen page's snap point over 250 ms, and reports the
        /// change as user navigation.
        /// </summary>
        private void Indicator_PageSelected(object sender, int pageIndex)
        {
            if (PageSelectedSound != null)
            {
                Scene.Sound.Play(PageSelectedSound, volume: 1.0f, isLooped: false);
            }
            var snapPoint = _panel.GetSnapPointForPage(pageIndex);
            AnimateToPosition(snapPoint, TimeSpan.FromMilliseconds(250));
            OnNavigatedToPage(pageIndex, isUserNavigation: true);
        }

        /// <summary>
        /// After the first navigation, choosing the already selected page does nothing. Otherwise
        /// the leaving item gets OnNavigatedFrom before the entering item gets OnNavigatedTo, and
        /// the same args object goes to the item and to NavigatedToPage.
        /// </summary>
        private void OnNavigatedToPage(int pageIndex, bool isUserNavigation = false)
        {
            FlipViewItem leavingItem = null;

            if (!_isFirstNavigation)
            {
                if (_indicator.SelectedPageIndex == pageIndex)
                {
                    return;
                }

                // The leaving item must be read before the selected index is overwritten below.
                leavingItem = _panel[_indicator.SelectedPageIndex];
            }

            _isFirstNavigation = false;

            _indicator.SelectedPageIndex = pageIndex;
            var enteringItem = _panel[pageIndex];

            if (leavingItem != null)
            {
                leavingItem.OnNavigatedFrom();
            }

            var args = new FlipViewNavigationEventArgs
                       {
                           IsUserNavigation = isUserNavigation
                       };
            if (enteringItem != null)
            {
                enteringItem.OnNavigatedTo(args);
            }
            if (NavigatedToPage != null)
            {
                NavigatedToPage(this, args);
            }
        }

        /// <summary>
        /// Reports non-user navigation. GetSnapPointForPage gives 0 for an index at or past the
        /// snap point count, and the index still goes to OnNavigatedToPage.
        /// </summary>
        public void ScrollToPage(int pageIndex, TimeSpan duration)
        {
            var snapPoint = _panel.GetSnapPointForPage(pageIndex);
            AnimateToPosition(snapPoint, duration);
            OnNavigatedToPage(pageIndex);
        }

        /// <summary>
        /// Works only while resting exactly on a snap point. TryFindNearestSnapPoint returns true
        /// in every case, so the test rests on that equality. With width 800 at offset 1600, it
        /// animates to 2000, and the callback starts a second animation back to 1600.
        /// </summary>
        public void Attract()
        {
            float snapPoint;
            var peek = _scrollPosition + (int)(Size.Width * 0.5);
            int pageIndex;

            if (_panel.TryFindNearestSnapPoint(_scrollPosition, 0, out snapPoint, out pageIndex) && (_scrollPosition == snapPoint))
            {
                _scrollAnimation.Start(_scrollPosition, peek, TimeSpan.Zero, TimeSpan.FromMilliseconds(500),
                    () => { _scrollAnimation.Start(_scrollPosition, snapPoint, TimeSpan.FromMilliseconds(250), TimeSpan.FromMilliseconds(500)); });
            }
        }

        /// <summary>
        /// Same hint as Attract, but the caller gives the overshoot; a negative delta peeks toward
        /// lower offsets. Neither method records _animationPosition.
        /// </summary>
        public void Peek(float deltaScrollPosition)
        {
            float snapPoint;
            var peek = _scrollPosition + deltaScrollPosition;
            int pageIndex;

            if (_panel.TryFindNearestSnapPoint(_scrollPosition, 0, out snapPoint, out pageIndex)
                && (_scrollPosition == snapPoint))
            {
                _scrollAnimation.Start(_scrollPosition, peek, TimeSpan.Zero, TimeSpan.FromMilliseconds(500),
                    () => { _scrollAnimation.Start(_scrollPosition, snapPoint, TimeSpan.FromMilliseconds(250), TimeSpan.FromMilliseconds(500)); });
            }
        }

        /// <summary>
        /// Jumps to the first page without animation and without navigation hooks; the panel moves
        /// on the next Update. _isFirstNavigation is not set again.
        /// </summary>
        public void Reset()
        {
            StopAnimationInternal();
            _scrollPosition = 0;
            _isDragging = false;
            _indicator.SelectedPageIndex = 0;
        }

        /// <summary>
        /// Calls the selected item's hook directly; the new args leave IsUserNavigation false.
        /// </summary>
        public void NotifyNavigatedTo()
        {
            if (_panel.ItemCount == 0)
            {
                return;
            }

            var item = _panel[SelectedPageIndex];
            if (item != null)
            {
                item.OnNavigatedTo(new FlipViewNavigationEventArgs());
            }
        }

        public void NotifyNavigatedFrom()
        {
            if (_panel.ItemCount == 0)
            {
                return;
            }

            var item = _panel[SelectedPageIndex];
            if (item != null)
            {
                item.OnNavigatedFrom();
            }
        }

        /// <inheritdoc />
        public override void Measure()
        {
            base.Measure();

            var width = Size.Width;

            // Example: width 800, gutter 20, three items gives a panel width of 820 * 3 - 20 =
            // 2440. The trailing gutter is dropped so the last page's right edge meets the panel's
            // end.
            _panel.Size = new Size((width + ItemGutter) * _panel.ItemCount - ItemGutter, Size.Height - (int)_indicatorMargin.Vertical);
            _indicator.Size = new Size(Size.Width - (int)_indicatorMargin.Horizontal, _indicatorHeight);

            _scrollMinValue = 0;
            // Continuing the example, the range is 0 to 1640, equal to the last snap point, and
            // the bounce limits become -200 and 1840.
            _scrollMaxValue = _panel.Size.Width - width;

            _bounceMinValue = _scrollMinValue - bounceheight;
            _bounceMaxValue = _scrollMaxValue + bounceheight;
        }

        /// <inheritdoc />
        public override void Arrange()
        {
            base.Arrange();

            _panel.Position = Vector2.Zero;
            // Bottom-aligned: height 600, indicator 60, bottom margin 10 gives y = 530.
            _indicator.Position = new Vector2(_indicatorMargin.Left, Size.Height - _indicatorHeight - _indicatorMargin.Bottom);

            var snapPoint = _panel.GetSnapPointForPage(SelectedPageIndex);
            // Re-layout snaps to the selected page without animation; a running animation still
            // overwrites this on the next Update.
            _scrollPosition = snapPoint;
        }

        /// <inheritdoc />
        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);

            if (_scrollAnimation.IsRunning)
            {
                _scrollAnimation.Update(gameTime);
                _scrollPosition = _scrollAnimation.Value;
            }

            // Bounds the offset to the bounce limits whether it came from the animation, dragging
            // or Arrange.
            if (_scrollPosition < _bounceMinValue)
            {
                _scrollPosition = _bounceMinValue;
            }
            else if (_scrollPosition > _bounceMaxValue)
            {
                _scrollPosition = _bounceMaxValue;
            }

            // Slide the scrollable panel to its new scroll position. This is independent of the bouncing effect.
            if (_panel != null)
            {
                // Y is kept so only horizontal scrolling changes the panel's position.
                _panel.Position = new Vector2(-_scrollPosition, _panel.Position.Y);
            }
        }


        public override bool HandlePointerEvent(PointerEventArgs e)
        {
            var handled = false;

            if (e.State == PointerEventState.Began)
            {
                // Only the first touch can start a drag; its pointer id and the current offset
                // become the reference for later moves.
                if (e.TouchIndex == 0)
                {
                    _isGesturePossible = true;
                    _pointerId = e.PointerId;
                    _isDragging = false;
                    _dragTouchOrigin = e.GetPosition(this);
                    _dragScrollOrigin = _scrollPosition;
                    _flipDirection = 0;
                    _fencePosition = 0f;
                }
            }
            else if (e.State == PointerEventState.Moved)
            {
                // Wheel deltas are checked first, so a Moved event carrying any horizontal wheel
                // delta never drags. A delta of exactly zero does not end a wheel gesture.
                if (e.HorizontalScrollWheelDelta < 0)
                {
                    // Scrolling left?

                    if (e.HorizontalScrollWheelDelta <= -HorizontalScrollWheelStartGestureThreshold)
                    {
                        if (!_isHorizontalScrollWheelGestureInProgress)
                        {
                            _isHorizontalScrollWheelGestureInProgress = true;
                            // -1 makes TryFindNearestSnapPoint pick the next higher page.
                            _flipDirection = -1;
                            AnimateToNearestSnapPoint();
                        }
                    }
                    else if (_isHorizontalScrollWheelGestureInProgress && (e.HorizontalScrollWheelDelta >= -HorizontalScrollWheelEndGestureThreshold))
                    {
                        // A delta between -60 and -90 changes nothing, so jitter around the start
                        // threshold cannot retrigger a flip.
                        _isHorizontalScrollWheelGestureInProgress = false;
                    }
                }
                else if (e.HorizontalScrollWheelDelta > 0)
                {
                    // Scroll right?

                    if (e.HorizontalScrollWheelDelta >= HorizontalScrollWheelStartGestureThreshold)
                    {
                        if (!_isHorizontalScrollWheelGestureInProgress)
                        {
                            _isHorizontalScrollWheelGestureInProgress = true;
                            // 1 makes TryFindNearestSnapPoint pick the next lower page.
                            _flipDirection = 1;
                            AnimateToNearestSnapPoint();
                        }
                    }
                    else if (_isHorizontalScrollWheelGestureInProgress && (e.HorizontalScrollWheelDelta <= HorizontalScrollWheelEndGestureThreshold))
                    {
                        _isHorizontalScrollWheelGestureInProgress = false;
                    }
                }
                else if (_isGesturePossible && !e.IsHovering && (e.PointerId == _pointerId))
                {
                    var position = e.GetPosition(this);
                    // Positive dx means the finger moved right of where the touch began.
                    var dx = (position.X - _dragTouchOrigin.X);

                    // With slop 30 and fence 0, dx 35 commits direction 1 and sets the fence to
                    // 35. Then dx 10 keeps direction 1, and dx 4 (below 35 - 30) flips it to -1.
                    if (dx > _fencePosition + _touchSlop)
                    {
                        _flipDirection = 1;
                        _fencePosition = dx;
                    }
                    else if (dx < _fencePosition - _touchSlop)
                    {
                        _flipDirection = -1;
                        _fencePosition = dx;
                    }

                    // Until the drag first leaves the slop band, the panel does not follow the
                    // finger.
                    if (_flipDirection != 0)
                    {
                        if (!_isDragging)
                        {
                            // The first committed move captures the pointer and stops any
                            // animation; otherwise Update would overwrite the dragged offset.
                            CapturePointer(e.PointerId);
                            _isDragging = true;
                            _scrollAnimation.Stop();
                        }

                        // The offset moves opposite the finger, so dragging right reveals lower
                        // pages.
                        _scrollPosition = _dragScrollOrigin - dx;

                        if (_scrollPosition > _scrollMaxValue)
                        {
                            // Rubber band: overshoot counts one quarter, so a raw 1840 against a
                            // maximum of 1640 becomes 1690; Update later caps it at the bounce
                            // limit.
                            _scrollPosition = _scrollMaxValue + (_scrollPosition - _scrollMaxValue) / 4;
                        }
                        else if (_scrollPosition < _scrollMinValue)
                        {
                            _scrollPosition = _scrollMinValue + (_scrollPosition - _scrollMinValue) / 4;
                        }
                    }
                }
            }
            else if (e.State == PointerEventState.Ended)
            {
                // Releases capture for whichever pointer ended, then snaps if a drag was active,
                // using the last committed direction.
                ReleasePointer(e.PointerId);

                if (_isDragging)
                {
                    if (_panel != null)
                    {
                        if (PageSelectedSound != null)
                        {
                            Scene.Sound.Play(PageSelectedSound, volume: 1.0f, isLooped: false);
                        }
                        AnimateToNearestSnapPoint();
                    }
                    // A finished drag is consumed so the base control never sees its end as a tap.
                    handled = true;
                }

                _isDragging = false;
                _flipDirection = 0;
                _isGesturePossible = false;
            }

            // Anything not consumed by a finished drag goes to the base control.
            if (!handled)
            {
                handled = base.HandlePointerEvent(e);
            }

            return handled;
        }

        /// <inheritdoc />
        public override void HandlePointerCaptureLost(int pointerId)
        {
            // Later Moved events stop dragging; the other drag fields are reset only by the next
            // Began or Ended.
            _isGesturePossible = false;
            base.HandlePointerCaptureLost(pointerId);
        }

        private void AnimateToNearestSnapPoint()
        {
            float snapPosition;
            int pageIndex;

            // The bool result is ignored since it is always true; with no pages this yields offset
            // 0 and page 0.
            _panel.TryFindNearestSnapPoint(_scrollPosition, _flipDirection, out snapPosition, out pageIndex);
            AnimateToPosition(snapPosition, TimeSpan.FromMilliseconds(250));
            // Navigation is reported as soon as the animation starts, not when it finishes.
            OnNavigatedToPage(pageIndex, isUserNavigation: true);
        }

        private void AnimateToPosition(float newPosition, TimeSpan duration)
        {
            // Skips the call when already at the target or when a running animation already heads
            // there, so repeated calls do not restart the easing.
            if ((newPosition == _scrollPosition)
                || (_scrollAnimation.IsRunning && newPosition == _animationPosition))
            {
                return;
            }

            _animationPosition = newPosition;

            _scrollAnimation.Start(_scrollPosition, newPosition, TimeSpan.Zero, duration);
        }

        /// <summary>
        /// Target of the most recently started AnimateToPosition animation, used only for the
        /// duplicate check above.
        /// </summary>
        float _animationPosition;

        private void StopAnimationInternal()
        {
            _scrollAnimation.Stop();
        }

        /// <summary>
        /// Holds the items and one snap offset per item. Measure rebuilds the offsets and Arrange
        /// reads them by child order, so a Measure must follow any added child before Arrange.
        /// </summary>
        private sealed class FlipViewPanel : Control
        {
            private readonly List<float> _snapPoints;

            internal FlipViewPanel()
            {
                HitTestVisible = true;
                _snapPoints = new List<float>();
            }

            internal int ItemCount
            {
                get { return Children.Count; }
            }

            public FlipViewItem this[int index]
            {
                // Yields null for a child that is not a FlipViewItem, which callers check before
                // calling hooks.
                get { return Children[index] as FlipViewItem; }
            }

            /// <inheritdoc />
            public override void Measure()
            {
                base.Measure();

                // Both layout passes do nothing unless the parent is a FlipView.
                var flipView = Parent as FlipView;
                if (flipView != null)
                {
                    var width = flipView.Size.Width;

                    _snapPoints.Clear();
                    var xPos = 0f;

                    foreach (var child in Children)
                    {
                        // Each item is as wide as the FlipView and as tall as the panel minus the
                        // indicator height.
                        child.Size = new Size(width, Size.Height - flipView.IndicatorHeight);
                        // Snap point i equals i * (width + gutter): 0, 820, 1640 for width 800 and
                        // gutter 20.
                        _snapPoints.Add(xPos);
                        xPos += child.Size.Width + flipView.ItemGutter;
                    }
                }
            }

            /// <inheritdoc />
            public override void Arrange()
            {
                base.Arrange();

                var flipView = Parent as FlipView;
                if (flipView != null)
                {
                    var count = 0;
                    foreach (var child in Children)
                    {
                        child.Position = new Vector2(_snapPoints[count], 0f);
                        count++;
                    }
                }
            }

            /// <summary>
            /// With snaps 0, 820, 1640 and position 900: dx 0 takes the first snap at or after it
            /// (1640), and dx &lt; 0 takes the first one strictly after it (1640). dx &gt; 0 takes
            /// the last one strictly before it (820). From rest at 820, dx &lt; 0 gives 1640 and dx
            /// &gt; 0 gives 0. Past the end it falls back to the last snap, or to 0 when none lies
            /// before it.
            /// </summary>
            internal bool TryFindNearestSnapPoint(float position, int dx, out float snapPosition, out int pageIndex)
            {
                snapPosition = 0f;
                pageIndex = 0;

                for (var i = 0; i < _snapPoints.Count; i++)
                {
                    var snapPoint = _snapPoints[i];

                    if (dx == 0)
                    {
                        pageIndex = i;
                        snapPosition = snapPoint;

                        if (snapPoint >= position)
                        {
                            break;
                        }
                    }
                    else if (dx < 0)
                    {
                        pageIndex = i;
                        snapPosition = snapPoint;
                        if (snapPoint > position)
                        {
                            break;
                        }
                    }
                    else
                    {
                        if (snapPoint >= position)
                        {
                            break;
                        }
                        pageIndex = i;
                        snapPosition = snapPoint;
                    }
                }

                return true;
            }

            internal float GetSnapPointForPage(int pageIndex)
            {
                // Indexes past the last page give offset 0, the first page's position.
                if (pageIndex >= _snapPoints.Count)
                {
                    return 0f;
                }

                return _snapPoints[pageIndex];
            }
        }
    }
}
