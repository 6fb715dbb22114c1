/*
 * Wraps the Google Mobile Ads SDK for interstitial, rewarded and banner ads, turning its Java
 * callbacks into C# events and tasks. Each format follows one path: a public Load method queues
 * work on the UI thread, the SDK answers through a nested callback object that holds a reference
 * back to the provider, and private On methods store or clear the loaded ad and raise the
 * LoadCompleted and StatusChanged events. The Show methods return a task backed by a
 * TaskCompletionSource field, which the dismiss or failure callback completes. A full-screen ad is
 * therefore used for one showing and must be loaded again.
 */
using Android.Content;
using Android.Gms.Ads;
using Android.Gms.Ads.Initialization;
using Android.Gms.Ads.Interstitial;
using Android.Gms.Ads.Hack;
using Android.Gms.Ads.Rewarded;
using Android.OS;
using System;
using System.Threading.Tasks;
using NorreTo.Diagnostics;

namespace NorreTo.Advertising
{
	internal sealed class AdMobAdProvider : IAdProvider
	{
		/// <summary>
		/// Passing null for the interstitial or rewarded unit ID makes the matching CanShow
		/// property report false, because those getters check for a null unit ID first.
		/// </summary>
		public AdMobAdProvider(string interstitialAdUnitId = "ca-app-pub-3940256099942544/1033173712", string rewardedAdUnitId = "ca-app-pub-3940256099942544/5224354917", string bannerAdUnitId = "ca-app-pub-3940256099942544/6300978111")
		{
			_interstitialAdUnitId = interstitialAdUnitId;
			_rewardedAdUnitId = rewardedAdUnitId;
			_bannerAdUnitId = bannerAdUnitId;
		}

		public event EventHandler<AdView> BannerAdWillAppear;
		public event EventHandler<AdView> BannerAdWillDisappear;

		public event EventHandler<AdEventArgs> InterstitialAdStatusChanged;
		public event EventHandler<AdEventArgs> InterstitialAdLoadCompleted;

		public event EventHandler<AdEventArgs> RewardedAdStatusChanged;
		public event EventHandler<AdEventArgs> RewardedAdLoadCompleted;

		public event EventHandler<AdEventArgs> BannerAdStatusChanged;

		/// <summary>
		/// Read again on every access rather than cached, so SDK calls and UI-thread dispatches
		/// always use the game's current activity.
		/// </summary>
		private Android.App.Activity Context => Microsoft.Xna.Framework.Game.Activity;

		public bool IsMuted
		{
			get => _isMuted;
			set
			{
				// The flag is passed to the SDK before it is stored, and the getter reports only
				// the last value set here, not the SDK's own state.
				MobileAds.SetAppMuted(value);
				_isMuted = value;
			}
		}
		private bool _isMuted;




		#region Initialization Methods

		/// <summary>
		/// Returns an already-completed true task once initialized. While initialization is
		/// running, every caller gets the same pending task, so MobileAds.Initialize is started
		/// only once per outstanding request.
		/// </summary>
		public Task<bool> InitializeAsync()
		{
			// Check for the default completed task
			if (_isInitialized)
			{
				return Task.FromResult(true);
			}

			// Check for an existing initialization task
			if (_initializationTaskCompletionSource != null)
			{
				return _initializationTaskCompletionSource.Task;
			}

			// Start the initialization
			_initializationTaskCompletionSource = new TaskCompletionSource<bool>();
			// The task is taken before dispatching because the UI-thread work can complete the
			// source and null the field before this method returns.
			var task = _initializationTaskCompletionSource.Task;

			// MainThread behavior:
			Context.RunOnUiThread(() =>
			{
				_handler = new Handler(Looper.MainLooper);
				try
				{
					// Success is reported later through the listener, which calls
					// OnInitializationComplete; only an exception thrown synchronously completes
					// the task with false here.
					MobileAds.Initialize(Context, new InternalOnInitializationCompleteListener(this));
				}
				catch (Exception e)
				{
					Trace.Write(0xf98a2e97, e);
					_initializationTaskCompletionSource?.TrySetResult(false);
				}
			});

			return task;
		}

		/// <summary>
		/// Clearing the source after completing it leaves later calls to the _isInitialized fast
		/// path.
		/// </summary>
		private void OnInitializationComplete()
		{
			_isInitialized = true;
			_initializationTaskCompletionSource?.TrySetResult(true);
			_initializationTaskCompletionSource = null;
		}

		/// <summary>
		/// Logs, for every interstitial and rewarded load, whether the SDK treats this device as a
		/// test device.
		/// </summary>
		private AdRequest CreateAdRequest()
		{
			AdRequest adRequest = new AdRequest.Builder().Build();
			Trace.Write(0x96c83aac, $"IsTestDevice: {adRequest.IsTestDevice(Context)}");
			return adRequest;
		}

		private TaskCompletionSource<bool> _initializationTaskCompletionSource;
		private bool _isInitialized;

		/// <summary>
		/// Carries an SDK error through the exception-based failure paths so that
		/// GetAdEventArgsFromException can read its numeric code; only the load-error constructor
		/// keeps the ResponseInfo.
		/// </summary>
		internal sealed class AdErrorException : Exception
		{
			public readonly AdError Error;
			public readonly ResponseInfo ResponseInfo;

			public AdErrorException(LoadAdError error)
			{
				Error = error;
				ResponseInfo = error.ResponseInfo;
			}

			public AdErrorException(AdError error)
			{
				Error = error;
			}

			public override string ToString()
			{
				return $"{Error}";
			}
		}

		/// <summary>
		/// Logs each adapter's description, latency and state from the status map before signalling
		/// the provider.
		/// </summary>
		private sealed class InternalOnInitializationCompleteListener : Java.Lang.Object, IOnInitializationCompleteListener
		{
			private AdMobAdProvider _provider;

			public InternalOnInitializationCompleteListener(AdMobAdProvider provider)
			{
				if (provider == null)
				{
					throw new ArgumentNullException(nameof(provider));
				}
				_provider = provider;
			}

			public void OnInitializationComplete(IInitializationStatus initializationStatus)
			{
				Trace.Write(0x743ae47b, "InitializationComplete");

				foreach (var item in initializationStatus.AdapterStatusMap)
				{
					var status = item.Value;
					Trace.Write(0xc364fe31, $"{item.Key}: {status.Description} Latency: {status.Latency} State: {status.InitializationState}");
				}

				_provider.OnInitializationComplete();
			}
		}

		#endregion




		#region Interstitial Ad

		/// <summary>
		/// True only when a unit ID is set, no showing is pending, and a loaded ad is held. Each
		/// showing clears the ad, so this stays false until the next load succeeds.
		/// </summary>
		public bool CanShowInterstitialAd
		{
			get
			{
				if (_interstitialAdUnitId == null)
				{
					// Not configured.
					return false;
				}

				if (_interstitialAdTaskCompletionSource != null)
				{
					return false;
				}

				return _interstitialAd != null;
			}
		}

		/// <summary>
		/// Returns at once; the Loading event, the request and the outcome all happen later, on the
		/// UI thread or in callbacks.
		/// </summary>
		public void LoadInterstitialAd()
		{
			Context.RunOnUiThread(LoadNextInterstitialAd);
		}

		private void LoadNextInterstitialAd()
		{
			InterstitialAdStatusChanged?.Invoke(this, new AdEventArgs(AdState.Loading));

			try
			{
				var adRequest = CreateAdRequest();
				// The result arrives through the callback object, and a synchronous throw here
				// takes the same failure path as an SDK load error.
				InterstitialAd.Load(Context, _interstitialAdUnitId, adRequest, new InternalInterstitialAdLoadCallback(this));
			}
			catch (Exception e)
			{
				Trace.Write(0x14ad725d, e);
				OnInterstitialAdFailedToLoad(e);
			}
		}

		/// <summary>
		/// Both events get the same Loaded args, with load-completed raised first.
		/// </summary>
		private void OnInterstitialAdLoaded(InterstitialAd interstitialAd)
		{
			_interstitialAd = interstitialAd;

			var args = new AdEventArgs(AdState.Loaded);
			InterstitialAdLoadCompleted?.Invoke(this, args);
			InterstitialAdStatusChanged?.Invoke(this, args);
		}

		/// <summary>
		/// The stored ad is left untouched, so an ad loaded earlier can still be shown after a
		/// later load fails.
		/// </summary>
		private void OnInterstitialAdFailedToLoad(Exception e)
		{
			var args = GetAdEventArgsFromException(e);
			InterstitialAdLoadCompleted?.Invoke(this, args);
			InterstitialAdStatusChanged?.Invoke(this, args);
		}

		/// <summary>
		/// Returns a task that is already false when nothing can be shown; otherwise the task
		/// completes true on dismissal or false on a show failure. Example: two calls in a row give
		/// false for the second, because the first call's completion source makes
		/// CanShowInterstitialAd false.
		/// </summary>
		public Task<bool> ShowInterstitialAdAsync()
		{
			Task<bool> result = Task.FromResult(false);
			if (CanShowInterstitialAd)
			{
				// Copied to a local so the UI-thread lambda shows this exact ad even if the field
				// changes before it runs.
				var interstitialAd = _interstitialAd;
				if (interstitialAd != null)
				{
					var taskCompletionSource = new TaskCompletionSource<bool>();
					// Set before dispatching, so a second show is blocked at once and not only
					// after the UI thread has run.
					_interstitialAdTaskCompletionSource = taskCompletionSource;
					result = taskCompletionSource.Task;

					// MainThread behavior:
					Context.RunOnUiThread(() =>
					{
						try
						{
							interstitialAd.SetImmersiveMode(true);
							// Attached before Show so that dismissal and show failures for this
							// showing reach this provider.
							interstitialAd.FullScreenContentCallback = new InternalInterstitialFullScreenContentCallback(this);
							interstitialAd.Show(Context);
							InterstitialAdStatusChanged?.Invoke(this, new AdEventArgs(AdState.Presenting));
						}
						catch (Exception e)
						{
							Trace.Write(0xbf94aaca, e);
							OnInterstitialAdFailedToShow(e);
						}
					});
				}
			}
			return result;
		}

		/// <summary>
		/// The ad is cleared so a new load is needed, and the pending task completes true before
		/// the Dismissed event is raised.
		/// </summary>
		private void OnInterstitialAdDismissed()
		{
			_interstitialAd = null;

			_interstitialAdTaskCompletionSource?.TrySetResult(true);
			_interstitialAdTaskCompletionSource = null;

			InterstitialAdStatusChanged?.Invoke(this, new AdEventArgs(AdState.Dismissed));
		}

		/// <summary>
		/// A failed show also discards the ad, so it needs a fresh load just as a successful one
		/// does.
		/// </summary>
		private void OnInterstitialAdFailedToShow(Exception e)
		{
			_interstitialAd = null;

			_interstitialAdTaskCompletionSource?.TrySetResult(false);
			_interstitialAdTaskCompletionSource = null;

			InterstitialAdStatusChanged?.Invoke(this, new AdEventArgs(AdState.PresentError, e.ToString()));
		}

		/// <summary>
		/// Response details come from the ad currently held; after it is shown or fails to show,
		/// only the placement and unit ID remain.
		/// </summary>
		public AdInfo GetInterstitialAdInfo()
		{
			return GetAdInfo("InterstitialAd", _interstitialAdUnitId, _interstitialAd?.ResponseInfo);
		}

		private sealed class InternalInterstitialAdLoadCallback : Android.Gms.Ads.Hack.InterstitialAdLoadCallback
		{
			private AdMobAdProvider _provider;

			public InternalInterstitialAdLoadCallback(AdMobAdProvider provider)
			{
				if (provider == null)
				{
					throw new ArgumentNullException(nameof(provider));
				}
				_provider = provider;
			}

			public override void OnAdLoaded(InterstitialAd interstitialAd)
			{
				_provider.OnInterstitialAdLoaded(interstitialAd);
			}

			public override void OnAdFailedToLoad(LoadAdError loadAdError)
			{
				Trace.Write(0x3ef00cf1, $"{loadAdError}");
				// Wrapped so the SDK error code reaches GetAdEventArgsFromException for NoFill
				// detection.
				_provider.OnInterstitialAdFailedToLoad(new AdErrorException(loadAdError));
			}
		}

		private sealed class InternalInterstitialFullScreenContentCallback : FullScreenContentCallback
		{
			private AdMobAdProvider _provider;

			public InternalInterstitialFullScreenContentCallback(AdMobAdProvider provider)
			{
				if (provider == null)
				{
					throw new ArgumentNullException(nameof(provider));
				}
				_provider = provider;
			}

			public override void OnAdDismissedFullScreenContent()
			{
				_provider.OnInterstitialAdDismissed();
			}

			public override void OnAdFailedToShowFullScreenContent(AdError adError)
			{
				Trace.Write(0xc632525d, $"{adError}");
				_provider.OnInterstitialAdFailedToShow(new AdErrorException(adError));
			}

			/// <summary>
			/// The showed and impression callbacks are empty; Presenting is raised directly after
			/// Show instead.
			/// </summary>
			public override void OnAdShowedFullScreenContent()
			{
			}

			public override void OnAdImpression()
			{
			}
		}

		private InterstitialAd _interstitialAd;
		private string _interstitialAdUnitId;
		private TaskCompletionSource<bool> _interstitialAdTaskCompletionSource;

		#endregion




		#region Rewarded Ad

		/// <summary>
		/// Applies the same three checks as the interstitial property, using the rewarded fields.
		/// </summary>
		public bool CanShowRewardedAd
		{
			get
			{
				if (_rewardedAdUnitId == null)
				{
					// Not configured.
					return false;
				}

				if (_rewardedAdTaskCompletionSource != null)
				{
					return false;
				}

				return _rewardedAd != null;
			}
		}

		public void LoadRewardedAd()
		{
			Context.RunOnUiThread(LoadNextRewardedAd);
		}

		private void LoadNextRewardedAd()
		{
			RewardedAdStatusChanged?.Invoke(this, new AdEventArgs(AdState.Loading));

			try
			{
				var adRequest = CreateAdRequest();
				RewardedAd.Load(Context, _rewardedAdUnitId, adRequest, new InternalRewardedAdLoadCallback(this));
			}
			catch (Exception e)
			{
				Trace.Write(0xc500f3a7, e);
				OnRewardedAdFailedToLoad(e);
			}
		}

		private void OnRewardedAdLoaded(RewardedAd rewardedAd)
		{
			_rewardedAd = rewardedAd;

			var args = new AdEventArgs(AdState.Loaded);
			RewardedAdLoadCompleted?.Invoke(this, args);
			RewardedAdStatusChanged?.Invoke(this, args);
		}

		private void OnRewardedAdFailedToLoad(Exception e)
		{
			var args = GetAdEventArgsFromException(e);
			RewardedAdLoadCompleted?.Invoke(this, args);
			RewardedAdStatusChanged?.Invoke(this, args);
		}

		/// <summary>
		/// The returned task reports whether a reward was earned during this showing, not just
		/// whether the ad appeared: a dismissal with no earned-reward callback yields false.
		/// </summary>
		public Task<bool> ShowRewardedAdAsync()
		{
			Task<bool> result = Task.FromResult(false);
			if (CanShowRewardedAd)
			{
				var rewardedAd = _rewardedAd;
				if (rewardedAd != null)
				{
					// Reset before showing so a flag left from an earlier showing cannot affect
					// this result.
					_rewardedAdEarned = false;

					var taskCompletionSource = new TaskCompletionSource<bool>();
					_rewardedAdTaskCompletionSource = taskCompletionSource;
					result = taskCompletionSource.Task;

					// MainThread behavior:
					Context.RunOnUiThread(() =>
					{
						try
						{
							rewardedAd.SetImmersiveMode(true);
							rewardedAd.FullScreenContentCallback = new InternalRewardedFullScreenContentCallback(this);
							// The listener only sets the earned flag, and the dismiss callback
							// completes the task later, so the order reward then dismiss yields
							// true.
							rewardedAd.Show(Context, new InternalOnUserEarnedRewardListener(this));
							RewardedAdStatusChanged?.Invoke(this, new AdEventArgs(AdState.Presenting));
						}
						catch (Exception e)
						{
							Trace.Write(0xd22e5530, e);
							OnRewardedAdFailedToShow(e);
						}
					});
				}
			}
			return result;
		}

		private void OnRewardedAdEarned()
		{
			_rewardedAdEarned = true;
		}

		private void OnRewardedAdDismissed()
		{
			_rewardedAd = null;

			// The flag is read before it is reset; swapping these lines would always report false.
			_rewardedAdTaskCompletionSource?.TrySetResult(_rewardedAdEarned);
			_rewardedAdEarned = false;
			_rewardedAdTaskCompletionSource = null;

			RewardedAdStatusChanged?.Invoke(this, new AdEventArgs(AdState.Dismissed));
		}

		private void OnRewardedAdFailedToShow(Exception e)
		{
			// Clearing the flag means a reward callback that came before a show failure is not
			// counted.
			_rewardedAdEarned = false;
			_rewardedAd = null;

			_rewardedAdTaskCompletionSource?.TrySetResult(false);
			_rewardedAdTaskCompletionSource = null;

			RewardedAdStatusChanged?.Invoke(this, new AdEventArgs(AdState.PresentError, e.ToString()));
		}

		public AdInfo GetRewardedAdInfo()
		{
			return GetAdInfo("RewardedAd", _rewardedAdUnitId, _rewardedAd?.ResponseInfo);
		}

		/// <summary>
		/// Mirrors the interstitial load callback for rewarded ads.
		/// </summary>
		internal class InternalRewardedAdLoadCallback : Android.Gms.Ads.Hack.RewardedAdLoadCallback
		{
			private AdMobAdProvider _adProvider;

			internal InternalRewardedAdLoadCallback(AdMobAdProvider adProvider)
			{
				if (adProvider == null)
				{
					throw new ArgumentNullException(nameof(adProvider));
				}
				_adProvider = adProvider;
			}

			public override void OnAdLoaded(RewardedAd rewardedAd)
			{
				_adProvider.OnRewardedAdLoaded(rewardedAd);
			}

			public override void OnAdFailedToLoad(LoadAdError loadAdError)
			{
				Trace.Write(0x7530bda0, $"{loadAdError}");
				_adProvider.OnRewardedAdFailedToLoad(new AdErrorException(loadAdError));
			}
		}

		private sealed class InternalRewardedFullScreenContentCallback : FullScreenContentCallback
		{
			private AdMobAdProvider _provider;

			public InternalRewardedFullScreenContentCallback(AdMobAdProvider provider)
			{
				if (provider == null)
				{
					throw new ArgumentNullException(nameof(provider));
				}
				_provider = provider;
			}

			public override void OnAdDismissedFullScreenContent()
			{
				_provider.OnRewardedAdDismissed();
			}

			public override void OnAdFailedToShowFullScreenContent(AdError adError)
			{
				Trace.Write(0x7dbbe3e5, $"{adError}");
				_provider.OnRewardedAdFailedToShow(new AdErrorException(adError));
			}
		}

		private sealed class InternalOnUserEarnedRewardListener : Java.Lang.Object, IOnUserEarnedRewardListener
		{
			private AdMobAdProvider _adProvider;

			internal InternalOnUserEarnedRewardListener(AdMobAdProvider adProvider)
			{
				if (adProvider == null)
				{
					throw new ArgumentNullException(nameof(adProvider));
				}
				_adProvider = adProvider;
			}

			public void OnUserEarnedReward(IRewardItem rewardItem)
			{
				// A null reward item is ignored, so only a non-null item marks the reward as
				// earned.
				if (rewardItem != null)
				{
					_adProvider.OnRewardedAdEarned();
				}
			}
		}

		private RewardedAd _rewardedAd;
		private string _rewardedAdUnitId;
		private TaskCompletionSource<bool> _rewardedAdTaskCompletionSource;
		private bool _rewardedAdEarned;

		#endregion




		#region Offerwall Ad

		/// <summary>
		/// Offerwalls are not supported here: the show task is always false and processing rewards
		/// does nothing.
		/// </summary>
		public bool IsOfferwallSupported => false;

		public Task<bool> ShowOfferwallAsync()
		{
			return Task.FromResult(false);
		}

		public void ProcessOfferwallRewards()
		{
		}

		#endregion




		#region Banner Ad

		/// <summary>
		/// Converts the screen's shorter side from pixels to density-independent pixels, so the
		/// banner width is the same in either orientation. Example: 1080 by 2340 pixels at density
		/// 2.75 gives 1080 / 2.75 = 392.7, truncated to 392.
		/// </summary>
		public AdSize GetBannerAdSize()
		{
			var displayMetrics = Context.Resources.DisplayMetrics;
			var screenShortSideSizePixels = Math.Min(displayMetrics.WidthPixels, displayMetrics.HeightPixels);

			var screenDensityFactor = displayMetrics.Density;
			var screenShortSideSizeInDensityIndependentPixels = (int)(screenShortSideSizePixels / screenDensityFactor);

			// Return an optimally sized banner that is 100% of the screen's width, and with a maximum height.
			// https://developers.google.com/android/reference/com/google/android/gms/ads/AdSize#getPortraitAnchoredAdaptiveBannerAdSize(android.content.Context,%20int)
			return AdSize.GetPortraitAnchoredAdaptiveBannerAdSize(Context, screenShortSideSizeInDensityIndependentPixels);
		}

		public void LoadBannerAd()
		{
			Context.RunOnUiThread(() =>
			{
				// Only one banner exists at a time; call UnloadBannerAd before loading another.
				// Checked on the UI thread, after any queued load or unload has run.
				if (_bannerView != null)
				{
					return;
				}

				var adSize = GetBannerAdSize();

				// The view is fully configured before BannerAdWillAppear, so subscribers receive
				// it before its load request is sent.
				_bannerView = new AdView(Context);
				_bannerView.AdListener = new InternalBannerAdListener(this);
				_bannerView.AdUnitId = _bannerAdUnitId;
				_bannerView.AdSize = adSize;

				BannerAdWillAppear?.Invoke(this, _bannerView);

				// This request does not go through CreateAdRequest, so banners write no
				// test-device log.
				var request = new AdRequest.Builder().Build();
				_bannerView.LoadAd(request);
				BannerAdStatusChanged?.Invoke(this, new AdEventArgs(AdState.Loading));
			});
		}

		private void OnBannerAdLoaded()
		{
			BannerAdStatusChanged?.Invoke(this, new AdEventArgs(AdState.Loaded));
		}

		private void OnBannerAdFailedToLoad(Exception e)
		{
			var args = GetAdEventArgsFromException(e);
			BannerAdStatusChanged?.Invoke(this, args);
		}

		/// <summary>
		/// Presenting is raised on each SDK impression callback, separately from Loaded.
		/// </summary>
		private void OnBannerAdImpression()
		{
			BannerAdStatusChanged?.Invoke(this, new AdEventArgs(AdState.Presenting));
		}

		public void UnloadBannerAd()
		{
			// The null-conditional skips everything when there is no current activity.
			// BannerAdWillDisappear is raised even when no banner exists, with a null view, while
			// Unloaded is raised only when a view was destroyed.
			Context?.RunOnUiThread(() =>
			{
				if (_bannerView != null)
				{
					// Pause the banner to avoid exceptions when the banner is destroyed and still playing.
					_bannerView.Pause();
					_bannerView.Visibility = Android.Views.ViewStates.Gone;
				}

				// Raised after the view is hidden but before it is destroyed, so subscribers can
				// still detach a live view.
				BannerAdWillDisappear?.Invoke(this, _bannerView);

				if (_bannerView != null)
				{
					// Destroys the AdView and returns its memory to the OS.
					_bannerView.Destroy();

					// If an instance of the underlying Java object is still referenced elsewhere,
					// set all associated handles and references to the object to null so that we
					// don't return our handle to the shared pool.
					_bannerView.Dispose();

					_bannerView = null;

					BannerAdStatusChanged?.Invoke(this, new AdEventArgs(AdState.Unloaded));
				}
			});
		}

		/// <summary>
		/// After unloading, the view is null, so only the placement and unit ID are reported.
		/// </summary>
		public AdInfo GetBannerAdInfo()
		{
			return GetAdInfo("BannerAd", _bannerAdUnitId, _bannerView?.ResponseInfo);
		}

		private AdView _bannerView;
		private string _bannerAdUnitId;

		#endregion




		#region Ad Info Methods

		/// <summary>
		/// The adapter that served the ad becomes LoadedResponseInfo, and each entry of
		/// AdapterResponses is added to the list; all of them carry the shared response ID. With no
		/// response info, only the placement and unit ID are set.
		/// </summary>
		private static AdInfo GetAdInfo(string placementName, string adUnitId, ResponseInfo responseInfo)
		{
			var info = new AdInfo()
			{
				PlacementName = placementName,
				AdUnitId = adUnitId,
			};

			if (responseInfo != null)
			{
				info.LoadedResponseInfo = GetAdResponseInfo(responseInfo.ResponseId, responseInfo.LoadedAdapterResponseInfo);

				if (responseInfo.AdapterResponses != null)
				{
					foreach (var item in responseInfo.AdapterResponses)
					{
						info.AdapterResponseInfos.Add(GetAdResponseInfo(responseInfo.ResponseId, item));
					}
				}
			}

			return info;
		}

		/// <summary>
		/// A missing adapter response gives an entry with only the response ID; a missing error
		/// gives ErrorCode 0 and a null message.
		/// </summary>
		private static AdResponseInfo GetAdResponseInfo(string responseId, AdapterResponseInfo responseInfo)
		{
			var info = new AdResponseInfo()
			{
				ResponseId = responseId,
			};

			if (responseInfo != null)
			{
				info.ErrorCode = responseInfo.AdError?.Code ?? 0;
				info.ErrorMessage = responseInfo.AdError?.Message;
				info.AdapterClassName = responseInfo?.AdapterClassName;
				info.AdSourceId = responseInfo?.AdSourceId;
				info.AdSourceName = responseInfo?.AdSourceName;
				info.AdSourceInstanceId = responseInfo?.AdSourceInstanceId;
				info.AdSourceInstanceName = responseInfo?.AdSourceInstanceName;
			}

			return info;
		}

		/// <summary>
		/// Defaults to LoadError; only an AdErrorException with code 3 or 9 becomes NoFill.
		/// Example: an SDK error with code 3 gives NoFill, while code 2, or a plain exception from
		/// a synchronous throw, gives LoadError. The message is always the exception's text.
		/// </summary>
		private static AdEventArgs GetAdEventArgsFromException(Exception e)
		{
			AdState reason = AdState.LoadError;

			var adError = e as AdErrorException;
			if (adError != null)
			{
				// For no fill, use the documented value (3)
				// https://developers.google.com/android/reference/com/google/android/gms/ads/AdError.html#ERROR_CODE_NO_FILL
				// For mediation no fill, use the value from a previous log
				// https://developers.google.com/android/reference/com/google/android/gms/ads/AdError#ERROR_CODE_MEDIATION_NO_FILL
				int errorCode = adError.Error.Code;
				if (errorCode == 3 || errorCode == 9)
				{
					reason = AdState.NoFill;
				}
			}

			return new AdEventArgs(reason, e.ToString());
		}

		#endregion





		/// <summary>
		/// The closed listener is created once and kept in a static field, so repeated opens reuse
		/// one Java object.
		/// </summary>
		public void OpenDebugView()
		{
			if (_AdInspectorClosedListener == null)
			{
				_AdInspectorClosedListener = new InternalOnAdInspectorClosedListener();
			}

			MobileAds.OpenAdInspector(Context, _AdInspectorClosedListener);
		}

		private sealed class InternalOnAdInspectorClosedListener : Java.Lang.Object, IOnAdInspectorClosedListener
		{
			public void OnAdInspectorClosed(AdInspectorError error)
			{
				// Closing without an error logs nothing.
				if (error != null)
				{
					Trace.Write(0xd65a0137, $"Ad Inspector error: '{error.Message}'");
				}
			}
		}

		private static InternalOnAdInspectorClosedListener _AdInspectorClosedListener;



		#region Banner Ad Event Listener

		/// <summary>
		/// Load errors are wrapped the same way as for full-screen ads, so NoFill detection also
		/// applies to banners.
		/// </summary>
		private sealed class InternalBannerAdListener : AdListener
		{
			private AdMobAdProvider _adProvider;

			internal InternalBannerAdListener(AdMobAdProvider adProvider)
			{
				if (adProvider == null)
				{
					throw new ArgumentNullException(nameof(adProvider));
				}
				_adProvider = adProvider;
			}

			public override void OnAdLoaded()
			{
				Trace.Write(0xcb4a3ac5);
				_adProvider.OnBannerAdLoaded();
			}

			public override void OnAdFailedToLoad(LoadAdError loadAdError)
			{
				Trace.Write(0xe1865ca7, $"{loadAdError}");
				_adProvider.OnBannerAdFailedToLoad(new AdErrorException(loadAdError));
			}

			public override void OnAdImpression()
			{
				_adProvider.OnBannerAdImpression();
			}
		}

		#endregion




		#region Helper Methods

		private Handler _handler;

		#endregion
	}
}
