using System;
using MatchSolitaire.ViewModel;
using NorreTo.Advertising;

namespace MatchSolitaire.Advertising;

/// <summary>
/// The game's ad manager: every ad call of the game goes through this instance, which decides from the
/// player's purchases and the remote-config settings which ads are enabled.
/// </summary>
internal sealed class AdManager : AdManagerBase
{
    public static readonly AdManager Instance = new();

    private AdManager() { }

    /// <summary>
    /// Off once "remove ads" is bought (or the developer override disables ads) and in demo mode.
    /// </summary>
    public override bool IsInterstitialAdEnabled
        => !Journey.Main.IsAdsRemovedPurchased && !Settings.Instance.IsDemoModeEnabled;

    /// <summary>
    /// Rewarded ads are the player's choice, so buying "remove ads" keeps them; only the developer
    /// override that disables ads turns them off.
    /// </summary>
    public override bool IsRewardedAdEnabled
        => Settings.Instance.IsAdvertisingDisabledOverride != true;

    /// <summary>
    /// The banner follows the interstitial condition and the remote-config "banner_enabled" flag.
    /// </summary>
    public override bool IsBannerAdEnabled
        => IsInterstitialAdEnabled && Settings.Instance.IsBannerEnabled;

    public override TimeSpan InterstitialPacingInterval
        => Settings.Instance.InterstitialPacingInterval;

    /// <summary>
    /// The banner is anchored to the bottom edge of the screen.
    /// </summary>
    public override bool IsBannerOnTop => false;

    /// <summary>
    /// Ads are shown once the player has reached the first ad level (remote-config "ads_level").
    /// </summary>
    public bool CanShowAds
        => IsInterstitialAdEnabled && Journey.Main.FurthestLevelIndex >= Journey.FirstAdLevelIndex;
}
