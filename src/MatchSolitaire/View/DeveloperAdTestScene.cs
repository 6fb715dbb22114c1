/*
 * Builds a developer menu for exercising ads through AdManager: loading and showing rewarded,
 * interstitial and banner ads, cycling an advertising-disabled override, copying a status report
 * and opening the ad inspector. The load buttons' captions show each ad's state and source.
 * UpdateView refreshes them whenever AdManager raises StatusChanged, which is subscribed in Load
 * and dropped in Unload. The status report is built synchronously for all three ad kinds, then
 * prefixed with the device advertising ID and copied to the clipboard asynchronously.
 */
using Android.Gms.Ads;
using Google.Ads.Identifier;
using NorreTo.Advertising;
using MatchSolitaire.Advertising;
using NorreTo.Game;
using MatchSolitaire.ViewModel;
using NorreTo.Library;
using NorreTo.PlatformServices;
using Microsoft.Xna.Framework;
using System.Diagnostics;
using System.Threading.Tasks;

namespace MatchSolitaire.View
{
    internal sealed class DeveloperAdTestScene : MenuScene<bool>
    {
        private TextButton _overrideAdsButton;

        private TextButton _loadRewardedAdButton;
        private TextButton _showRewardedAdButton;

        private TextButton _loadInterstitialAdButton;
        private TextButton _showInterstitialAdButton;

        private TextButton _loadBannerAdButton;

        public DeveloperAdTestScene(GameBase game) : base(game)
        {
            ButtonPadding = 2;
        }

        public override void Load()
        {
            base.Load();
            // Buttons created with an empty caption get captions later from UpdateView or their
            // handlers; those given null keep none.
            _overrideAdsButton = AddButton("OVERRIDE ADS", string.Empty, null, ToggleAdsOverride);
            _loadRewardedAdButton = AddButton("LOAD REWARDED", string.Empty, null, LoadRewardedAd);
            _showRewardedAdButton = AddButton("SHOW REWARDED", string.Empty, null, SafeAsync.Action(ShowRewardedAdAsync));
            _loadInterstitialAdButton = AddButton("LOAD INTERSTITIAL", string.Empty, null, LoadInterstitialAd);
            _showInterstitialAdButton = AddButton("SHOW INTERSTITIAL", string.Empty, null, SafeAsync.Action(ShowInterstitialAdAsync));
            _loadBannerAdButton = AddButton("LOAD BANNER", string.Empty, null, LoadBannerAd);
            AddButton("UNLOAD BANNER", null, null, UnloadBannerAd);
            AddButton("COPY STATUS", null, null, CopyLastAdStatus);
            AddButton("AD INSPECTOR", null, null, OpenDebugView);

            // Paired with the removal in Unload. Without it, the singleton would keep calling
            // UpdateView on this scene after it is unloaded.
            AdManager.Instance.StatusChanged += AdManager_StatusChanged;
        }

        public override void Unload()
        {
            base.Unload();

            AdManager.Instance.StatusChanged -= AdManager_StatusChanged;
        }

        private void AdManager_StatusChanged(object sender, AdEventArgs e) => UpdateView();

        protected override void UpdateView()
        {
            // Three states: null shows DEFAULT, true shows DISABLED and false shows ENABLED.
            if (Settings.Instance.IsAdvertisingDisabledOverride.HasValue)
            {
                if (Settings.Instance.IsAdvertisingDisabledOverride.Value)
                {
                    _overrideAdsButton.Caption = "DISABLED";
                }
                else
                {
                    _overrideAdsButton.Caption = "ENABLED";
                }
            }
            else
            {
                _overrideAdsButton.Caption = "DEFAULT";
            }

            // Only the load buttons show ad state. The show buttons keep whatever caption their
            // own handlers last set.
            _loadRewardedAdButton.Caption = GetAdStateCaption(AdManager.Instance.RewardedAdState, 
                                                              AdManager.Instance.RewardedAdInfo,
                                                              AdManager.Instance.LastRewardedAdInfo);
            _loadInterstitialAdButton.Caption = GetAdStateCaption(AdManager.Instance.InterstitialAdState, 
                                                                  AdManager.Instance.InterstitialAdInfo,
                                                                  AdManager.Instance.LastInterstitialAdInfo);
            _loadBannerAdButton.Caption = GetAdStateCaption(AdManager.Instance.BannerAdState,
                                                            AdManager.Instance.BannerAdInfo,
                                                            AdManager.Instance.LastBannerAdInfo);
        }

        /// <summary>
        /// Prefers the source name of the ad loaded now and falls back to the last loaded one, so a
        /// spent ad still shows where it came from. The result is either "state (source)" or just
        /// the state.
        /// </summary>
        private static string GetAdStateCaption(AdState adState, AdInfo adInfo, AdInfo lastAdInfo)
        {
            var adSourceName = adInfo.LoadedResponseInfo?.AdSourceName;
            if (string.IsNullOrEmpty(adSourceName))
            {
                // lastAdInfo may be null, so every step here is null-conditional; adInfo itself is
                // read without a check above.
                adSourceName = lastAdInfo?.LoadedResponseInfo?.AdSourceName;
            }

            if (!string.IsNullOrEmpty(adSourceName))
            {
                return $"{adState} ({adSourceName})";
            }

            return adState.ToString();
        }

        private void LoadRewardedAd()
        {
            AdManager.Instance.LoadRewardedAd();
        }

        private async Task ShowRewardedAdAsync()
        {
            // The caption records only the boolean the show returned.
            if (await AdManager.Instance.ShowRewardedAdAsync())
            {
                _showRewardedAdButton.Caption = "REWARDED";
            }
            else
            {
                _showRewardedAdButton.Caption = "NOT REWARDED";
            }
        }

        private void LoadInterstitialAd()
        {
            AdManager.Instance.LoadInterstitialAd();
        }

        private async Task ShowInterstitialAdAsync()
        {
            if (AdManager.Instance.IsInterstitialAdEnabled)
            {
                // The caption stays "Showing..." while the show is awaited and is cleared after it
                // finishes.
                _showInterstitialAdButton.Caption = "Showing...";
                UpdateView();
                AdManager.Instance.ClearInterstitialAdSuppression();
                await AdManager.Instance.ShowInterstitialAdAsync();
                _showInterstitialAdButton.Caption = string.Empty;
                UpdateView();
            }
            else
            {
                _showInterstitialAdButton.Caption = "Disabled";
                UpdateView();
            }
        }

        private void LoadBannerAd()
        {
            AdManager.Instance.LoadBannerAd();
        }

        private void UnloadBannerAd()
        {
            AdManager.Instance.UnloadBannerAd();
        }

        /// <summary>
        /// Each press cycles null, then true, then false, then back to null.
        /// </summary>
        private void ToggleAdsOverride()
        {
            if (Settings.Instance.IsAdvertisingDisabledOverride.HasValue)
            {
                if (Settings.Instance.IsAdvertisingDisabledOverride.Value)
                {
                    Settings.Instance.IsAdvertisingDisabledOverride = false;
                }
                else
                {
                    Settings.Instance.IsAdvertisingDisabledOverride = null;
                }
            }
            else
            {
                Settings.Instance.IsAdvertisingDisabledOverride = true;
            }

            UpdateView();
        }

        private void CopyLastAdStatus()
        {
            string text;

            // The pooled builder is released when the using block ends, so the text is taken out
            // before that.
            using (var stringBuilder = PooledStringBuilder.Acquire())
            {
                AppendAdInfo(stringBuilder, AdManager.Instance.RewardedAdState,
                    AdManager.Instance.RewardedAdInfo, AdManager.Instance.LastRewardedAdInfo);

                AppendAdInfo(stringBuilder, AdManager.Instance.InterstitialAdState,
                    AdManager.Instance.InterstitialAdInfo, AdManager.Instance.LastInterstitialAdInfo);

                AppendAdInfo(stringBuilder, AdManager.Instance.BannerAdState,
                    AdManager.Instance.BannerAdInfo, AdManager.Instance.LastBannerAdInfo);

                text = stringBuilder.ToString();
            }

            // The copy runs in the background through SafeAsync.Invoke; this method returns before
            // the clipboard is written.
            SafeAsync.Invoke(CopyWithAdvertisingIdAsync(text));
        }

        // The advertising ID is read on a background thread and put in front of the status text.
        private static async Task CopyWithAdvertisingIdAsync(string text)
        {
            var activity = Microsoft.Xna.Framework.Game.Activity;
            var advertisingId = await Task.Run(() => AdvertisingIdClient.GetAdvertisingIdInfo(activity).Id);
            // The report starts with a "GAID: id" line and uses CRLF line endings throughout.
            await ClipboardService.CopyTextAsync($"GAID: {advertisingId}\r\n{text}");
        }

        private static void AppendAdInfo(PooledStringBuilder stringBuilder, AdState adState, AdInfo adInfo, AdInfo lastAdInfo)
        {
            // Each ad gets a header line, then a Loaded or Last line, then one line per adapter
            // response, and ends with CRLF. A Last line is written whenever lastAdInfo exists,
            // even if its response is null.
            stringBuilder.Append($"[{adInfo.PlacementName}] AdState: {adState} AdUnitId: {adInfo.AdUnitId}");

            if (adInfo.LoadedResponseInfo != null)
            {
                stringBuilder.Append($"\r\n\tLoaded: {adInfo.LoadedResponseInfo}");
            }
            else if (lastAdInfo != null)
            {
                stringBuilder.Append($"\r\n\tLast: {lastAdInfo.LoadedResponseInfo}");
            }

            foreach (var adapterResponseInfo in adInfo.AdapterResponseInfos)
            {
                stringBuilder.Append($"\r\n\tResponse: {adapterResponseInfo}");
            }

            stringBuilder.Append("\r\n");
        }

        private void OpenDebugView()
        {
            AdManager.Instance.OpenDebugView();
        }
    }
}
