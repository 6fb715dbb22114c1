/*
 * Describes a reward. RewardInfo pairs a title and detail text with a Reward. Reward records
 * whether it is coins, stars or a power-up, plus a count, and is built only through its static
 * factories.
 */
namespace MatchSolitaire.ViewModel
{
    public sealed class RewardInfo
    {
        public readonly string Title;
        public readonly string Detail;
        public readonly Reward Reward;

        public RewardInfo(string title, string detail, Reward reward)
        {
            Title = title;
            Detail = detail;
            Reward = reward;
        }
    }

    public sealed class Reward
    {
        public readonly bool IsCoins;
        public readonly bool IsStars;
        public readonly bool IsPowerUp;
        public readonly PowerUp PowerUp;
        public readonly string Text;
        public readonly int Count;
        /// <summary>
        /// The only writable field, so it can be changed after creation.
        /// </summary>
        public RewardSource Source;

        private Reward(PowerUp powerUp, bool isCoins, bool isStars, int count, string text, RewardSource source = RewardSource.Unspecified)
        {
            PowerUp = powerUp;
            IsCoins = isCoins;
            IsStars = isStars;
            // Derived from the power-up, so any PowerUp other than None marks the reward as a
            // power-up.
            IsPowerUp = powerUp != PowerUp.None;
            Count = count;
            Text = text;
            Source = source;
        }

        public static Reward CreateCoinReward(int count, string text = null, RewardSource source = RewardSource.Unspecified)
        {
            return new Reward(PowerUp.None, true, false, count, text, source);
        }
        public static Reward CreateStarReward(int count)
        {
            return new Reward(PowerUp.None, false, true, count, null);
        }

        public static Reward CreatePowerUpReward(PowerUp powerUp, int count, RewardSource source = RewardSource.Unspecified)
        {
            return new Reward(powerUp, false, false, count, null, source);
        }

        public static Reward Multiply(Reward reward, int multiplier)
        {
            // Scales only the count: 50 coins times 3 gives 150 coins. Text is cleared, and Source
            // falls back to Unspecified.
            return new Reward(reward.PowerUp, reward.IsCoins, reward.IsStars, reward.Count * multiplier, null);
        }

        public static readonly Reward None = new Reward(PowerUp.None, false, false, 0, null);
    }
}
