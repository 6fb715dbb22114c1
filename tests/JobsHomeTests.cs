/*
 * Drives the home scene's jobs on the one shared game: each test runs its whole body on the game
 * thread through Host.Invoke and moves shared singletons (Settings, Journey.Main, HintFlags) to
 * the state it needs. It sends input as pointer events (TapButton, TouchTap, TouchHold) or as the
 * host's mouse taps, and it waits by running frames until a condition holds. Tests that change the
 * journey's levels, the difficulty or the dialog switch put them back in a finally block and go
 * home. This lets the next test, which runs after this one, start from home. The internal helpers
 * are also used by other test classes.
 */
using System;
using System.Linq;
using System.Threading;
using Microsoft.Xna.Framework;
using NorreTo.Game;
using NorreTo.Game.Controls;
using MatchSolitaire.Client;
using MatchSolitaire.Model;
using MatchSolitaire.View;
using MatchSolitaire.ViewModel;
using Xunit;
using static MatchSolitaire.Tests.GameTestHost;

namespace MatchSolitaire.Tests
{
    /// <summary>
    /// The jobs the home scene offers (replay, tutorial, difficulty, classic free play, the top
    /// bar's toggles), each driven through the home scene of the one game of <see cref="GameTestHost"/>.
    /// </summary>
    public sealed class JobsHomeTests
    {
        /// <summary>
        /// Index of the home flip view's main page, passed to AnimateToPage and checked against
        /// PageIndex.
        /// </summary>
        private const int MainPageIndex = 1;

        private static GameTestHost Host => GameTestHost.Instance;

        private static JourneyStartScene Home => SceneManager.JourneyStartScene;

        /// <summary>
        /// Home on the given page, with any hint bubble closed (it would take the next touch).
        /// </summary>
        internal static void ShowHomePage(GameMain game, int pageIndex)
        {
            // Back from another scene, so the home shows the journey as it now stands.
            GoHome(game);
            // The round trip through the store makes the second GoHome a real return, so it gives
            // what the return starts its full 300 frames even when the first call found nothing to
            // go back from.
            game.Navigation.NavigateTo(SceneManager.StoreScene);
            RunFrames(game, 10);
            GoHome(game);
            // Zero durations jump straight to the page instead of animating there.
            Home.AnimateToPage(pageIndex, TimeSpan.Zero, TimeSpan.Zero);
            // For 120 frames, any bubble that comes up is closed as it appears; CloseBubble runs
            // frames of its own, so these frames are a minimum.
            for (int i = 0; i < 120; i++)
            {
                if (Home.IsInstructionsVisible)
                    CloseBubble(game, Home);
                game.RunOneFrame();
            }
            Assert.Equal(pageIndex, Home.PageIndex);
        }

        /// <summary>
        /// LEVEL on Home's main page, once it names the level.
        /// </summary>
        private static TextButton ShowLevelButton(GameMain game, int levelIndex)
        {
            ShowHomePage(game, MainPageIndex);
            var mainPage = Descendants(Home).OfType<MainFlipViewItem>().Single();
            // Only a direct child of the main page whose text starts with LEVEL; Single fails the
            // test if there is none or more than one.
            var levelButton = Find<TextButton>(mainPage, button => button.Parent == mainPage && button.Text.StartsWith("LEVEL"));
            // The home scrolls back to the level's section before the button names that level.
            RunUntil(game, () => levelButton.Enabled && levelButton.Text == "LEVEL " + levelIndex, "the level button names level " + levelIndex);
            return levelButton;
        }

        /// <summary>
        /// LEVEL on Home's main page, once it names the level, tapped; returns when the play scene
        /// shows.
        /// </summary>
        internal static void StartLevelFromHome(GameMain game, int levelIndex)
        {
            // ShowLevelButton has already waited until the button is enabled and names the level,
            // so the tap cannot land on a stale button.
            TapButton(game, ShowLevelButton(game, levelIndex));
            // Both must hold: the play scene has loaded and navigation has made it the current
            // scene.
            RunUntil(game, () => SceneManager.PlayScene.IsLoaded && game.Navigation.CurrentScene == SceneManager.PlayScene, "the play scene is shown");
        }

        private static T Find<T>(Control root, Func<T, bool> predicate) where T : Control
        {
            // Single throws when no control or several controls match, so a changed control tree
            // fails the test at once rather than tapping the wrong control.
            return Within(root).OfType<T>().Single(predicate);
        }

        /// <summary>
        /// Same walk as the host's private Descendants: depth first, with the root first and each
        /// parent before its children.
        /// </summary>
        private static System.Collections.Generic.IEnumerable<Control> Within(Control control)
        {
            yield return control;
            foreach (var child in control.Children)
            {
                foreach (var descendant in Within(child))
                    yield return descendant;
            }
        }

        /// <summary>
        /// A finger's tap on the middle of the control, as on the phone.
        /// </summary>
        internal static void TapButton(GameMain game, Control button)
        {
            // Only matters when the button is on the home scene, where an open hint bubble would
            // otherwise take the touch.
            CloseHomeBubble(game, button);
            TouchTap(game, button, button.RenderBounds.Center.ToVector2());
        }

        private static void TouchTap(GameMain game, Control control, Vector2 point)
        {
            // The point is in the control's own coordinates; ToViewportPosition turns it into the
            // window position the pointer events use.
            var position = control.ToViewportPosition(point);
            // Began and Ended are sent at the same position with no frame between them; the two
            // frames after them let the tap take effect.
            game.DispatchPointerEvent(new PointerEventArgs(PointerEventState.Began, TouchPointerId, position));
            game.DispatchPointerEvent(new PointerEventArgs(PointerEventState.Ended, TouchPointerId, position));
            RunFrames(game, 2);
        }

        /// <summary>
        /// Every touch in these tests uses this one id, so each Ended matches the Began that came
        /// before it.
        /// </summary>
        internal const int TouchPointerId = 1001;

        /// <summary>
        /// A finger held at the window position for longer than half a second of the clock, which
        /// the long presses are timed by.
        /// </summary>
        internal static void TouchHold(GameMain game, Vector2 position)
        {
            game.DispatchPointerEvent(new PointerEventArgs(PointerEventState.Began, TouchPointerId, position));
            // 700 ms of wall clock leaves a 200 ms margin over the half second; the number of
            // frames run in that time depends on machine speed.
            var held = DateTime.UtcNow.AddMilliseconds(700);
            while (DateTime.UtcNow < held)
            {
                game.RunOneFrame();
            }
            game.DispatchPointerEvent(new PointerEventArgs(PointerEventState.Ended, TouchPointerId, position));
        }

        [Fact]
        public void Tutorial_Level1_GuidesTheFirstMatches_WithInstructionBubbles()
        {
            Host.Invoke(game =>
            {
                var journey = Journey.Main;
                var settings = Settings.Instance.GetJourneySettings(journey.SaveName);
                try
                {
                    GoHome(game);
                    // With the furthest and current level both at 1, StartJourney deals tutorial
                    // level 1.
                    journey.UpdateSettings(settings.SetFurthestLevel(1).SetCurrentLevel(1));
                    // The host turns dialogs off; the tutorial's bubbles need them on, and the
                    // finally block turns them off again.
                    Settings.Instance.IsDialogDisabled = false;

                    // The game shown before, or null if the play scene never loaded, lets
                    // WaitForGame wait for a new deal.
                    var previous = CurrentPlayView() is PlayView view ? GetGame(view) : null;
                    var startTask = Home.StartJourney();
                    // The start task is polled between frames on this thread instead of being
                    // blocked on.
                    RunUntil(game, () => startTask.IsCompleted, "the journey starts");
                    var playView = GetPlayView();
                    var cardGame = WaitForGame(game, playView, previous);
                    var instructions = Within(playView).OfType<InstructionsView>().Single();

                    Assert.Equal(1, TutorialSeries.Instance.ActiveLevel);
                    Assert.Equal(1, TutorialSeries.Instance.ActiveStep);
                    Assert.True(instructions.Visible);
                    Assert.Equal("COLLECT ALL THE 3-OF-A-KIND MATCHES TO WIN!", instructions.Text);

                    // The threes it points at are collected; the next bubble asks for the fours.
                    var threes = cardGame.Board.PlayingStacks.Select(stack => stack.TopCard).Where(card => card != null && card.Value == CardValue.Three).ToList();
                    // For a three-of-a-kind game MatchSize is 3, so exactly three top cards must
                    // be threes for the tap loop to make one full match.
                    Assert.Equal(cardGame.MatchSize, threes.Count);
                    foreach (var card in threes)
                    {
                        // Each card is tapped with the host's mouse tap at its view's centre, in
                        // play-view coordinates.
                        Tap(game, playView, card.View.Center);
                    }
                    RunUntil(game, () => instructions.Visible && instructions.Text == "NOW COLLECT THE 4'S!", "the next instruction", 600);
                    // The three taps together count as one move, and the tutorial moves on to its
                    // second step.
                    Assert.Equal(1, cardGame.MoveCount);
                    Assert.Equal(2, TutorialSeries.Instance.ActiveStep);
                }
                finally
                {
                    Settings.Instance.IsDialogDisabled = true;
                    GoHome(game);
                    // Restores the level indices read before the test from the saved journey
                    // settings.
                    journey.UpdateSettings(Settings.Instance.GetJourneySettings(journey.SaveName).SetFurthestLevel(settings.FurthestLevelIndex).SetCurrentLevel(settings.CurrentLevelIndex));
                }
            });
        }

        [Fact]
        public void Difficulty_ContinueFromAWonLevel4_AsksFirst_AndDealsLevel5AtTheChosenDifficulty()
        {
            Host.Invoke(game =>
            {
                var journey = Journey.Main;
                var settings = Settings.Instance.GetJourneySettings(journey.SaveName);
                // Kept so the finally block can restore it.
                int difficulty = journey.DifficultyLevel;
                // The remove-ads offer after the first game-over would wait for an answer.
                HintFlags.HasShownAdOptions.Value = true;
                try
                {
                    journey.DifficultyLevel = 1;
                    journey.UpdateSettings(settings.SetFurthestLevel(4).SetCurrentLevel(4));
                    var previous = CurrentPlayView() is PlayView view ? GetGame(view) : null;
                    StartLevelFromHome(game, 4);
                    var playView = GetPlayView();
                    var won = WaitForGame(game, playView, previous);
                    // Plays level 4's stored solution move by move, which wins the game and brings
                    // up the game-over view.
                    foreach (var move in PlayViewTests.GetSolution(won, journey.GetLevel(4).SolutionBytes))
                    {
                        PlayViewTests.PlayMove(game, playView, won, move);
                    }
                    var gameOverView = PlayViewTests.GetGameOverView(playView);
                    RunUntil(game, () => gameOverView.Visible, "the game-over view is shown");
                    // Ninety more frames let the game-over view settle before its button is
                    // tapped.
                    RunFrames(game, 90);

                    // CONTINUE into level 5 asks for the difficulty first.
                    var continueButton = Find<TextButton>(gameOverView, button => button.Parent == gameOverView && button.Text == "CONTINUE");
                    // The button's Position is in the game-over view's coordinates, which Tap
                    // converts to the window through gameOverView.
                    Tap(game, gameOverView, continueButton.Position);
                    RunUntil(game, () => game.Navigation.CurrentScene is DifficultyMenu, "the difficulty menu is shown");
                    RunFrames(game, 30);
                    TapButton(game, Descendants(game.Navigation.CurrentScene).OfType<TextButton>().Single(button => button.Text == "HARD"));

                    RunUntil(game, () => game.Navigation.CurrentScene == SceneManager.PlayScene, "the play scene is shown again");
                    // Waits for a deal other than the won game, so the checks below read level 5's
                    // game.
                    var cardGame = WaitForGame(game, playView, won);
                    // Choosing HARD moved the difficulty from 1 to 2.
                    Assert.Equal(2, journey.DifficultyLevel);
                    var level = journey.GetLevel(5);
                    Assert.Equal(5, journey.CurrentLevelIndex);
                    Assert.Equal(2, level.DifficultyLevel);
                    // The new game's seed and parameters match level 5 as the journey defines it
                    // at the new difficulty.
                    Assert.Equal(level.Seed, cardGame.Seed);
                    Assert.Equal(level.GameParameters, cardGame.Parameters);
                }
                finally
                {
                    GoHome(game);
                    journey.DifficultyLevel = difficulty;
                    journey.UpdateSettings(Settings.Instance.GetJourneySettings(journey.SaveName).SetFurthestLevel(settings.FurthestLevelIndex).SetCurrentLevel(settings.CurrentLevelIndex));
                }
            });
        }

        /// <summary>
        /// The first game of four of a kind opens with its tip; GOT IT, tapped as a player taps it,
        /// closes the tip, saves its flag and leaves the game to play.
        /// </summary>
        [Fact]
        public void FirstTimeTip_GotIt_ClosesTheTip_AndTheGameGoesOn()
        {
            Host.Invoke(game =>
            {
                var journey = Journey.Main;
                var settings = Settings.Instance.GetJourneySettings(journey.SaveName);
                // A level of one suit and one deck, whose first tip is MATCH 4!.
                int levelIndex = Enumerable.Range(10, 30).First(index => journey.GetLevel(index).GameParameters is { MatchSize: 4, SuitCount: 1 } parameters && parameters.DeckCount != 26);
                try
                {
                    journey.SetCurrentLevelIndex(levelIndex);
                    // Cleared so the first-time tip shows again for this game.
                    HintFlags.HasShownMatch4Hint.Value = false;
                    Settings.Instance.IsDialogDisabled = false;
                    StartLevelFromHome(game, levelIndex);
                    var playView = GetPlayView();
                    var instructions = Within(playView).OfType<InstructionsView>().Single();
                    RunUntil(game, () => instructions.Visible && instructions.Text.StartsWith("MATCH 4!"), "the tip is shown", 600);
                    // A bubble becomes the scene's modal only from the frame after it shows; these
                    // frames let that happen before the check.
                    RunFrames(game, 2);
                    Assert.Same(instructions, SceneManager.PlayScene.ModalControl);

                    CloseBubble(game, SceneManager.PlayScene);
                    // Passes whether the bubble is hidden or now shows another instruction.
                    Assert.False(instructions.Visible && instructions.Text.StartsWith("MATCH 4!"));
                    Assert.True(HintFlags.HasShownMatch4Hint);
                    Assert.NotSame(instructions, SceneManager.PlayScene.ModalControl);
                }
                finally
                {
                    Settings.Instance.IsDialogDisabled = true;
                    GoHome(game);
                    journey.UpdateSettings(Settings.Instance.GetJourneySettings(journey.SaveName).SetFurthestLevel(settings.FurthestLevelIndex).SetCurrentLevel(settings.CurrentLevelIndex));
                }
            });
        }

        [Fact]
        public void GiftBubble_CollectedAsItAppears_LeavesHomeUnblurredForTheNextTouch()
        {
            Host.Invoke(game =>
            {
                ShowHomePage(game, MainPageIndex);
                // A friend's gift that came while the game was in the background shows when the
                // player comes back to it.
                Journey.Main.QueueRewardForDisplay(Reward.CreateCoinReward(5, null, RewardSource.Gift));
                // Game's protected OnDeactivated and OnActivated are called through reflection
                // with (sender, args), as when the app goes to the background and comes back.
                foreach (var name in new[] { "OnDeactivated", "OnActivated" })
                {
                    typeof(Microsoft.Xna.Framework.Game).GetMethod(name, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(game, new object[] { game, EventArgs.Empty });
                }
                RunUntil(game, () => Home.IsInstructionsVisible, "the gift's COLLECT bubble is shown", 600);

                // COLLECT is tapped at once, before a frame has made the bubble the scene's modal.
                var collect = Descendants(Home).OfType<InstructionsView>().Single().Children.OfType<TextButton>().Single(button => button.Visible);
                // TouchTap rather than TapButton, since TapButton's CloseHomeBubble would close
                // the bubble itself instead of tapping COLLECT.
                TouchTap(game, collect, collect.RenderBounds.Center.ToVector2());
                // Checked straight after the tap's two frames: the bubble must already be gone.
                Assert.False(Home.IsInstructionsVisible);
                RunFrames(game, 30);
                // After thirty more frames, nothing still holds the home scene's input or blurs
                // it.
                Assert.Null(Home.ModalControl);
                Assert.False(Home.IsBlurEnabled);
                GoHome(game);
            });
        }

        [Fact]
        public void TopBar_SoundAndDarkModeToggles_SwitchTheGameSoundAndTheme()
        {
            Host.Invoke(game =>
            {
                var theme = ThemeManager.Instance;
                ShowHomePage(game, MainPageIndex);
                var buttons = Descendants(Home).OfType<RoundButton>().ToList();
                // Each toggle is found by its image in either state, so the search works whatever
                // the saved settings are.
                var soundButton = buttons.Single(button => button.Image == theme.SoundOnButtonTexture || button.Image == theme.SoundOffButtonTexture);
                var darkModeButton = buttons.Single(button => button.Image == theme.DarkModeButtonTexture || button.Image == theme.LightModeButtonTexture);
                bool sound = Settings.Instance.SoundEnabled;
                bool dark = Settings.Instance.DarkMode;

                TapButton(game, soundButton);
                // A tap flips the saved setting, the game's sound and the button's image together.
                Assert.Equal(!sound, Settings.Instance.SoundEnabled);
                Assert.Equal(!sound, game.Sound.Enabled);
                Assert.Same(sound ? theme.SoundOffButtonTexture : theme.SoundOnButtonTexture, soundButton.Image);
                // A round button ignores a tap that follows its last one within 250 ms.
                RunFrames(game, 20);
                TapButton(game, soundButton);
                // The second tap restores the sound to where it started; nothing else resets it.
                Assert.Equal(sound, game.Sound.Enabled);

                TapButton(game, darkModeButton);
                Assert.Equal(!dark, Settings.Instance.DarkMode);
                // The theme follows the setting: a dark start turns light, and a light start turns
                // dark.
                Assert.Equal(dark ? ThemeMode.Light : ThemeMode.Dark, theme.Mode);
                Assert.Same(dark ? theme.LightModeButtonTexture : theme.DarkModeButtonTexture, darkModeButton.Image);
                RunFrames(game, 20);
                // Twenty frames after the first tap, the second tap passes the 250 ms guard and
                // restores the original theme.
                TapButton(game, darkModeButton);
                Assert.Equal(dark ? ThemeMode.Dark : ThemeMode.Light, theme.Mode);
            });
        }

        [Fact]
        public void ClassicFreePlay_Play_DealsAGameOfTheChosenKind()
        {
            Host.Invoke(game =>
            {
                // The free-play page's index is taken from the scene's constant.
                ShowHomePage(game, JourneyStartScene.FreePlayFlipViewIndex);
                var page = Descendants(Home).OfType<FreePlayFlipViewItem>().Single();
                var playButton = Find<TextButton>(page, button => button.Text.StartsWith("PLAY"));
                // The game shown before, or null, so WaitForGame waits for the free-play deal and
                // not an old one.
                var previous = CurrentPlayView() is PlayView view ? GetGame(view) : null;

                TapButton(game, playButton);
                RunUntil(game, () => SceneManager.PlayScene.IsLoaded && game.Navigation.CurrentScene == SceneManager.PlayScene, "the play scene is shown");
                var cardGame = WaitForGame(game, GetPlayView(), previous);
                var settings = Settings.Instance;
                // The deal's parameters equal those built from the match, suit, deck and game
                // types currently chosen in Settings.
                Assert.Equal(CardGameParameters.Create(settings.MatchType, settings.SuitType, settings.DeckType, settings.GameType), cardGame.Parameters);

                GoHome(game);
            });
        }

        [Fact]
        public void ReplayLevel_LongPressOnLevel_TakesAnEarlierLevelFromTheKeypad()
        {
            Host.Invoke(game =>
            {
                var journey = Journey.Main;
                int furthest = journey.FurthestLevelIndex;
                try
                {
                    var levelButton = ShowLevelButton(game, journey.CurrentLevelIndex);
                    // The keypad is looked for among the controls under the level button's parent.
                    var keypad = Within(levelButton.Parent).OfType<NumberKeypad>().Single();

                    // A finger held on LEVEL for more than half a second opens the keypad.
                    TouchHold(game, levelButton.ToViewportPosition(levelButton.RenderBounds.Center.ToVector2()));
                    RunFrames(game, 5);
                    Assert.True(keypad.Visible);

                    // Typing 1 then 2 gives 12, and the button shows the typed level while the
                    // keypad is still open.
                    TapButton(game, Find<TextButton>(keypad, button => button.Text == "1"));
                    TapButton(game, Find<TextButton>(keypad, button => button.Text == "2"));
                    Assert.Equal("LEVEL 12", levelButton.Text);

                    // A touch outside the keypad closes it.
                    TouchTap(game, keypad, new Vector2(-10, -10));
                    Assert.False(keypad.Visible);
                    // Closing the keypad keeps 12 as the current level and leaves the furthest
                    // level as it was.
                    Assert.Equal(12, journey.CurrentLevelIndex);
                    Assert.Equal(furthest, journey.FurthestLevelIndex);
                    Assert.True(levelButton.Enabled);
                    Assert.Equal("LEVEL 12", levelButton.Text);
                }
                finally
                {
                    // Sets the current level back to the furthest before going home.
                    journey.SetCurrentLevelIndex(journey.FurthestLevelIndex);
                    GoHome(game);
                }
            });
        }
    }
}
