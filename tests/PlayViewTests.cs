/*
 * Drives the shared game of GameTestHost through whole games on the play view and checks what
 * follows: a journey level played to its end, a hint's autoplay, the clipboard copy of a won game,
 * and the menu's RESTART, NEW and SOLVE items. Solutions come from GetSolution, either decoded
 * from a level's stored bytes or found by the solver on a separate copy of the deal. PlayMove
 * turns each CardMove into taps or a Drag, asserts it added exactly one move, and calls Settle to
 * wait until the cards lie still. Tests that change level indices, dialogs or developer mode put
 * them back in finally blocks and end at home.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using NorreTo.Game;
using MatchSolitaire.Model;
using MatchSolitaire.View;
using MatchSolitaire.ViewModel;
using Xunit;
using static MatchSolitaire.Tests.GameTestHost;

namespace MatchSolitaire.Tests
{
    /// <summary>
    /// The end of a game and the in-game menu, through the play view as the play scene drives it,
    /// in the real game of <see cref="GameTestHost"/>.
    /// </summary>
    public sealed class PlayViewTests
    {
        /// <summary>
        /// One running game shared by every test in this class, so whatever scene or settings one
        /// test leaves behind is what the next one finds.
        /// </summary>
        private static GameTestHost Host => GameTestHost.Instance;

        /// <summary>
        /// Reflection handle on the play view's private array of stack views, which PlayMove reads
        /// to find where to drop on a destination stack that has no cards.
        /// </summary>
        private static readonly FieldInfo StackViewsField = typeof(PlayView).GetField("_activeStackViews", BindingFlags.NonPublic | BindingFlags.Instance);

        /// <summary>
        /// A small deal (two of a kind, one suit, five values) that the solver finishes at once.
        /// </summary>
        private static readonly CardGameParameters SmallGame = CardGameParameters.Create(2, 1, 5);

        /// <summary>
        /// Single throws unless the play view has exactly one GameOverView child, so a missing or
        /// doubled view fails the test here.
        /// </summary>
        internal static GameOverView GetGameOverView(PlayView playView) => playView.Children.OfType<GameOverView>().Single();

        /// <summary>
        /// Waits until the view takes input again or the game is complete, and no card on an active
        /// stack is animating, with 600 as RunUntil's limit; three more frames then pass before the
        /// caller looks at the board.
        /// </summary>
        private static void Settle(GameMain game, PlayView playView, CardGame cardGame)
        {
            RunUntil(game, () => (playView.Enabled || cardGame.IsComplete) && cardGame.Board.ActiveStacks.SelectMany(stack => stack.Cards).All(card => !card.View.IsAnimating), "the cards lie still", 600);
            RunFrames(game, 3);
        }

        /// <summary>
        /// A free game with the given parameters, as a shared link opens one.
        /// </summary>
        private static (PlayView, CardGame) StartFreePlay(GameMain game, CardGameParameters parameters, int seed)
        {
            GoHome(game);
            // The game on the play view before navigating, or null, is handed to WaitForGame as
            // the game shown before, as every game-starting path in these tests does.
            var previous = CurrentPlayView() is PlayView view ? GetGame(view) : null;
            // The play scene is made current before the free game is started on it.
            game.Navigation.NavigateTo(SceneManager.PlayScene);
            SceneManager.PlayScene.StartFreePlay(parameters, seed);
            var playView = GetPlayView();
            return (playView, WaitForGame(game, playView, previous));
        }

        /// <summary>
        /// Opens the in-game menu with the menu button and taps the menu button with the text.
        /// </summary>
        private static void ChooseFromMenu(GameMain game, PlayView playView, string text)
        {
            // The menu button is the RoundButton whose image is the theme's menu texture; Single
            // fails the test if none or several match.
            var menuButton = playView.Children.OfType<RoundButton>().Single(button => button.Image == ThemeManager.Instance.MenuButtonTexture);
            Tap(game, playView, menuButton.Position);
            // Once the menu scene is current, 30 frames run before its items are searched.
            RunUntil(game, () => game.Navigation.CurrentScene is GameMenu, "the menu is shown");
            RunFrames(game, 30);

            // The item is found by its exact text among all descendants of the menu scene, and
            // tapped at the centre of its bounds with its parent as the control the point is given
            // for.
            var item = Descendants(game.Navigation.CurrentScene).OfType<TextButton>().Single(button => button.Text == text);
            Tap(game, item.Parent, item.Bounds.Center.ToVector2());
            // Choosing an item closes the menu; the test waits for the play scene to be current
            // again before looking at the game.
            RunUntil(game, () => game.Navigation.CurrentScene == SceneManager.PlayScene, "the menu is closed");
        }

        /// <summary>
        /// Writes every stack in board order as its cards' value and suit, + for face up and - for
        /// face down; stacks are joined by | and an empty stack leaves an empty segment, so two
        /// snapshots match only when every stack holds the same cards in the same order and facing.
        /// </summary>
        private static string Snapshot(CardGame cardGame)
        {
            return string.Join("|", cardGame.Board.AllStacks.Select(stack => string.Join(",", stack.Cards.Select(card => $"{card.Value}{card.Suit}{(card.IsFaceDown ? "-" : "+")}"))));
        }

        [Fact]
        public void Journey_GamePlayedToItsEnd_ShowsGameOver_AdvancesTheLevel_AndPaysItsCoins()
        {
            Host.Invoke(game =>
            {
                var journey = Journey.Main;
                // Read before anything changes, so finally can restore the furthest and current
                // level indices held here.
                var settings = Settings.Instance.GetJourneySettings(journey.SaveName);
                // Two past the host's level, whatever other tests have played since: on level 42 a
                // column grows past 20 cards, and a drop on its top card must still reach it.
                int levelIndex = GameTestHost.JourneyLevel + 2;
                journey.UpdateSettings(settings.SetFurthestLevel(levelIndex).SetCurrentLevel(levelIndex));
                // The remove-ads offer after the first game-over would wait for an answer.
                HintFlags.HasShownAdOptions.Value = true;
                try
                {
                    GoHome(game);
                    var previous = CurrentPlayView() is PlayView view ? GetGame(view) : null;
                    // StartJourney returns a task, and frames are run until it has completed.
                    var startTask = SceneManager.JourneyStartScene.StartJourney();
                    RunUntil(game, () => startTask.IsCompleted, "the journey starts");
                    var playView = GetPlayView();
                    var cardGame = WaitForGame(game, playView, previous);

                    // Coins before play and the number of coin cards dealt; the level must carry
                    // at least one, or the payment check below would prove nothing.
                    int coins = journey.CoinCount;
                    int coinCards = cardGame.Board.AllCards.Count(card => card.CollectibleId == CollectibleId.Coin);
                    Assert.True(coinCards > 0);

                    // The level's own solution, else the solver's on a fresh deal, played move by
                    // move with taps and drags.
                    foreach (var move in GetSolution(cardGame, journey.GetLevel(levelIndex).SolutionBytes))
                    {
                        PlayMove(game, playView, cardGame, move);
                    }

                    var gameOverView = GetGameOverView(playView);
                    RunUntil(game, () => gameOverView.Visible, "the game-over view is shown");
                    Assert.True(cardGame.IsComplete);
                    // Winning moves the journey on by one level and pays one coin per coin card:
                    // 120 coins with 3 coin cards dealt must read 123 afterwards.
                    Assert.Equal(levelIndex + 1, journey.CurrentLevelIndex);
                    Assert.Equal(coins + coinCards, journey.CoinCount);

                    // Continue deals the next level.
                    RunFrames(game, 90);
                    // The CONTINUE button is the text button whose parent is this game-over view,
                    // tapped 90 frames after the view appeared.
                    var continueButton = Descendants(SceneManager.PlayScene).OfType<TextButton>().Single(button => button.Parent == gameOverView && button.Text == "CONTINUE");
                    Tap(game, gameOverView, continueButton.Position);
                    // Given the finished game, the wait returns the next deal; its seed must be
                    // the stored seed of the following level, and the game-over view must be
                    // hidden.
                    var next = WaitForGame(game, playView, cardGame);
                    Assert.False(gameOverView.Visible);
                    Assert.Equal(journey.GetLevel(levelIndex + 1).Seed, next.Seed);
                }
                finally
                {
                    GoHome(game);
                    // Only the two indices read at the start are set back, on top of the journey
                    // settings as they are now, so values the game changed meanwhile, such as
                    // coins, keep their new state.
                    journey.UpdateSettings(Settings.Instance.GetJourneySettings(journey.SaveName).SetFurthestLevel(settings.FurthestLevelIndex).SetCurrentLevel(settings.CurrentLevelIndex));
                }
            });
        }

        [Fact]
        public void Journey_LevelFromTheData_OffersHint_WhoseMovesLeadToItsSolutionsFirstMatch()
        {
            Host.Invoke(game =>
            {
                var journey = Journey.Main;
                // Level 8, replayed: past the tutorial, where hints are free, and its solution moves
                // cards before its first match.
                const int levelIndex = 8;
                HintFlags.HasShownHintButtonHint.Value = true;
                HintFlags.HasShownHintAutoplayButtonHint.Value = true;
                try
                {
                    // The current level is set to 8 before starting from home; finally points it
                    // back at the furthest level.
                    journey.SetCurrentLevelIndex(levelIndex);
                    var previous = CurrentPlayView() is PlayView view ? GetGame(view) : null;
                    JobsHomeTests.StartLevelFromHome(game, levelIndex);
                    var playView = GetPlayView();
                    var cardGame = WaitForGame(game, playView, previous);

                    // The hint button is the PowerUpButton with the hint texture, and it must be
                    // visible on this level.
                    var hintButton = playView.Children.OfType<PowerUpButton>().Single(button => button.Image == ThemeManager.Instance.HintButtonTexture);
                    Assert.True(hintButton.Visible);
                    var solution = GetSolution(cardGame, journey.GetLevel(levelIndex).SolutionBytes);
                    // Index of the solution's first match; it must be above zero so the autoplay
                    // has moves to play before it: two moves followed by a match gives 2, and the
                    // autoplay must stop after two moves.
                    int firstMatch = solution.FindIndex(move => move.MoveType == CardMoveType.Match);
                    Assert.True(firstMatch > 0);

                    // HINT highlights the next match and opens its autoplay half, which plays up to it
                    // when its image, drawn 47 pixels right of HINT's centre, is tapped in the middle.
                    Tap(game, playView, hintButton.Position);
                    RunFrames(game, 30);
                    Tap(game, hintButton, hintButton.RenderBounds.Center.ToVector2() + new Vector2(47, 0));
                    // The autoplay must bring the move count to exactly firstMatch, with 600 as
                    // RunUntil's limit; the moves played are then compared, as strings, with the
                    // solution's first firstMatch moves.
                    RunUntil(game, () => cardGame.MoveCount == firstMatch, "the hint's moves are played", 600);
                    Settle(game, playView, cardGame);
                    Assert.Equal(solution.Take(firstMatch).Select(move => move.ToString()), cardGame.GetMoves().Select(move => move.ToString()));

                    // The match itself is then played by hand and must be the first completed
                    // match.
                    PlayMove(game, playView, cardGame, solution[firstMatch]);
                    Assert.Equal(1, cardGame.MatchesCompleteCount);
                }
                finally
                {
                    journey.SetCurrentLevelIndex(journey.FurthestLevelIndex);
                    GoHome(game);
                }
            });
        }

        /// <summary>
        /// Returns a solution's moves bound to cardGame's own stacks, so PlayMove can find their
        /// cards on the board being shown.
        /// </summary>
        internal static List<CardMove> GetSolution(CardGame cardGame, byte[] solutionBytes)
        {
            // Stored bytes are decoded against the running game directly.
            if (solutionBytes != null)
                return SolutionEncoding.Default.FromBytes(cardGame, solutionBytes).ToList();

            // Without bytes, a separate game with the same parameters and seed is solved, leaving
            // the shown board untouched; the assert fails the test if Solve returns false within
            // its 30-second timeout.
            var copy = CardGame.Create(cardGame.Parameters);
            copy.Generate(cardGame.Seed);
            var solver = new GameSolver { Timeout = TimeSpan.FromSeconds(30) };
            solver.SetSolverParameters(copy.Parameters);
            Assert.True(solver.Solve(copy));
            // Maps a stack of the copy to the stack at the same index in cardGame's AllStacks,
            // relying on both boards listing their stacks in the same order: the copy's fourth
            // stack becomes cardGame's fourth.
            CardStack Same(CardStack stack) => cardGame.Board.AllStacks[Array.IndexOf(copy.Board.AllStacks, stack)];
            // Each move is rebuilt on cardGame's stacks: deals keep their card count, and every
            // other move keeps its sources and destination, mapped through Same.
            return copy.GetMoves().Select(move => move.MoveType == CardMoveType.Deal
                ? CardMove.Deal(move.CardCount)
                : CardMove.Move(move.Sources.Select(Same).ToList(), Same(move.Destination))).ToList();
        }

        /// <summary>
        /// Plays one move the way a player would, asserts the game gained exactly one move, then
        /// waits for the board to settle.
        /// </summary>
        internal static void PlayMove(GameMain game, PlayView playView, CardGame cardGame, CardMove move)
        {
            int moveCount = cardGame.MoveCount;
            if (move.MoveType == CardMoveType.Deal)
            {
                // A deal is a tap on the stock's top card.
                Tap(game, playView, cardGame.Board.StockStack.TopCard.View.Center);
            }
            else if (move.Destination == cardGame.Board.CompletedStack)
            {
                // A move to the completed stack is made by tapping the top card of each source in
                // turn.
                foreach (var stack in move.Sources)
                {
                    Tap(game, playView, stack.TopCard.View.Center);
                }
            }
            else
            {
                var stackViews = (CardStackView[])StackViewsField.GetValue(playView);
                // Any other move drags the first source's top card onto the destination's top card
                // or, when the destination is empty, onto the centre of its stack view.
                var to = move.Destination.TopCard?.View.Center ?? stackViews.Single(view => view.Stack == move.Destination).Bounds.Center.ToVector2();
                Drag(game, playView, move.Sources[0].TopCard.View.Center, to);
            }
            // The message names the move type, the move and the game, so a gesture that did
            // nothing or too much shows what it was meant to do.
            Assert.True(moveCount + 1 == cardGame.MoveCount, $"{move.MoveType} {move} {cardGame}");
            Settle(game, playView, cardGame);
        }

        /// <summary>
        /// Sends a left-button drag as raw mouse states: a press at from, five moves along the
        /// straight line, and a release at to.
        /// </summary>
        internal static void Drag(GameMain game, Control control, Vector2 from, Vector2 to)
        {
            void Mouse(Vector2 point, ButtonState state)
            {
                // Points are in the control's coordinates; they are turned into viewport
                // coordinates and rounded to whole pixels, with the wheel at 0 and every other
                // button released.
                var window = control.ToViewportPosition(point);
                game.ProcessMouse(new MouseState((int)Math.Round(window.X), (int)Math.Round(window.Y), 0, state, ButtonState.Released, ButtonState.Released, ButtonState.Released, ButtonState.Released));
            }

            // No frame runs until the button is up: a frame reads the real mouse, whose button is up.

            Mouse(from, ButtonState.Pressed);
            // Steps run from 1/5 to 5/5 of the way: from (0, 0) to (100, 50) the mouse passes (20,
            // 10), (40, 20), (60, 30), (80, 40) and (100, 50).
            for (int step = 1; step <= 5; step++)
            {
                Mouse(Vector2.Lerp(from, to, step / 5f), ButtonState.Pressed);
            }
            Mouse(to, ButtonState.Released);
            // Two frames run after the release.
            RunFrames(game, 2);
        }

        /// <summary>
        /// A long press on the game-over view's game label copies the won game (its link, hint and
        /// solution) to the clipboard, which the Android stand-in prints. A two-suit game won, the
        /// next one opens without the tip of a first two-suit game.
        /// </summary>
        [Fact]
        public void GameOver_LongPressOnTheGameLabel_CopiesTheGameToTheClipboard_AndEndsTheTwoSuitTip()
        {
            Host.Invoke(game =>
            {
                JobsMenuTests.UseActivity();
                // A two-suit deal, with the completed multi-suit flag cleared beforehand, so the
                // win below is what has to end the two-suit tip.
                var twoSuits = CardGameParameters.Create(2, 2, 5);
                HintFlags.HasCompletedMultiSuitLevel.Value = false;
                // No stored bytes are passed below, so GetSolution finds the solution with the
                // solver.
                var (playView, cardGame) = StartFreePlay(game, twoSuits, 13);
                foreach (var move in GetSolution(cardGame, null))
                {
                    PlayMove(game, playView, cardGame, move);
                }
                var gameOverView = GetGameOverView(playView);
                RunUntil(game, () => gameOverView.Visible, "the game-over view is shown");
                RunFrames(game, 90);

                // The game label is the view's private _nameLabel, read by reflection.
                var label = (NorreTo.Game.Controls.Label)typeof(GameOverView).GetField("_nameLabel", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(gameOverView);
                // PrintedOutput gathers printed text for the length of the using scope, where the
                // Android platform's clipboard line is expected.
                using var printed = new JobsMenuTests.PrintedOutput();
                // The hold is given in viewport coordinates, at the label's centre.
                JobsHomeTests.TouchHold(game, label.ToViewportPosition(label.RenderBounds.Center.ToVector2()));
                // The copy is made on the platform's UI thread; the label changes once it is done.
                RunUntil(game, () => label.Text == "COPIED TO CLIPBOARD", "the label says the game is copied");

                // The printed clipboard line must hold the game's link form followed by a space,
                // so the link comes first in what is copied.
                Assert.Contains("[android] clipboard: " + cardGame.ToString(CardGameParametersFormat.Link, false) + " ", printed.Text);

                // The next free game warns that it is not known to be solvable; no two-suit tip follows.
                Settings.Instance.IsDialogDisabled = false;
                // Dialogs are enabled only for this part so the bubble can appear; finally
                // disables them again.
                try
                {
                    GoHome(game);
                    game.Navigation.NavigateTo(SceneManager.PlayScene);
                    SceneManager.PlayScene.StartFreePlay(twoSuits, 14);
                    // The play scene's single InstructionsView is the bubble that both the warning
                    // and a tip would show in.
                    var bubble = Descendants(SceneManager.PlayScene).OfType<InstructionsView>().Single();
                    RunUntil(game, () => bubble.Visible && bubble.Text.StartsWith("OFF THE RAILS!"), "the free game's warning is shown");
                    // After the warning is closed, 60 frames give a tip time to appear; the bubble
                    // must not then show the multiple-suits text.
                    CloseBubble(game, SceneManager.PlayScene);
                    RunFrames(game, 60);
                    Assert.False(bubble.Visible && bubble.Text.StartsWith("MULTIPLE SUITS!"));
                }
                finally
                {
                    Settings.Instance.IsDialogDisabled = true;
                    GoHome(game);
                }
            });
        }

        [Fact]
        public void Menu_Restart_DealsTheSameGameAgain()
        {
            Host.Invoke(game =>
            {
                // A small free game with seed 11, snapshotted before any move.
                var (playView, cardGame) = StartFreePlay(game, SmallGame, 11);
                string dealt = Snapshot(cardGame);

                // A deal and a match, then the menu's restart.
                var match = cardGame.EnumerateUniqueMoves().FirstOrDefault(move => move.MoveType == CardMoveType.Match);
                // A deal, when the stock has cards, of as many cards as there are columns or as
                // remain: 2 cards left and 4 columns deals 2.
                if (cardGame.Board.StockStack.Count > 0)
                    PlayMove(game, playView, cardGame, CardMove.Deal(Math.Min(cardGame.ColumnCount, cardGame.Board.StockStack.Count)));
                // Matches are looked for after the deal, which may have made one possible.
                match = cardGame.EnumerateUniqueMoves().FirstOrDefault(move => move.MoveType == CardMoveType.Match);
                if (match != null)
                    PlayMove(game, playView, cardGame, match);
                // At least one of the two must have happened, or restarting would prove nothing.
                Assert.True(cardGame.MoveCount > 0);

                ChooseFromMenu(game, playView, "RESTART");
                Settle(game, playView, cardGame);

                // Restart keeps the same CardGame object but rewinds it: no moves, nothing to
                // redo, the dealt layout again and every card on the active stacks visible.
                Assert.Same(cardGame, GetGame(playView));
                Assert.Equal(0, cardGame.MoveCount);
                Assert.False(cardGame.CanRedo);
                Assert.Equal(dealt, Snapshot(cardGame));
                Assert.All(cardGame.Board.ActiveStacks.SelectMany(stack => stack.Cards), card => Assert.True(card.View.IsVisible));
                GoHome(game);
            });
        }

        [Fact]
        public void Menu_NewGame_InLevelsMode_SkipsToTheNextLevel()
        {
            Host.Invoke(game =>
            {
                var levels = LevelGenerator.Level1;
                GoHome(game);
                var previous = CurrentPlayView() is PlayView view ? GetGame(view) : null;
                SceneManager.JourneyStartScene.StartLevel(levels);
                var playView = GetPlayView();
                var cardGame = WaitForGame(game, playView, previous);
                // Statistics before skipping, to compare counts after.
                var before = levels.GetStatistics();

                ChooseFromMenu(game, playView, "NEW");
                var next = WaitForGame(game, playView, cardGame);

                var after = levels.GetStatistics();
                // The next seed is higher than the old one and is the one SeedGenerator gives from
                // the old seed plus one for these parameters.
                Assert.True(next.Seed > cardGame.Seed);
                Assert.Equal(next.Seed, SeedGenerator.Instance.NextSeed(cardGame.Seed + 1, levels.GameParameters));
                // Skipping counts as one more skipped game and resets the streak to zero.
                Assert.Equal(before.SkippedCount + 1, after.SkippedCount);
                Assert.Equal(0, after.StreakCount);
                Assert.Equal(0, next.MoveCount);
                GoHome(game);
            });
        }

        [Fact]
        public void Menu_Solve_PlaysTheGameToItsEnd()
        {
            Host.Invoke(game =>
            {
                // Developer mode is turned on for this test only; finally turns it off again.
                Settings.Instance.IsDeveloperModeEnabled = true;
                try
                {
                    var (playView, cardGame) = StartFreePlay(game, SmallGame, 12);

                    ChooseFromMenu(game, playView, "SOLVE");
                    var gameOverView = GetGameOverView(playView);
                    RunUntil(game, () => gameOverView.Visible, "the solved game is over");

                    Assert.Same(cardGame, GetGame(playView));
                    Assert.True(cardGame.IsComplete);
                    // A solved game has every card of the board in the completed stack.
                    Assert.Equal(cardGame.Board.AllCards.Count(), cardGame.Board.CompletedStack.Count);
                }
                finally
                {
                    Settings.Instance.IsDeveloperModeEnabled = false;
                    GoHome(game);
                }
            });
        }
    }
}
