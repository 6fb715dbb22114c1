using System;
using System.Threading.Tasks;
using NorreTo.Diagnostics;
using MatchSolitaire.Analytics;
using MatchSolitaire.Model;

namespace MatchSolitaire.ViewModel
{
    /// <summary>
    /// Three games a day, the same for every player: the seeds follow from the date and the
    /// parameters from the weekday, from the easiest levels-mode definition on Monday to the
    /// hardest on Sunday. A day counts when all three games are won; consecutive days make the
    /// streak, and a lost streak can be bought back with coins.
    /// </summary>
    public sealed class DailyChallenge : GameSeries
    {
        #region Singleton

        public static readonly DailyChallenge Instance = new DailyChallenge();

        #endregion

        #region Constants

        /// <summary>
        /// The number of games a day.
        /// </summary>
        public const int GameCount = 3;

        /// <summary>
        /// Weight of the newest day in the smoothed rating.
        /// </summary>
        private const float RatingAlpha = 0.2f;

        /// <summary>
        /// A streak of this many days gives a full streak rating.
        /// </summary>
        private const int FullStreakCount = 7;

        /// <summary>
        /// Coins for a won day, before the streak multiplier.
        /// </summary>
        private const int RewardCoins = 50;

        /// <summary>
        /// Coins per day of a lost streak that is restored.
        /// </summary>
        private const int RestoreStreakPricePerDay = 50;

        #endregion

        private DailyChallenge()
        {
        }

        #region Day

        /// <summary>
        /// Gets today's period: the local date as a day number, so the day and its games change at
        /// local midnight.
        /// </summary>
        internal static int GetCurrentPeriod()
        {
            return DateOnly.FromDateTime(DateTime.Now).DayNumber;
        }

        /// <summary>
        /// Gets whether the stored progress belongs to today; callers reset the challenge when it
        /// does not.
        /// </summary>
        public bool IsCurrent => Settings.Instance.DailyPeriod == GetCurrentPeriod();

        public DayOfWeek GetCurrentDayOfWeek()
        {
            return DateTime.Now.DayOfWeek;
        }

        /// <summary>
        /// Gets the time left until the next day's games.
        /// </summary>
        public TimeSpan GetTimeRemaining()
        {
            var now = DateTime.Now;
            return now.Date.AddDays(1) - now;
        }

        /// <summary>
        /// Starts today's challenge from its first game.
        /// </summary>
        public override void Reset()
        {
            Settings.Instance.DailyPeriod = GetCurrentPeriod();
            base.Reset();
        }

        #endregion

        #region GameSeries

        public override string SaveName => "daily";

        protected override int LevelSetting
        {
            get { return Settings.Instance.DailyLevel; }
            set { Settings.Instance.DailyLevel = value; }
        }

        /// <summary>
        /// The daily games are fixed; none can be swapped for another.
        /// </summary>
        public override bool CanStartNewGame => false;

        /// <summary>
        /// Gets whether all of today's games are won.
        /// </summary>
        public override bool IsComplete => IsCurrent && LevelSetting > GameCount;

        /// <summary>
        /// Gets the parameters of a day: Monday plays the first levels-mode definition, Sunday
        /// the seventh.
        /// </summary>
        internal static CardGameParameters GetGameParameters(DayOfWeek dayOfWeek)
        {
            int index = ((int)dayOfWeek + 6) % 7;
            return LevelGenerator.All[index].GameParameters;
        }

        /// <summary>
        /// Gets the seed of one of a day's games: the date and the game number hashed, then the
        /// first seed from there that is not known to be unsolvable.
        /// </summary>
        internal static int GetSeed(int period, int gameNumber, CardGameParameters gameParameters)
        {
            int hash = Journey.HashInt(period, gameNumber);
            return SeedGenerator.Instance.NextSeed(hash & int.MaxValue, gameParameters);
        }

        protected override void CreateLevelInfos()
        {
            int period = GetCurrentPeriod();
            var gameParameters = GetGameParameters(DateOnly.FromDayNumber(period).DayOfWeek);
            for (int gameNumber = 1; gameNumber <= GameCount; gameNumber++)
            {
                AddLevelInfo(new GameSeriesLevelInfo(GetSeed(period, gameNumber, gameParameters), gameParameters));
            }
        }

        protected override CardGame CreateGame(GameSeriesLevelInfo levelInfo)
        {
            return GenerateGame(levelInfo);
        }

        /// <summary>
        /// Records a won game: the challenge moves to the next game, the game is kept for sharing,
        /// and today's score (games won out of three) goes into the statistics. The third win
        /// completes the day.
        /// </summary>
        public override void CompleteLevel(CardGame game)
        {
            // A game started before midnight belongs to a day that is over.
            if (!IsCurrent)
                return;

            GameSeriesLevelInfo levelInfo = GetLevelInfo();
            if (levelInfo == null)
                return;

            if (game != null)
                SaveManager.Instance.SaveGame(GetSavedGameName(levelInfo.Level), game);

            base.CompleteLevel(game);

            int period = GetCurrentPeriod();
            int wonCount = Math.Min(LevelSetting - 1, GameCount);
            var saved = Settings.Instance.DailyStatistics;
            var next = GameSeriesStatistics.CalculateSmoothedStatisticsForPeriod(saved, RatingAlpha, period, wonCount / (float)GameCount);

            // A streak that ended on a missed day is kept as the high streak, the one that can be
            // restored.
            int streakHigh = saved.StreakHigh;
            int lostStreak = GetStreakBefore(saved, period);
            if (next.Streak == 0 && lostStreak > streakHigh)
                streakHigh = lostStreak;

            int completedCount = next.CompletedCount;
            if (wonCount == GameCount)
                completedCount++;

            Settings.Instance.DailyStatistics = new GameSeriesStatistics(next.Period, next.Rating, next.Streak, next.NextPeriodScore, completedCount, streakHigh);
            Trace.Write(3170548712u, $"Daily {period}: {wonCount}/{GameCount}");
        }

        /// <summary>
        /// Gets the streak a saved record had reached by its last played day, counting that day
        /// if it was won; 0 when the record is not from a day before <paramref name="period"/>.
        /// </summary>
        private static int GetStreakBefore(GameSeriesStatistics saved, int period)
        {
            if (saved.Period <= 0 || saved.Period >= period)
                return 0;
            return saved.NextPeriodScore >= GameSeriesStatistics.AlmostOne ? saved.Streak + 1 : saved.Streak;
        }

        public override CutSceneInfo CutSceneInfo
        {
            get
            {
                return new CutSceneInfo
                {
                    HeaderText = LocalizableString.Localize("DAILY CHALLENGE COMPLETE!"),
                    MainText = LocalizableString.Localize("COME BACK TOMORROW FOR THREE NEW GAMES!"),
                    ButtonText = LocalizableString.Localize("CONTINUE"),
                };
            }
        }

        /// <summary>
        /// Gets the reward for winning today's games, before the streak multiplier.
        /// </summary>
        public override RewardInfo GetRewardInfo()
        {
            // The reward view multiplies the coins by the streak multiplier when it pays them out.
            return new RewardInfo(LocalizableString.Localize("DAILY CHALLENGE"), null, Reward.CreateCoinReward(RewardCoins));
        }

        public override string GetLevelDescription(GameSeriesLevelInfo levelInfo)
        {
            return LocalizableString.Formattable($"DAILY {levelInfo.Level}");
        }

        #endregion

        #region Statistics

        /// <summary>
        /// Gets the statistics as they stand today; once today is won it counts in the streak and
        /// the rating.
        /// </summary>
        public GameSeriesStatistics GetStatistics()
        {
            bool isComplete = IsComplete;
            int period = GetCurrentPeriod();
            return GameSeriesStatistics.CalculateSmoothedStatisticsForCurrentPeriod(Settings.Instance.DailyStatistics, RatingAlpha, isComplete ? period + 1 : period, isComplete);
        }

        public override float GetRating() => GetStatistics().Rating;

        /// <summary>
        /// Gets the rating the player would have after winning today.
        /// </summary>
        public override float GetPredictedWinRating()
        {
            int period = GetCurrentPeriod();
            var won = GameSeriesStatistics.CalculateSmoothedStatisticsForPeriod(Settings.Instance.DailyStatistics, RatingAlpha, period, 1f);
            return GameSeriesStatistics.CalculateSmoothedStatisticsForCurrentPeriod(won, RatingAlpha, period + 1, true).Rating;
        }

        /// <summary>
        /// Maps the streak to 0..1; a week in a row gives 1.
        /// </summary>
        public override float GetStreakRating()
        {
            int streak = GetStreakCount();
            if (streak <= 0)
                return 0f;
            return Math.Min(1f, streak / (float)FullStreakCount);
        }

        public override int GetStreakCount() => GetStatistics().Streak;

        public override int GetCompletedCount() => GetStatistics().CompletedCount;

        /// <summary>
        /// Gets the lost streak that can be restored; restoring is offered while it is above the
        /// current streak.
        /// </summary>
        public int GetStreakHigh() => Settings.Instance.DailyStatistics.StreakHigh;

        public int GetRestoreStreakPrice() => GetStreakHigh() * RestoreStreakPricePerDay;

        /// <summary>
        /// Pays for the lost streak and adds its days to the current streak. Fails, changing
        /// nothing, when there is no streak to restore or too few coins.
        /// </summary>
        public bool TryRestoreStreak()
        {
            var saved = Settings.Instance.DailyStatistics;
            int streakHigh = saved.StreakHigh;
            if (streakHigh <= GetStreakCount())
                return false;

            if (!Journey.Main.PurchaseRestoreStreak(GetRestoreStreakPrice()))
                return false;

            Settings.Instance.DailyStatistics = new GameSeriesStatistics(saved.Period, saved.Rating, saved.Streak + streakHigh, saved.NextPeriodScore, saved.CompletedCount, 0);
            Trace.Write(1720966351u, $"Streak restored: {streakHigh}");
            AnalyticsManager.Instance.RestoreStreak(streakHigh);
            return true;
        }

        /// <summary>
        /// Adopts the server's daily progress and statistics when they are ahead of the local
        /// ones (another device played further).
        /// </summary>
        public void SyncStatistics(int dailyPeriod, int dailyLevel, int dailyCount, int streakPeriod, int streakCount, float streakScore, float streakRating, int streakHigh)
        {
            var settings = Settings.Instance;
            if (dailyPeriod > settings.DailyPeriod || (dailyPeriod == settings.DailyPeriod && dailyLevel > settings.DailyLevel))
            {
                settings.DailyPeriod = dailyPeriod;
                settings.DailyLevel = dailyLevel;
            }

            var saved = settings.DailyStatistics;
            if (streakPeriod > saved.Period || (streakPeriod == saved.Period && (streakScore > saved.NextPeriodScore || dailyCount > saved.CompletedCount)))
            {
                settings.DailyStatistics = new GameSeriesStatistics(streakPeriod, streakRating, streakCount, streakScore, dailyCount, streakHigh);
            }
        }

        public void GetSyncStatistics(out int period, out int level, out GameSeriesStatistics streakStats)
        {
            period = Settings.Instance.DailyPeriod;
            level = Settings.Instance.DailyLevel;
            streakStats = Settings.Instance.DailyStatistics;
        }

        #endregion

        #region Sharing

        private string GetSavedGameName(int gameNumber)
        {
            return FormattableString.Invariant($"{SaveName}_{gameNumber}");
        }

        /// <summary>
        /// Gets today's won game with the given number (1 to 3), or null when it was not won on
        /// this device today.
        /// </summary>
        public CardGame GetSavedGame(int gameNumber)
        {
            if (!IsCurrent || gameNumber < 1 || gameNumber > GameCount)
                return null;

            var levelInfos = GetLevelInfos();
            if (gameNumber > levelInfos.Count)
                return null;

            var levelInfo = levelInfos[gameNumber - 1];
            if (SaveManager.Instance.TryReadGame(GetSavedGameName(gameNumber), out CardGame game)
                && game.Seed == levelInfo.Seed && game.Parameters == levelInfo.GameParameters)
            {
                return game;
            }
            return null;
        }

        /// <summary>
        /// Gets whether today is won and all three games are at hand to share.
        /// </summary>
        public bool CanShareGames
        {
            get
            {
                if (!IsComplete)
                    return false;
                for (int gameNumber = 1; gameNumber <= GameCount; gameNumber++)
                {
                    if (GetSavedGame(gameNumber) == null)
                        return false;
                }
                return true;
            }
        }

        /// <summary>
        /// Shows the games left today on the app badge, and three again from midnight.
        /// </summary>
        public async Task UpdateBadge()
        {
            int remainingCount = IsCurrent ? GetRemainingCount() : GameCount;
            await NotificationService.Instance.TrySetLocalBadge(remainingCount);
            await NotificationService.Instance.TryScheduleLocalBadge("com.draritia.matchsolitaire.daily", DateTime.Now.Date.AddDays(1), GameCount);
        }

        #endregion
    }
}
