using System;
using NorreTo.Diagnostics;
using MatchSolitaire.Model;

namespace MatchSolitaire.ViewModel
{
    /// <summary>
    /// One endless tile of levels mode. Each generator walks its seeds upward: the current seed is
    /// also the level number, and a seed known to be unsolvable is stepped over. Progress is kept
    /// as a <see cref="LevelStatistics"/> under "stats_" + <see cref="SaveName"/>.
    /// </summary>
    public sealed class LevelGenerator
    {
        #region Levels

        // From casual relax to mind-bending overload: more suits, bigger decks, then closed deals
        // and blockers.
        public static readonly LevelGenerator Level1 = new LevelGenerator("level1", "RELAX".WillLocalize(), CardGameParameters.Create(4, 1, 8));
        public static readonly LevelGenerator Level2 = new LevelGenerator("level2", "STRETCH".WillLocalize(), CardGameParameters.Create(4, 2, 10));
        public static readonly LevelGenerator Level3 = new LevelGenerator("level3", "WARM-UP".WillLocalize(), CardGameParameters.Create(4, 2, 13));
        public static readonly LevelGenerator Level4 = new LevelGenerator("level4", "WORKOUT".WillLocalize(), CardGameParameters.Create(4, 4, 13));
        public static readonly LevelGenerator Level5 = new LevelGenerator("level5", "ENDURANCE".WillLocalize(), CardGameParameters.Create(4, 4, 13, GameType.Closed));
        public static readonly LevelGenerator Level6 = new LevelGenerator("level6", "MARATHON".WillLocalize(), CardGameParameters.Create(4, 4, 26));
        public static readonly LevelGenerator Level7 = new LevelGenerator("level7", "OVERLOAD".WillLocalize(), CardGameParameters.Create(4, 4, 26, GameType.Closed | GameType.Blockers));

        /// <summary>
        /// The seven generators, easiest first.
        /// </summary>
        internal static readonly LevelGenerator[] All = { Level1, Level2, Level3, Level4, Level5, Level6, Level7 };

        #endregion

        #region Fields

        /// <summary>
        /// Weight of the newest result in the smoothed rating, as in the daily challenge.
        /// </summary>
        private const float RatingAlpha = 0.1f;

        /// <summary>
        /// A streak of this many wins gives a full streak rating.
        /// </summary>
        private const int FullStreakCount = 10;

        private readonly string _levelName;

        #endregion

        private LevelGenerator(string saveName, string levelName, CardGameParameters gameParameters)
        {
            SaveName = saveName;
            _levelName = levelName;
            GameParameters = gameParameters;
        }

        #region Properties

        public string SaveName { get; }

        /// <summary>
        /// Gets the tile caption in the current language.
        /// </summary>
        public string LevelName => LocalizableString.Localize(_levelName);

        public CardGameParameters GameParameters { get; }

        public PowerUp[] PowerUps => PowerUpCollection.All;

        /// <summary>
        /// A level can always be skipped; the skip costs the streak.
        /// </summary>
        public bool CanSkipGame => true;

        #endregion

        #region Statistics

        public LevelStatistics GetStatistics()
        {
            return Settings.Instance.GetLevelStatistics(SaveName);
        }

        private void SetStatistics(LevelStatistics statistics)
        {
            Settings.Instance.SetLevelStatistics(SaveName, statistics);
        }

        /// <summary>
        /// Stores the level index the server holds for this tile; <see cref="SyncStatistics"/>
        /// adopts it when it is ahead.
        /// </summary>
        public void SetSyncedStatistics(int levelIndex)
        {
            var statistics = GetStatistics();
            if (statistics.SyncedSeed != levelIndex)
            {
                statistics.SyncedSeed = levelIndex;
                SetStatistics(statistics);
            }
        }

        /// <summary>
        /// Moves the current seed forward to the synced one, so progress made on another device
        /// is kept; a synced seed behind the local one changes nothing.
        /// </summary>
        public void SyncStatistics()
        {
            var statistics = GetStatistics();
            if (statistics.SyncedSeed > statistics.CurrentSeed)
            {
                Trace.Write(2301741337u, $"{SaveName}: {statistics.CurrentSeed} -> {statistics.SyncedSeed}");
                statistics.CurrentSeed = statistics.SyncedSeed;
                SetStatistics(statistics);
            }
        }

        /// <summary>
        /// Maps a streak to 0..1; ten wins in a row give 1.
        /// </summary>
        public float CalculateStreakRating(int streak)
        {
            if (streak <= 0)
                return 0f;
            return Math.Min(1f, streak / (float)FullStreakCount);
        }

        #endregion

        #region Games

        /// <summary>
        /// Creates the game for the current level: the first seed from the current one upward that
        /// is not known to be unsolvable, with the coins the parameters earn.
        /// </summary>
        public CardGame GenerateGame()
        {
            var statistics = GetStatistics();
            int seed = SeedGenerator.Instance.NextSeed(statistics.CurrentSeed, GameParameters);

            CollectibleId[] collectibleIds = null;
            int coinCount = Journey.GetCoinCountForGameParameters(GameParameters);
            if (coinCount > 0)
            {
                collectibleIds = new CollectibleId[coinCount];
                for (int i = 0; i < coinCount; i++)
                    collectibleIds[i] = CollectibleId.Coin;
            }

            var game = CardGame.Create(GameParameters);
            game.Generate(seed, collectibleIds);
            return game;
        }

        /// <summary>
        /// Records a won game: the next level follows its seed, and the win counts toward the
        /// completed count, the streak and the rating.
        /// </summary>
        public void CompleteGame(CardGame game)
        {
            if (game == null)
                throw new ArgumentNullException(nameof(game));

            var statistics = GetStatistics();
            statistics.CurrentSeed = Math.Max(statistics.CurrentSeed, game.Seed + 1);
            statistics.CompletedCount++;
            statistics.StreakCount++;
            statistics.Rating = NextRating(statistics.Rating, 1f);
            SetStatistics(statistics);
        }

        /// <summary>
        /// Records a skipped game: the next level follows its seed, the streak is lost and the
        /// rating falls.
        /// </summary>
        public void SkipGame(CardGame game)
        {
            if (game == null)
                throw new ArgumentNullException(nameof(game));

            var statistics = GetStatistics();
            statistics.CurrentSeed = Math.Max(statistics.CurrentSeed, game.Seed + 1);
            statistics.SkippedCount++;
            statistics.StreakCount = 0;
            statistics.Rating = NextRating(statistics.Rating, 0f);
            SetStatistics(statistics);
        }

        /// <summary>
        /// Smooths a result into the rating the way the daily challenge does: a weighted average
        /// raised by 2% and capped at 1, so steady wins reach a full (gold) rating.
        /// </summary>
        private static float NextRating(float rating, float score)
        {
            float nextRating = RatingAlpha * score + (1 - RatingAlpha) * rating;
            return Math.Min(1f, 1.02f * nextRating);
        }

        public string GetLevelDescription(string seedText)
        {
            return FormattableString.Invariant($"{LevelName} #{seedText}");
        }

        #endregion
    }
}
