using System;
using Microsoft.Xna.Framework;
using NorreTo.Game;

namespace MatchSolitaire.View
{
    /// <summary>
    /// A round icon button with a caption under it, an optional overlay image and a progress ring
    /// round the icon. Show pops it in and Hide shrinks it away. Subclasses draw on top of it and
    /// use _imageScale (the icon's fit) and _animationScale (the pop).
    /// </summary>
    public class RoundLabelButton : Control, ITapGestureDelegate
    {
        private const int ProgressDotCount = 40;

        private readonly TapGestureRecognizer _tapRecognizer;
        private readonly Vector2Animation _scaleAnimation = new Vector2Animation(new BackEase(EasingMode.EaseOut));

        private TextDrawInfo _captionDrawInfo;
        private string _caption;
        private Color _captionColor;
        private bool _isPressed;

        /// <summary>
        /// The scale that fits Image inside the button, refreshed on every draw.
        /// </summary>
        protected Vector2 _imageScale = Vector2.One;

        /// <summary>
        /// The pop of Show and Hide and the press, applied to the icon.
        /// </summary>
        protected Vector2 _animationScale = Vector2.One;

        public RoundLabelButton()
        {
            HitTestVisible = true;

            _tapRecognizer = new TapGestureRecognizer(this)
            {
                MinimumTapTime = TimeSpan.FromMilliseconds(250),
            };
        }

        private ThemeManager Theme => ThemeManager.Instance;

        public TextureAsset Image { get; set; }

        /// <summary>
        /// Drawn over the icon at the same size, e.g. a badge for the current state.
        /// </summary>
        public TextureAsset OverlayImage { get; set; }

        public Action TappedAction { get; set; }

        public float HitTestScale { get; set; } = 1f;

        /// <summary>
        /// The part of the progress ring that is lit, from 0 to 1; 0 hides the ring.
        /// </summary>
        public float PercentComplete { get; set; }

        /// <summary>
        /// The text under the icon; null for none.
        /// </summary>
        public string Caption
        {
            get => _caption;
            set
            {
                _caption = value;
                if (_captionDrawInfo != null)
                {
                    _captionDrawInfo.Text = value;
                }
            }
        }

        public override void Load()
        {
            base.Load();

            _captionDrawInfo = new TextDrawInfo(Theme.SmallFont)
            {
                Text = _caption,
            };
        }

        /// <summary>
        /// Takes the colours of the current theme mode.
        /// </summary>
        public virtual void ApplyThemeMode()
        {
            ForegroundColor = Theme.ImageTintColor;
            _captionColor = Theme.NormalTextColor;
        }

        /// <summary>
        /// Makes the button visible with a pop.
        /// </summary>
        public virtual void Show()
        {
            Visible = true;
            Enabled = true;
            _scaleAnimation.EasingFunction = new BackEase(EasingMode.EaseOut);
            _scaleAnimation.Start(Vector2.Zero, Vector2.One, TimeSpan.Zero, TimeSpan.FromMilliseconds(350));
        }

        /// <summary>
        /// Shrinks the button away, then hides it.
        /// </summary>
        public void Hide()
        {
            if (!Visible)
                return;

            Enabled = false;
            _scaleAnimation.EasingFunction = new CubicEase(EasingMode.EaseIn);
            _scaleAnimation.Start(_animationScale, Vector2.Zero, TimeSpan.Zero, TimeSpan.FromMilliseconds(200), () =>
            {
                Visible = false;
                _animationScale = Vector2.One;
            });
        }

        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);

            _tapRecognizer.Update(gameTime);

            if (_scaleAnimation.IsRunning)
            {
                _scaleAnimation.Update(gameTime);
                _animationScale = _scaleAnimation.Value;
            }
        }

        public override void Draw(DrawContext context, GameTime gameTime)
        {
            base.Draw(context, gameTime);

            var bounds = RenderBounds;
            var center = bounds.Center.ToVector2();
            var pressScale = _isPressed ? 0.9f : 1f;

            var image = Image;
            if (image != null && image.Width > 0 && image.Height > 0)
            {
                _imageScale = new Vector2(Math.Min((float)bounds.Width / image.Width, (float)bounds.Height / image.Height));
                context.DrawTexture(image, center, ForegroundColor * Opacity, Angle.Zero, Origin.Center, _imageScale * _animationScale * pressScale, FlipOptions.None);

                var overlay = OverlayImage;
                if (overlay != null && overlay.Width > 0)
                {
                    context.DrawTexture(overlay, center, Color.White * Opacity, Angle.Zero, Origin.Center, _imageScale * _animationScale * pressScale, FlipOptions.None);
                }
            }

            DrawProgress(context, center, bounds.Width / 2f);

            if (!string.IsNullOrEmpty(_caption) && _captionDrawInfo != null)
            {
                context.DrawText(_captionDrawInfo, new Vector2(center.X, bounds.Bottom + 6), _captionColor * Opacity, Origin.TopCenter, _animationScale);
            }
        }

        /// <summary>
        /// The ring is a circle of dots round the icon, lit clockwise from the top.
        /// </summary>
        private void DrawProgress(DrawContext context, Vector2 center, float radius)
        {
            var texture = Theme.ProgressArcTexture;
            var percent = MathHelper.Clamp(PercentComplete, 0f, 1f);
            if (percent <= 0f || texture == null || texture.Width <= 0)
                return;

            var dotScale = new Vector2(radius * 0.12f / texture.Width) * _animationScale;
            int litCount = (int)Math.Round(ProgressDotCount * percent);
            for (int i = 0; i < ProgressDotCount; i++)
            {
                var angle = MathHelper.TwoPi * i / ProgressDotCount - MathHelper.PiOver2;
                var position = center + new Vector2((float)Math.Cos(angle), (float)Math.Sin(angle)) * (radius + 4) * _animationScale.X;
                var color = i < litCount ? Theme.AccentColor2 : Theme.SubtleTextColor;
                context.DrawTexture(texture, position, color * Opacity, Angle.Zero, Origin.Center, dotScale, FlipOptions.None);
            }
        }

        public override bool HitTest(Vector2 point)
        {
            var bounds = RenderBounds;
            var radius = bounds.Width * 0.5f * HitTestScale;
            return (point - bounds.Center.ToVector2()).LengthSquared() <= radius * radius;
        }

        public override bool HandlePointerEvent(PointerEventArgs e)
        {
            if (!Enabled || !Visible)
                return false;

            return _tapRecognizer.HandlePointerEvent(e);
        }

        void ITapGestureDelegate.OnBeginGesture()
        {
            _isPressed = true;
        }

        void ITapGestureDelegate.OnEndGesture()
        {
            _isPressed = false;
        }

        void ITapGestureDelegate.OnTapped(TappedEventArgs e)
        {
            TappedAction?.Invoke();
        }
    }
}
