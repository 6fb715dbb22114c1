/*
 * Sets up and runs the game. The constructor registers platform services. OnInitialize loads
 * settings, runs install or upgrade steps by comparing the stored version with the build version,
 * picks layout metrics for the orientation, and wires up sound and purchases. LoadContent then
 * applies the locale and theme. Deep links come in through HandleDeepLink and wait in _deepLinkUri
 * until CanExecuteDeepLink is set. OnStart and OnResume run the waiting link and set the flag, so
 * later links run at once; OnDeactivated clears the flag again. GameTimer and GameTimerComponent
 * give one-shot callbacks timed by the game clock they are updated with.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Threading.Tasks;
using Android.Content;
using Android.Content.PM;
using NorreTo.Diagnostics;
using NorreTo.Game;
using NorreTo.Library;
using NorreTo.PlatformServices;
using NorreTo.Store;
using MatchSolitaire.Analytics;
using MatchSolitaire.Client;
using MatchSolitaire.Model;
using MatchSolitaire.Localization;
using MatchSolitaire.ViewModel;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;

namespace MatchSolitaire.View
{
    internal sealed class GameMain : GameBase
    {
        internal static readonly Uri PlayLaunchUriBase = CardGameParameters.GameUriBase;
        internal static readonly Uri InvitationLaunchUriBase = new Uri("https://downloads.example/download/");
        internal static readonly Uri RedeemLaunchUriBase = new Uri("https://gift-redeem.example/redeem/");
        /// <summary>
        /// Set by the constructor, so it holds the most recently constructed instance.
        /// </summary>
        internal static GameMain GameInstance;

        public GameMain()
        {
            // OnInitialize reads ServiceRegistry.Default.ApplicationIdentity, so the services must
            // be registered here, before any later lifecycle method can use them.
            InitializePlatformServices();

            Content.RootDirectory = "Content";
            GameInstance = this;
            IsFixedTimeStep = true;
        }

        public bool IsZoomEnabled
        {
            get;
            set;
        }

        protected override bool IsFullScreen
        {
            get { return true; }
        }

        protected override void OnInitialize()
        {
            Trace.Write(972219856, "OnInitialize");

            // Settings must be initialized before UpgradeVersion and the other settings below are
            // read.
            Settings.Instance.Initialize();

            var buildVersion = ServiceRegistry.Default.ApplicationIdentity.BuildVersion;
            var upgradeVersion = Settings.Instance.UpgradeVersion;
            // A stored version of 0.0 means no version was ever recorded, so this run counts as a
            // fresh install; any other mismatch with the build is an upgrade.
            if (upgradeVersion == new Version(0, 0))
            {
                OnInstall();
            }
            else if (upgradeVersion != buildVersion)
            {
                OnUpgrade(upgradeVersion, buildVersion);
            }

            // Written only after the install or upgrade step returns. If that step throws, this
            // line is skipped and the step runs again on the next launch.
            Settings.Instance.UpgradeVersion = buildVersion;

            // Any orientation other than Landscape uses the portrait metrics. The virtual scene
            // size always follows whichever metrics are chosen.
            if (Orientation == Orientation.Landscape)
                LayoutMetrics.Current = LayoutMetrics.LandscapeRight;
            else
                LayoutMetrics.Current = LayoutMetrics.Portrait;
            VirtualSize = LayoutMetrics.Current.VirtualSceneSize;

            SceneManager.Initialize(this);
            MatchSolitaire.ViewModel.Journey.Main.Initialize();
            Sound.Enabled = Settings.Instance.SoundEnabled;
            MusicService.Instance.Enabled = Settings.Instance.SoundEnabled;
            // Later changes to sound or dark mode are applied live by Settings_PropertyChanged.
            Settings.Instance.PropertyChanged += Settings_PropertyChanged;

            InAppPurchaseManager.Instance.Initialize(StoreProductInfo.GetConsumableProductIds(), StoreProductInfo.GetDurableProductIds(), OnProductPurchased);
        }

        protected override void OnActivated(object sender, EventArgs args)
        {
            Trace.Write(1419543003, "OnActivated");

            base.OnActivated(sender, args);
            AnalyticsManager.Instance.Activate();
            AccessibilitySettings.Instance.Reset();

            // The remote settings refresh is started but not awaited, so activation does not wait
            // for it.
            SafeAsync.Invoke(RemoteConfigProvider.Instance.TryUpdateSettings());
        }

        protected override void OnExiting(object sender, EventArgs args)
        {
            Trace.Write(3975380078, "OnExiting");

            base.OnExiting(sender, args);
            InAppPurchaseManager.Instance.Dispose();
        }

        protected override void LoadContent()
        {
            Trace.Write(1726510592, "LoadContent");

            base.LoadContent();

            // SetLocale also calls ThemeManager.OnLocaleChanged. The theme is then initialized,
            // loaded and set to the stored dark or light mode.
            SetLocale();
            ThemeManager.Instance.Initialize(this);
            ThemeManager.Instance.LoadContent();
            ThemeManager.Instance.SetMode((Settings.Instance.DarkMode ? ThemeMode.Dark : ThemeMode.Light));
            LetterboxColor = ThemeManager.Instance.DefaultLetterboxColor;
        }

        internal void SetLocale()
        {
            var localeName = Settings.Instance.Locale;
            var translation = Translation.Default;

            var translationInfo = TranslationInfo.FromCultureName(localeName);
            // A stored locale name always selects its translation. With no stored name, the
            // culture lookup's SupportsAutoSelection decides; if it is false, Translation.Default
            // stays.
            if (translationInfo.SupportsAutoSelection || localeName != null)
            {
                translation = translationInfo.CreateTranslation();
            }

            Translation.Current = translation;
            Assets.CultureInfo = translation.CultureInfo;
            // DefaultCultureInfo is always the default translation's culture, whichever
            // translation was chosen above.
            Assets.DefaultCultureInfo = Translation.Default.CultureInfo;

            ThemeManager.Instance.OnLocaleChanged();
        }

        internal Stream OpenContentStream(string relativePath)
        {
            // Paths are resolved under the content root; for example "data/x.json" opens
            // "Content/data/x.json" through Path.Combine.
            return TitleContainer.OpenStream(Path.Combine(Content.RootDirectory, relativePath));
        }

        protected override void UnloadContent()
        {
            Trace.Write(2782645389, "UnloadContent");

            ThemeManager.Instance.UnloadContent();

            base.UnloadContent();
        }

        protected override void Update(GameTime gameTime)
        {
            base.Update(gameTime);
            // The countdown synchronizer is advanced once per frame, after the base update.
            CountdownSynchronizer.Default.Update(gameTime);
        }

        protected override void OnOrientationChanged(Orientation orientation)
        {
            Trace.Write(3471526459, "OnOrientationChanged: {0}", orientation);

            base.OnOrientationChanged(orientation);

            // Mirrors the selection made in OnInitialize, so the current metrics and virtual size
            // change together when the device rotates.
            if (orientation == Orientation.Landscape)
            {
                var layoutMetrics = LayoutMetrics.LandscapeRight;
                LayoutMetrics.Current = layoutMetrics;
                VirtualSize = layoutMetrics.VirtualSceneSize;
            }
            else
            {
                var layoutMetrics = LayoutMetrics.Portrait;
                LayoutMetrics.Current = layoutMetrics;
                VirtualSize = layoutMetrics.VirtualSceneSize;
            }
        }

        private void InitializePlatformServices()
        {
            ServiceRegistry.Default.ApplicationIdentity = new ApplicationIdentityService();
            ServiceRegistry.Default.Dispatcher = new DispatcherService();
            ServiceRegistry.Default.LocalSettings = new LocalSettingsService();
            ServiceRegistry.Default.RandomSequence = new RandomSequenceService();
            ServiceRegistry.Default.TimerService = new TimerService();
        }

        private void Settings_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // The names are compared as strings and must match the Settings property names
            // exactly.
            if (e.PropertyName == "SoundEnabled")
            {
                Sound.Enabled = Settings.Instance.SoundEnabled;
                MusicService.Instance.Enabled = Settings.Instance.SoundEnabled;
                // Turning sound off also stops queued sound effects and the music already playing.
                // Turning it back on only re-enables them; nothing is restarted here.
                if (!Settings.Instance.SoundEnabled)
                {
                    SoundPlayerQueue.Default.Stop();
                    MusicService.Instance.Stop();
                }
            }
            else if (e.PropertyName == "DarkMode")
            {
                if (Settings.Instance.DarkMode)
                    ThemeManager.Instance.SetMode(ThemeMode.Dark);
                else
                    ThemeManager.Instance.SetMode(ThemeMode.Light);
            }
        }

        protected override void OnStart()
        {
            Trace.Write(3759881582, "OnStart");

            base.OnStart();

            Started?.Invoke(this, EventArgs.Empty);
            // Navigation to the journey start scene happens before the waiting deep link runs,
            // because OnDeepLink calls into that scene.
            Navigation.NavigateTo(SceneManager.JourneyStartScene);
            ExecuteDeepLink();
        }

        protected override void OnResume()
        {
            Trace.Write(1708923363, "OnResume");

            // The null checks allow for scenes that have not been created yet.
            SceneManager.JourneyStartScene?.OnResume();
            EventManager.Instance.RestoreState();
            InAppPurchaseManager.Instance.Resume();
            // Progress sync is not awaited, so resume goes straight on to the waiting deep link.
            SafeAsync.Invoke(GameClient.Instance.SyncProgressAsync());
            ExecuteDeepLink();
        }

        protected override void OnDeactivated(object sender, EventArgs args)
        {
            Trace.Write(3776321947, "OnDeactivated");

            // Cleared first, so a link that arrives while the game is in the background is only
            // stored. It runs on the next OnStart or OnResume.
            CanExecuteDeepLink = false;

            base.OnDeactivated(sender, args);
            SceneManager.JourneyStartScene?.OnDeactivated();
            SceneManager.PlayScene?.OnDeactivated();
            // Pairs with RestoreState in OnResume.
            EventManager.Instance.SaveState();
        }

        private void OnInstall()
        {
            // Wait blocks until the sync finishes, so SyncLevelIndex sees the synced progress. A
            // failed sync surfaces here as an AggregateException, which also skips the version
            // write in OnInitialize.
            Task.Run(GameClient.Instance.SyncProgressAsync).Wait();
            MatchSolitaire.ViewModel.Journey.Main.SyncLevelIndex();

            // The attribution lookup is skipped when no callback is set or a link is already
            // waiting. The continuation runs only if the task completes successfully, and it
            // ignores a null result.
            if (AttributionUriCallback != null && _deepLinkUri == null)
            {
                var task = AttributionUriCallback();
                task.ContinueWith(_ =>
                {
                    var uri = task.Result;
                    if(uri != null)
                        HandleDeepLink(uri);
                }, TaskContinuationOptions.OnlyOnRanToCompletion);
            }
        }

        private void OnUpgrade(Version fromVersion, Version toVersion)
        {
            // Each step runs only when the stored version is older than its threshold. For
            // example, an upgrade from 1.40.350 clears InvitationCode (1.40.350 < 1.44.380) but
            // skips RepairHintCount (1.40.350 ≥ 1.27.287).
            if (fromVersion < new Version(1, 27, 287))
                MatchSolitaire.ViewModel.Journey.Main.RepairHintCount();

            if (fromVersion < new Version(1, 44, 380))
                Settings.Instance.InvitationCode = 0;
        }

        private void OnProductPurchased(InAppPurchase purchase)
        {
            MatchSolitaire.ViewModel.Journey.Main.PurchaseItem(purchase);
        }

        /// <summary>
        /// Returns whether the link matches a known prefix, not whether it has run yet. A
        /// recognised link replaces any earlier waiting one; a null link returns false.
        /// </summary>
        public bool HandleDeepLink(Uri link)
        {
            var canHandleLink = false;
            if (link != null)
            {
                Trace.Write(1041733409, link.ToString());
                canHandleLink = CanHandleDeepLink(link);
                if (canHandleLink)
                {
                    _deepLinkUri = link;
                    if (CanExecuteDeepLink)
                        ExecuteDeepLink();
                }
            }
            return canHandleLink;
        }

        private void ExecuteDeepLink()
        {
            if (_deepLinkUri != null)
            {
                Trace.Write(1041733408, _deepLinkUri.ToString());
                // The stored link is cleared whether or not it ran, so each link is acted on at
                // most once.
                if (CanHandleDeepLink(_deepLinkUri))
                    SafeAsync.Invoke(OnDeepLink(_deepLinkUri));
                _deepLinkUri = null;
            }
            // Set even when no link was waiting, so after the first OnStart any new link runs at
            // once until OnDeactivated clears the flag again.
            CanExecuteDeepLink = true;
        }

        private Uri _deepLinkUri;
        public Func<Task<Uri>> AttributionUriCallback;

        /// <summary>
        /// A link is accepted when it falls under any of the three launch bases, checked in the
        /// same order that OnDeepLink dispatches them.
        /// </summary>
        private bool CanHandleDeepLink(Uri link)
        {
            var canHandleLink = false;
            if (PlayLaunchUriBase.IsPrefixOf(link, true))
                canHandleLink = true;
            else if (InvitationLaunchUriBase.IsPrefixOf(link, true))
                canHandleLink = true;
            else if (RedeemLaunchUriBase.IsPrefixOf(link, true))
                canHandleLink = true;
            return canHandleLink;
        }

        private async Task OnDeepLink(Uri link)
        {
            await ContinueOnGameThreadAsync();

            // The back stack is unwound completely before the link is acted on.
            while (Navigation.CanNavigateBack)
                Navigation.NavigateBack();

            if (PlayLaunchUriBase.IsPrefixOf(link, true))
            {
                SceneManager.JourneyStartScene.StartUrlPlay(link);
            }
            else if (InvitationLaunchUriBase.IsPrefixOf(link, true))
            {
                // Queued rewards are applied only when the claim succeeds.
                if (await InvitationManager.Instance.TryClaimInvitationRewardAsync(link))
                    SceneManager.JourneyStartScene.ApplyQueuedRewardsIfFocused();
            }
            else if (RedeemLaunchUriBase.IsPrefixOf(link, true))
            {
                if (await InvitationManager.Instance.TryClaimPromoRewardAsync(link))
                    SceneManager.JourneyStartScene.ApplyQueuedRewardsIfFocused();
            }
        }

        private bool CanExecuteDeepLink;
        public event EventHandler Started;
    }

    /// <summary>
    /// Keeps a set of one-shot delays that advance only when Update is called with game time. If
    /// Update is not called, nothing fires.
    /// </summary>
    public sealed class GameTimer
    {
        public GameTimer()
        {
            _timers = new ComponentCollection();
        }

        public TimeSpan TotalGameTime
        {
            get { return _totalGameTime; }
        }

        public void DelaySeconds(double seconds, Action action = null)
        {
            Delay(TimeSpan.FromSeconds(seconds), action);
        }

        public void DelayMilliseconds(double milliseconds, Action action = null)
        {
            Delay(TimeSpan.FromMilliseconds(milliseconds), action);
        }

        public void Delay(TimeSpan duration, Action action = null)
        {
            var animationTimer = new GameTimerComponent();
            animationTimer.DelayAction(duration,
                () =>
                {
                    // The component removes itself before the callback runs, so it is not updated
                    // again and the callback is free to schedule new delays.
                    _timers.Remove(animationTimer);
                    action?.Invoke();
                });
            _timers.Add(animationTimer);
        }

        public Task DelayAsync(TimeSpan duration)
        {
            var tcs = new TaskCompletionSource<bool>();
            // The task completes with true when the delay fires. If Clear runs first, the
            // component is gone and the task never completes.
            Delay(duration, () => tcs.SetResult(true));
            return tcs.Task;
        }

        public void Clear()
        {
            _timers.Clear();
        }

        public void Update(GameTime gameTime)
        {
            _totalGameTime = gameTime.TotalGameTime;
            _timers.Update(gameTime);
        }

        private ComponentCollection _timers;
        private TimeSpan _totalGameTime;
    }

    /// <summary>
    /// Holds a relative duration until its first Update and then turns it into an absolute
    /// deadline. For example, Delay(2 s) whose first Update sees 10 s of game time fires on the
    /// first Update at 12 s or later. A zero duration fires on that same first Update.
    /// </summary>
    internal sealed class GameTimerComponent : Component
    {
        internal void DelayAction(TimeSpan duration, Action completionAction)
        {
            if (completionAction == null)
                throw new ArgumentNullException(nameof(completionAction));

            _completionTime = duration;
            _isStarting = true;
            _isRunning = true;
            _completionAction = completionAction;
        }

        public override void Update(GameTime gameTime)
        {
            if (_isStarting)
            {
                // The countdown is anchored to the first Update after scheduling, not to the
                // moment DelayAction was called.
                _completionTime += gameTime.TotalGameTime;
                _isStarting = false;
            }

            if (_isRunning)
            {
                if (gameTime.TotalGameTime >= _completionTime)
                {
                    _completionAction?.Invoke();
                    // The component stops after firing, so the action runs exactly once.
                    _isRunning = false;
                }
            }
        }

        private bool _isStarting;
        private bool _isRunning;
        private TimeSpan _completionTime;
        private Action _completionAction;
    }
}
