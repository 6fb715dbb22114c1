/*
 * Drives the menus reached from Home through the one shared game. Each test runs its whole body on
 * the game thread through Host.Invoke. It reaches a scene with taps, waits for that scene to be
 * current and loaded, and then checks either the scene's controls or the intent text that
 * PrintedOutput captures from the console. Page 0 of Home carries the title buttons and the logo.
 * Most tests start with GoHome or OpenFromTitle and end back on Home, because the next test in the
 * run finds the game exactly as this one leaves it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using MatchSolitaire.Advertising;
using MatchSolitaire.Android;
using MatchSolitaire.Client;
using MatchSolitaire.Model;
using MatchSolitaire.View;
using MatchSolitaire.View.Popups;
using MatchSolitaire.ViewModel;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using NorreTo.Advertising;
using NorreTo.Game;
using NorreTo.Game.Controls;
using NorreTo.Sharing;
using Xunit;
using static MatchSolitaire.Tests.GameTestHost;

namespace MatchSolitaire.Tests
{
    /// <summary>
    /// The menus a player reaches from Home: sharing the daily games, the community links, About,
    /// the credits, the language list and the developer tools, driven by taps on the run's one game; what leaves the
    /// app is the intent the Android stand-in prints.
    /// </summary>
    public sealed class JobsMenuTests
    {
        /// <summary>
        /// Every access returns the same lazily created host, so all tests here share one game, its
        /// settings and its singletons.
        /// </summary>
        private static GameTestHost Host => GameTestHost.Instance;

        /// <summary>
        /// Today's games are completed as the view-model records them, without a solution (the
        /// solver cannot win the harder days' games within a test's time): the share button of the
        /// complete scene lists the three games, and daily 2's menu offers its saved game, whose
        /// solution and notation are shared only once it is won.
        /// </summary>
        [Fact]
        public void DailyComplete_ShareDaily_OffersEachSavedGame()
        {
            // Invoke queues the body on the game thread and rethrows any failure here, so an
            // assertion inside the lambda fails the test as usual.
            Host.Invoke(game =>
            {
                GoHome(game);
                UseActivity();
                var daily = DailyChallenge.Instance;
                daily.Reset();
                // One pass for each daily game, three in all, matching the three share buttons
                // asserted below.
                for (int gameNumber = 1; gameNumber <= 3; gameNumber++)
                {
                    daily.CompleteLevel(daily.GetGame());
                }
                Assert.True(daily.CanShareGames);
                // Marked as shown, so the daily challenge hint does not come up over Home between
                // the steps below.
                HintFlags.HasShownDailyChallengeHint.Value = true;

                JobsHomeTests.ShowHomePage(game, 1);
                // With all three games completed, the challenge button is expected to open the
                // complete scene rather than a game.
                TapControl(game, Descendants(SceneManager.JourneyStartScene).OfType<ChallengeButton>().Single());
                var completeScene = WaitForScene<DailyChallengeCompleteScene>(game);
                // The share button carries no text, so it is picked by its texture.
                TapControl(game, Descendants(completeScene).OfType<RoundButton>().Single(button => button.Image == ThemeManager.Instance.ShareButtonTexture));
                var shareDailyScene = WaitForScene<ShareDailyScene>(game);
                // Assert.Equal compares the sequences item by item, so the buttons must be met in
                // tree order: 1, 2, then 3.
                Assert.Equal(new[] { "SHARE DAILY 1", "SHARE DAILY 2", "SHARE DAILY 3" }, Descendants(shareDailyScene).OfType<TextButton>().Select(button => button.Text));

                TapButton(game, shareDailyScene, "SHARE DAILY 2");
                var menu = WaitForScene<ShareDailyMenu>(game);
                Assert.Equal(2, menu.GameNumber);
                Assert.Contains(Descendants(menu).OfType<TextBlock>(), label => label.Text == "DAILY 2");
                // The label must match the move count of the saved game 2, the same game the menu
                // was opened for.
                Assert.Contains(Descendants(menu).OfType<Label>(), label => label.Text == daily.GetSavedGame(2).MoveCount + " MOVES");

                // An unfinished game has no solution to share: nothing leaves the app and the list is back.
                using var printed = new PrintedOutput();
                // The capture runs from its creation to the end of the lambda, so the check below
                // sees only this tap, the close and nothing printed before.
                TapButton(game, menu, "SHARE SOLUTION");
                RunUntil(game, () => game.Navigation.CurrentScene == shareDailyScene, "the menu closes");
                Assert.DoesNotContain("startActivity", printed.Text);

                // The test goes back to Home for the next test; the console writer is restored
                // only after this call.
                GoHome(game);
            });
        }

        /// <summary>
        /// Drags that start on the Store's tiles scroll its list down to the last tile and buy
        /// nothing; a tap on a tile still opens its purchase (the billing stand-in's sheet).
        /// </summary>
        [Fact]
        public void Store_DragsStartingOnTilesScrollTheList_ATapOpensThePurchase()
        {
            Host.Invoke(game =>
            {
                // The test starts from Home on page 1, whatever the previous test left.
                LeaveTitle(game);
                TapControl(game, SceneManager.JourneyStartScene.CoinView);
                var store = WaitForScene<StoreScene>(game);
                var scrollView = Descendants(store).OfType<ScrollView>().Single();
                // Only visible tiles are counted, so that the scroll target is the last tile a
                // player can actually reach.
                var tiles = Descendants(store).OfType<StoreTileView>().Where(tile => tile.Visible).ToList();
                // Converts a control's lower edge to viewport Y, so that controls at different
                // depths of the tree compare directly; a larger value is lower on screen.
                float Bottom(Control control) => control.ToViewportPosition(new Vector2(0, control.Size.Height)).Y;
                // RunUntil fails the test after its default 3600 frames if a tile never gets its
                // Product.
                RunUntil(game, () => tiles.All(tile => tile.Product != null), "the prices are shown");

                // The capture starts before the drags, so any purchase a drag set off would show
                // up as a [billing] line.
                using var printed = new PrintedOutput();
                // At most ten drags of 300 units upward, stopping as soon as the last tile's
                // bottom is within the view's bottom; the cap ends the loop on a list that never
                // scrolls far enough, and the assert below then fails.
                for (int drag = 0; drag < 10 && Bottom(tiles[^1]) > Bottom(scrollView); drag++)
                {
                    var from = scrollView.RenderBounds.Center.ToVector2();
                    // Each drag must begin on a tile's hit area, which is the case under test, not
                    // on a gap between tiles.
                    Assert.Contains(tiles, tile => tile.HitTest(tile.UnprojectFromScreen(scrollView.ToViewportPosition(from))));
                    PlayViewTests.Drag(game, scrollView, from, from - new Vector2(0, 300));
                    // Thirty frames let the scroll settle before the bottoms are measured again.
                    RunFrames(game, 30);
                }
                Assert.True(Bottom(tiles[^1]) <= Bottom(scrollView));
                Assert.Same(store, game.Navigation.CurrentScene);
                // No billing line means that none of the drags counted as a tap on a tile.
                Assert.DoesNotContain("[billing]", printed.Text);

                // This is the last coins tile whose bottom is inside the view, so the center of
                // its render bounds is on screen when it is tapped.
                var coins = tiles.Last(tile => tile.ProductId.StartsWith("coins") && Bottom(tile) <= Bottom(scrollView));
                TapControl(game, coins);
                // The line names the tapped product, which shows that the tap reached this very
                // tile.
                RunUntil(game, () => printed.Text.Contains("[billing] purchase sheet for " + coins.ProductId), "the purchase sheet is shown");
                GoHome(game);
            });
        }

        /// <summary>
        /// CHAT and FOLLOW each print a view intent carrying their link, both on a tap and on a
        /// long hold.
        /// </summary>
        [Fact]
        public void Community_ChatAndFollow_OpenTheirLinks()
        {
            Host.Invoke(game =>
            {
                // OpenFromTitle goes Home, sets up the activity and share manager, shows page 0,
                // taps the SOCIAL button and waits for the scene.
                var scene = OpenFromTitle<CommunityScene>(game, "SOCIAL");

                using var printed = new PrintedOutput();
                TapButton(game, scene, "CHAT");
                Assert.Contains("act=android.intent.action.VIEW dat=https://discord.gg/example", printed.Text);
                TapButton(game, scene, "FOLLOW");
                Assert.Contains("act=android.intent.action.VIEW dat=https://facebook.com/examplegames", printed.Text);

                // Held past the half second of a long press, a button without a long-press action still taps.
                using (var held = new PrintedOutput())
                {
                    var chat = Button(scene, "CHAT");
                    // TouchHold takes a viewport point, so the center of the button's render
                    // bounds is converted first.
                    JobsHomeTests.TouchHold(game, chat.ToViewportPosition(chat.RenderBounds.Center.ToVector2()));
                    RunFrames(game, 2);
                    // This capture starts only at its own creation, so the link found here comes
                    // from the hold and not from the earlier tap; its Dispose restores the outer
                    // capture's writer, which then carries on.
                    Assert.Contains("act=android.intent.action.VIEW dat=https://discord.gg/example", held.Text);
                }

                LeaveTitle(game);
            });
        }

        /// <summary>
        /// SUPPORT prints a send intent for an email and RATE prints a view intent for the store
        /// page.
        /// </summary>
        [Fact]
        public void About_SupportSendsAnEmailAndRateOpensTheStorePage()
        {
            Host.Invoke(game =>
            {
                var scene = OpenFromTitle<AboutScene>(game, "ABOUT");

                using var printed = new PrintedOutput();
                TapButton(game, scene, "SUPPORT");
                Assert.Contains("act=android.intent.action.SEND typ=message/rfc822", printed.Text);
                Assert.Contains("android.intent.extra.EMAIL=[support@company.example]", printed.Text);
                // Only the fixed start of the subject, up to its bracket, is matched.
                Assert.Contains("android.intent.extra.SUBJECT=Match Solitaire Feedback [", printed.Text);
                TapButton(game, scene, "RATE");
                Assert.Contains("act=android.intent.action.VIEW dat=market://details?id=com.draritia.matchsolitaire", printed.Text);

                LeaveTitle(game);
            });
        }

        [Fact]
        public void Credits_ScrollToTheLastNamesWhoseLinksOpen()
        {
            Host.Invoke(game =>
            {
                var about = OpenFromTitle<AboutScene>(game, "ABOUT");
                TapButton(game, about, "CREDITS");
                var credits = WaitForScene<CreditsScene>(game);
                var scrollView = Descendants(credits).OfType<ScrollView>().Single();
                // The last credit button is found by its exact text, and Single requires that it
                // appears once.
                var last = Descendants(credits).OfType<TextButton>().Single(button => button.Text == "KJ DOVER");

                // The mouse wheel turned towards the user scrolls down to the last names, and no further.
                var center = scrollView.ToViewportPosition(scrollView.RenderBounds.Center.ToVector2());
                // MouseState's wheel value is cumulative, so each state is one notch of -120
                // further than the last, and the negative direction scrolls the list down.
                for (int notch = 1; notch <= 20; notch++)
                {
                    game.ProcessMouse(new MouseState((int)center.X, (int)center.Y, -120 * notch, ButtonState.Released, ButtonState.Released, ButtonState.Released, ButtonState.Released, ButtonState.Released));
                    RunFrames(game, 2);
                }
                // Twenty notches in all; the frames that follow let the scroll settle before the
                // position is read.
                RunFrames(game, 30);
                Assert.Same(credits, game.Navigation.CurrentScene);
                // At the end of the list the content's top sits at view height minus content
                // height: for example a view 800 high over content 2000 high rests at -1200, and
                // no further.
                Assert.Equal(scrollView.Size.Height - scrollView.Content.Size.Height, scrollView.Content.Position.Y);
                // The last button's bottom edge must lie inside the view's bottom edge, so it is
                // fully tappable.
                Assert.True(last.ToViewportPosition(new Vector2(0, last.Size.Height)).Y <= scrollView.ToViewportPosition(new Vector2(0, scrollView.Size.Height)).Y);

                using var printed = new PrintedOutput();
                TapControl(game, last);
                Assert.Contains("act=android.intent.action.VIEW dat=https://social.example/kjdover", printed.Text);

                LeaveTitle(game);
            });
        }

        /// <summary>
        /// Each language is listed under its name in itself, every character of which has a glyph
        /// in the font (a character without one measures nothing).
        /// </summary>
        [Fact]
        public void Settings_Language_ListsEachLanguageUnderItsWholeName()
        {
            Host.Invoke(game =>
            {
                var settings = OpenFromTitle<SettingsScene>(game, "SETTINGS");
                TapButton(game, settings, "LANGUAGE");
                // Single requires exactly one language view in the settings scene, and LANGUAGE
                // must have made it visible.
                var languages = Descendants(settings).OfType<LanguageView>().Single();
                Assert.True(languages.Visible);
                // Only buttons whose grandparent is the language view are counted, which leaves
                // out the scene's other text buttons; there is one per language, six in all.
                var names = Descendants(settings).OfType<TextButton>().Where(button => button.Parent?.Parent == languages).ToList();
                Assert.Equal(6, names.Count);
                foreach (var name in names)
                {
                    // EnumerateRunes walks whole code points, so a character outside the basic
                    // plane is measured as one string, not as two lone surrogates.
                    foreach (var rune in name.Text.EnumerateRunes())
                        Assert.True(name.Font.MeasureString(rune.ToString()).X > 0, name.Text + " has no glyph for " + rune);
                }

                // The list is closed directly rather than by a tap, and the test then goes back to
                // Home on page 1.
                languages.Hide();
                LeaveTitle(game);
            });
        }

        [Fact]
        public void TitleLogoSecretTaps_OpenTheDeveloperMenus()
        {
            Host.Invoke(game =>
            {
                GoHome(game);
                ShowPage(game, 0);
                var title = Descendants(SceneManager.JourneyStartScene).OfType<TitleFlipViewItem>().Single();
                // The first Image child of the title item is taken as the logo.
                var logo = title.Children.OfType<Image>().First();

                // The strip across the logo scores 1, 2 or 3 by the third tapped; the sequence is 2 2 1 1 2 2.
                float stripWidth = logo.Size.Width * 0.5f * logo.Scale.X;
                // The row is a fixed offset below the logo's position, scaled along with the logo.
                float y = logo.Position.Y + (168 + 25) * logo.Scale.Y;
                var middle = new Vector2(logo.Position.X, y);
                var left = new Vector2(logo.Position.X - stripWidth / 3, y);
                var right = new Vector2(logo.Position.X + stripWidth / 3, y);
                // None of the first five taps may leave Home; the sixth, another middle tap, must
                // open the developer scene.
                foreach (var point in new[] { middle, middle, left, left, middle })
                {
                    Tap(game, title, point);
                    Assert.Same(SceneManager.JourneyStartScene, game.Navigation.CurrentScene);
                }
                Tap(game, title, middle);
                var developer = WaitForScene<DeveloperScene>(game);

                TapButton(game, developer, "DEVELOPER");
                var mode = WaitForScene<DeveloperModeScene>(game);
                // Each toggle is read first, flipped and checked together with its caption, then
                // flipped back, so the setting ends as this test found it.
                bool collectibles = Collectible.IsDebugModeEnabled;
                TapButton(game, mode, "COLLECTIBLES");
                Assert.Equal(!collectibles, Collectible.IsDebugModeEnabled);
                Assert.Equal(collectibles ? "LOCKED" : "UNLOCKED", Button(mode, "COLLECTIBLES").Caption);
                TapButton(game, mode, "COLLECTIBLES");
                Assert.Equal(collectibles, Collectible.IsDebugModeEnabled);
                // Back waits until the developer scene is current again and then runs 30 more
                // frames before the next button is tapped.
                Back(game, developer);

                TapButton(game, developer, "DEMO");
                var demo = WaitForScene<DeveloperDemoScene>(game);
                bool autoPlay = Settings.Instance.IsAutoPlayEnabled;
                TapButton(game, demo, "AUTO PLAY");
                Assert.Equal(!autoPlay, Settings.Instance.IsAutoPlayEnabled);
                Assert.Equal(autoPlay ? "DISABLED" : "ENABLED", Button(demo, "AUTO PLAY").Caption);
                TapButton(game, demo, "AUTO PLAY");
                Assert.Equal(autoPlay, Settings.Instance.IsAutoPlayEnabled);
                Back(game, developer);

                // The ad provider as MainActivity.OnCreate gives it to the ad manager (the host starts without one).
                var adProvider = typeof(AdManagerBase).GetField("_provider", BindingFlags.NonPublic | BindingFlags.Instance);
                // This remembers whether a provider was already set, so that only a provider this
                // test adds is cleared at the end.
                bool hadProvider = adProvider.GetValue(AdManager.Instance) != null;
                if (!hadProvider)
                {
                    AdManager.Instance.Initialize(new AdMobAdProvider("YOUR_INTERSTITIAL_AD_UNIT_ID", "YOUR_REWARDED_AD_UNIT_ID", "YOUR_APP_OPEN_AD_UNIT_ID"));
                }
                TapButton(game, developer, "ADS");
                var ads = WaitForScene<DeveloperAdTestScene>(game);
                // The ad override goes round default, disabled, enabled and back.
                var adsOverride = Settings.Instance.IsAdvertisingDisabledOverride;
                var captions = new List<string>();
                // Three taps go once round the cycle back to the start; the captions are compared
                // sorted because their order depends on the starting value, for example DISABLED,
                // ENABLED, DEFAULT when starting from DEFAULT.
                for (int i = 0; i < 3; i++)
                {
                    TapButton(game, ads, "OVERRIDE ADS");
                    captions.Add(Button(ads, "OVERRIDE ADS").Caption);
                }
                Assert.Equal(adsOverride, Settings.Instance.IsAdvertisingDisabledOverride);
                Assert.Equal(new[] { "DEFAULT", "DISABLED", "ENABLED" }, captions.OrderBy(c => c));
                if (!hadProvider)
                {
                    // The provider field is cleared again, so later tests run without one, as the
                    // host started.
                    adProvider.SetValue(AdManager.Instance, null);
                }

                // A tap on the right third starts the sequence over, so a later tap does not reopen the tools.
                GoHome(game);
                ShowPage(game, 0);
                Tap(game, title, right);
                Tap(game, title, middle);
                Assert.Same(SceneManager.JourneyStartScene, game.Navigation.CurrentScene);
                // The test ends on page 1, the page the other tests leave Home on.
                ShowPage(game, 1);
            });
        }

        #region Helpers

        /// <summary>
        /// The activity as MainActivity's base.OnCreate leaves it, and the share manager on it, as
        /// MainActivity.OnCreate sets them up (the test host starts the game without an activity).
        /// </summary>
        internal static void UseActivity()
        {
            // The ??= operator keeps an activity that an earlier test created, so one activity
            // serves the whole run; the share manager is set up on it at every call.
            Microsoft.Xna.Framework.Game.Activity ??= new MainActivity();
            ShareManager.Initialize((IStartActivity)Microsoft.Xna.Framework.Game.Activity, "com.draritia.matchsolitaire.fileprovider");
        }

        internal static void ShowPage(GameMain game, int pageIndex)
        {
            // Zero durations jump straight to the page; RunUntil still waits for PageIndex to
            // change, and ten more frames let the page settle before any tap.
            SceneManager.JourneyStartScene.AnimateToPage(pageIndex, TimeSpan.Zero, TimeSpan.Zero);
            RunUntil(game, () => SceneManager.JourneyStartScene.PageIndex == pageIndex, "the home page is shown");
            RunFrames(game, 10);
        }

        internal static T OpenFromTitle<T>(GameMain game, string button) where T : Scene
        {
            GoHome(game);
            UseActivity();
            ShowPage(game, 0);
            // The title button is found by its text among all of Home's controls, so that text
            // must be unique on Home.
            TapControl(game, Descendants(SceneManager.JourneyStartScene).OfType<TextButton>().Single(b => b.Text == button));
            return WaitForScene<T>(game);
        }

        private static void LeaveTitle(GameMain game)
        {
            GoHome(game);
            ShowPage(game, 1);
        }

        internal static T WaitForScene<T>(GameMain game) where T : Scene
        {
            // The scene must be both current and loaded; 30 more frames then let it settle before
            // its controls are read or tapped.
            RunUntil(game, () => game.Navigation.CurrentScene is T scene && scene.IsLoaded, "the " + typeof(T).Name + " is shown");
            RunFrames(game, 30);
            return (T)game.Navigation.CurrentScene;
        }

        private static void Back(GameMain game, Scene to)
        {
            game.Navigation.NavigateBack();
            // The wait fails after the default frame limit if back navigation does not land on the
            // given scene.
            RunUntil(game, () => game.Navigation.CurrentScene == to, "back to " + to.GetType().Name);
            RunFrames(game, 30);
        }

        /// <summary>
        /// Single fails the test when no button, or more than one, in the scene has this text.
        /// </summary>
        internal static TextButton Button(Scene scene, string text) => Descendants(scene).OfType<TextButton>().Single(button => button.Text == text);

        internal static void TapButton(GameMain game, Scene scene, string text) => TapControl(game, Button(scene, text));

        /// <summary>
        /// The center of the render bounds is a point of the control itself; Tap converts it to the
        /// viewport.
        /// </summary>
        internal static void TapControl(GameMain game, Control control) => Tap(game, control, control.RenderBounds.Center.ToVector2());

        /// <summary>
        /// What the game prints (the Android stand-in prints every intent that leaves the app)
        /// while it is in use.
        /// </summary>
        internal sealed class PrintedOutput : IDisposable
        {
            /// <summary>
            /// Saved at creation, so that Dispose puts back whatever writer was current then; this
            /// is what lets captures nest.
            /// </summary>
            private readonly TextWriter _output = Console.Out;
            private readonly StringWriter _printed = new StringWriter();
            private readonly TextWriter _writer;

            public PrintedOutput()
            {
                // The synchronized wrapper serializes writes coming from any thread; Text locks
                // the wrapper while it reads the buffer.
                _writer = TextWriter.Synchronized(_printed);
                Console.SetOut(_writer);
            }

            public string Text
            {
                get
                {
                    lock (_writer)
                    {
                        return _printed.ToString();
                    }
                }
            }

            /// <summary>
            /// This restores only the writer saved at creation, so nested captures must end
            /// innermost first.
            /// </summary>
            public void Dispose() => Console.SetOut(_output);
        }

        /// <summary>
        /// The control and every control under it.
        /// </summary>
        internal static IEnumerable<Control> Under(Control control) => control.Children.SelectMany(Under).Prepend(control);

        #endregion
    }
}
