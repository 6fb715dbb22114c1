/*
 * Runs the win cascade as a small physics loop. Start queues the card views. Each Update launches
 * at most one of them, then moves every falling card under gravity, bounces it off the bottom of
 * the area with some speed lost, and hides it once it has passed wholly out at the left or right.
 * Each falling card also records its recent positions. Draw repaints the card's own view at those
 * positions with low opacity, then puts back its real position and opacity. StopAnimation hides
 * the cards in flight and empties the queue, which is why Start calls it first.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using NorreTo.Game;

namespace MatchSolitaire.View
{
    /// <summary>
    /// The win cascade: the cards are thrown off one after another, fall, bounce on the bottom of
    /// the area and leave a fading trail, until they are out at a side. The play
    /// view updates and draws it by hand; the cards stay in the play view's card batch.
    /// </summary>
    public class CardFallView
    {
        /// <summary>
        /// Gravity is added to the vertical speed per second of game time; on each floor hit the
        /// downward speed is reversed and cut to 75%.
        /// </summary>
        private const float Gravity = 1500f;
        private const float Bounce = 0.75f;
        private const int TrailLength = 5;
        private static readonly TimeSpan LaunchInterval = TimeSpan.FromMilliseconds(150);

        private sealed class FallingCard
        {
            public CardView View;
            public Vector2 Velocity;
            /// <summary>
            /// Holds up to TrailLength past positions, oldest first; Update enqueues before it
            /// trims, so the queue briefly holds one extra.
            /// </summary>
            public readonly Queue<Vector2> Trail = new Queue<Vector2>(TrailLength + 1);
        }

        private readonly Queue<CardView> _waiting = new Queue<CardView>();
        private readonly List<FallingCard> _falling = new List<FallingCard>();
        private readonly Random _random = new Random();
        private Rectangle _bounds;
        /// <summary>
        /// Time left before the next card is thrown; counted down by the elapsed game time.
        /// </summary>
        private TimeSpan _nextLaunch;

        public CardFallView()
        {
        }

        private bool IsAnimating => _waiting.Count > 0 || _falling.Count > 0;

        /// <summary>
        /// Throws the cards off in the given order, inside the given area.
        /// </summary>
        public void Start(IEnumerable<CardView> cardViews, Rectangle bounds)
        {
            // Clears any earlier run so that two cascades never share card views.
            StopAnimation();

            _bounds = bounds;
            // Cards already collected fall too, from where they were put away.
            foreach (var cardView in cardViews)
            {
                if (cardView != null)
                {
                    _waiting.Enqueue(cardView);
                }
            }

            // Zero lets the first card go on the first Update.
            _nextLaunch = TimeSpan.Zero;

            if (_waiting.Count > 0)
            {
                SoundService.Instance.Play(ThemeManager.Instance.CardsFallingSound);
            }
        }

        /// <summary>
        /// Ends the cascade; cards still falling are hidden.
        /// </summary>
        public void StopAnimation()
        {
            foreach (var card in _falling)
            {
                card.View.IsFalling = false;
                card.View.IsVisible = false;
            }

            _falling.Clear();
            _waiting.Clear();
        }

        public void Update(GameTime gameTime)
        {
            if (!IsAnimating)
                return;

            var elapsed = (float)gameTime.ElapsedGameTime.TotalSeconds;

            _nextLaunch -= gameTime.ElapsedGameTime;
            // Only one card is thrown per frame, so after a long frame the rest follow one per
            // frame and never in a burst.
            if (_nextLaunch <= TimeSpan.Zero && _waiting.Count > 0)
            {
                Launch(_waiting.Dequeue());
                _nextLaunch = LaunchInterval;
            }

            // Walks backward so that RemoveAt(i) does not skip the next card.
            for (int i = _falling.Count - 1; i >= 0; i--)
            {
                var card = _falling[i];
                var view = card.View;

                // The position before this frame's move is stored, so the trail lags behind the
                // card.
                card.Trail.Enqueue(view.Position);
                if (card.Trail.Count > TrailLength)
                    card.Trail.Dequeue();

                // The speed changes first and the move uses the new speed; at 60 frames a second
                // the vertical speed grows by about 25 per frame.
                card.Velocity.Y += Gravity * elapsed;
                var position = view.Position + card.Velocity * elapsed;

                var bottom = _bounds.Bottom - view.Size.Height;
                // The upward-speed check keeps a card that has just bounced from being turned back
                // down while it is still below the floor; a card landing at 400 leaves at 300
                // upward.
                if (position.Y > bottom && card.Velocity.Y > 0)
                {
                    position.Y = bottom;
                    card.Velocity.Y = -card.Velocity.Y * Bounce;
                }

                view.Position = position;

                // The sideways speed never changes and is at least 120, so every card that bounces
                // in place still leaves at a side in the end.
                if (position.X + view.Size.Width < _bounds.Left || position.X > _bounds.Right)
                {
                    view.IsFalling = false;
                    view.IsVisible = false;
                    _falling.RemoveAt(i);
                }
            }
        }

        /// <summary>
        /// Draws the trails behind the falling cards.
        /// </summary>
        public void Draw(DrawContext context, GameTime gameTime)
        {
            foreach (var card in _falling)
            {
                var view = card.View;
                var position = view.Position;
                var opacity = view.Opacity;

                int index = 0;
                foreach (var trailPosition in card.Trail)
                {
                    index++;
                    view.Position = trailPosition;
                    // Older positions are fainter: with a trail of five, index 1 gives 1/12 of the
                    // card's opacity and index 5 gives 5/12.
                    view.Opacity = opacity * 0.5f * index / (TrailLength + 1);
                    view.InternalDraw(context, gameTime);
                }

                // Puts back the real state that Update and the card batch go on using.
                view.Position = position;
                view.Opacity = opacity;
            }
        }

        private void Launch(CardView view)
        {
            view.StopAnimation();
            view.IsSelected = false;
            view.IsHighlighted = false;
            // Folds any running slide into Position, so the physics starts from where the card is
            // seen.
            view.Position += view.Translation;
            view.Translation = Vector2.Zero;
            view.IsFalling = true;
            view.IsVisible = true;
            view.Opacity = 1f;
            view.Scale = Vector2.One;
            // The lock keeps the stack view from overwriting the 500 while the card falls.
            view.IsSortOrderLocked = true;
            view.SortOrder = 500;

            // Thrown left or right with a sideways speed of 120 to 320 and an upward speed of 0 to
            // 400; negative Y is up.
            var direction = _random.Next(2) == 0 ? -1 : 1;
            var falling = new FallingCard
            {
                View = view,
                Velocity = new Vector2(direction * (120f + (float)_random.NextDouble() * 200f), -(float)_random.NextDouble() * 400f),
            };
            _falling.Add(falling);
        }
    }
}
