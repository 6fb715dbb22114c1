using System;
using Microsoft.Xna.Framework;
using NorreTo.Game;
using MatchSolitaire.Model;
using MatchSolitaire.ViewModel;

namespace MatchSolitaire.View
{
    /// <summary>
    /// Draws one card, face or back, in the current deck style, and animates it: the deal, the
    /// flip, the slide to its place in a stack, the shake of a selected match, the flight to the
    /// goal and the collectible spin. Its stack view decides where it lies; the card only moves
    /// there.
    /// </summary>
    public sealed class CardView : Sprite
    {
        private CardViewState _state;

        private readonly FloatAnimation _flipAnimation = new FloatAnimation(new CubicEase(EasingMode.EaseInOut));
        private readonly FloatAnimation _spinAnimation = new FloatAnimation(new CubicEase(EasingMode.EaseOut));

        // The pending deal, started the next time the stack view places the card.
        private bool _isDealPending;
        private bool _isDealFaceUp;
        private TimeSpan _dealDelay;
        private TimeSpan _dealFlipDuration;
        private IEasingFunction _dealEasing;

        private bool _showBack;
        private bool _isVibrating;
        private bool _isFlying;
        private bool _isDragging;
        private double _vibrateTime;
        private Vector2 _vibrateOffset;
        private Angle _vibrateRotation;
        private float _hintPulse;

        private TextDrawInfo _valueDrawInfo;

        public CardView(Card card)
        {
            Card = card ?? throw new ArgumentNullException(nameof(card));
            CollectibleTheme = FindCollectibleTheme(card.CollectibleId);
            ShowSuit = true;
            _state.IsEnabled = true;
            IsMovable = true;
            UpdateSuitColor();
        }

        private static ThemeManager Theme => ThemeManager.Instance;

        public Card Card { get; private set; }

        /// <summary>
        /// The character or item on the card, taken from the card's collectible when the view is
        /// made; PlayView releases it once the collectible is collected.
        /// </summary>
        public CollectibleTheme CollectibleTheme { get; set; }

        public SuitColor SuitColor => _state.SuitColor;

        /// <summary>
        /// Draws the suit symbol; games with a single suit leave it out.
        /// </summary>
        public bool ShowSuit { get; set; }

        public bool IsSelected { get => _state.IsSelected; set => _state.IsSelected = value; }
        public bool IsHighlighted { get => _state.IsHighlighted; set => _state.IsHighlighted = value; }
        public bool IsEnabled { get => _state.IsEnabled; set => _state.IsEnabled = value; }
        public bool IsDropTarget { get => _state.IsDropTarget; set => _state.IsDropTarget = value; }
        public bool IsHint { get => _state.IsHint; set => _state.IsHint = value; }

        /// <summary>
        /// False for a top card that has no play; it is drawn greyed.
        /// </summary>
        public bool IsMovable { get; set; }

        /// <summary>
        /// Keeps the SortOrder set by the caller; the stack view leaves it alone.
        /// </summary>
        public bool IsSortOrderLocked { get; set; }

        public bool ShowShadow { get; set; }

        /// <summary>
        /// While dragged the card follows the pointer: the caller sets Position and the stack view
        /// does not move it.
        /// </summary>
        public bool IsDragging
        {
            get => _isDragging;
            set
            {
                if (value && !_isDragging)
                {
                    base.StopAnimation();
                    Translation = Vector2.Zero;
                }
                _isDragging = value;
            }
        }

        public bool IsFaceDown => Card.IsFaceDown || _showBack;

        /// <summary>
        /// Set by the win cascade while the card falls off the table.
        /// </summary>
        public bool IsFalling { get; internal set; }

        /// <summary>
        /// Blockers never move: they leave the table only in a match.
        /// </summary>
        public bool IsLockedInPlace => Card.IsBlocker;

        public Vector2 RenderPosition => Position + Translation + _vibrateOffset;

        public Vector2 Center => Position + Translation + new Vector2(Size.Width / 2f, Size.Height / 2f);

        /// <summary>
        /// Where the stack view last placed the card; null until then or after Remove.
        /// </summary>
        internal Vector2? LayoutTarget { get; private set; }

        /// <summary>
        /// The stack view that last placed the card.
        /// </summary>
        internal CardStackView LayoutStack { get; set; }

        /// <summary>
        /// The upper-case suit name, for hint texts.
        /// </summary>
        public static string GetSuitName(CardSuit suit)
        {
            switch (suit)
            {
                case CardSuit.Diamonds:
                    return LocalizableString.Localize("DIAMONDS");
                case CardSuit.Spades:
                    return LocalizableString.Localize("SPADES");
                case CardSuit.Hearts:
                    return LocalizableString.Localize("HEARTS");
                default:
                    return LocalizableString.Localize("CLUBS");
            }
        }

        /// <summary>
        /// Turns this view into a copy of another card's view, for the views that stand in for a
        /// card during an animation.
        /// </summary>
        public void Clone(CardView source)
        {
            Card = source.Card;
            CollectibleTheme = source.CollectibleTheme;
            ShowSuit = source.ShowSuit;
            Size = source.Size;
            Scale = Vector2.One;
            Opacity = 1f;
            _state.IsEnabled = true;
            _showBack = source._showBack;
            IsMovable = true;
            UpdateSuitColor();
            _valueDrawInfo = null;
        }

        /// <summary>
        /// Deals the card to where its stack puts it: after the delay it slides there with the
        /// stack's card animation duration. A face-up deal shows the back on the way and flips it
        /// over the given duration on arrival.
        /// </summary>
        public void StartDeal(bool faceUp, TimeSpan delay, TimeSpan duration, IEasingFunction easing = null)
        {
            _isDealPending = true;
            _isDealFaceUp = faceUp;
            _dealDelay = delay;
            _dealFlipDuration = duration;
            _dealEasing = easing;
            _isFlying = false;
            IsVisible = true;

            if (faceUp)
            {
                _showBack = true;
            }

            // A layout target set earlier would keep the card from moving to the same place again.
            LayoutTarget = null;
        }

        /// <summary>
        /// Flies the matched card to a point, shrinking as it goes; speed 1 takes half a second.
        /// </summary>
        public void FlyTo(Vector2 destination, float speed)
        {
            if (speed <= 0)
                speed = 1;

            var duration = TimeSpan.FromMilliseconds(500 / speed);
            _isFlying = true;
            SortOrder = 400;
            TranslateTo(destination, TimeSpan.Zero, duration, null, null, new CubicEase(EasingMode.EaseIn));
            ScaleTo(new Vector2(0.5f), TimeSpan.Zero, duration);
        }

        /// <summary>
        /// Takes the card off the table once it has been collected.
        /// </summary>
        public void Remove()
        {
            StopAnimation();
            IsVisible = false;
            _isFlying = false;
            Scale = Vector2.One;
            Opacity = 1f;
            Translation = Vector2.Zero;
            LayoutTarget = null;
            LayoutStack = null;
        }

        /// <summary>
        /// Shakes the card while it is part of a match being made.
        /// </summary>
        public void Vibrate(bool vibrate)
        {
            _isVibrating = vibrate;
            _vibrateTime = 0;

            if (!vibrate)
            {
                _vibrateOffset = Vector2.Zero;
                _vibrateRotation = Angle.Zero;
            }
        }

        /// <summary>
        /// Turns the collectible on the card round twice over the duration.
        /// </summary>
        public void SpinCollectible(TimeSpan duration)
        {
            if (CollectibleTheme == null && !Card.IsBlocker && !Card.IsPlanter)
                return;

            _spinAnimation.Start(0f, 2f, TimeSpan.Zero, duration);
        }

        public override void StopAnimation()
        {
            base.StopAnimation();

            _flipAnimation.Stop();
            _spinAnimation.Stop();
            _isDealPending = false;
            _showBack = false;
            Vibrate(false);
        }

        /// <summary>
        /// Called by the stack view every frame with the card's place. Starts the pending deal, or
        /// slides to a new place; a card being dragged, flown or dropped stays where it is.
        /// </summary>
        internal void MoveToLayoutPosition(Vector2 target, TimeSpan duration)
        {
            if (_isDragging || _isFlying || IsFalling)
                return;

            if (_isDealPending)
            {
                _isDealPending = false;
                LayoutTarget = target;

                TranslateTo(target, _dealDelay, duration, null, null, _dealEasing ?? new CubicEase(EasingMode.EaseOut));

                if (_isDealFaceUp)
                {
                    // The card turns over once it has arrived.
                    var flipDuration = _dealFlipDuration > TimeSpan.Zero ? _dealFlipDuration : TimeSpan.FromMilliseconds(1);
                    _flipAnimation.Start(0f, 1f, _dealDelay + duration, flipDuration, () => _showBack = false);
                }
                else
                {
                    _showBack = false;
                }
                return;
            }

            // A card moved from outside, such as one placed for a deal, is brought back too.
            if (LayoutTarget == target && (IsAnimating || Position == target))
                return;

            bool isFirstLayout = LayoutTarget == null && Position == Vector2.Zero;
            LayoutTarget = target;

            if (isFirstLayout || duration <= TimeSpan.Zero)
            {
                Position = target;
            }
            else
            {
                TranslateTo(target, TimeSpan.Zero, duration, null, null, new CubicEase(EasingMode.EaseOut));
            }
        }

        private void UpdateSuitColor()
        {
            var deck = Theme.CurrentDeckTheme ?? Theme.DeckThemes[0];
            if (deck != null)
            {
                _state.SuitColor = deck.SuitColors[(int)Card.Suit];
                Color = _state.SuitColor.LightBaseColor;
            }
        }

        private static CollectibleTheme FindCollectibleTheme(CollectibleId collectibleId)
        {
            if (collectibleId != CollectibleId.None &&
                Theme.CollectibleThemes.TryGetValue(collectibleId, out var collectibleTheme))
            {
                return collectibleTheme;
            }
            return null;
        }

        protected override void Update(GameTime gameTime)
        {
            base.Update(gameTime);

            if (_flipAnimation.IsRunning)
            {
                _flipAnimation.Update(gameTime);
            }

            if (_spinAnimation.IsRunning)
            {
                _spinAnimation.Update(gameTime);
            }

            if (_isVibrating)
            {
                _vibrateTime += gameTime.ElapsedGameTime.TotalSeconds;
                _vibrateOffset = new Vector2((float)Math.Sin(_vibrateTime * 70) * 2f, (float)Math.Cos(_vibrateTime * 55) * 1f);
                _vibrateRotation = Angle.FromDegrees((float)Math.Sin(_vibrateTime * 45) * 2f);
            }

            if (_state.IsHint)
            {
                _hintPulse = (float)(0.5 + 0.5 * Math.Sin(gameTime.TotalGameTime.TotalSeconds * 6));
            }
        }

        protected override void Draw(DrawContext context, GameTime gameTime)
        {
            if (!IsVisible || Opacity <= 0)
                return;

            var deck = Theme.CurrentDeckTheme ?? Theme.DeckThemes[0];
            if (deck == null || Size.Width <= 0 || Size.Height <= 0)
                return;

            _state.SuitColor = deck.SuitColors[(int)Card.Suit];
            _state.IsDarkMode = Theme.Mode == ThemeMode.Dark;
            _state.IsWild = Card.IsWild;

            var size = new Vector2(Size.Width, Size.Height);
            var center = RenderPosition + size / 2;
            var rotation = Rotation + _vibrateRotation;

            // A turning card narrows to nothing halfway and shows the other side after it.
            var flipScale = 1f;
            var showBack = IsFaceDown;
            if (_flipAnimation.IsRunning)
            {
                var progress = _flipAnimation.Value;
                flipScale = Math.Abs(1f - 2f * progress);
                showBack = Card.IsFaceDown || progress < 0.5f;
            }

            var scale = Scale * new Vector2(flipScale, 1f);

            if (ShowShadow || _isDragging || _isFlying)
            {
                DrawCardTexture(context, deck.ShadowTexture, center + new Vector2(4, 6), Color.Black * (0.35f * Opacity), rotation, size, scale);
            }

            if (showBack)
            {
                // The deck's back in the accent colour, under the pattern of the theme's card back.
                DrawCardTexture(context, deck.BackTexture, center, Theme.AccentColor * Opacity, rotation, size, scale);
                DrawCardTexture(context, Theme.CardBackTexture, center, Color.White * Opacity, rotation, size, scale);
            }
            else
            {
                DrawFace(context, deck, center, rotation, size, scale);
            }

            DrawOutline(context, deck, center, rotation, size, scale);
        }

        private void DrawFace(DrawContext context, CardDeckTheme deck, Vector2 center, Angle rotation, Vector2 size, Vector2 scale)
        {
            var faceColor = deck.GetLightColor(Theme.Mode);
            var suitColor = _state.SuitColor.GetBaseColor(Theme.Mode);

            // Cards that cannot be played are drawn greyed.
            var dim = (!_state.IsEnabled || !IsMovable) ? 0.6f : 1f;
            var tint = new Color(dim, dim, dim) * Opacity;

            DrawCardTexture(context, deck.FaceTexture, center, faceColor.MultiplyBy(tint), rotation, size, scale);

            var topLeft = center - size * scale / 2;

            // The value in the corner, gold on a wild card.
            if (Theme.CardFont != null)
            {
                if (_valueDrawInfo == null)
                {
                    _valueDrawInfo = new TextDrawInfo(Theme.CardFont) { Text = Card.GetValueName(Card.Value) };
                }

                var measure = _valueDrawInfo.Measure;
                if (measure.Y > 0)
                {
                    var textScale = size.Y * 0.3f / measure.Y;
                    var valueColor = _state.IsWild ? Theme.AccentColor2 : suitColor;
                    context.DrawText(_valueDrawInfo, topLeft + new Vector2(size.X * 0.08f, size.Y * 0.04f) * scale, valueColor.MultiplyBy(tint), Origin.TopLeft, scale * textScale);
                }
            }

            if (ShowSuit)
            {
                var suitTexture = GetSuitTexture(Card.Suit);
                if (suitTexture != null && suitTexture.Width > 0)
                {
                    var suitScale = size.X * 0.28f / suitTexture.Width;
                    context.DrawTexture(suitTexture, topLeft + new Vector2(size.X * 0.92f, size.Y * 0.08f) * scale, suitColor.MultiplyBy(tint), rotation, Origin.TopRight, scale * suitScale, FlipOptions.None);
                }
            }

            // The character, item, blocker or planter in the middle of the card.
            TextureAsset overlay = CollectibleTheme?.PrimaryTexture;
            if (overlay == null && Card.IsBlocker)
                overlay = Theme.BlockerTexture;
            else if (overlay == null && Card.IsPlanter)
                overlay = Theme.PlanterTexture;

            if (overlay != null && overlay.Width > 0 && overlay.Height > 0)
            {
                var spin = 1f;
                if (_spinAnimation.IsRunning)
                {
                    spin = (float)Math.Cos(_spinAnimation.Value * MathHelper.TwoPi);
                }

                var fit = Math.Min(size.X * 0.7f / overlay.Width, size.Y * 0.55f / overlay.Height);
                var overlayCenter = center + new Vector2(0, size.Y * 0.12f) * scale;
                context.DrawTexture(overlay, overlayCenter, Color.White.MultiplyBy(tint), rotation, Origin.Center, scale * new Vector2(fit * Math.Abs(spin), fit), spin < 0 ? FlipOptions.FlipHorizontally : FlipOptions.None);
            }
        }

        private void DrawOutline(DrawContext context, CardDeckTheme deck, Vector2 center, Angle rotation, Vector2 size, Vector2 scale)
        {
            Color? outlineColor = null;

            if (_state.IsDropTarget)
                outlineColor = Theme.AccentColor2;
            else if (_state.IsSelected || _state.IsHighlighted)
                outlineColor = _state.SuitColor.GetBaseColor(Theme.Mode);
            else if (_state.IsHint)
                outlineColor = Color.White * (0.4f + 0.6f * _hintPulse);

            if (outlineColor != null)
            {
                DrawCardTexture(context, deck.OutlineTexture, center, outlineColor.Value * Opacity, rotation, size, scale);
            }
        }

        private static void DrawCardTexture(DrawContext context, TextureAsset texture, Vector2 center, Color color, Angle rotation, Vector2 size, Vector2 scale)
        {
            if (texture == null || texture.Width <= 0 || texture.Height <= 0)
                return;

            var textureScale = new Vector2(size.X / texture.Width, size.Y / texture.Height);
            context.DrawTexture(texture, center, color, rotation, Origin.Center, scale * textureScale, FlipOptions.None);
        }

        private static TextureAsset GetSuitTexture(CardSuit suit)
        {
            switch (suit)
            {
                case CardSuit.Diamonds:
                    return Theme.SuitDiamondsTexture;
                case CardSuit.Spades:
                    return Theme.SuitSpadesTexture;
                case CardSuit.Hearts:
                    return Theme.SuitHeartsTexture;
                default:
                    return Theme.SuitClubsTexture;
            }
        }
    }

    internal static class CardViewColorExtensions
    {
        /// <summary>
        /// Multiplies two colours channel by channel, alpha included.
        /// </summary>
        public static Color MultiplyBy(this Color color, Color tint)
        {
            return new Color(
                color.R * tint.R / 255,
                color.G * tint.G / 255,
                color.B * tint.B / 255,
                color.A * tint.A / 255);
        }
    }
}
