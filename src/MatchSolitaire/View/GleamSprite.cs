using System;
using Microsoft.Xna.Framework;
using NorreTo.Game;

namespace MatchSolitaire.View
{
    /// <summary>
    /// A small shining sprite in one of two roles. On the home screen it is an earned star hanging
    /// on a string from StringTop: it drops to its place, swings, and swings harder after a page
    /// flip. Over buttons and notifications it is a sparkle that flares up and fades, again and
    /// again, placed anew by the owner's callback before each flare.
    /// </summary>
    public class GleamSprite : Sprite
    {
        private static readonly Random SharedRandom = new Random();

        private enum GleamMode
        {
            None,
            Star,
            Sparkle,
        }

        private GleamMode _mode;
        private Action<GleamSprite> _initialize;

        private readonly FloatAnimation _sparkleAnimation = new FloatAnimation(new CubicEase(EasingMode.EaseInOut));
        private TimeSpan _sparkleDuration;
        private TimeSpan _sparklePause;

        private float _swingAmplitude;
        private float _swingBoost;
        private double _swingTime;
        private TimeSpan _swingDelay;
        private float _swingPhase;

        public GleamSprite()
        {
        }

        private static ThemeManager Theme => ThemeManager.Instance;

        /// <summary>
        /// A gold star stands for a perfect level; the others are silver.
        /// </summary>
        public bool IsGold { get; init; }

        /// <summary>
        /// True once the owner's callback has placed the star; Reset clears it.
        /// </summary>
        public bool IsInitalized { get; private set; }

        /// <summary>
        /// Where the string of a hanging star is tied.
        /// </summary>
        public Vector2 StringTop { get; set; }

        /// <summary>
        /// The direction of the string from its top to the star, as it swings.
        /// </summary>
        public Angle StringAngle
        {
            get
            {
                var hanging = GetSwungPosition() - StringTop;
                return Angle.FromRadians((float)Math.Atan2(hanging.Y, hanging.X));
            }
        }

        public float StringLength => (Position - StringTop).Length();

        /// <summary>
        /// Hangs the star and lets it drop into place, placed by the callback.
        /// </summary>
        public void StartAnimation(Action<GleamSprite> initialize)
        {
            _mode = GleamMode.Star;
            _initialize = initialize;

            if (!IsInitalized)
            {
                initialize?.Invoke(this);
                IsInitalized = StringTop != Vector2.Zero;
            }
        }

        /// <summary>
        /// Starts the swing of a hanging star after a delay.
        /// </summary>
        public void Swing(Angle amplitude, TimeSpan delay)
        {
            _swingAmplitude = amplitude.Radians;
            _swingDelay = delay;
            _swingTime = 0;
            _swingPhase = (float)(SharedRandom.NextDouble() * MathHelper.TwoPi);
        }

        /// <summary>
        /// Swings the star harder for a moment, as when the page under it turns.
        /// </summary>
        public void Boost()
        {
            _swingBoost = Math.Max(_swingBoost, MathHelper.ToRadians(20));
        }

        /// <summary>
        /// Forgets the placement, so the next StartAnimation places the star again.
        /// </summary>
        public void Reset()
        {
            IsInitalized = false;
            _swingAmplitude = 0;
            _swingBoost = 0;
            _swingTime = 0;
        }

        /// <summary>
        /// Flares quickly, over and over.
        /// </summary>
        public void StartSparkle(Action<GleamSprite> initialize)
        {
            StartSparkle(initialize, TimeSpan.FromMilliseconds(600), TimeSpan.FromMilliseconds(400));
        }

        /// <summary>
        /// Flares slowly with long pauses, for buttons that stay on screen.
        /// </summary>
        public void StartSlowSparkle(Action<GleamSprite> initialize)
        {
            StartSparkle(initialize, TimeSpan.FromMilliseconds(1200), TimeSpan.FromMilliseconds(1500));
        }

        private void StartSparkle(Action<GleamSprite> initialize, TimeSpan duration, TimeSpan pause)
        {
            _mode = GleamMode.Sparkle;
            _initialize = initialize;
            _sparkleDuration = duration;
            _sparklePause = pause;
            IsVisible = true;

            // Sparkles start at different moments so they do not flare together.
            NextSparkle(TimeSpan.FromMilliseconds(SharedRandom.Next(0, (int)pause.TotalMilliseconds + 1)));
        }

        private void NextSparkle(TimeSpan delay)
        {
            _initialize?.Invoke(this);
            _sparkleAnimation.Start(0f, 1f, delay, _sparkleDuration, () =>
            {
                if (_mode == GleamMode.Sparkle)
                {
                    NextSparkle(TimeSpan.FromMilliseconds(SharedRandom.Next(0, (int)_sparklePause.TotalMilliseconds + 1)));
                }
            });
        }

        public override void StopAnimation()
        {
            base.StopAnimation();

            _sparkleAnimation.Stop();
            if (_mode == GleamMode.Sparkle)
            {
                _mode = GleamMode.None;
            }
        }

        private Vector2 GetSwungPosition()
        {
            var hanging = Position - StringTop;
            var angle = GetSwingAngle();
            if (angle == 0f)
                return Position;

            return StringTop + Vector2.Transform(hanging, Matrix.CreateRotationZ(angle));
        }

        private float GetSwingAngle()
        {
            if (_mode != GleamMode.Star || _swingTime < _swingDelay.TotalSeconds)
                return 0f;

            var t = _swingTime - _swingDelay.TotalSeconds;
            return (_swingAmplitude + _swingBoost) * (float)Math.Sin(t * 2.2 + _swingPhase) * 0.5f;
        }

        protected override void Update(GameTime gameTime)
        {
            base.Update(gameTime);

            var elapsed = gameTime.ElapsedGameTime.TotalSeconds;
            _swingTime += elapsed;

            // A boost dies away over about two seconds.
            if (_swingBoost > 0)
            {
                _swingBoost = Math.Max(0, _swingBoost - (float)elapsed * MathHelper.ToRadians(10));
            }

            if (_sparkleAnimation.IsRunning)
            {
                _sparkleAnimation.Update(gameTime);
            }
        }

        protected override void Draw(DrawContext context, GameTime gameTime)
        {
            if (!IsVisible)
                return;

            if (_mode == GleamMode.Sparkle)
            {
                var texture = Theme.SparkleParticleTexture;
                if (texture == null || !_sparkleAnimation.IsRunning)
                    return;

                // Grows to full size halfway through the flare and shrinks away again, turning.
                var progress = _sparkleAnimation.Value;
                var flare = (float)Math.Sin(progress * Math.PI);
                if (flare <= 0f)
                    return;

                var rotation = Rotation + Angle.FromRadians(progress * MathHelper.Pi);
                context.DrawTexture(texture, Position + Translation, Color * (Opacity * flare), rotation, Origin, Scale * flare, FlipOptions.None);
            }
            else
            {
                var texture = Theme.StarParticleTexture;
                if (texture == null)
                    return;

                var color = IsGold ? Theme.GoldStarColor : Theme.SilverStarColor;
                context.DrawTexture(texture, GetSwungPosition() + Translation, color * Opacity, Rotation, Origin, Scale, FlipOptions.None);
            }
        }
    }
}
