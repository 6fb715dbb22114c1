namespace MatchSolitaire.Analytics;

/// <summary>
/// Base class for analytics parameters that are defined as classes instead of
/// being string constants in order to enable compile-time validation.
/// </summary>
abstract class AnalyticsParameterBase
{
    public readonly string Name;

    protected AnalyticsParameterBase(string name) => Name = name;

    /// <summary>
    /// Lets a parameter be passed wherever a string name is expected. A null parameter converts to
    /// null.
    /// </summary>
    public static implicit operator string? (AnalyticsParameterBase? parameter)
        => parameter?.Name;

    public override string ToString() => Name;
}

/// <see href="https://support.google.com/firebase/answer/9237506"/>
sealed class VirtualCurrencyName : AnalyticsParameterBase
{
    public static readonly VirtualCurrencyName Coins = new("coins");
    public static readonly VirtualCurrencyName Stars = new("stars");

    /// <summary>
    /// The private constructor limits the names to the static instances declared here.
    /// </summary>
    private VirtualCurrencyName(string name) : base(name) { }
}

/// <see href="https://support.google.com/firebase/answer/9237506"/>
sealed class ResourceCurrencyName : AnalyticsParameterBase
{
    /// <summary>
    /// Each power-up becomes its own resource currency, named by its Id. Every call creates a new
    /// instance.
    /// </summary>
    public static ResourceCurrencyName FromPowerUp(ViewModel.PowerUp powerUp)
        => new(powerUp.Id);

    private ResourceCurrencyName(string name) : base(name) { }
}

/// <see href="https://support.google.com/firebase/answer/9237506"/>
sealed class SourceCategory : AnalyticsParameterBase
{
    /// <summary>
    /// Private, so sources are limited to the categories listed below.
    /// </summary>
    private SourceCategory(string name) : base(name) { }

    /// <remarks>
    /// Values are defined by Firebase. See
    /// https://developers.google.com/android/reference/com/google/firebase/analytics/FirebaseAnalytics.Type.7
    /// </remarks>
    public static readonly SourceCategory InAppPurchase = new("inapp_purchase");

    /// <summary>Rewards received after completing a round.</summary>
    public static readonly SourceCategory LevelReward = new("level_reward");

    /// <summary>Rewards received after watching an ad after completing a round.</summary>
    public static readonly SourceCategory LevelAdReward = new("level_ad_reward");

    /// <summary>Virtual currency purchases in the virtual shop.</summary>
    public static readonly SourceCategory VirtualPurchase = new("virtual_purchase");

    /// <summary>Rewards received after opening a chest.</summary>
    public static readonly SourceCategory ChestReward = new("chest_reward");

    /// <summary>Rewards received after watching an ad to open a chest.</summary>
    public static readonly SourceCategory ChestAdReward = new("chest_ad_reward");

    /// <summary>Rewards received from the offerwall.</summary>
    public static readonly SourceCategory OfferwallReward = new("offerwall_reward");

    /// <summary>Rewards received after accepting an invitation.</summary>
    public static readonly SourceCategory InvitationReward = new("invitation_reward");

    /// <summary>Rewards received from jackpot.</summary>
    public static readonly SourceCategory JackpotReward = new("jackpot_reward");

    /// <summary>Rewards received from referral.</summary>
    public static readonly SourceCategory ReferralReward = new("referral_reward");

    /// <summary>Rewards received from a gift.</summary>
    public static readonly SourceCategory GiftReward = new("gift_reward");
}

/// <see href="https://support.google.com/firebase/answer/9237506"/>
sealed class VirtualCurrencySinkCategory : AnalyticsParameterBase
{
    public static readonly VirtualCurrencySinkCategory PowerUp = new("powerup");

    private VirtualCurrencySinkCategory(string name) : base(name) { }
}

/// <see href="https://support.google.com/firebase/answer/9237506"/>
sealed class ResourceCurrencySinkCategory : AnalyticsParameterBase
{
    public static readonly ResourceCurrencySinkCategory GameplayLevel = new("gameplay_level");

    private ResourceCurrencySinkCategory(string name) : base(name) { }
}

/// <summary>
/// Unlike the other parameter types, level names are built freely. AnalyticsManager splits the name
/// on ':' into LevelInfo segments.
/// </summary>
sealed class LevelName : AnalyticsParameterBase
{
    public LevelName(string name, int? difficultyLevel = null) : base(name)
        => DifficultyLevel = difficultyLevel;

    /// <summary>
    /// Optional, and sent as the level's Rating. Null leaves the rating unset.
    /// </summary>
    public int? DifficultyLevel { get; private set; }
}
