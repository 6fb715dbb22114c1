/*
 * Adapts game objects such as difficulty numbers, LevelName, PowerUp and Reward into the
 * string-based event calls of the analytics base class, through one shared instance. Level names
 * are split into parts for LevelInfo, with their difficulty as the rating. Rewards are routed to a
 * currency or power-up report by their kind. The redeem helpers pass fixed item keys to
 * RedeemItem.
 */
using NorreTo.Analytics;

namespace MatchSolitaire.Analytics;

sealed class AnalyticsManager : AnalyticsManagerBase
{
    public static readonly AnalyticsManager Instance = new();

    private AnalyticsManager() { }

    /// <summary>
    /// Reporting needs both the game's client-disabled setting to be off and the base class to be
    /// enabled; when the client is disabled, base.IsEnabled is never evaluated.
    /// </summary>
    public override bool IsEnabled
        => !ViewModel.Settings.Instance.IsGameClientDisabled && base.IsEnabled;

    /// <summary>
    /// Only 1, 2 and 3 have names; any other value, such as 0 or 4, is reported as "unknown" rather
    /// than rejected.
    /// </summary>
    private string GetDifficultyName(int difficulty) => difficulty switch
    {
        1 => "easy",
        2 => "medium",
        3 => "hard",
        _ => "unknown",
    };

    public void SelectDifficulty(int difficulty)
    {
        var difficultyName = GetDifficultyName(difficulty);
        SelectContent("difficulty", difficultyName);
    }

    public void RateDifficulty(int difficulty, string rating)
    {
        var difficultyName = GetDifficultyName(difficulty);
        RateContent("difficulty", difficultyName, rating);
    }

    public void StartLevel(LevelName levelName)
    {
        // A name such as "a:b" is split at every colon into two parts, and a name without a colon
        // gives one part; Rating is null when the LevelName was built without a difficulty.
        var levelInfo = new LevelInfo(levelName.Name.Split(':')) { Rating = levelName.DifficultyLevel };
        StartLevel(levelInfo);
    }

    public void EndLevel(LevelName levelName, bool success)
    {
        var levelInfo = new LevelInfo(levelName.Name.Split(':')) { Rating = levelName.DifficultyLevel };
        EndLevel(levelInfo, success);
    }

    public void RestartLevel(LevelName levelName)
    {
        // A restart is recorded as a failed end of the current attempt followed by a new start, in
        // that order.
        EndLevel(levelName, success: false);
        StartLevel(levelName);
    }

    public void EarnVirtualCurrency(VirtualCurrencyName virtualCurrencyName, int amount,
        SourceCategory sourceCategory, string sourceName)
        => EarnVirtualCurrency(virtualCurrencyName.Name, amount, sourceCategory.Name, sourceName);

    public void SpendVirtualCurrency(VirtualCurrencyName virtualCurrencyName, int amount,
        ViewModel.PowerUp powerUp)
    {
        // Every spend through this overload is booked to the power-up sink, named by the
        // power-up's Id through ResourceCurrencyName's implicit string conversion.
        var virtualCurrencySinkCategory = VirtualCurrencySinkCategory.PowerUp;
        var virtualCurrencySinkName = ResourceCurrencyName.FromPowerUp(powerUp);

        SpendVirtualCurrency(virtualCurrencyName.Name, amount,
            virtualCurrencySinkCategory.Name, virtualCurrencySinkName);
    }

    public void EarnPowerUp(ViewModel.PowerUp powerUp, int count,
        SourceCategory sourceCategory, string sourceName) { }

    public void SpendPowerUp(ViewModel.PowerUp powerUp, LevelName levelName) { }

    public void EarnReward(ViewModel.Reward reward, SourceCategory sourceType, string sourceName)
    {
        // Kinds are checked in the order coins, stars, power-up, and the first match returns; a
        // reward of none of these kinds reports nothing.
        if (reward.IsCoins)
        {
            EarnVirtualCurrency(VirtualCurrencyName.Coins, reward.Count,
                sourceType, sourceName);
            return;
        }

        if (reward.IsStars)
        {
            EarnVirtualCurrency(VirtualCurrencyName.Stars, reward.Count,
                sourceType, sourceName);
            return;
        }

        if (reward.IsPowerUp)
            EarnPowerUp(reward.PowerUp!, reward.Count,
                sourceType, sourceName);
    }

    /// <summary>
    /// These keys are the ones the backward-compatible provider's RedeemItem switches on; there,
    /// gift, jackpot and streak read the number passed here.
    /// </summary>
    public void RedeemInvitation() => RedeemItem("invite");
    public void RedeemReferral() => RedeemItem("referral");
    public void RedeemGift(int coins) => RedeemItem("gift", coins);
    public void RedeemJackpot(int coins) => RedeemItem("jackpot", coins);
    public void RestoreStreak(int streak) => RedeemItem("streak", streak);
}
