using System;
using Microsoft.Xna.Framework;
using NorreTo.Game;

namespace MatchSolitaire.View
{
    /// <summary>
    /// Opens a scene as a popover: it fades in and rises a little over the scene it was opened
    /// from, which stays on screen behind it. Going back closes the popover at once and shows the
    /// scene behind it again.
    /// </summary>
    public sealed class PopoverSceneTransition : SceneTransition
    {
        private const float RiseDistance = 40f;

        private readonly FloatAnimation _progressAnimation = new FloatAnimation(new CubicEase(EasingMode.EaseOut));

        private static readonly TimeSpan Duration = TimeSpan.FromMilliseconds(250);

        public PopoverSceneTransition()
        {
        }

        protected internal override bool KeepsSceneOut => TransitionMode == SceneTransitionMode.Forward;

        protected override void OnStart()
        {
            if (TransitionMode == SceneTransitionMode.Forward)
            {
                SceneIn.Opacity = 0f;
                SceneIn.Translation = new Vector2(0, RiseDistance);
                _progressAnimation.Start(0f, 1f, TimeSpan.Zero, Duration, () => Complete());
            }
            else
            {
                Complete();
            }
        }

        protected override void Update(GameTime gameTime)
        {
            if (_progressAnimation.IsRunning)
            {
                _progressAnimation.Update(gameTime);

                var progress = _progressAnimation.Value;
                SceneIn.Opacity = progress;
                SceneIn.Translation = new Vector2(0, RiseDistance * (1f - progress));
            }
        }

        protected override void OnComplete()
        {
            _progressAnimation.Stop();

            if (SceneIn is not null)
            {
                SceneIn.Opacity = 1f;
                SceneIn.Translation = Vector2.Zero;
            }
        }
    }
}
