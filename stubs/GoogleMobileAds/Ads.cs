// Stand-in for Google Mobile Ads (Xamarin.GooglePlayServices.Ads: Android.Gms.Ads and its Initialization,
// Interstitial, Rewarded and Hack namespaces) and Google.Ads.Identifier
// (Xamarin.GooglePlayServices.Ads.Identifier). Every ad loads at once; showing one raises the shown, impression
// and dismissed callbacks, and a rewarded ad earns its reward first. All callbacks come later on the main thread.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Gms.Ads.Initialization;

namespace Android.Gms.Ads
{
    internal static class AdsLog
    {
        internal static void Post(Action action) => new OS.Handler(OS.Looper.MainLooper).Post(action);

        internal static void Write(string text) => Console.WriteLine($"[ads] {text}");
    }

    public static class MobileAds
    {
        public static bool IsAppMuted { get; private set; }

        public static void SetAppMuted(bool muted)
        {
            IsAppMuted = muted;
        }

        public static void Initialize(Context context, IOnInitializationCompleteListener listener)
        {
            // Calls back with an empty adapter status map, where the SDK lists each adapter it
            // initialized.
            AdsLog.Post(() => listener?.OnInitializationComplete(new InitializationStatus()));
        }

        public static void OpenAdInspector(Context context, IOnAdInspectorClosedListener listener)
        {
            // Nothing is displayed; the listener is called right away with a null error, where the
            // SDK waits for the user to close the inspector.
            AdsLog.Write("ad inspector opened and closed");
            AdsLog.Post(() => listener?.OnAdInspectorClosed(null));
        }

        private sealed class InitializationStatus : Java.Lang.Object, IInitializationStatus
        {
            public IDictionary<string, AdapterStatus> AdapterStatusMap { get; } = new Dictionary<string, AdapterStatus>();
        }
    }

    public class AdRequest : Java.Lang.Object
    {
        private AdRequest()
        {
        }

        /// <summary>
        /// Always true, where the SDK answers from the test device ids configured for the app.
        /// </summary>
        public bool IsTestDevice(Context context) => true;

        public class Builder : Java.Lang.Object
        {
            public AdRequest Build() => new AdRequest();
        }
    }

    public class AdError : Java.Lang.Object
    {
        public AdError(int code, string message)
        {
            Code = code;
            Message = message;
        }

        public int Code { get; }

        public string Message { get; }

        public override string ToString() => $"{{ Code: {Code}, Message: {Message} }}";
    }

    public class LoadAdError : AdError
    {
        public LoadAdError(int code, string message) : base(code, message)
        {
        }

        public ResponseInfo ResponseInfo => null;
    }

    public sealed class AdInspectorError : AdError
    {
        public AdInspectorError(int code, string message) : base(code, message)
        {
        }
    }

    public interface IOnAdInspectorClosedListener
    {
        void OnAdInspectorClosed(AdInspectorError error);
    }

    public interface IOnUserEarnedRewardListener
    {
        void OnUserEarnedReward(Rewarded.IRewardItem rewardItem);
    }

    public class ResponseInfo : Java.Lang.Object
    {
        public ResponseInfo(string responseId, AdapterResponseInfo loadedAdapterResponseInfo)
        {
            ResponseId = responseId;
            LoadedAdapterResponseInfo = loadedAdapterResponseInfo;
            AdapterResponses = [loadedAdapterResponseInfo];
        }

        public string ResponseId { get; }

        public AdapterResponseInfo LoadedAdapterResponseInfo { get; }

        public IList<AdapterResponseInfo> AdapterResponses { get; }

        internal static ResponseInfo Create() =>
            new ResponseInfo(Guid.NewGuid().ToString("N"), new AdapterResponseInfo());
    }

    /// <summary>The ad network that served the ad: the stand-in's own.</summary>
    public class AdapterResponseInfo : Java.Lang.Object
    {
        public AdError AdError => null;
        public string AdapterClassName => "com.google.ads.mediation.admob.AdMobAdapter";
        public string AdSourceId => "0";
        public string AdSourceName => "Stand-in";
        public string AdSourceInstanceId => "0";
        public string AdSourceInstanceName => "Stand-in";
    }

    public abstract class FullScreenContentCallback : Java.Lang.Object
    {
        public virtual void OnAdDismissedFullScreenContent()
        {
        }

        public virtual void OnAdFailedToShowFullScreenContent(AdError adError)
        {
        }

        public virtual void OnAdShowedFullScreenContent()
        {
        }

        public virtual void OnAdImpression()
        {
        }

        /// <summary>Shown, impression, (reward,) dismissed: what a user closing the ad leads to.</summary>
        internal static void Present(string kind, FullScreenContentCallback callback, Action earnReward)
        {
            // All callbacks run back to back in one main-thread message, so work the app posts
            // from an earlier callback runs only after dismissal.
            AdsLog.Post(() =>
            {
                AdsLog.Write($"{kind} ad shown");
                callback?.OnAdShowedFullScreenContent();
                callback?.OnAdImpression();
                earnReward?.Invoke();
                AdsLog.Write($"{kind} ad dismissed");
                callback?.OnAdDismissedFullScreenContent();
            });
        }
    }

    public abstract class AdListener : Java.Lang.Object
    {
        public virtual void OnAdLoaded()
        {
        }

        public virtual void OnAdFailedToLoad(LoadAdError error)
        {
        }

        public virtual void OnAdImpression()
        {
        }
    }

    /// <summary>
    /// GetPortraitAnchoredAdaptiveBannerAdSize ignores its context, so the height follows the width
    /// alone (360 gives 54, 320 gives 50, 800 gives 90), where the SDK also uses the device's
    /// screen.
    /// </summary>
    public sealed class AdSize : Java.Lang.Object
    {
        public AdSize(int width, int height)
        {
            Width = width;
            Height = height;
        }

        /// <summary>Width in dp.</summary>
        public int Width { get; }

        /// <summary>Height in dp.</summary>
        public int Height { get; }

        /// <summary>The width given, and a height of 15% of it, at least 50 dp and at most 90 dp.</summary>
        public static AdSize GetPortraitAnchoredAdaptiveBannerAdSize(Context context, int width) =>
            new AdSize(width, Math.Clamp((int)Math.Round(width * 0.15), 50, 90));

        public override string ToString() => $"{Width}x{Height}_as";
    }

    /// <summary>A banner view: loading it loads an ad at once, which makes an impression.</summary>
    public class AdView : Views.ViewGroup
    {
        public AdView(Context context) : base(context)
        {
        }

        public AdListener AdListener { get; set; }

        public string AdUnitId { get; set; }

        public AdSize AdSize { get; set; }

        public ResponseInfo ResponseInfo { get; private set; }

        public bool IsPaused { get; private set; }

        public bool IsDestroyed { get; private set; }

        public void LoadAd(AdRequest request)
        {
            // Every load succeeds, and the impression follows at once even for a paused or hidden
            // view, where the SDK counts one only once the ad is visible.
            AdsLog.Post(() =>
            {
                if (IsDestroyed)
                {
                    return;
                }
                ResponseInfo = ResponseInfo.Create();
                AdsLog.Write($"banner ad loaded ({AdSize})");
                AdListener?.OnAdLoaded();
                AdListener?.OnAdImpression();
            });
        }

        public void Pause()
        {
            IsPaused = true;
        }

        public void Destroy()
        {
            IsDestroyed = true;
            AdsLog.Write("banner ad destroyed");
        }
    }
}

namespace Android.Gms.Ads.Initialization
{
    public interface IOnInitializationCompleteListener
    {
        void OnInitializationComplete(IInitializationStatus initializationStatus);
    }

    public interface IInitializationStatus
    {
        IDictionary<string, AdapterStatus> AdapterStatusMap { get; }
    }

    public enum AdapterStatusState
    {
        NotReady = 0,
        Ready = 1,
    }

    public abstract class AdapterStatus : Java.Lang.Object
    {
        public abstract string Description { get; }

        public abstract int Latency { get; }

        public abstract AdapterStatusState InitializationState { get; }
    }
}

namespace Android.Gms.Ads.Interstitial
{
    public abstract class InterstitialAd : Java.Lang.Object
    {
        public abstract ResponseInfo ResponseInfo { get; }

        public abstract FullScreenContentCallback FullScreenContentCallback { get; set; }

        public abstract void SetImmersiveMode(bool immersiveModeEnabled);

        public abstract void Show(App.Activity activity);

        /// <summary>Loads at once: OnAdLoaded follows on the main thread.</summary>
        public static void Load(Context context, string adUnitId, AdRequest adRequest, Hack.InterstitialAdLoadCallback loadCallback)
        {
            // The ad unit id and request are ignored and every load succeeds.
            AdsLog.Post(() => loadCallback.OnAdLoaded(new LoadedInterstitialAd()));
        }

        private sealed class LoadedInterstitialAd : InterstitialAd
        {
            public override ResponseInfo ResponseInfo { get; } = ResponseInfo.Create();

            public override FullScreenContentCallback FullScreenContentCallback { get; set; }

            public override void SetImmersiveMode(bool immersiveModeEnabled)
            {
            }

            /// <summary>
            /// Nothing is displayed, and the ad can be shown any number of times, each raising the
            /// whole sequence, where the SDK reports a second show through
            /// OnAdFailedToShowFullScreenContent.
            /// </summary>
            public override void Show(App.Activity activity) => FullScreenContentCallback.Present("interstitial", FullScreenContentCallback, null);
        }
    }
}

namespace Android.Gms.Ads.Rewarded
{
    public interface IRewardItem
    {
        int Amount { get; }

        string Type { get; }
    }

    public abstract class RewardedAd : Java.Lang.Object
    {
        public abstract ResponseInfo ResponseInfo { get; }

        public abstract FullScreenContentCallback FullScreenContentCallback { get; set; }

        public abstract void SetImmersiveMode(bool immersiveModeEnabled);

        public abstract void Show(App.Activity activity, IOnUserEarnedRewardListener onUserEarnedRewardListener);

        /// <summary>Loads at once: OnAdLoaded follows on the main thread.</summary>
        public static void Load(Context context, string adUnitId, AdRequest adRequest, Hack.RewardedAdLoadCallback loadCallback)
        {
            AdsLog.Post(() => loadCallback.OnAdLoaded(new LoadedRewardedAd()));
        }

        private sealed class LoadedRewardedAd : RewardedAd
        {
            public override ResponseInfo ResponseInfo { get; } = ResponseInfo.Create();

            public override FullScreenContentCallback FullScreenContentCallback { get; set; }

            public override void SetImmersiveMode(bool immersiveModeEnabled)
            {
            }

            /// <summary>The user watches to the end: the reward is earned before the dismissal.</summary>
            public override void Show(App.Activity activity, IOnUserEarnedRewardListener onUserEarnedRewardListener) =>
                FullScreenContentCallback.Present("rewarded", FullScreenContentCallback, () =>
                {
                    AdsLog.Write("rewarded ad: reward earned");
                    onUserEarnedRewardListener?.OnUserEarnedReward(new RewardItem());
                });
        }

        private sealed class RewardItem : Java.Lang.Object, IRewardItem
        {
            public int Amount => 1;

            public string Type => "reward";
        }
    }
}

namespace Android.Gms.Ads.Hack
{
    public abstract class InterstitialAdLoadCallback : Java.Lang.Object
    {
        public virtual void OnAdLoaded(Interstitial.InterstitialAd interstitialAd)
        {
        }

        public virtual void OnAdFailedToLoad(LoadAdError loadAdError)
        {
        }
    }

    public abstract class RewardedAdLoadCallback : Java.Lang.Object
    {
        public virtual void OnAdLoaded(Rewarded.RewardedAd rewardedAd)
        {
        }

        public virtual void OnAdFailedToLoad(LoadAdError loadAdError)
        {
        }
    }
}

namespace Google.Ads.Identifier
{
    /// <summary>
    /// GetAdvertisingIdInfo returns at once on any thread, where the library blocks and throws
    /// IllegalStateException when called on the main thread.
    /// </summary>
    public class AdvertisingIdClient : Java.Lang.Object
    {
        /// <summary>The id a device reports when the user has opted out of ad personalisation.</summary>
        public static Info GetAdvertisingIdInfo(Android.Content.Context context) => new Info("00000000-0000-0000-0000-000000000000", true);

        public sealed class Info : Java.Lang.Object
        {
            public Info(string id, bool isLimitAdTrackingEnabled)
            {
                Id = id;
                IsLimitAdTrackingEnabled = isLimitAdTrackingEnabled;
            }

            public string Id { get; }

            public bool IsLimitAdTrackingEnabled { get; }
        }
    }
}
