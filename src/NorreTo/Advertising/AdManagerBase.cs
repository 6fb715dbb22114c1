namespace NorreTo.Advertising
{
	using System;
	using System.Threading;
	using System.Threading.Tasks;
	using Diagnostics;
	using Game;
	using Library;
	using Timer = System.Threading.Timer;

	internal abstract class AdManagerBase
	{
		private IAdProvider _provider;
		private bool _initialized;
		private DateTime _nextInterstitialShowTime;
		private DateTime _rewardedAdExpirationTime;
		private Timer _rewardedAdExpirationTimer;
		private AdInfo _lastInterstitialAdInfo;
		private AdInfo _lastRewardedAdInfo;
		private AdInfo _lastBannerAdInfo;
		private bool _isMuted;

		protected AdManagerBase()
		{
			this.InterstitialAdState = AdState.Uninitialized;
			this.RewardedAdState = AdState.Uninitialized;
			this.BannerAdState = AdState.Uninitialized;

			// The highest retry interval should be smaller than RewardedAdLifetime.
			this.RewardedAdRetryPolicy = new RetryPolicy(
				0, 1, 2, 4, 4, 4, 4);
			this.InterstitialAdRetryPolicy = new RetryPolicy(
				0, 1, 2);

			// MaxValue means no expiry until a Loaded status sets a real deadline.
			_rewardedAdExpirationTime = DateTime.MaxValue;
		}

		public event EventHandler<AdEventArgs> StatusChanged;

		/// <summary>
		/// Gets a value indicating whether this instance is initialized.
		/// </summary>
		public bool IsInitialized => _initialized;

		public abstract bool IsInterstitialAdEnabled { get; }

		public abstract bool IsRewardedAdEnabled { get; }

		public abstract bool IsBannerAdEnabled { get; }

		public abstract TimeSpan InterstitialPacingInterval { get; }

		/// <summary>
		/// Expiration time of rewarded ad after the video gets loaded.
		/// </summary>
		private TimeSpan RewardedAdLifetime => TimeSpan.FromMinutes(30);

		/// <summary>
		/// Retry policy for loading rewarded ad.
		/// </summary>
		private RetryPolicy RewardedAdRetryPolicy { get; }

		/// <summary>
		/// Retry policy for loading interstitial ad.
		/// </summary>
		private RetryPolicy InterstitialAdRetryPolicy { get; }

		public abstract bool IsBannerOnTop { get; }

		/// <summary>
		/// Gets or sets a value indicating whether to muted whole ads.
		/// </summary>
		public bool IsMuted
		{
			get => _isMuted;
			set
			{
				_isMuted = value;
				// Before initialization the value is only stored. EnsureInitializeAsync pushes it
				// to the provider later.
				if (_provider != null && _initialized)
				{
					_provider.IsMuted = value;
				}
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether NoFill is considered as a loaded state of rewarded ad.
		/// </summary>
		public bool RewardNoFill { get; set; }

		public void Initialize(IAdProvider provider)
		{
			if (provider == null)
			{
				throw new ArgumentNullException(nameof(provider));
			}

			this._provider = provider;
			provider.InterstitialAdStatusChanged += this.Provider_InterstitialAdStatusChanged;
			provider.InterstitialAdLoadCompleted += this.Provider_InterstitialAdLoadCompleted;
			provider.RewardedAdStatusChanged += this.Provider_RewardedAdStatusChanged;
			provider.RewardedAdLoadCompleted += this.Provider_RewardedAdLoadCompleted;
			provider.BannerAdStatusChanged += this.Provider_BannerAdStatusChanged;
		}

		/// <summary>
		/// Initializes the ad provider.
		/// </summary>
		/// <returns>If the initialization succeeded then <code>true</code>. Otherwise, <code>false</code>.</returns>
		private async Task<bool> EnsureInitializeAsync()
		{
			if (!this._initialized)
			{
				if (_provider == null)
				{
					throw new InvalidOperationException("Ad provider is not defined").WithTag(0x_F24A_6548);
				}

				// _initialized is set from the provider's result. If that is false, every later
				// call tries initialization again.
				this._initialized = await _provider.InitializeAsync();
				// Returns to the game thread before touching state and creating the timer.
				await GameBase.Instance.ContinueOnGameThreadAsync();
				this._nextInterstitialShowTime = DateTime.UtcNow;
				_provider.IsMuted = this._isMuted;

				// Expiry is checked every 5 minutes, so a rewarded ad can outlive its 30-minute
				// lifetime by up to 5 minutes.
				this._rewardedAdExpirationTimer = new Timer(
					RewardedAdExpirationTimerCallback,
					null,
					TimeSpan.FromMinutes(5),
					TimeSpan.FromMinutes(5));
			}

			return _initialized;
		}

		/// <summary>
		/// Called back when an ad status changed.
		/// </summary>
		private void OnStatusChanged(AdEventArgs e)
		{
			// We need to switch back to the game thread as user's callback will be on it.
			// Run synchronously, so the handler runs on the game thread, which completes the task.
			GameBase.Instance.ContinueOnGameThreadAsync()
				.ContinueWith((result) => StatusChanged?.Invoke(this, e), TaskContinuationOptions.ExecuteSynchronously);
		}

		#region Interstitial Ad

		public void LoadInterstitialAd()
		{
			if (_provider == null)
			{
				return;
			}

			EnsureInitializeAsync().ContinueWith((result) =>
			{
				// A faulted or failed initialization is dropped silently, and no load is attempted.
				if (result.IsCompletedSuccessfully && result.Result)
				{
					InterstitialAdRetryPolicy.StartOrContinue(
						0x_3FBD_8047,
						delegate { _provider.LoadInterstitialAd(); });
				}
			});
		}

		private bool IsInterstitialAdSuppressed => (DateTime.UtcNow < _nextInterstitialShowTime);

		public void ClearInterstitialAdSuppression()
		{
			this._nextInterstitialShowTime = DateTime.UtcNow;
		}

		public bool CanShowInterstitialAd
		{
			get
			{
				if (!IsInitialized || !IsInterstitialAdEnabled || IsInterstitialAdSuppressed)
				{
					return false;
				}

				return _provider.CanShowInterstitialAd;
			}
		}

		public async Task<bool> ShowInterstitialAdAsync()
		{
			if (!CanShowInterstitialAd)
			{
				return false;
			}

			bool shown = await this._provider.ShowInterstitialAdAsync();
			if (shown)
			{
				// Update next allowed time once it was shown.
				this._nextInterstitialShowTime = DateTime.UtcNow + InterstitialPacingInterval;
			}

			await GameBase.Instance.ContinueOnGameThreadAsync();

			return shown;
		}

		public AdState InterstitialAdState { get; private set; }

		public AdInfo InterstitialAdInfo
		{
			get
			{
				if (this._provider == null)
				{
					return null;
				}

				return this._provider.GetInterstitialAdInfo();
			}
		}

		public AdInfo LastInterstitialAdInfo => _lastInterstitialAdInfo;

		private void Provider_InterstitialAdStatusChanged(object sender, AdEventArgs e)
		{
			InterstitialAdState = e.State;
			OnStatusChanged(e);
		}

		private void Provider_InterstitialAdLoadCompleted(object sender, AdEventArgs e)
		{
			AdInfo adInfo = _provider.GetInterstitialAdInfo();
			if (adInfo != null)
			{
				this._lastInterstitialAdInfo = adInfo;
				Trace.Write(0x_379D_F505, "[InterstitialAd] {0}", adInfo.LoadedResponseInfo?.ToString());
			}

			if (e.State == AdState.Loaded)
			{
				this.InterstitialAdRetryPolicy.Succeed();
			}
			else
			{
				// Failures go through the retry policy, which schedules the next load attempt.
				SafeAsync.Invoke(InterstitialAdRetryPolicy.FailAsync());
			}
		}

		#endregion Interstitial Ad

		#region Rewarded Ad

		public void LoadRewardedAd()
		{
			if (this._provider == null)
			{
				return;
			}

			// Check if we need to proceed reloading.
			if (this.RewardedAdState == AdState.Expired ||
				(this.RewardedAdState != AdState.Loading && !this._provider.CanShowRewardedAd))
			{
				EnsureInitializeAsync().ContinueWith((result) =>
				{
					if (result.IsCompletedSuccessfully && result.Result)
					{
						RewardedAdRetryPolicy.StartOrContinue(
							0x_E1B7_B7F9,
							delegate { _provider.LoadRewardedAd(); });
					}
				});
			}
		}

		public bool CanShowRewardedAd
		{
			get
			{
				if (!this.IsInitialized || !this.IsRewardedAdEnabled || this.RewardedAdState == AdState.Expired)
				{
					return false;
				}

				// When enabled, NoFill is treated as a loaded state.
				if (this.RewardNoFill && this.RewardedAdState == AdState.NoFill)
				{
					return true;
				}

				return _provider.CanShowRewardedAd;
			}
		}

		public async Task<bool> ShowRewardedAdAsync()
		{
			if (!CanShowRewardedAd)
			{
				return false;
			}

			// When enabled, NoFill is treated as a loaded state.
			if (this.RewardNoFill && this.RewardedAdState == AdState.NoFill)
			{
				// Claim reward.
				return true;
			}

			bool shown = await this._provider.ShowRewardedAdAsync();
			await GameBase.Instance.ContinueOnGameThreadAsync();

			return shown;
		}

		public AdState RewardedAdState { get; private set; }

		public AdInfo RewardedAdInfo
		{
			get
			{
				if (this._provider == null)
				{
					return null;
				}

				return this._provider.GetRewardedAdInfo();
			}
		}

		public AdInfo LastRewardedAdInfo => _lastRewardedAdInfo;

		private void Provider_RewardedAdStatusChanged(object sender, AdEventArgs e)
		{
			if (e.State == AdState.Loading)
			{
				// A load in progress cannot expire. The deadline is reset when the ad becomes
				// Loaded.
				_rewardedAdExpirationTime = DateTime.MaxValue;
			}
			else if (e.State == AdState.Loaded)
			{
				_rewardedAdExpirationTime = DateTime.UtcNow + RewardedAdLifetime;
			}

			RewardedAdState = e.State;
			OnStatusChanged(e);
		}

		private void Provider_RewardedAdLoadCompleted(object sender, AdEventArgs e)
		{
			// The NoFill case counts as success under RewardNoFill, which stops further retries.
			if (e.State == AdState.Loaded || (this.RewardNoFill && this.RewardedAdState == AdState.NoFill))
			{
				AdInfo adInfo = _provider.GetRewardedAdInfo();
				if (adInfo != null)
				{
					this._lastRewardedAdInfo = adInfo;
					Trace.Write(0x_7DD4_6078, "[RewardedAd] {0}", adInfo.LoadedResponseInfo?.ToString());
				}

				// No need to load again until it is requested to do so.
				this.RewardedAdRetryPolicy.Succeed();
			}
			else
			{
				SafeAsync.Invoke(RewardedAdRetryPolicy.FailAsync());
			}
		}

		private void RewardedAdExpirationTimerCallback(object state)
		{
			// The timer callback runs on a thread-pool thread, not on the game thread.
			if (RewardedAdState == AdState.Loaded && DateTime.UtcNow > _rewardedAdExpirationTime)
			{
				ExpireRewardedAd();
			}
		}

		internal void ExpireRewardedAd()
		{
			// The state is set locally without the provider, and LoadRewardedAd then sees Expired
			// and reloads.
			this.RewardedAdState = AdState.Expired;
			OnStatusChanged(new AdEventArgs(AdState.Expired));
		}

		#endregion Rewarded Ad

		#region Banner Ad

		public void LoadBannerAd()
		{
			EnsureInitializeAsync().ContinueWith((result) =>
			{
				if (result.IsCompletedSuccessfully && result.Result)
				{
					_provider?.LoadBannerAd();
				}
			});
		}

		public void UnloadBannerAd()
		{
			_provider?.UnloadBannerAd();
		}

		public AdState BannerAdState { get; private set; }

		public AdInfo BannerAdInfo
		{
			get
			{
				if (this._provider == null)
				{
					return null;
				}

				return this._provider.GetBannerAdInfo();
			}
		}

		public AdInfo LastBannerAdInfo => _lastBannerAdInfo;

		private void Provider_BannerAdStatusChanged(object sender, AdEventArgs e)
		{
			BannerAdState = e.State;
			// Ad info is recorded for error and no-fill results too, so failed banner responses
			// can be traced.
			if (e.State == AdState.Loaded || e.State == AdState.LoadError || e.State == AdState.NoFill)
			{
				AdInfo adInfo = _provider.GetBannerAdInfo();
				if (adInfo != null)
				{
					this._lastBannerAdInfo = adInfo;
					Trace.Write(0x_2AC6_7647, "[BannerAd] {0}", adInfo.LoadedResponseInfo?.ToString());
				}
			}

			OnStatusChanged(e);
		}

		#endregion Banner Ad

		public void OpenDebugView()
		{
			// Throws if called before Initialize, because _provider is still null then.
			_provider.OpenDebugView();
		}
	}

	/// <summary>
	/// Represents ad response info.
	/// </summary>
	internal sealed class AdResponseInfo
	{
		/// <summary>
		/// Gets or sets the response ID.
		/// </summary>
		public string ResponseId { get; set; }

		/// <summary>
		/// Gets or sets the adapter class name.
		/// </summary>
		public string AdapterClassName { get; set; }

		/// <summary>
		/// Gets or sets the ad source ID.
		/// </summary>
		public string AdSourceId { get; set; }

		/// <summary>
		/// Gets or sets the ad source name.
		/// </summary>
		public string AdSourceName { get; set; }

		/// <summary>
		/// Gets or sets the ad source instance ID.
		/// </summary>
		public string AdSourceInstanceId { get; set; }

		/// <summary>
		/// Gets or sets the ad source instance name.
		/// </summary>
		public string AdSourceInstanceName { get; set; }

		/// <summary>
		/// Gets or sets the ad error code.
		/// </summary>
		public int ErrorCode { get; set; }

		/// <summary>
		/// Gets or sets the ad error message.
		/// </summary>
		public string ErrorMessage { get; set; }

		/// <summary>
		/// Returns diagnostic information of instance.
		/// </summary>
		/// <returns>Diagnostic string representation of instance.</returns>
		public override string ToString()
		{
			return $"ResponseId: {ResponseId} AdapterClassName: {AdapterClassName} AdSourceId: {AdSourceId} AdSourceName: '{AdSourceName}' AdSourceInstanceId: {AdSourceInstanceId} AdSourceInstanceName: '{AdSourceInstanceName}' ErrorCode: {ErrorCode} ErrorMessage: '{ErrorMessage}'";
		}
	}
}
