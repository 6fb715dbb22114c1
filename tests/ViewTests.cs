/*
 * Drives the running game's real scenes with simulated taps and frame steps, using the host
 * helpers imported statically from GameTestHost. Each test first returns home and remembers any
 * game already shown, so WaitForGame can tell the newly dealt game from a stale one. Cards and
 * buttons are found through the model and tapped at their on-screen positions. Assertions then
 * read the model back after the frames needed for the tap to take effect. Coins and items are set
 * on the shared journey before a test relies on them.
 */
using System.Linq;
using MatchSolitaire.Model;
using MatchSolitaire.View;
using MatchSolitaire.ViewModel;
using Xunit;
using static MatchSolitaire.Tests.GameTestHost;

namespace MatchSolitaire.Tests
{
    /// <summary>
    /// Every test assumes the host's game is running and can be navigated; each leaves it on a
    /// known scene for the next one.
    /// </summary>
    public sealed class ViewTests
    {
        private static GameTestHost Host => GameTestHost.Instance;

        private static void TapCard(GameMain game, PlayView playView, Card card)
        {
            // Taps the centre of the card's view, so the card must be laid out on screen.
            Tap(game, playView, card.View.Center);
        }

        [Fact]
        public void FreePlay_TappedTopCardsMoveToTheGoal_OnlyWhenTheyMatch()
        {
            Host.Invoke(game =>
            {
                // A seed whose first deal already offers a match among the top cards.
                var parameters = Settings.Instance.GetGameParameters();
                // Probes seeds 1 to 200 in order and takes the first whose opening deal already
                // offers a match. First throws if none of them does.
                int seed = Enumerable.Range(1, 200).First(s =>
                {
                    // A fresh probe game is built for each seed so no earlier deal leaks into the
                    // check.
                    var probe = CardGame.Create(parameters);
                    probe.Generate(s);
                    return probe.EnumerateUniqueMoves().Any(m => m.MoveType == CardMoveType.Match);
                });

                GoHome(game);
                // The game shown before, if any, lets WaitForGame wait until the new deal replaces
                // it.
                var previous = CurrentPlayView() is PlayView view ? GetGame(view) : null;

                SceneManager.JourneyStartScene.StartFreePlay(seed);
                RunUntil(game, () => game.Navigation.CurrentScene == SceneManager.PlayScene && SceneManager.PlayScene.IsLoaded, "the play scene is shown");
                var playView = GetPlayView();
                var cardGame = WaitForGame(game, playView, previous);

                var match = cardGame.EnumerateUniqueMoves().First(m => m.MoveType == CardMoveType.Match);
                // The top cards of the match's source stacks are the cards that must be tapped.
                var matchedCards = match.Sources.Select(stack => stack.TopCard).ToList();
                var completedBefore = cardGame.Board.CompletedStack.Count;

                // A top card of another value breaks the selection: nothing moves.
                var other = cardGame.Board.ActiveStacks
                    .Select(stack => stack.TopCard)
                    .FirstOrDefault(card => card != null && !card.IsFaceDown && !cardGame.Matches(card, matchedCards[0]));
                // This check runs only when some face-up top card does not match; otherwise only
                // the collecting step is tested.
                if (other != null)
                {
                    // All but the last matched card are selected, then the mismatched card is
                    // tapped in place of the last one.
                    foreach (var card in matchedCards.Take(matchedCards.Count - 1))
                    {
                        TapCard(game, playView, card);
                    }
                    TapCard(game, playView, other);
                    Assert.Equal(completedBefore, cardGame.Board.CompletedStack.Count);
                    Assert.All(matchedCards, card => Assert.DoesNotContain(card, cardGame.Board.CompletedStack.Cards));
                }

                // Tapping every card of the match collects it.
                foreach (var card in matchedCards)
                {
                    TapCard(game, playView, card);
                }
                // Five frames let the completed selection carry out its move before the goal stack
                // is counted.
                RunFrames(game, 5);

                // A match adds exactly MatchSize cards to the goal stack.
                Assert.Equal(completedBefore + cardGame.MatchSize, cardGame.Board.CompletedStack.Count);
                Assert.All(matchedCards, card => Assert.Contains(card, cardGame.Board.CompletedStack.Cards));
            });
        }

        [Fact]
        public void Journey_WildPowerUp_BoughtWithCoinsMakesTappedCardWild_WithoutCoinsOpensStore()
        {
            Host.Invoke(game =>
            {
                var journey = Journey.Main;
                void SetCoins(int coins)
                {
                    // Zero wild items makes the button press buy one with coins rather than use a
                    // stored one.
                    journey.UpdateSettings(Settings.Instance.GetJourneySettings(journey.SaveName).SetCoinCount(coins).SetWildItemCount(0));
                }

                GoHome(game);
                var previous = CurrentPlayView() is PlayView view ? GetGame(view) : null;

                SetCoins(1000);
                StartJourney(game);
                var playView = GetPlayView();
                var cardGame = WaitForGame(game, playView, previous);

                // The wild button is the only power-up button drawn with the wild texture.
                var wildButton = playView.Children.OfType<PowerUpButton>().Single(button => button.Image == ThemeManager.Instance.WildPowerUpButtonTexture);
                Assert.True(wildButton.Visible);

                // With enough coins the press buys one wild and waits for a card.
                Tap(game, playView, wildButton.Position);
                // The press charges the wild cost at once, before any card is chosen.
                Assert.Equal(1000 - PowerUp.Wild.Cost, journey.CoinCount);
                Assert.True(wildButton.IsActive);

                // A plain face-up top card, not already wild and not a blocker or planter, is
                // chosen to receive the wild.
                var target = cardGame.Board.PlayingStacks.Select(stack => stack.TopCard).First(card => card != null && !card.IsFaceDown && !card.IsWild && !card.IsBlocker && !card.IsPlanter);
                TapCard(game, playView, target);
                Assert.True(target.IsWild);
                // The bought wild is used up by the tap, leaving none in stock.
                Assert.Equal(0, journey.GetItemCount(PowerUp.Wild));
                Assert.False(wildButton.IsActive);

                // Without coins nothing is bought and the store opens.
                SetCoins(0);
                Tap(game, playView, wildButton.Position);
                // With no coins the press opens the store instead of activating.
                RunUntil(game, () => game.Navigation.CurrentScene == SceneManager.StoreScene, "the store is shown");
                Assert.Equal(0, journey.CoinCount);
                Assert.False(wildButton.IsActive);

                // Leaves the store so the next test starts from home.
                GoHome(game);
            });
        }

        private static void StartJourney(GameMain game)
        {
            // The start is asynchronous and needs frames to run, so frames are stepped until its
            // task completes.
            var startTask = SceneManager.JourneyStartScene.StartJourney();
            RunUntil(game, () => startTask.IsCompleted, "the journey starts");
            // GetResult rethrows any exception the start raised, so a failed start fails the test.
            startTask.GetAwaiter().GetResult();
        }

        [Fact]
        public void Home_CollectionShowsTheCharactersOfCompletedSections_Unlocked()
        {
            Host.Invoke(game =>
            {
                GoHome(game);

                // The home scene's collectible views are gathered from its whole view tree.
                var views = Descendants(SceneManager.JourneyStartScene).OfType<CollectibleView>().ToList();
                var sections = Journey.Main.Sections.ToList();

                // One character per section, unlocked once its section is done: at level 40 the
                // first sections are, the last ones are not.
                Assert.Equal(sections.Count, views.Count);
                // Views and sections are compared in the same order, so view i must show section
                // i's unlock state.
                Assert.Equal(sections.Select(section => section.IsCollectibleUnlocked), views.Select(view => view.IsUnlocked));
                Assert.True(views[0].IsUnlocked);
                Assert.False(views[views.Count - 1].IsUnlocked);
                // The first view's theme must be the very theme object keyed by its section's
                // collectible id.
                Assert.Same(views[0].CollectibleTheme, ThemeManager.Instance.CollectibleThemes[sections[0].CollectibleId]);
            });
        }
    }
}
