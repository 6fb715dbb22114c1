using System;
using Microsoft.Xna.Framework;
using NorreTo.Game;

namespace MatchSolitaire.View
{
    /// <summary>
    /// The character or item that pops out of a shattered collectible card. It either falls into
    /// the power-up button that receives it, or spins and flies off the screen.
    /// </summary>
    public class CollectibleSprite : TextureSprite
    {
        public CollectibleSprite()
        {
        }

        /// <summary>
        /// True while the sprite drops into its button.
        /// </summary>
        public bool IsFalling { get; private set; }

        /// <summary>
        /// Rises a little, then drops into the destination, shrinking to the size of a button; it
        /// is hidden on arrival. Speed 1 takes one second.
        /// </summary>
        public void FallTo(Vector2 destination, double speed)
        {
            if (speed <= 0)
                speed = 1;

            var duration = TimeSpan.FromMilliseconds(1000 / speed);
            IsFalling = true;

            ScaleTo(new Vector2(0.3f), TimeSpan.Zero, duration, null, null, new CubicEase(EasingMode.EaseIn));
            TranslateTo(destination, TimeSpan.Zero, duration, null, () =>
            {
                IsFalling = false;
                IsVisible = false;
            }, new BackEase(EasingMode.EaseIn));
        }

        /// <summary>
        /// Turns round and round until StopAnimation.
        /// </summary>
        public void Spin()
        {
            RotateFrom(Angle.Zero, Angle.FromRadians(MathHelper.TwoPi), TimeSpan.Zero, TimeSpan.FromMilliseconds(600), null, null, new LinearEase(), loop: true);
        }

        public override void StopAnimation()
        {
            base.StopAnimation();
            IsFalling = false;
            Rotation = Angle.Zero;
        }
    }
}
