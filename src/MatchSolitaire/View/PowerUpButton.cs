using System;
using Microsoft.Xna.Framework;
using NorreTo.Game;

namespace MatchSolitaire.View
{
    /// <summary>
    /// The in-game button of one power-up. It shows how many the player holds in a badge, or the
    /// coin price when none is left, or nothing while the power-up is free. An active button is
    /// the one waiting for a card; the others are dimmed meanwhile. The button can grow a second
    /// half to its right (redo for undo, playback or rewind for the hint) with its own actions.
    /// </summary>
    public class PowerUpButton : Control, ITapGestureDelegate
    {
        /// <summary>
        /// The width the second half adds to the right of the button.
        /// </summary>
        private const int SecondaryWidth = 47;

        /// <summary>
        /// A press held this long is a long press, and no longer a tap.
        /// </summary>
        private static readonly TimeSpan LongPressDelay = TimeSpan.FromMilliseconds(500);

        private readonly TapGestureRecognizer _tapRecognizer;
        private readonly FloatAnimation _expandAnimation = new FloatAnimation(new CubicEase(EasingMode.EaseOut));
        private GameTimer _gameTimer;

        private TextDrawInfo _countDrawInfo;
        private TextDrawInfo _priceDrawInfo;
        private int _count;
        private int _price;
        private float _expansion;
        private bool _isExpanded;

        private bool _isPressed;
        private bool _isSecondaryPress;
        private bool _isPossibleLongPress;
        private bool _isLongPress;
        private DateTime _longPressTriggerTime;

        public PowerUpButton()
        {
            HitTestVisible = true;
            _tapRecognizer = new TapGestureRecognizer(this);
        }

        private ThemeManager Theme => ThemeManager.Instance;

        public TextureAsset Image { get; set; }

        public TextureAsset SecondaryImage { get; set; }

        public Action TappedAction { get; set; }

        public Action LongPressAction { get; set; }

        public Action SecondaryTappedAction { get; set; }

        public Action SecondaryLongPressAction { get; set; }

        public float HitTestScale { get; set; } = 1f;

        internal bool IsDrawEnabled = true;

        /// <summary>
        /// How many of the power-up the player holds.
        /// </summary>
        public int Count
        {
            get => _count;
            set
            {
                _count = value;
                if (_countDrawInfo != null)
                    _countDrawInfo.Text = FormattableString.Invariant($"{value}");
            }
        }

        /// <summary>
        /// The coin price shown when Count is 0.
        /// </summary>
        public int Price
        {
            get => _price;
            set
            {
                _price = value;
                if (_priceDrawInfo != null)
                    _priceDrawInfo.Text = FormattableString.Invariant($"{value}");
            }
        }

        /// <summary>
        /// The power-up is in use and waits for a card.
        /// </summary>
        public bool IsActive { get; set; }

        /// <summary>
        /// Another power-up is in use.
        /// </summary>
        public bool IsDimmed { get; set; }

        /// <summary>
        /// The next use costs nothing, so neither count nor price is shown.
        /// </summary>
        public bool IsFree { get; set; }

        public bool IsExpanded => _isExpanded;

        /// <summary>
        /// Shows the second half; with animate it slides out, otherwise it is there at once.
        /// </summary>
        public void Expand(bool animate = true)
        {
            _isExpanded = true;
            if (animate)
            {
                _expandAnimation.Start(_expansion, 1f, TimeSpan.Zero, TimeSpan.FromMilliseconds(250));
            }
            else
            {
                _expandAnimation.Stop();
                _expansion = 1f;
            }
        }

        public void Collapse()
        {
            _isExpanded = false;
            _expandAnimation.Start(_expansion, 0f, TimeSpan.Zero, TimeSpan.FromMilliseconds(200));
        }

        /// <summary>
        /// Pulses the button to draw the eye, from the given delay until StopAnimation.
        /// </summary>
        public void Flash(TimeSpan startAt)
        {
            _gameTimer?.Delay(startAt, InternalFlash);
        }

        private void InternalFlash()
        {
            FadeTo(0.25f, TimeSpan.Zero, TimeSpan.FromMilliseconds(250), null, () =>
            {
                FadeTo(1f, TimeSpan.Zero, TimeSpan.FromMilliseconds(250), null, () => _gameTimer.DelayMilliseconds(750, InternalFlash), new CubicEase(EasingMode.EaseIn));
            }, new CubicEase(EasingMode.None));
        }

        public override void StopAnimation()
        {
            base.StopAnimation();

            // Pending flashes are dropped, and a flash stopped half-way leaves no faded button.
            _gameTimer?.Clear();
            Opacity = 1;
        }

        public override void Load()
        {
            base.Load();

            _gameTimer = new GameTimer();
            _countDrawInfo = new TextDrawInfo(Theme.SmallFont) { Text = FormattableString.Invariant($"{_count}") };
            _priceDrawInfo = new TextDrawInfo(Theme.PriceFont) { Text = FormattableString.Invariant($"{_price}") };
        }

        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);

            _gameTimer.Update(gameTime);
            _tapRecognizer.Update(gameTime);

            if (_expandAnimation.IsRunning)
            {
                _expandAnimation.Update(gameTime);
                _expansion = _expandAnimation.Value;
            }

            if (_isPossibleLongPress && DateTime.UtcNow >= _longPressTriggerTime)
            {
                _isLongPress = true;
                _isPossibleLongPress = false;
                _isPressed = false;

                var action = _isSecondaryPress ? SecondaryLongPressAction : LongPressAction;
                action?.Invoke();
            }
        }

        public override void Draw(DrawContext context, GameTime gameTime)
        {
            if (!IsDrawEnabled)
                return;

            base.Draw(context, gameTime);

            if (Opacity <= 0)
                return;

            var bounds = RenderBounds;
            var center = bounds.Center.ToVector2();
            var dim = IsDimmed ? 0.4f : 1f;
            var color = (IsActive ? Theme.AccentColor2 : Color.White) * (Opacity * dim);

            if (_expansion > 0f && SecondaryImage != null)
            {
                // The second half slides out from behind the button.
                var secondaryCenter = center + new Vector2(SecondaryWidth * _expansion, 0);
                var secondaryScale = GetFitScale(SecondaryImage, bounds) * 0.8f * (_isPressed && _isSecondaryPress ? 0.9f : 1f);
                context.DrawTexture(SecondaryImage, secondaryCenter, Color.White * (Opacity * dim * _expansion), Angle.Zero, Origin.Center, secondaryScale, FlipOptions.None);
            }

            if (Image != null)
            {
                var scale = GetFitScale(Image, bounds) * (_isPressed && !_isSecondaryPress ? 0.9f : 1f);
                context.DrawTexture(Image, center, color, Angle.Zero, Origin.Center, scale, FlipOptions.None);
            }

            if (IsFree)
                return;

            // The badge at the top right: the count, or the price with a coin when none is left.
            var badgeCenter = new Vector2(bounds.Right - 8, bounds.Top + 8);
            var badgeColor = IsDimmed ? Theme.DimmedCounterBackgroundColor : Theme.CounterBackgroundColor;

            if (_count > 0)
            {
                if (Theme.CounterBackgroundTexture != null)
                {
                    context.DrawTexture(Theme.CounterBackgroundTexture, badgeCenter, badgeColor * Opacity, Angle.Zero, Origin.Center, new Vector2(0.6f), FlipOptions.None);
                }
                if (_countDrawInfo != null)
                {
                    context.DrawText(_countDrawInfo, badgeCenter, Theme.CounterForegroundColor * Opacity, Origin.Center, Vector2.One);
                }
            }
            else if (_price > 0 && _priceDrawInfo != null)
            {
                var pricePosition = new Vector2(center.X + 6, bounds.Bottom + 2);
                context.DrawText(_priceDrawInfo, pricePosition, Theme.NormalTextColor * (Opacity * dim), Origin.MiddleLeft, Vector2.One);

                if (Theme.CoinTexture != null && Theme.CoinTexture.Height > 0)
                {
                    var coinScale = new Vector2(16f / Theme.CoinTexture.Height);
                    context.DrawTexture(Theme.CoinTexture, new Vector2(center.X + 2, bounds.Bottom + 2), Color.White * (Opacity * dim), Angle.Zero, Origin.MiddleRight, coinScale, FlipOptions.None);
                }
            }
        }

        private static Vector2 GetFitScale(TextureAsset image, Rectangle bounds)
        {
            if (image.Width <= 0 || image.Height <= 0)
                return Vector2.One;

            return new Vector2(Math.Min((float)bounds.Width / image.Width, (float)bounds.Height / image.Height));
        }

        public override bool HitTest(Vector2 point)
        {
            return HitTestPrimary(point, HitTestScale) || HitTestSecondary(point);
        }

        private bool HitTestPrimary(Vector2 point, float scale)
        {
            var bounds = RenderBounds;
            var radius = bounds.Width * 0.5f * scale;
            return (point - bounds.Center.ToVector2()).LengthSquared() <= radius * radius;
        }

        private bool HitTestSecondary(Vector2 point)
        {
            if (!_isExpanded || SecondaryImage == null)
                return false;

            var bounds = RenderBounds;
            var secondary = new Rectangle(bounds.Center.X + bounds.Width / 4, bounds.Top, SecondaryWidth + bounds.Width / 4, bounds.Height);
            return secondary.Contains(point);
        }

        public override bool HandlePointerEvent(PointerEventArgs e)
        {
            if (!Enabled || !Visible)
                return false;

            if (e.State == PointerEventState.Began)
            {
                // The drawn primary image wins where the two overlap; its enlarged touch area takes
                // only what the secondary half leaves.
                var point = e.GetPosition(this);
                _isSecondaryPress = !HitTestPrimary(point, 1f) && HitTestSecondary(point);
            }

            return _tapRecognizer.HandlePointerEvent(e);
        }

        void ITapGestureDelegate.OnBeginGesture()
        {
            _isPressed = true;
            _isLongPress = false;

            var longPressAction = _isSecondaryPress ? SecondaryLongPressAction : LongPressAction;
            _isPossibleLongPress = longPressAction != null;
            _longPressTriggerTime = DateTime.UtcNow + LongPressDelay;
        }

        void ITapGestureDelegate.OnEndGesture()
        {
            _isPressed = false;
            _isPossibleLongPress = false;
        }

        void ITapGestureDelegate.OnTapped(TappedEventArgs e)
        {
            if (_isLongPress)
                return;

            var action = _isSecondaryPress ? SecondaryTappedAction : TappedAction;
            action?.Invoke();
        }
    }
}
