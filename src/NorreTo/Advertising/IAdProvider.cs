/*
 * Contract for an ad provider covering interstitial, rewarded and banner ads. Interstitial and
 * rewarded ads share one pattern: load, read their info and readiness, show asynchronously with a
 * bool result, and raise status and load-completed events. Banners can be loaded and unloaded but
 * have no show call or load-completed event. A mute setting and a debug view apply to the provider
 * as a whole.
 */
using System;
using System.Threading.Tasks;

namespace NorreTo.Advertising
{
	internal interface IAdProvider
	{
		Task<bool> InitializeAsync();

		void LoadInterstitialAd();
		AdInfo GetInterstitialAdInfo();
		bool CanShowInterstitialAd { get; }
		Task<bool> ShowInterstitialAdAsync();
		event EventHandler<AdEventArgs> InterstitialAdStatusChanged;
		event EventHandler<AdEventArgs> InterstitialAdLoadCompleted;

		void LoadRewardedAd();
		AdInfo GetRewardedAdInfo();
		bool CanShowRewardedAd { get; }
		Task<bool> ShowRewardedAdAsync();
		event EventHandler<AdEventArgs> RewardedAdStatusChanged;
		event EventHandler<AdEventArgs> RewardedAdLoadCompleted;

		void LoadBannerAd();
		void UnloadBannerAd();
		AdInfo GetBannerAdInfo();
		event EventHandler<AdEventArgs> BannerAdStatusChanged;

		bool IsMuted { get; set; }

		void OpenDebugView();
	}
}
