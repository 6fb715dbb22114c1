using System;
using Microsoft.Xna.Framework;
using NorreTo.Game;

namespace MatchSolitaire.View
{
    /// <summary>
    /// The tutorial arrow. Its tail is at Position and its tip at the point given to PointAt; the
    /// texture points to the right and is turned to match. While animated it nudges toward its
    /// target.
    /// </summary>
    public class ArrowSprite : Sprite
    {
        private const float NudgeDistance = 12f;

        private readonly FloatAnimation _pointAnimation = new FloatAnimation(new CubicEase(EasingMode.EaseInOut));
        private Vector2 _head;

        public ArrowSprite()
        {
        }

        private static ThemeManager Theme => ThemeManager.Instance;

        public void PointAt(Vector2 head)
        {
            _head = head;
        }

        /// <summary>
        /// Nudges the arrow toward its target and back, over and over, until StopAnimation.
        /// </summary>
        public void StartPointAnimation()
        {
            _pointAnimation.Loop = true;
            _pointAnimation.Start(0f, 1f, TimeSpan.Zero, TimeSpan.FromMilliseconds(800));
        }

        public override void StopAnimation()
        {
            base.StopAnimation();
            _pointAnimation.Stop();
        }

        protected override void Update(GameTime gameTime)
        {
            base.Update(gameTime);

            if (_pointAnimation.IsRunning)
            {
                _pointAnimation.Update(gameTime);
            }
        }

        protected override void Draw(DrawContext context, GameTime gameTime)
        {
            var texture = Theme.ArrowTexture;
            if (!IsVisible || texture == null)
                return;

            var tail = Position + Translation;
            var direction = _head - tail;
            if (direction == Vector2.Zero)
                direction = new Vector2(0, 1);

            var angle = (float)Math.Atan2(direction.Y, direction.X);
            direction.Normalize();

            // Out and back once per cycle: the nudge peaks halfway through.
            var nudge = _pointAnimation.IsRunning ? (float)Math.Sin(_pointAnimation.Value * Math.PI) * NudgeDistance : 0f;
            var tip = _head - direction * (NudgeDistance - nudge);

            context.DrawTexture(texture, tip, Color * Opacity, Angle.FromRadians(angle), Origin.MiddleRight, Scale, FlipOptions.None);
        }
    }
}
