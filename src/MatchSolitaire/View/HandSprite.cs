/*
 * Animates a pointing hand between cards. MoveToAsync either glides the hand to a card with a
 * cubic ease-out or, when it is hidden, places it on the card at once. In both cases it ends with
 * the finger-down texture and returns a task that completes on arrival. StartFollowing makes
 * Update snap the hand to a card's position on every frame. Calling MoveToAsync ends any following
 * first.
 */
using System;
using System.Threading.Tasks;
using NorreTo.Game;
using MatchSolitaire.ViewModel;
using Microsoft.Xna.Framework;
using GameTime = Microsoft.Xna.Framework.GameTime;
using Vector2 = Microsoft.Xna.Framework.Vector2;
using Rectangle = Microsoft.Xna.Framework.Rectangle;

namespace MatchSolitaire.View
{
    sealed class HandSprite : Sprite
    {
        readonly IEasingFunction _moveEase;
        CardView _followingCardView;
        TextureAsset _handTexture;

        public HandSprite()
        {
            _moveEase = new CubicEase(EasingMode.EaseOut);
        }

        ThemeManager Theme => ThemeManager.Instance;

        /// <summary>
        /// Sets only the offset and the finger-up texture; visibility is left as it is.
        /// </summary>
        public void Reset(Vector2 translation)
        {
            Translation = translation;
            _handTexture = Theme.FingerUpTexture;
        }

        public Task MoveToAsync(CardView cardView, TimeSpan duration)
        {
            // Following is stopped first, so Update does not fight the move animation over
            // Position.
            StopFollowing();

            if (IsVisible)
            {
                _handTexture = Theme.FingerUpTexture;
                TaskCompletionSource<bool> tcs = new TaskCompletionSource<bool>();
                // The task completes only from this end action, after the texture has switched to
                // finger-down.
                TranslateTo(cardView.Position, TimeSpan.Zero, duration, endAction: () =>
                {
                    _handTexture = Theme.FingerDownTexture;
                    tcs.TrySetResult(true);
                }, ease: _moveEase);
                return tcs.Task;
            }
            else
            {
                // When hidden, the hand appears directly on the card, without animating, and
                // returns an already completed task.
                Position = cardView.Position;
                _handTexture = Theme.FingerDownTexture;
                IsVisible = true;
                return Task.FromResult(true);
            }
        }

        public void StartFollowing(CardView cardView)
        {
            _followingCardView = cardView;
        }

        public void StopFollowing()
        {
            _followingCardView = null;
        }

        public override void StopAnimation()
        {
            base.StopAnimation();
            // Hiding here means the next MoveToAsync takes the immediate-placement path instead of
            // animating.
            IsVisible = false;
        }

        protected override void Update(GameTime gameTime)
        {
            CardView cardView = _followingCardView;
            if (cardView != null)
            {
                // Adds the card's translation, so the hand tracks the card while the card itself
                // is animating.
                Position = cardView.Position + cardView.Translation;
            }
        }

        protected override void Draw(DrawContext context, GameTime gameTime)
        {
            context.DrawTexture(_handTexture, Position + Translation);
        }
    }
}
