/*
 * Coin counter whose shown number can lag behind the real balance while increments are revealed
 * one by one. SetCount stores the real balance. BeginAnimatedCount lowers the shown number by the
 * coins still to come. EnqueueDisplayIncrement queues amounts that a GameTimer releases after a
 * delay, and each release adds one amount with a brief vertical squash. Whenever no animated count
 * is open and the queue is empty, the shown number snaps back to the balance. Update must run each
 * frame to drive the timer and the squash.
 */
using NorreTo.Game;
using Microsoft.Xna.Framework;
using MatchSolitaire.ViewModel;
using System;
using System.Collections.Generic;

namespace MatchSolitaire.View
{
    public sealed class CoinView : Control, ITapGestureDelegate
    {
        // Game-timer that starts delayed coin animations.
        private GameTimer _gameTimer;

        // Holds all visible count that we are waiting to be "dequeued" from the queue.
        private Queue<int> _displayQueue;

        // Shown number.
        private TextDrawInfo _countDrawInfo;
        /// <summary>
        /// _coinCount is the real balance and _displayCount the number drawn. _beginAnimationCount
        /// counts open BeginAnimatedCount calls and is kept at zero or above.
        /// </summary>
        private int _coinCount;
        private int _displayCount;
        private int _beginAnimationCount;
        /// <summary>
        /// Only Y is animated, so the coin, text and store icon squash vertically while keeping
        /// their width.
        /// </summary>
        private Vector2 _countScale = Vector2.One;
        private FloatAnimation _countScaleAnimation = new FloatAnimation(new CubicEase(EasingMode.EaseOut));
        private bool _showStoreButton;

        private TapGestureRecognizer _tapRecognizer;
        public Action TappedAction;
        internal bool IsDrawEnabled = true;

        public CoinView(bool showStoreButton = true)
        {
            _gameTimer = new GameTimer();
            _displayQueue = new Queue<int>();

            HitTestVisible = true;
            _tapRecognizer = new TapGestureRecognizer(this);
            _showStoreButton = showStoreButton;
        }

        public override void Load()
        {
            base.Load();

            _countDrawInfo = new TextDrawInfo(Theme.LargeFont)
            {
                Text = "0",
            };
        }

        private ThemeManager Theme => ThemeManager.Instance;

        /// <summary>
        /// SetCount runs first so the final sync copies the new value. Pending timer callbacks and
        /// queued amounts are dropped. _beginAnimationCount is not cleared, so an open animated
        /// count still holds the shown number.
        /// </summary>
        public void ResetCount(int value)
        {
            // Erase any previous state.
            SetCount(value);
            _gameTimer.Clear();
            _displayQueue.Clear();
            _countScaleAnimation.Stop();
            _countScale = Vector2.One;
            SyncDisplayQueue();
        }

        /// <summary>
        /// Stores the real balance only. The shown number follows through SyncDisplayQueue, a
        /// dequeue, EndAnimatedCount or a tap.
        /// </summary>
        public void SetCount(int value)
        {
            if (_coinCount == value)
            {
                return;
            }
            _coinCount = value;
        }

        public void SyncDisplayQueue()
        {
            if (_beginAnimationCount == 0 && _displayQueue.Count == 0)
            {
                _displayCount = _coinCount;
                UpdateDisplayCount();
            }
        }

        /// <summary>
        /// The timer callback carries no amount; each firing pops the oldest queued value. Amounts
        /// therefore apply in the order queued, even if a later call used a shorter delay.
        /// </summary>
        public void EnqueueDisplayIncrement(int value, TimeSpan delay)
        {
            _displayQueue.Enqueue(value);
            _gameTimer.Delay(delay, DequeueDisplayIncrement);
        }

        private void DequeueDisplayIncrement()
        {
            if (_displayQueue.Count > 0)
            {
                // Pop from anticipate queue.
                int value = _displayQueue.Dequeue();
                // Example: balance 150 after BeginAnimatedCount(50) shows 100, and two queued 25s
                // show 125 and then 150. If the last pop leaves a mismatch and nothing is pending,
                // the balance wins.
                _displayCount += value;

                // Are we finished animating?
                if (_beginAnimationCount == 0 && _displayQueue.Count == 0 && _displayCount != _coinCount)
                {
                    // Rectify any count issues here.
                    _displayCount = _coinCount;
                }

                // Update visuals.
                _countScaleAnimation.Start(
                    from: 1.0f,
                    to: 0.1f,
                    beginTime: TimeSpan.Zero,
                    duration: TimeSpan.FromMilliseconds(150),
                    completedAction: () =>
                {
                    // Runs after the 150 ms squash from 1 to 0.1 and restores the vertical scale
                    // to 1 over 50 ms. The last callback sets it to exactly one.
                    _countScaleAnimation.Start(
                        from: 0.1f,
                        to: 1.0f,
                        beginTime: TimeSpan.Zero,
                        duration: TimeSpan.FromMilliseconds(50),
                        completedAction: () =>
                    {
                        _countScale = Vector2.One;
                    });
                });
            }
            else if (_beginAnimationCount == 0)
            {
                // Reset to real count if we try to dequeue but nothing to dequeue.
                _displayCount = _coinCount;
            }

            // The text is refreshed on every timer firing, even when nothing was queued.
            UpdateDisplayCount();
        }

        /// <summary>
        /// Call SetCount with the new total first. Balance 150 with willCount 50 shows 100.
        /// Automatic snapping stays off until a matching EndAnimatedCount.
        /// </summary>
        public void BeginAnimatedCount(int willCount)
        {
            ++_beginAnimationCount;
            _displayCount = _coinCount - willCount;
            UpdateDisplayCount();
        }

        public void EndAnimatedCount()
        {
            --_beginAnimationCount;

            // Guard against decrements.
            if (_beginAnimationCount < 0)
            {
                _beginAnimationCount = 0;
            }

            // Only notify change if we are not waiting on animation.
            if (_displayQueue.Count == 0)
            {
                // This snap happens whenever the queue is empty, even if another
                // BeginAnimatedCount is still open.
                _displayCount = _coinCount;
                UpdateDisplayCount();
            }
        }

        /// <summary>
        /// Uses group separators in the current culture, such as 12,345 under English. Layout is
        /// invalidated because Measure sizes the control to this text.
        /// </summary>
        private void UpdateDisplayCount()
        {
            if (_countDrawInfo != null)
            {
                _countDrawInfo.Text = _displayCount.ToString("#,0", LocalizableString.CurrentCulture);
            }

            InvalidateLayout();
        }

        public override void Measure()
        {
            base.Measure();

            // Width is the text plus 78 pixels with the store icon or 58 without, so text 40 wide
            // gives 118. Before Load a fixed 80 is used. Height is left to the base.
            if (_countDrawInfo != null)
            {
                if (_showStoreButton)
                {
                    Size = new Size((int)_countDrawInfo.Measure.X + 78, Size.Height);
                }
                else
                {
                    Size = new Size((int)_countDrawInfo.Measure.X + 58, Size.Height);
                }
            }
            else
            {
                Size = new Size(80, Size.Height);
            }
        }

        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);

            _gameTimer.Update(gameTime);

            if (_countScaleAnimation.IsRunning)
            {
                _countScaleAnimation.Update(gameTime);
                _countScale = new Vector2(1.0f, _countScaleAnimation.Value);
            }
        }

        public override void Draw(DrawContext context, GameTime gameTime)
        {
            // On certain scenes ask request not to draw.
            if (!IsDrawEnabled)
            {
                return;
            }

            // The background extends 14 pixels past each side and 12 above and below. It is drawn
            // before base.Draw so it sits behind.
            var shadowBounds = RenderBounds;
            shadowBounds.Inflate(14, 12);

            context.DrawTexture(Theme.ButtonBackgroundTexture, shadowBounds, Color.White);
            base.Draw(context, gameTime);

            var center = RenderBounds.Center.ToVector2();

            // The coin starts at x 0, the text 40 pixels in, and the store icon is centered 18
            // pixels from the right edge. All three share _countScale.
            context.DrawTexture(
                Theme.CoinTexture,
                new Vector2(0.0f, center.Y),
                Color.White,
                Angle.Zero,
                Origin.MiddleLeft,
                new Vector2(0.4f) * _countScale,
                FlipOptions.None);

            context.DrawText(
                _countDrawInfo,
                new Vector2(40, center.Y),
                Theme.NormalTextColor,
                Origin.MiddleLeft,
                _countScale);

            if (_showStoreButton)
            {
                context.DrawTexture(
                    Theme.StoreButtonTexture,
                    new Vector2(Size.Width - 18.0f, center.Y),
                    Theme.AccentColor2,
                    Angle.Zero,
                    Origin.Center,
                    new Vector2(0.4f) * _countScale,
                    FlipOptions.None);
            }
        }

        // Gesture and pointer support.
        public override bool HandlePointerEvent(PointerEventArgs e)
        {
            return _tapRecognizer.HandlePointerEvent(e);
        }

        void ITapGestureDelegate.CapturePointer(int pointerId)
        {
            CapturePointer(pointerId);
        }

        void ITapGestureDelegate.ReleasePointer(int pointerId)
        {
            ReleasePointer(pointerId);
        }

        void ITapGestureDelegate.OnBeginGesture()
        {
        }

        void ITapGestureDelegate.OnEndGesture()
        {
        }

        /// <summary>
        /// When nothing is pending, a tap first catches the shown number up to the balance, then
        /// runs TappedAction if set.
        /// </summary>
        void ITapGestureDelegate.OnTapped(TappedEventArgs e)
        {
            if (_beginAnimationCount == 0 && _displayQueue.Count == 0)
            {
                _displayCount = _coinCount;
                UpdateDisplayCount();
            }

            TappedAction?.Invoke();
        }
    }
}
