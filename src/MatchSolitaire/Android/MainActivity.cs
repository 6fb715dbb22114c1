/*
 * Hosts the game in a full-screen Android activity and keeps the game's drawing margins in step
 * with display cutouts, hidden system bars and an optional banner ad. OnCreate sets up crash
 * reporting, analytics, sharing and ads, wraps the game's view in a frame layout, and then starts
 * the game. Deep links from the launch intent and from later intents reach the game as absolute
 * URIs. Cutout insets and the banner height live in two margin fields, and each change to either
 * is followed by UpdateGameMargins, which sends the combined margin and a corner size to the game.
 * Activities started through IStartActivity get a numbered request code, and OnActivityResult
 * completes the matching task.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Android.Content;
using Android.Gms.Ads;
using Android.Runtime;
using Android.Views;
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Widget;
using NorreTo.Sharing;
using MatchSolitaire.Advertising;
using MatchSolitaire.Analytics;
using MatchSolitaire.View;
using Microsoft.Xna.Framework;

namespace MatchSolitaire.Android
{
    using View = global::Android.Views.View;

    /// <summary>
    /// The listed configuration changes are handled without recreating the activity, so rotating or
    /// resizing does not restart the game. Because of SingleInstance, later VIEW intents reach the
    /// running instance through OnNewIntent. The intent filter opens this activity for http and
    /// https links on the listed hosts and path prefixes, and AutoVerify asks the system to verify
    /// those app links.
    /// </summary>
    [Activity(
        Exported = true,
        Label = Constants.GameName,
        Icon = "@drawable/icon",
        MainLauncher = true,
        Theme = "@android:style/Theme.NoTitleBar",
        ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation | ConfigChanges.UiMode | ConfigChanges.ScreenLayout | ConfigChanges.SmallestScreenSize | ConfigChanges.FontScale | ConfigChanges.Keyboard | ConfigChanges.KeyboardHidden,
        ScreenOrientation = ScreenOrientation.FullSensor,
        WindowSoftInputMode = SoftInput.StateAlwaysHidden,
        LaunchMode = LaunchMode.SingleInstance
        )]
    [IntentFilter(["android.intent.action.VIEW"],
        Categories = ["android.intent.category.DEFAULT", "android.intent.category.BROWSABLE"],
        DataSchemes = ["http", "https"], DataHosts = ["cardlinks.example", "downloads.example", "gift-redeem.example"],
        DataPathPrefixes = ["/play", "/download", "/redeem"], AutoVerify = true)]
    public class MainActivity : AndroidGameActivity, View.IOnApplyWindowInsetsListener, View.IOnSystemUiVisibilityChangeListener, IStartActivity
    {
        private GameMain _game;
        private View _contentView;
        private FrameLayout _mainLayout;
        private FrameLayout? _bannerContainer;
        /// <summary>
        /// Safe cutout insets in pixels. This stays zero until OnApplyWindowInsets runs on API 28
        /// or later.
        /// </summary>
        private NorreTo.Game.Thickness _safeMargin;
        /// <summary>
        /// Banner height in pixels on the edge where the banner sits, with zero on the other three
        /// sides. It is Thickness.None once the banner disappears.
        /// </summary>
        private NorreTo.Game.Thickness _bannerMargin;
        private NorreTo.Advertising.AdMobAdProvider _adProvider;
        private AdView? _bannerView;

        /// <summary>
        /// Request codes start at 1 and only go up, so no two pending activities share a code
        /// during the life of the process.
        /// </summary>
        private int _nextActivityRequestCode = 1;
        /// <summary>
        /// Holds one pending task per request code from StartActivityAsync until OnActivityResult
        /// removes it.
        /// </summary>
        private Dictionary<int, TaskCompletionSource<bool>> _waitingActivities = [];

        /// <summary>
        /// Replaced on every OnCreate with the newest instance.
        /// </summary>
        internal static MainActivity Instance;

        protected override void OnCreate(Bundle bundle)
        {
            Instance = this;
            // This runs before CrashReportProvider.Initialize, so the entry stays only in the
            // in-memory trace log and is not forwarded to Crashlytics.
            NorreTo.Diagnostics.Trace.Write(2985257781u);

            base.OnCreate(bundle);

            // The Firebase app is set up before CrashReportProvider.Initialize, which takes the
            // Crashlytics instance straight away.
            Firebase.FirebaseApp.InitializeApp(this);
            NorreTo.Diagnostics.CrashReportProvider.Initialize();
            global::Xamarin.Facebook.FacebookSdk.AddLoggingBehavior(global::Xamarin.Facebook.LoggingBehavior.AppEvents);

            // Hides the system bars before any view is laid out.
            SetFullScreen();

            AnalyticsManager.Instance.Initialize(
                new BackwardCompatibleFirebaseAnalyticsProvider(),
                new NorreTo.Analytics.AppsFlyerAnalyticsProvider("YOUR_APPSFLYER_DEV_KEY")
            );

            if (OperatingSystem.IsAndroidVersionAtLeast(28))
            {
                // ShortEdges lets the window draw into the cutout area on the short edges.
                // OnApplyWindowInsets then turns the cutout's safe insets into game margins so
                // content stays clear of it.
                Window.Attributes.LayoutInDisplayCutoutMode = LayoutInDisplayCutoutMode.ShortEdges;
            }

            // This activity is passed as the IStartActivity, so share intents are launched here
            // and their results come back through OnActivityResult.
            ShareManager.Initialize(this, "com.draritia.matchsolitaire.fileprovider");

            Uri? startUri = null;
            // The intent has no data when the app is opened from the launcher. In that case
            // HandleDeepLink receives null.
            global::Android.Net.Uri? uri = Intent?.Data;
            if (uri != null)
            {
                startUri = new Uri(uri.ToString());
            }

            _game = new GameMain();
            // The game's own rendering view. It shows the splash drawable until Game_Started
            // clears it.
            _contentView = (View)_game.Services.GetService(typeof(View));
            _contentView.Background = GetDrawable(Resource.Drawable.splash);
            // The cutout-aware inset listener is used only from API 28. Older versions instead get
            // the visibility listener, which re-hides the bars whenever they appear.
            if ((int)Build.VERSION.SdkInt >= 28)
            {
                _contentView.SetOnApplyWindowInsetsListener(this);
            }
            else
            {
                _contentView.SetOnSystemUiVisibilityChangeListener(this);
            }

            _game.HandleDeepLink(startUri);
            // The game calls this when it wants an attribution link taken from the clipboard.
            _game.AttributionUriCallback = GetAttributionUriFromClipboard;

            // The game view is the first child of the frame layout, so a banner container added
            // later is drawn above it.
            _mainLayout = new FrameLayout(this);
            _mainLayout.AddView(_contentView);
            NorreTo.Game.Platform.Initialize(_mainLayout);
            _adProvider = new NorreTo.Advertising.AdMobAdProvider("YOUR_INTERSTITIAL_AD_UNIT_ID", "YOUR_REWARDED_AD_UNIT_ID", "YOUR_APP_OPEN_AD_UNIT_ID");
            _adProvider.BannerAdWillAppear += AdProvider_BannerAdWillAppear;
            _adProvider.BannerAdWillDisappear += AdProvider_BannerAdWillDisappear;
            // Reserves the banner's space before the ad loads. For example, a 50 dp banner at
            // density 2.75 gives 137.5, rounded up to 138 pixels, on the top or bottom edge.
            if (AdManager.Instance.IsBannerAdEnabled)
            {
                float heightInPixels = (float)Math.Ceiling(_adProvider.GetBannerAdSize().Height * Resources.DisplayMetrics.Density);
                if (AdManager.Instance.IsBannerOnTop)
                {
                    _bannerMargin = new NorreTo.Game.Thickness(0f, heightInPixels, 0f, 0f);
                }
                else
                {
                    _bannerMargin = new NorreTo.Game.Thickness(0f, 0f, 0f, heightInPixels);
                }
            }

            // UpdateGameMargins reads _mainLayout and _game, so it is only called once both exist.
            SetContentView(_mainLayout);
            UpdateGameMargins();
            // Game_Started fires once the game has started and is used to drop the splash
            // background.
            _game.Started += Game_Started;
            // The AdManager can only have a single delegate at a time.
            // (Specifically when a resume occurs after a user is done
            // viewing an ad.)  When scenes are set up they take the
            // reference in their constructor.  But prior to starting
            // the first scene, set it using the global function in
            // case a resume occurs.
            AdManager.Instance.Initialize(_adProvider);

            // Request the banner ad.
            if (AdManager.Instance.IsBannerAdEnabled)
            {
                AdManager.Instance.LoadBannerAd();
            }

            // Started last, once every handler and margin is in place.
            _game.Run();
        }

        private void Game_Started(object? sender, EventArgs e)
        {
            if (_contentView.Background != null)
            {
                _contentView.Background = null;
            }
        }

        /// <summary>
        /// Because of SingleInstance, links opened while the game runs arrive here instead of
        /// creating a new activity. Intents without data are passed to the base class only.
        /// </summary>
        protected override void OnNewIntent(Intent? intent)
        {
            global::Android.Net.Uri? uri = intent?.Data;
            if (uri != null)
            {
                Uri startUri = new Uri(uri.ToString());
                _game.HandleDeepLink(startUri);
            }
            base.OnNewIntent(intent);
        }

        private void AdProvider_BannerAdWillAppear(object? sender, AdView adView)
        {
            // A fresh transparent container is stacked above the game view. Its size is set later
            // by UpdateGameMargins.
            _bannerContainer = new FrameLayout(this);
            _bannerContainer.SetBackgroundColor(global::Android.Graphics.Color.Transparent);
            _mainLayout.AddView(_bannerContainer);
            // The ad fills the width and is pinned to the top or bottom, matching IsBannerOnTop.
            FrameLayout.LayoutParams lp = new FrameLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent, GravityFlags.CenterHorizontal | (AdManager.Instance.IsBannerOnTop ? GravityFlags.Top : GravityFlags.Bottom));
            _bannerContainer.AddView(adView, 0, lp);
            // Recomputed from the loaded ad's real size, which replaces the estimate reserved in
            // OnCreate.
            float heightInPixels = (float)Math.Ceiling(adView.AdSize.Height * Resources.DisplayMetrics.Density);
            if (AdManager.Instance.IsBannerOnTop)
            {
                _bannerMargin = new NorreTo.Game.Thickness(0f, heightInPixels, 0f, 0f);
            }
            else
            {
                _bannerMargin = new NorreTo.Game.Thickness(0f, 0f, 0f, heightInPixels);
            }
            // UpdateGameMargins resizes the container only while both the container and the view
            // are set.
            _bannerView = adView;
            UpdateGameMargins();
        }

        private void AdProvider_BannerAdWillDisappear(object? sender, AdView adView)
        {
            // The null check lets a disappear event with no matching appear pass without touching
            // the layout.
            if (_bannerContainer != null)
            {
                _mainLayout.RemoveView(_bannerContainer);
                _bannerContainer = null;
                _bannerView = null;
            }
            // The margin is cleared even when no container existed, so the game regains the
            // banner's space.
            _bannerMargin = NorreTo.Game.Thickness.None;
            UpdateGameMargins();
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            _mainLayout?.RemoveAllViews();
            _mainLayout = null;
            // Killing the process after teardown means the next launch starts fresh, static state
            // such as Instance included.
            global::Android.OS.Process.KillProcess(global::Android.OS.Process.MyPid());
        }

        public override void OnBackPressed()
        {
            // The base method is not called, so the back button does not finish the activity by
            // itself; the game decides what back does.
            _game.HandleBackPressed();
        }

        protected override void OnResume()
        {
            NorreTo.Diagnostics.Trace.Write(1827761202u);
            base.OnResume();
        }

        /// <summary>
        /// Returns the first clipboard item only when it parses as an absolute http or https URI.
        /// Text such as a relative path or an ftp link gives null, and so does an empty clipboard.
        /// The work is synchronous, and the result comes back as an already completed task.
        /// </summary>
        private Task<Uri?> GetAttributionUriFromClipboard()
        {
            Uri? result = null;
            ClipboardManager clipboard = (ClipboardManager)GetSystemService(ClipboardService);
            if (clipboard.HasPrimaryClip)
            {
                ClipData? clipData = clipboard.PrimaryClip;
                if (clipData != null && clipData.ItemCount > 0)
                {
                    string? text = clipData.GetItemAt(0)?.Text;
                    if (text != null && Uri.TryCreate(text, UriKind.Absolute, out Uri? uri))
                    {
                        if (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps)
                        {
                            result = uri;
                        }
                    }
                }
            }
            return Task.FromResult(result);
        }

        /// <summary>
        /// Each call takes the next request code, for example 1, then 2. The returned task stays
        /// pending until OnActivityResult sees that code, and it never completes if no result comes
        /// back.
        /// </summary>
        public Task<bool> StartActivityAsync(Intent intent)
        {
            TaskCompletionSource<bool> waitingActivity = new TaskCompletionSource<bool>();
            int requestCode = _nextActivityRequestCode;
            _nextActivityRequestCode++;
            _waitingActivities.Add(requestCode, waitingActivity);
            StartActivityForResult(intent, requestCode);
            return waitingActivity.Task;
        }

        protected override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent? data)
        {
            base.OnActivityResult(requestCode, resultCode, data);

            // The task completes with true whatever the result code or data. Each code is removed
            // once, and codes this class did not issue are ignored.
            if (_waitingActivities.TryGetValue(requestCode, out TaskCompletionSource<bool>? waitingActivity))
            {
                _waitingActivities.Remove(requestCode);
                waitingActivity.SetResult(true);
            }
        }

        public override void OnWindowFocusChanged(bool hasFocus)
        {
            base.OnWindowFocusChanged(hasFocus);
            if (hasFocus)
            {
                // Re-applies the immersive flags when focus returns, in case they were cleared
                // while the window lacked focus.
                SetFullScreen();
            }
        }

        private void SetFullScreen()
        {
            // The layout flags let the game view extend under the status and navigation bars. The
            // hide flags remove the bars, and ImmersiveSticky lets the user swipe them in for a
            // moment without the flags being cleared.
            Window.DecorView.SystemUiVisibility = //enable full screen
                (StatusBarVisibility)(SystemUiFlags.LayoutStable
                | SystemUiFlags.LayoutHideNavigation
                | SystemUiFlags.LayoutFullscreen
                | SystemUiFlags.HideNavigation
                | SystemUiFlags.Fullscreen
                | SystemUiFlags.ImmersiveSticky);
        }

        WindowInsets View.IOnApplyWindowInsetsListener.OnApplyWindowInsets(View v, WindowInsets insets)
        {
            // Starting from zero, each Max keeps the cutout's own safe inset, so no side can go
            // negative.
            NorreTo.Game.Thickness margin = new NorreTo.Game.Thickness(0);
            if (OperatingSystem.IsAndroidVersionAtLeast(28))
            {
                global::Android.Views.DisplayCutout cutout = Window.DecorView.RootWindowInsets.DisplayCutout;
                if (cutout != null)
                {
                    var left = System.Math.Max(margin.Left, cutout.SafeInsetLeft);
                    var top = System.Math.Max(margin.Top, cutout.SafeInsetTop);
                    var right = System.Math.Max(margin.Right, cutout.SafeInsetRight);
                    var bottom = System.Math.Max(margin.Bottom, cutout.SafeInsetBottom);
                    margin = new NorreTo.Game.Thickness(left, top, right, bottom);
                }
                // Stored only on API 28 or later. A device with no cutout gets an all-zero safe
                // margin.
                _safeMargin = margin;
                UpdateGameMargins();
            }
            // The insets are returned unchanged, so the view's normal inset handling still sees
            // them.
            return insets;
        }

        void View.IOnSystemUiVisibilityChangeListener.OnSystemUiVisibilityChange(StatusBarVisibility visibility)
        {
            // When the bars become visible, they are hidden again and the margins are recomputed.
            if (visibility == StatusBarVisibility.Visible)
            {
                SetFullScreen();
                UpdateGameMargins();
            }
        }

        private void UpdateGameMargins()
        {
            global::Android.Util.DisplayMetrics displayMetrics = Resources.DisplayMetrics;
            const float POINT_PER_INCH = 0.03937008f; // 72 dots per 1828.8 mm so about 0.04 dots per mm.
            // Per-axis minimum margin in pixels. At 420 dpi, 0.03937008 × 420 = 16.54, which
            // rounds to 17 pixels on every side.
            NorreTo.Game.Thickness dotsMargin = new NorreTo.Game.Thickness((int)MathF.Round(POINT_PER_INCH * displayMetrics.Xdpi), (int)MathF.Round(POINT_PER_INCH * displayMetrics.Ydpi), (int)MathF.Round(POINT_PER_INCH * displayMetrics.Xdpi), (int)MathF.Round(POINT_PER_INCH * displayMetrics.Ydpi));
            // The container is resized only while a banner is shown. Its height includes the safe
            // inset so it reaches the screen edge.
            if (_bannerContainer != null && _bannerView != null)
            {
                // Set the banner container to fill the horizontal and be sized to the banner.
                var layoutParameters = AdManager.Instance.IsBannerOnTop
                    ? // Anchor to the top of the device and size to the safe top + banner height (which includes the ability to take taps.).
                    new FrameLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, (int)Math.Ceiling(_safeMargin.Top + _bannerMargin.Vertical), GravityFlags.CenterHorizontal | GravityFlags.Top)
                    : // Anchor to the bottom of the device and size to the safe bottom + banner height (which includes the ability to take taps.).
                    new FrameLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, (int)Math.Ceiling(_safeMargin.Bottom + _bannerMargin.Vertical), GravityFlags.CenterHorizontal | GravityFlags.Bottom);
                _bannerContainer.LayoutParameters = layoutParameters;
            }
            // The margin for the game is the safe area plus its own margin plus the banner area if there is a banner.
            var gameMargin = new NorreTo.Game.Thickness(
                System.Math.Max(dotsMargin.Left, _safeMargin.Left + _bannerMargin.Left),
                System.Math.Max(dotsMargin.Top, _safeMargin.Top + _bannerMargin.Top),
                System.Math.Max(dotsMargin.Right, _safeMargin.Right + _bannerMargin.Right),
                System.Math.Max(dotsMargin.Bottom, _safeMargin.Bottom + _bannerMargin.Bottom));
            // At 420 dpi, 0.19685039 × 420 = 82.68, which rounds up to 83 pixels on each axis.
            var cornerInsetsSize = new NorreTo.Game.Size(
                (int)MathF.Ceiling(0.19685039f * displayMetrics.Xdpi), // 5 mm expressed in inches
                (int)MathF.Ceiling(0.19685039f * displayMetrics.Ydpi));
            _game.CornerInsetsSize = cornerInsetsSize;
            _game.Margin = gameMargin;
            // Triggers a new layout so the container's new size takes effect.
            _mainLayout.RequestLayout();
        }

        private void AdProvider_BannerAdDestroyed(object? sender, EventArgs e)
        {
            if (_bannerContainer != null)
            {
                _mainLayout.RemoveView(_bannerContainer);
                _bannerContainer = null;
                UpdateGameMargins();
            }
        }
    }
}
