using System;
using Microsoft.Xna.Framework;
using NorreTo.Game;
using MatchSolitaire.ViewModel;

namespace MatchSolitaire.View
{
    /// <summary>
    /// The large character of a journey section on the main page. A locked character shows as a
    /// dark silhouette with a lock. An unlocked one plays its animation and a voice when tapped,
    /// and a long press passes to the owner. The section in the middle of the page has the focus
    /// and is shown full size; the others are smaller and fainter.
    /// </summary>
    public class CollectibleView : Control, ITapGestureDelegate
    {
        private static readonly Vector2 UnfocusedScale = new Vector2(0.85f);

        private readonly TapGestureRecognizer _tapRecognizer;
        private readonly Vector2Animation _focusAnimation = new Vector2Animation(new CubicEase(EasingMode.EaseOut));
        private readonly FloatAnimation _pressAnimation = new FloatAnimation(new BackEase(EasingMode.EaseOut));

        /// <summary>
        /// A press held this long is a long press, and no longer a tap.
        /// </summary>
        private static readonly TimeSpan LongPressDelay = TimeSpan.FromMilliseconds(500);

        private Vector2 _focusScale = UnfocusedScale;
        private float _pressScale = 1f;
        private bool _isFocused;
        private bool _isTapSuppressed;
        private bool _isPossibleLongPress;
        private bool _isLongPress;
        private DateTime _longPressTriggerTime;

        private SpriteSheetAnimation _animation;

        public CollectibleView(CollectibleTheme collectibleTheme)
        {
            CollectibleTheme = collectibleTheme ?? throw new ArgumentNullException(nameof(collectibleTheme));
            HitTestVisible = true;
            _tapRecognizer = new TapGestureRecognizer(this);
        }

        private ThemeManager Theme => ThemeManager.Instance;

        /// <summary>
        /// The character shown; a long press may switch it to another character of the section.
        /// </summary>
        public CollectibleTheme CollectibleTheme { get; set; }

        public Collectible Collectible => CollectibleTheme.Collectible;

        public bool IsUnlocked => CollectibleTheme.IsUnlocked;

        /// <summary>
        /// True while the character's animation plays.
        /// </summary>
        public bool IsAnimating => _animation != null && _animation.IsAnimating;

        public Action TappedAction { get; set; }

        public Action LongPressAction { get; set; }

        /// <summary>
        /// Shows one of the character's quotes; run when an unlocked, focused character is tapped.
        /// </summary>
        public Action ShowQuoteAction { get; set; }

        /// <summary>
        /// Grows to full size when the section comes into the middle of the page, and shrinks back
        /// when it leaves.
        /// </summary>
        public void Focus(bool focus)
        {
            _isFocused = focus;
            _focusAnimation.Start(_focusScale, focus ? Vector2.One : UnfocusedScale, TimeSpan.Zero, TimeSpan.FromMilliseconds(300));
        }

        /// <summary>
        /// Plays the character's animation once, if it is unlocked.
        /// </summary>
        public void AutostartAnimation()
        {
            if (!IsUnlocked)
                return;

            var animation = CollectibleTheme.AnimationSpriteSheet;
            if (animation == null)
                return;

            _animation = animation;
            _animation.Load();
            _animation.StartAnimation(false);
        }

        /// <summary>
        /// The tap in progress only goes to TappedAction; the character does not react to it.
        /// </summary>
        public void SuppressTapGesture()
        {
            _isTapSuppressed = true;
        }

        public override void StopAnimation()
        {
            base.StopAnimation();
            _animation = null;
        }

        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);

            _tapRecognizer.Update(gameTime);

            if (_focusAnimation.IsRunning)
            {
                _focusAnimation.Update(gameTime);
                _focusScale = _focusAnimation.Value;
            }

            if (_pressAnimation.IsRunning)
            {
                _pressAnimation.Update(gameTime);
                _pressScale = _pressAnimation.Value;
            }

            if (_animation != null)
            {
                _animation.Update(gameTime);
                if (!_animation.IsAnimating)
                {
                    _animation = null;
                }
            }

            if (_isPossibleLongPress && DateTime.UtcNow >= _longPressTriggerTime)
            {
                _isPossibleLongPress = false;
                _isLongPress = true;
                Press(false);
                LongPressAction?.Invoke();
            }
        }

        public override void Draw(DrawContext context, GameTime gameTime)
        {
            base.Draw(context, gameTime);

            var bounds = RenderBounds;
            var bottomCenter = new Vector2(bounds.Center.X, bounds.Bottom);
            var scale = _focusScale * _pressScale;
            var opacity = Opacity * (_isFocused ? 1f : 0.75f);

            if (IsUnlocked && _animation != null && _animation.IsAnimating && _animation.Texture != null)
            {
                var frame = _animation.CurrentFrame;
                var source = frame.SourceRectangle;
                var fit = GetFitScale(source.Width, source.Height, bounds);
                context.DrawTexture(
                    _animation.Texture,
                    bottomCenter,
                    Theme.ImageTintColor * opacity,
                    Angle.Zero,
                    frame.Origin + new Vector2(source.Width / 2f, source.Height),
                    scale * fit,
                    FlipOptions.None,
                    source);
                return;
            }

            var texture = CollectibleTheme.PrimaryTexture;
            if (texture == null || texture.Width <= 0 || texture.Height <= 0)
                return;

            var textureScale = scale * GetFitScale(texture.Width, texture.Height, bounds);

            if (IsUnlocked)
            {
                context.DrawTexture(texture, bottomCenter, Theme.ImageTintColor * opacity, Angle.Zero, Origin.BottomCenter, textureScale, FlipOptions.None);
            }
            else
            {
                // A locked character is only a shadow of itself.
                context.DrawTexture(texture, bottomCenter, Color.Black * (0.6f * opacity), Angle.Zero, Origin.BottomCenter, textureScale, FlipOptions.None);

                var lockTexture = Theme.LockIconTexture;
                if (lockTexture != null)
                {
                    var lockCenter = bottomCenter - new Vector2(0, texture.Height * textureScale.Y / 2);
                    context.DrawTexture(lockTexture, lockCenter, Theme.NormalTextColor * opacity, Angle.Zero, Origin.Center, _focusScale, FlipOptions.None);
                }
            }
        }

        private static Vector2 GetFitScale(int width, int height, Rectangle bounds)
        {
            if (width <= 0 || height <= 0)
                return Vector2.One;

            return new Vector2(Math.Min((float)bounds.Width / width, (float)bounds.Height / height));
        }

        private void Press(bool pressed)
        {
            _pressAnimation.Start(_pressScale, pressed ? 0.95f : 1f, TimeSpan.Zero, TimeSpan.FromMilliseconds(pressed ? 100 : 250));
        }

        public override bool HandlePointerEvent(PointerEventArgs e)
        {
            if (!Enabled || !Visible)
                return false;

            return _tapRecognizer.HandlePointerEvent(e);
        }

        void ITapGestureDelegate.OnBeginGesture()
        {
            _isTapSuppressed = false;
            _isLongPress = false;
            _isPossibleLongPress = LongPressAction != null;
            _longPressTriggerTime = DateTime.UtcNow + LongPressDelay;
            Press(true);
        }

        void ITapGestureDelegate.OnEndGesture()
        {
            _isPossibleLongPress = false;
            Press(false);
        }

        void ITapGestureDelegate.OnTapped(TappedEventArgs e)
        {
            if (_isLongPress)
                return;

            TappedAction?.Invoke();

            if (_isTapSuppressed)
            {
                _isTapSuppressed = false;
                return;
            }

            if (!IsUnlocked || IsAnimating)
                return;

            AutostartAnimation();

            var sound = CollectibleTheme.GetNextSound() ?? CollectibleTheme.IntroSound;
            if (sound != null)
            {
                SoundService.Instance.Play(sound);
            }

            if (_isFocused)
            {
                ShowQuoteAction?.Invoke();
            }
        }
    }
}
