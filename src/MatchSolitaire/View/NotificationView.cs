using System;
using Microsoft.Xna.Framework;
using NorreTo.Game;

namespace MatchSolitaire.View
{
    /// <summary>
    /// The title banner of the game-over view: one line of large text, shrunk to fit its width.
    /// Show can pop it in, and a highlighted banner stands on an accent-coloured band.
    /// </summary>
    public class NotificationView : Control
    {
        private readonly Vector2Animation _popAnimation = new Vector2Animation(new BackEase(EasingMode.EaseOut));

        private TextDrawInfo _textDrawInfo;
        private string _text;
        private bool _isHighlighted;
        private Vector2 _popScale = Vector2.One;

        public NotificationView()
        {
        }

        private ThemeManager Theme => ThemeManager.Instance;

        /// <summary>
        /// Shows the text; with animate the banner pops in, with highlight it gets a band behind it.
        /// </summary>
        public void Show(string text, bool animate = false, bool highlight = false)
        {
            _text = text;
            _isHighlighted = highlight;

            if (_textDrawInfo != null)
            {
                _textDrawInfo.Text = text;
            }

            Visible = true;

            if (animate)
            {
                _popAnimation.Start(new Vector2(0.2f), Vector2.One, TimeSpan.Zero, TimeSpan.FromMilliseconds(400));
            }
            else
            {
                _popAnimation.Stop();
                _popScale = Vector2.One;
            }
        }

        public override void Load()
        {
            base.Load();

            _textDrawInfo = new TextDrawInfo(Theme.TitleFont)
            {
                Text = _text,
            };
        }

        public override void StopAnimation()
        {
            base.StopAnimation();
            _popAnimation.Stop();
            _popScale = Vector2.One;
        }

        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);

            if (_popAnimation.IsRunning)
            {
                _popAnimation.Update(gameTime);
                _popScale = _popAnimation.Value;
            }
        }

        public override void Draw(DrawContext context, GameTime gameTime)
        {
            base.Draw(context, gameTime);

            if (string.IsNullOrEmpty(_text) || _textDrawInfo == null)
                return;

            var bounds = RenderBounds;
            var center = bounds.Center.ToVector2();

            if (_isHighlighted)
            {
                var band = bounds;
                band.Inflate(0, -bounds.Height / 6);
                context.DrawRectangle(band, Theme.AccentColor * (0.8f * Opacity));
            }

            // Long texts shrink to fit; short ones are never enlarged.
            var measure = _textDrawInfo.Measure;
            var fit = 1f;
            if (measure.X > bounds.Width && measure.X > 0)
            {
                fit = bounds.Width / measure.X;
            }

            context.DrawText(_textDrawInfo, center, ForegroundColor * Opacity, Origin.Center, _popScale * fit);
        }
    }
}
