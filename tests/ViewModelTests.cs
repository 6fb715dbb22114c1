/*
 * Calls the journey, daily challenge, levels-mode and language view models directly inside
 * Host.Invoke, then checks their counters, seeds and settings against values read just before.
 * Tests that swap shared state put it back in finally blocks so later tests see the shipped setup.
 * That state is the seed validator, the analytics provider, the game-client flag and the stored
 * locale. The seed validator is swapped by reflection on a private field of the SeedGenerator
 * singleton. The game's own solver, encoding and seed functions build the expected values, so the
 * tests do not hard-code deals.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using MatchSolitaire.Localization;
using MatchSolitaire.Analytics;
using MatchSolitaire.Model;
using MatchSolitaire.ViewModel;
using Xunit;

namespace MatchSolitaire.Tests
{
    /// <summary>
    /// The journey, the daily challenge, levels mode and the language, through the view-model
    /// classes as the scenes call them, on the game thread of the run's one game, which has set up
    /// the services, settings and themes they rest on. They share its settings and singletons, so
    /// they check changes rather than absolute values.
    /// </summary>
    public class ViewModelTests
    {
        /// <summary>
        /// The one shared host; every test runs its body through Invoke on it.
        /// </summary>
        private static GameTestHost Host => GameTestHost.Instance;

        /// <summary>
        /// Looked up once so the levels-mode test can put its own validator on the SeedGenerator
        /// singleton and restore the shipped one afterwards.
        /// </summary>
        private static readonly FieldInfo SeedValidatorField = typeof(SeedGenerator).GetField("_seedValidator", BindingFlags.NonPublic | BindingFlags.Instance);

        #region Journey

        [Fact]
        public void CompletingAJourneyLevelAdvancesItAndPaysTheWorldRecordOnce()
        {
            Host.Invoke(_ =>
            {
                var journey = Journey.Main;
                // Picks a level past the furthest one reached, so completing it counts as new
                // progress, and never below 30. For example, furthest 12 gives 30 and furthest 45
                // gives 46.
                int levelIndex = Math.Max(journey.FurthestLevelIndex + 1, 30);
                journey.SetCurrentLevelIndex(levelIndex);

                // A level whose stored solution is two moves longer than the one the player finds.
                var levelInfo = new JourneyLevelInfo(CardGameParameters.Create(2, 1, 5), 7);
                // The level is built directly around the hand-made info rather than loaded from
                // the journey's content.
                var level = new JourneyLevel(levelIndex, null, levelInfo);
                // The deal is solved here so that the stored solution is a real move list for this
                // exact deal.
                var game = level.GenerateGame();
                var solver = new GameSolver { Timeout = TimeSpan.FromSeconds(30) };
                solver.SetSolverParameters(game.Parameters);
                Assert.True(solver.Solve(game));
                Assert.True(game.IsComplete);
                var storedSolution = new List<CardMove>(game.GetMoves());
                // The two inserted moves take a card to a free cell and straight back, so the
                // longer list still solves the deal.
                storedSolution.Insert(0, CardMove.Move(game.Board.PlayingStacks[0], game.Board.FreeCells[0]));
                storedSolution.Insert(1, CardMove.Move(game.Board.FreeCells[0], game.Board.PlayingStacks[0]));
                // The solution is encoded against the completed game, whose own move list is the
                // shorter one that Complete compares with.
                levelInfo.Solution = SolutionEncoding.Default.ToBytes(game, storedSolution);

                int coins = journey.CoinCount;
                int records = journey.WorldRecordsCount;
                // The game passed in holds the solver's moves, which are two fewer than the stored
                // solution.
                level.Complete(game);

                Assert.Equal(levelIndex + 1, journey.CurrentLevelIndex);
                Assert.Equal(levelIndex + 1, journey.FurthestLevelIndex);
                // Ten coins is the payout this test expects for finishing the level with a record.
                Assert.Equal(coins + 10, journey.CoinCount);
                Assert.Equal(records + 1, journey.WorldRecordsCount);

                // Replaying the level moves the player on again but pays no second record.
                journey.SetCurrentLevelIndex(levelIndex);
                level.Complete(game);
                Assert.Equal(levelIndex + 1, journey.CurrentLevelIndex);
                // The coin count is unchanged too, so a replay pays neither coins nor a record.
                Assert.Equal(coins + 10, journey.CoinCount);
                Assert.Equal(records + 1, journey.WorldRecordsCount);
            });
        }

        #endregion

        #region Daily challenge

        [Fact]
        public void TheDailyChallengeIsThreeGamesOfTheDayAndKeepsTheStreak()
        {
            Host.Invoke(_ =>
            {
                var daily = DailyChallenge.Instance;
                int today = DailyChallenge.GetCurrentPeriod();
                // Two days won in a row up to yesterday.
                Settings.Instance.DailyStatistics = new GameSeriesStatistics(today - 1, 0.5f, 1, 1f, 4, 0);
                // Reset follows the settings change so that everything asserted below is built on
                // the statistics just stored.
                daily.Reset();

                // DayOfWeek counts Sunday as 0, so adding 6 mod 7 maps Monday to 0 and Sunday to
                // 6. For example, Wednesday (3) picks LevelGenerator.All[2].
                var parameters = LevelGenerator.All[((int)DateTime.Now.DayOfWeek + 6) % 7].GameParameters;
                for (int gameNumber = 1; gameNumber <= 3; gameNumber++)
                {
                    Assert.False(daily.IsComplete);
                    var levelInfo = daily.GetLevelInfo();
                    Assert.Equal(gameNumber, levelInfo.Level);
                    Assert.Equal(parameters, levelInfo.GameParameters);
                    // The seed depends only on the period, the game number and the parameters, so
                    // it is recomputed here rather than copied from the challenge.
                    Assert.Equal(DailyChallenge.GetSeed(today, gameNumber, parameters), levelInfo.Seed);
                    var game = daily.GetGame();
                    Assert.Equal(levelInfo.Seed, game.Seed);
                    // Each completion advances the challenge to the next game number, which the
                    // next pass of the loop checks.
                    daily.CompleteLevel(game);
                }

                Assert.True(daily.IsComplete);
                // Once all three games are done there is no level left to offer.
                Assert.Null(daily.GetLevelInfo());
                // The asserted counts follow from the statistics stored above plus today's
                // finished challenge.
                Assert.Equal(3, daily.GetStreakCount());
                Assert.Equal(5, daily.GetCompletedCount());
                Assert.Equal(0, daily.GetStreakHigh());
                Assert.True(daily.CanShareGames);
                // Finished games stay saved with their seeds, which is what lets them be shared.
                Assert.Equal(DailyChallenge.GetSeed(today, 2, parameters), daily.GetSavedGame(2).Seed);
            });
        }

        [Fact]
        public void ABrokenDailyStreakIsRestoredForCoins()
        {
            Host.Invoke(_ =>
            {
                var daily = DailyChallenge.Instance;
                var journey = Journey.Main;
                int today = DailyChallenge.GetCurrentPeriod();
                // A five-day streak whose last day was won three days ago: yesterday was missed.
                Settings.Instance.DailyStatistics = new GameSeriesStatistics(today - 3, 0.5f, 4, 1f, 5, 0);
                daily.Reset();
                // Today's three games are played so that the gap counts against the streak.
                for (int gameNumber = 1; gameNumber <= 3; gameNumber++)
                    daily.CompleteLevel(daily.GetGame());

                // The missed day restarts the streak at today's win while the old run stays in the
                // high value.
                Assert.Equal(1, daily.GetStreakCount());
                Assert.Equal(5, daily.GetStreakHigh());
                int price = daily.GetRestoreStreakPrice();
                Assert.True(price > 0);

                // Without the coins nothing changes.
                journey.PurchasePromoCode(journey.CoinCount);
                Assert.False(daily.TryRestoreStreak());
                Assert.Equal(1, daily.GetStreakCount());

                // Analytics as MainActivity.OnCreate sets it up, which the host leaves out; it is on
                // while the game client is.
                JobsMenuTests.UseActivity();
                AnalyticsManager.Instance.Initialize(new BackwardCompatibleFirebaseAnalyticsProvider());
                Settings.Instance.IsGameClientDisabled = false;
                try
                {
                    journey.CollectReward(Reward.CreateCoinReward(price + 7));
                    Assert.True(daily.TryRestoreStreak());
                    // The logged value equals the streak high of 5 from before the restore.
                    Assert.Contains("event restore_streak Bundle[{value=5}]", Firebase.Analytics.FirebaseAnalytics.GetInstance(null).Records);
                }
                finally
                {
                    Settings.Instance.IsGameClientDisabled = true;
                    // Reinitialising without a provider returns analytics to the host's default
                    // before any assertion can fail outside the try.
                    AnalyticsManager.Instance.Initialize();
                }
                Assert.Equal(7, journey.CoinCount);
                // The restored five days plus today's win give 6, and the stored high is cleared.
                Assert.Equal(6, daily.GetStreakCount());
                Assert.Equal(0, daily.GetStreakHigh());
                // With the high cleared there is nothing left to restore, so a second attempt
                // fails.
                Assert.False(daily.TryRestoreStreak());
            });
        }

        #endregion

        #region Levels mode

        [Fact]
        public void ALevelsModeLevelSkipsAKnownUnsolvableSeedAndAdvances()
        {
            Host.Invoke(_ =>
            {
                var levelGenerator = LevelGenerator.Level1;
                var parameters = levelGenerator.GameParameters;
                // The game ships no unsolvable seeds yet: here every third seed is listed.
                var seeds = new List<byte[]>();
                for (int seed = 3; seed < 1024; seed += 3)
                    seeds.Add(new[] { (byte)(seed >> 16), (byte)(seed >> 8), (byte)seed });
                // Kept so that the finally block can put the shipped validator back even when an
                // assertion fails.
                var shipped = SeedValidatorField.GetValue(SeedGenerator.Instance);
                SeedValidatorField.SetValue(SeedGenerator.Instance, new SeedValidator(new Dictionary<CardGameParameters, SeedList>
                {
                    { parameters, new SeedList(1024, new ByteArrayList(seeds)) },
                }));
                try
                {
                    int unsolvable = 3;
                    // 3 is the first listed seed, so the replacement validator must already report
                    // it.
                    Assert.Equal(SeedStatus.KnownUnsolvable, SeedGenerator.Instance.GetSeedStatus(parameters, unsolvable));

                    var statistics = levelGenerator.GetStatistics();
                    statistics.CurrentSeed = unsolvable;
                    statistics.StreakCount = 2;
                    // Storing the statistics points the generator's next deal at the listed seed,
                    // with a streak of 2 to watch grow.
                    Settings.Instance.SetLevelStatistics(levelGenerator.SaveName, statistics);

                    var game = levelGenerator.GenerateGame();
                    // The generator must move past the listed seed rather than deal it.
                    Assert.True(game.Seed > unsolvable);
                    Assert.NotEqual(SeedStatus.KnownUnsolvable, SeedGenerator.Instance.GetSeedStatus(parameters, game.Seed));
                    Assert.Equal(parameters, game.Parameters);

                    levelGenerator.CompleteGame(game);
                    var won = levelGenerator.GetStatistics();
                    // Winning moves the stored seed to the one after the deal just played.
                    Assert.Equal(game.Seed + 1, won.CurrentSeed);
                    Assert.Equal(statistics.CompletedCount + 1, won.CompletedCount);
                    // The streak grows from the 2 stored above to 3.
                    Assert.Equal(3, won.StreakCount);
                    // The rating must rise unless it already sits at its top value of 1.
                    Assert.True(won.Rating > statistics.Rating || won.Rating == 1f);

                    var next = levelGenerator.GenerateGame();
                    // Skipping also moves to the next seed, but counts a skip, clears the streak
                    // and lowers the rating.
                    levelGenerator.SkipGame(next);
                    var skipped = levelGenerator.GetStatistics();
                    Assert.Equal(next.Seed + 1, skipped.CurrentSeed);
                    Assert.Equal(won.SkippedCount + 1, skipped.SkippedCount);
                    Assert.Equal(0, skipped.StreakCount);
                    Assert.True(skipped.Rating < won.Rating);
                }
                finally
                {
                    // Restores the shipped validator so later tests see the game's real seed
                    // lists.
                    SeedValidatorField.SetValue(SeedGenerator.Instance, shipped);
                }
            });
        }

        [Fact]
        public void ASyncedLevelAheadOfTheDeviceIsAdopted()
        {
            Host.Invoke(_ =>
            {
                var levelGenerator = LevelGenerator.Level2;
                int current = levelGenerator.GetStatistics().CurrentSeed;

                // A synced seed behind the device is ignored; SetSyncedStatistics only stages it,
                // and SyncStatistics applies the comparison.
                levelGenerator.SetSyncedStatistics(current - 1);
                levelGenerator.SyncStatistics();
                Assert.Equal(current, levelGenerator.GetStatistics().CurrentSeed);

                // A synced seed ahead is taken over. For example, a current seed of 10 becomes 50.
                levelGenerator.SetSyncedStatistics(current + 40);
                levelGenerator.SyncStatistics();
                Assert.Equal(current + 40, levelGenerator.GetStatistics().CurrentSeed);
            });
        }

        #endregion

        #region Language

        [Fact]
        public void ChoosingALanguageSetsTheTranslationTheGameUses()
        {
            Host.Invoke(main =>
            {
                try
                {
                    // As LanguageView stores the choice and has the game apply it.
                    Settings.Instance.Locale = TranslationInfo.FromCultureName("fr").CultureInfo.Name;
                    // The stored choice has no effect until the game applies it.
                    main.SetLocale();

                    Assert.Equal("fr", LocalizableString.CurrentCulture.Name);
                    // French counts zero as singular.
                    Assert.Equal("0 WIN", LocalizableString.FormatPlural("{0} WIN", "{0} WINS", 0));

                    // A culture the game does not offer falls back to English and is never chosen
                    // automatically; a regional culture gets its language.
                    Assert.False(TranslationInfo.FromCultureName("ja-JP").SupportsAutoSelection);
                    Assert.Equal("en-US", TranslationInfo.FromCultureName("ja-JP").CultureInfo.Name);
                    Assert.Equal("de", TranslationInfo.FromCultureName("de-AT").CultureInfo.Name);
                    // English yields the shared default translation itself rather than a new
                    // instance.
                    Assert.Same(Translation.Default, TranslationInfo.FromCultureName("en").CreateTranslation());
                }
                finally
                {
                    // Clearing the stored choice and reapplying it keeps later tests from running
                    // in French.
                    Settings.Instance.Locale = null;
                    main.SetLocale();
                }
            });
        }

        #endregion
    }
}
