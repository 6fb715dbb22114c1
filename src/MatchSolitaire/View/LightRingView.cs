using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using NorreTo.Game;

namespace MatchSolitaire.View
{
    /// <summary>
    /// The ring of star lights round the win circle of the game-over view. The rating lights the
    /// ring clockwise from the top, silver, and the streak rating lights it in gold over that; a
    /// light at the edge is lit in part. StartAnimation switches the lights on one after another.
    /// The owner drives it: Measure, Arrange, Update and Draw are called by hand.
    /// </summary>
    public class LightRingView : Control
    {
        private static readonly TimeSpan LightUpDuration = TimeSpan.FromMilliseconds(1500);

        private readonly List<StarSprite> _lights;
        private readonly FloatAnimation _lightUpAnimation = new FloatAnimation(new CubicEase(EasingMode.EaseOut));

        private float _rating;
        private float _streakRating;
        private float _litCount;

        public LightRingView(int lightCount)
        {
            if (lightCount <= 0)
                throw new ArgumentOutOfRangeException(nameof(lightCount));

            _lights = new List<StarSprite>(lightCount);
            for (int i = 0; i < lightCount; i++)
            {
                _lights.Add(new StarSprite(this)
                {
                    Origin = Origin.Center,
                    IsBackgroundVisible = true,
                });
            }
        }

        private ThemeManager Theme => ThemeManager.Instance;

        /// <summary>
        /// The distance of the lights from the centre, before Scale.
        /// </summary>
        public int Radius { get; set; }

        /// <summary>
        /// The size of one light, before Scale.
        /// </summary>
        public Size LightSize { get; set; }

        /// <summary>
        /// Sets the lit part of the ring, each from 0 to 1; shown at once unless StartAnimation
        /// follows.
        /// </summary>
        public void SetRating(float rating, float streakRating)
        {
            _rating = MathHelper.Clamp(rating, 0f, 1f);
            _streakRating = MathHelper.Clamp(streakRating, 0f, 1f);
            _lightUpAnimation.Stop();
            _litCount = _lights.Count;
            UpdateLights();
        }

        /// <summary>
        /// Switches the lights on in turn from the top.
        /// </summary>
        public void StartAnimation()
        {
            _litCount = 0;
            UpdateLights();
            _lightUpAnimation.Start(0f, _lights.Count, TimeSpan.FromMilliseconds(300), LightUpDuration);
        }

        public override void StopAnimation()
        {
            base.StopAnimation();

            if (_lightUpAnimation.IsRunning)
            {
                _lightUpAnimation.Stop();
                _litCount = _lights.Count;
                UpdateLights();
            }
        }

        public override void Arrange()
        {
            base.Arrange();

            var scale = Scale;
            var count = _lights.Count;
            var texture = Theme.StarCompleteTexture;
            var lightScale = (texture != null && texture.Width > 0) ? new Vector2((float)LightSize.Width / texture.Width) * scale : scale;

            for (int i = 0; i < count; i++)
            {
                var angle = MathHelper.TwoPi * i / count - MathHelper.PiOver2;
                _lights[i].Position = Position + new Vector2((float)Math.Cos(angle) * Radius * scale.X, (float)Math.Sin(angle) * Radius * scale.Y);
                _lights[i].Scale = lightScale;
            }
        }

        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);

            if (_lightUpAnimation.IsRunning)
            {
                _lightUpAnimation.Update(gameTime);
                _litCount = _lightUpAnimation.Value;
                UpdateLights();
            }

            foreach (var light in _lights)
            {
                light.InternalUpdate(gameTime);
            }
        }

        public override void Draw(DrawContext context, GameTime gameTime)
        {
            if (!Visible)
                return;

            var glow = Theme.WinLightTexture;
            var offset = Translation;

            foreach (var light in _lights)
            {
                light.Opacity = Opacity;

                // A lit light glows behind its star.
                if (glow != null && light.Rating > 0f)
                {
                    var glowColor = (light.StreakRating >= 1f ? Theme.GoldStarColor : Theme.SilverStarColor) * (Opacity * light.Rating);
                    context.DrawTexture(glow, light.Position + offset, glowColor, Angle.Zero, Origin.Center, light.Scale * 1.5f, FlipOptions.None);
                }

                light.InternalDraw(context, gameTime);
            }
        }

        /// <summary>
        /// Light i shows the part of the rating that falls in its slice of the ring, once the
        /// light-up has reached it.
        /// </summary>
        private void UpdateLights()
        {
            var count = _lights.Count;
            for (int i = 0; i < count; i++)
            {
                var reached = MathHelper.Clamp(_litCount - i, 0f, 1f);
                _lights[i].Rating = MathHelper.Clamp(_rating * count - i, 0f, 1f) * reached;
                _lights[i].StreakRating = MathHelper.Clamp(_streakRating * count - i, 0f, 1f) * reached;
            }
        }
    }
}
