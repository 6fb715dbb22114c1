using System;
using Microsoft.Xna.Framework;
using NorreTo.Game;
using MatchSolitaire.ViewModel;

namespace MatchSolitaire.View
{
    /// <summary>
    /// One coin, star or power-up icon of a reward, flying to the counter that collects it. It is
    /// done, and hidden, when it arrives.
    /// </summary>
    public class RewardSprite : TextureSprite
    {
        /// <summary>
        /// The flight time at a speed multiplier of 1.
        /// </summary>
        private static readonly TimeSpan FlightDuration = TimeSpan.FromMilliseconds(800);

        public RewardSprite(Reward reward)
        {
            if (reward == null)
                throw new ArgumentNullException(nameof(reward));

            Texture = GetTexture(reward);

            if (Texture != null)
            {
                Size = Texture.Size;
            }
        }

        private static ThemeManager Theme => ThemeManager.Instance;

        /// <summary>
        /// Flies to the destination, speeding up on the way; a larger multiplier is slower.
        /// </summary>
        public void FlyTo(Vector2 destination, double speedMultiplier)
        {
            var duration = TimeSpan.FromMilliseconds(FlightDuration.TotalMilliseconds * speedMultiplier);

            IsVisible = true;
            ScaleTo(Scale * 1.5f, TimeSpan.Zero, TimeSpan.FromMilliseconds(duration.TotalMilliseconds / 3));
            TranslateTo(destination, TimeSpan.Zero, duration, null, () =>
            {
                IsVisible = false;
            }, new BackEase(EasingMode.EaseIn));
        }

        private static TextureAsset GetTexture(Reward reward)
        {
            if (reward.IsStars)
                return Theme.StarCompleteTexture;

            if (reward.IsPowerUp)
            {
                var powerUp = reward.PowerUp;
                if (powerUp == PowerUp.Undo)
                    return Theme.UndoButtonTexture;
                if (powerUp == PowerUp.Sink)
                    return Theme.SinkPowerUpButtonTexture;
                if (powerUp == PowerUp.Wild)
                    return Theme.WildPowerUpButtonTexture;
                if (powerUp == PowerUp.Collect)
                    return Theme.CollectPowerUpButtonTexture;
                if (powerUp == PowerUp.Shuffle)
                    return Theme.ShufflePowerUpButtonTexture;
                if (powerUp == PowerUp.Swap)
                    return Theme.SwapPowerUpButtonTexture;
                if (powerUp == PowerUp.Hint)
                    return Theme.HintButtonTexture;
            }

            return Theme.CoinTexture;
        }
    }
}
