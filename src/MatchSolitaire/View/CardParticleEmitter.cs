/*
 * Keeps a fixed ring of particle slots. Each Emit overwrites the slot at _next and moves on, so
 * once the ring wraps a new particle replaces the oldest slot, whether that particle is still
 * alive or not. Update moves only the live particles, those with Age below Life, by adding gravity
 * to the speed, the speed to the position and the spin to the rotation. Draw gives each live
 * particle the theme texture for its type and fades it out over the last half of its life. The
 * Trigger methods build effects from Emit. StopAnimation zeroes every slot, and a zeroed particle
 * has Age and Life 0, so it counts as dead.
 */
using System;
using Microsoft.Xna.Framework;
using NorreTo.Game;

namespace MatchSolitaire.View
{
    /// <summary>
    /// A layer of short-lived particles in its parent's coordinates: sparkles round a matched card,
    /// shards of a shattered collectible card, and bursts of stars. When the pool is full the
    /// oldest particle is reused.
    /// </summary>
    public class CardParticleEmitter : Control
    {
        private const int DefaultCapacity = 256;

        /// <summary>
        /// A struct, so the array holds the particles inline and Update and Draw change them in
        /// place through ref.
        /// </summary>
        private struct Particle
        {
            public CardParticleType Type;
            public Vector2 Position;
            public Vector2 Velocity;
            public float Gravity;
            public float Rotation;
            public float Spin;
            public float Scale;
            public Color Color;
            public float Age;
            public float Life;
        }

        private readonly Particle[] _particles;
        private readonly Random _random = new Random();
        /// <summary>
        /// The slot the next Emit writes; it stays within 0 to capacity minus 1.
        /// </summary>
        private int _next;

        public CardParticleEmitter(int capacity = default)
        {
            // A zero or negative capacity, including the default, gives 256 slots.
            _particles = new Particle[capacity > 0 ? capacity : DefaultCapacity];
        }

        private ThemeManager Theme => ThemeManager.Instance;

        public void EmitSparkle(Vector2 position, Color color)
        {
            Emit(CardParticleType.Sparkle, position, RandomDirection() * NextFloat(10, 40), 0f, NextFloat(0.3f, 0.7f), NextFloat(0.4f, 0.8f), color);
        }

        public void EmitStar(Vector2 position, Color color)
        {
            Emit(CardParticleType.Star, position, RandomDirection() * NextFloat(20, 60), 60f, NextFloat(0.3f, 0.6f), NextFloat(0.5f, 1f), color);
        }

        /// <summary>
        /// Sparkles along the edges of a rectangle, as when a card is matched.
        /// </summary>
        public void TriggerSparkleEffect(Rectangle bounds, Color color = default)
        {
            // default(Color) is transparent black, so an unset colour, or transparent black passed
            // in, becomes white.
            if (color == default)
                color = Color.White;

            const int count = 24;
            for (int i = 0; i < count; i++)
            {
                var position = RandomPointOnEdge(bounds);
                // A point at the very centre would give a zero vector, and normalizing it is
                // skipped; that particle starts still.
                var outward = position - bounds.Center.ToVector2();
                if (outward != Vector2.Zero)
                    outward.Normalize();

                Emit(CardParticleType.Sparkle, position, outward * NextFloat(30, 90), 0f, NextFloat(0.3f, 0.8f), NextFloat(0.5f, 0.9f), color);
            }
        }

        /// <summary>
        /// Breaks a card into shards that fly out and fall.
        /// </summary>
        public void TriggerShatterEffect(Rectangle bounds, Color color)
        {
            const int columns = 4;
            const int rows = 5;
            var center = bounds.Center.ToVector2();

            for (int y = 0; y < rows; y++)
            {
                for (int x = 0; x < columns; x++)
                {
                    // Each shard starts at the centre of its cell in a 4-by-5 grid; for 80x100
                    // bounds the first is at Left + 10, Top + 10.
                    var position = new Vector2(
                        bounds.Left + (x + 0.5f) * bounds.Width / columns,
                        bounds.Top + (y + 0.5f) * bounds.Height / rows);
                    var outward = position - center;
                    if (outward != Vector2.Zero)
                        outward.Normalize();

                    // Shards fly outward at 150 to 350, get an extra 150 upward, and then fall
                    // under a gravity of 900.
                    Emit(CardParticleType.Shard, position, outward * NextFloat(150, 350) + new Vector2(0, -150), 900f, NextFloat(0.6f, 1.2f), NextFloat(0.8f, 1.3f), color);
                }
            }

            TriggerSparkleEffect(bounds, Color.White);
        }

        /// <summary>
        /// A burst of stars from one point.
        /// </summary>
        public void TriggerStarEffect(Vector2 position, Color color)
        {
            const int count = 16;
            for (int i = 0; i < count; i++)
            {
                // Sixteen stars evenly spaced, 22.5 degrees apart.
                var angle = MathHelper.TwoPi * i / count;
                var direction = new Vector2((float)Math.Cos(angle), (float)Math.Sin(angle));
                Emit(CardParticleType.Star, position, direction * NextFloat(80, 200), 200f, NextFloat(0.5f, 1f), NextFloat(0.7f, 1.2f), color);
            }
        }

        private void Emit(CardParticleType type, Vector2 position, Vector2 velocity, float gravity, float scale, float life, Color color)
        {
            _particles[_next] = new Particle
            {
                Type = type,
                Position = position,
                Velocity = velocity,
                Gravity = gravity,
                Rotation = NextFloat(0, MathHelper.TwoPi),
                Spin = NextFloat(-6, 6),
                Scale = scale,
                Color = color,
                Age = 0,
                Life = life,
            };
            // Wraps to slot 0 after the last slot.
            _next = (_next + 1) % _particles.Length;
        }

        public override void StopAnimation()
        {
            base.StopAnimation();
            Array.Clear(_particles, 0, _particles.Length);
        }

        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);

            var elapsed = (float)gameTime.ElapsedGameTime.TotalSeconds;
            for (int i = 0; i < _particles.Length; i++)
            {
                ref var particle = ref _particles[i];
                if (particle.Age >= particle.Life)
                    continue;

                // A particle that crosses its Life this frame still moves once, but Draw skips it
                // from then on.
                particle.Age += elapsed;
                particle.Velocity.Y += particle.Gravity * elapsed;
                particle.Position += particle.Velocity * elapsed;
                particle.Rotation += particle.Spin * elapsed;
            }
        }

        public override void Draw(DrawContext context, GameTime gameTime)
        {
            base.Draw(context, gameTime);

            for (int i = 0; i < _particles.Length; i++)
            {
                ref var particle = ref _particles[i];
                if (particle.Age >= particle.Life)
                    continue;

                var texture = GetTexture(particle.Type);
                if (texture == null)
                    continue;

                // Particles fade out over the last half of their life.
                var remaining = 1f - particle.Age / particle.Life;
                // Full opacity for the first half of life, then linear down to 0; at Age/Life 0.75
                // the remaining life is 0.25, which gives 0.5.
                var opacity = Math.Min(1f, remaining * 2f) * Opacity;
                context.DrawTexture(texture, particle.Position, particle.Color * opacity, Angle.FromRadians(particle.Rotation), Origin.Center, new Vector2(particle.Scale), FlipOptions.None);
            }
        }

        private TextureAsset GetTexture(CardParticleType type)
        {
            switch (type)
            {
                case CardParticleType.Shard:
                    return Theme.ShardParticleTexture;
                case CardParticleType.Star:
                    return Theme.StarParticleTexture;
                // Any type other than Shard or Star is drawn with the sparkle texture.
                default:
                    return Theme.SparkleParticleTexture;
            }
        }

        private Vector2 RandomPointOnEdge(Rectangle bounds)
        {
            // Walks the edge clockwise: the top from left to right, the right side down, the
            // bottom from right to left, the left side up. For 80x100, d = 200 passes the top (80)
            // and the right side (100), leaving 20, so the point is on the bottom at Right - 20.
            var perimeter = 2 * (bounds.Width + bounds.Height);
            // A floor of 1 keeps the range open when the perimeter is zero.
            var d = NextFloat(0, Math.Max(1, perimeter));

            if (d < bounds.Width)
                return new Vector2(bounds.Left + d, bounds.Top);
            d -= bounds.Width;
            if (d < bounds.Height)
                return new Vector2(bounds.Right, bounds.Top + d);
            d -= bounds.Height;
            if (d < bounds.Width)
                return new Vector2(bounds.Right - d, bounds.Bottom);
            d -= bounds.Width;
            return new Vector2(bounds.Left, bounds.Bottom - d);
        }

        private Vector2 RandomDirection()
        {
            var angle = NextFloat(0, MathHelper.TwoPi);
            return new Vector2((float)Math.Cos(angle), (float)Math.Sin(angle));
        }

        private float NextFloat(float min, float max)
        {
            // Uniform in [min, max).
            return min + (float)_random.NextDouble() * (max - min);
        }
    }
}
