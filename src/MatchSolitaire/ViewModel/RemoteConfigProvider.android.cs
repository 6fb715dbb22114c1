/*
 * Loads Firebase Remote Config values into the game's Settings. TryUpdateSettings first makes sure
 * the one-time setup has run, which sets the fetch interval and the defaults. It then fetches and
 * activates the values, moves to the game thread and copies three values into Settings, returning
 * false on any exception. Setup is shared through a lock and a TaskCompletionSource, so concurrent
 * callers await the same attempt, and a failed attempt is cleared so that a later call retries.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Firebase;
using Firebase.RemoteConfig;
using NorreTo.Diagnostics;
using NorreTo.Gms.Extensions;

namespace MatchSolitaire.ViewModel;

sealed class RemoteConfigProvider
{
    public static readonly RemoteConfigProvider Instance = new();

    /// <summary>
    /// Sent to Remote Config as a whole number of seconds: 12 hours becomes 43200.
    /// </summary>
    public readonly TimeSpan MinimumFetchInterval = TimeSpan.FromHours(12);

    private bool _isInitialized;
    private TaskCompletionSource<bool>? _initializeTaskCompletionSource;

    private readonly object _syncObject = new();

    private RemoteConfigProvider() { }

    private Task InitializeAsync()
    {
        // Under the lock there are three outcomes: a completed task once setup is done, the
        // pending task while an attempt runs, or a new attempt.
        lock (_syncObject)
        {
            if (_isInitialized)
                return Task.FromResult(true);

            if (_initializeTaskCompletionSource is null)
            {
                _initializeTaskCompletionSource = new TaskCompletionSource<bool>();
                // The task is taken before the attempt starts, because a synchronous failure
                // inside CompleteInitializationAsync clears the field on this same thread.
                var task = _initializeTaskCompletionSource.Task;
                _ = CompleteInitializationAsync();
                return task;
            }
            else
            {
                return _initializeTaskCompletionSource.Task;
            }
        }
    }

    private async Task CompleteInitializationAsync()
    {
        try
        {
            var configSettings = new FirebaseRemoteConfigSettings.Builder()
                .SetMinimumFetchIntervalInSeconds((long)MinimumFetchInterval.TotalSeconds)
                .Build();
            await FirebaseRemoteConfig.Instance.SetConfigSettingsAsync(configSettings);

            var configDefaults = GetDefaultSettings();
            await FirebaseRemoteConfig.Instance.SetDefaultsAsync(configDefaults);

            // The flag is set before the waiters are released, so any later InitializeAsync call
            // returns at once and starts no second attempt.
            _isInitialized = true;
            Trace.Write("RemoteConfig 已准备就绪");

            var tcs = _initializeTaskCompletionSource;
            _initializeTaskCompletionSource = null;
            tcs?.TrySetResult(true);
        }
        catch (Exception ex)
        {
            Trace.Write(0x3A71C9E4u, ex, "RemoteConfigProvider:");
            // Clearing the source lets the next InitializeAsync call start a fresh attempt, while
            // callers already waiting receive the exception.
            var tcs = _initializeTaskCompletionSource;
            _initializeTaskCompletionSource = null;
            tcs?.TrySetException(ex);
        }
    }

    public async Task<bool> TryUpdateSettings()
    {
        try
        {
            await InitializeAsync();
            await FirebaseRemoteConfig.Instance.FetchAndActivate();

            // UpdateSettings writes to Settings, so it runs on the game thread after the fetch
            // finishes.
            await MatchSolitaire.View.GameMain.GameInstance.ContinueOnGameThreadAsync();
            UpdateSettings();
            return true;
        }
        catch (Exception ex)
        {
            Trace.Write(0x9B2D5F08u, ex, "RemoteConfigProvider.TryUpdateSettings:");
            return false;
        }
    }

    /// <summary>
    /// These values apply until a fetch succeeds, and their keys must match the ones read in
    /// UpdateSettings.
    /// </summary>
    private Dictionary<string, Java.Lang.Object> GetDefaultSettings()
        => new()
        {
            { "ads_level", Java.Lang.Integer.ValueOf(26) },
            { "banner_enabled", Java.Lang.Boolean.ValueOf(true) },
            { "ad_interval_seconds", Java.Lang.Integer.ValueOf((int)
                Settings.RemoteInterstitialPacingIntervalDefaultValue.TotalSeconds) },
        };

    private void UpdateSettings()
    {
        // Each value is assigned only when it differs from the current setting, so an unchanged
        // value does not go through the setter.
        var newFirstAdsLevel = (int)FirebaseRemoteConfig.Instance.GetLong("ads_level");
        if (newFirstAdsLevel != Settings.Instance.FirstAdsLevel)
            Settings.Instance.FirstAdsLevel = newFirstAdsLevel;

        var newIsBannerEnabled = FirebaseRemoteConfig.Instance.GetBoolean("banner_enabled");
        if (newIsBannerEnabled != Settings.Instance.IsBannerEnabled)
            Settings.Instance.IsBannerEnabled = newIsBannerEnabled;

        // The value is read in whole seconds, so a config value of 90 gives a 90-second interval.
        var newInterstitialPacingInterval = TimeSpan.FromSeconds((int)
            FirebaseRemoteConfig.Instance.GetLong("ad_interval_seconds"));
        if (newInterstitialPacingInterval != Settings.Instance.InterstitialPacingInterval)
            Settings.Instance.InterstitialPacingInterval = newInterstitialPacingInterval;
    }
}
