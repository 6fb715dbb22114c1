/*
 * Totals the player's stars and gold into an immutable snapshot. GetCurrent starts from either the
 * journey star count or the daily challenge rating. Outside demo mode it then adds a contribution
 * from each of seven level generators, and it finally caps gold at the star total. A rating maps
 * to stars as floor(rating * 5) and to gold as 5 once the rating reaches 1, otherwise 0.
 */
using System;

namespace MatchSolitaire.ViewModel
{
    public sealed class PlayerStatistics
    {
        public readonly int StarCount;
        public readonly int GoldCount;

        private PlayerStatistics(int starCount, int goldCount)
        {
            StarCount = starCount;
            GoldCount = goldCount;
        }

        public static PlayerStatistics GetCurrent()
        {
            int totalStarCount = 0;
            int totalGoldCount = 0;

            if (Journey.IsActive)
            {
                var starCount = Journey.Main.GetStarCount();
                totalStarCount += starCount;
                // On the journey path, stars and gold grow by the same amount.
                totalGoldCount += starCount;
            }
            else
            {
                AddRating(DailyChallenge.Instance.GetStatistics().Rating, DailyChallenge.Instance.GetStreakRating(), ref totalStarCount, ref totalGoldCount);
            }

            if (!Settings.Instance.IsDemoModeEnabled)
            {
                AddRating(LevelGenerator.Level1, ref totalStarCount, ref totalGoldCount);
                AddRating(LevelGenerator.Level2, ref totalStarCount, ref totalGoldCount);
                AddRating(LevelGenerator.Level3, ref totalStarCount, ref totalGoldCount);
                AddRating(LevelGenerator.Level4, ref totalStarCount, ref totalGoldCount);
                AddRating(LevelGenerator.Level5, ref totalStarCount, ref totalGoldCount);
                AddRating(LevelGenerator.Level6, ref totalStarCount, ref totalGoldCount);
                AddRating(LevelGenerator.Level7, ref totalStarCount, ref totalGoldCount);
            }

            // Caps gold so the returned snapshot never holds more gold than stars.
            if (totalGoldCount > totalStarCount)
            {
                totalGoldCount = totalStarCount;
            }

            return new PlayerStatistics(totalStarCount, totalGoldCount);
        }

        public static int RatingToStarCount(float rating)
        {
            return (int) Math.Floor(RatingToStarRating(rating));
        }

        public static int RatingToGoldCount(float starRating, float streakRating)
        {
            return (int) Math.Floor(RatingToGoldRating(starRating, streakRating));
        }

        public static float RatingToStarRating(float rating)
        {
            return rating * 5;
        }

        /// <summary>
        /// All or nothing: a star rating of 1.0 or above gives 5, and anything below gives 0.
        /// </summary>
        public static float RatingToGoldRating(float starRating, float streakRating)
        {
            if (starRating >= 1f)
                return 5f;
            else
                return 0f;
        }

        private static void AddRating(LevelGenerator levelGenerator, ref int totalStarCount, ref int totalGoldCount)
        {
            var statistics = levelGenerator.GetStatistics();

            // On the journey path, each generator adds one star and one gold per milestone its
            // CurrentSeed exceeds. Milestones fall at 10, 25, 50, 100, 250 and 500, then every 500
            // after that. A CurrentSeed of 60 passes 10, 25 and 50 for 3; a CurrentSeed of 1001
            // passes 10 through 1000 for 7.
            if (Journey.IsActive)
            {
                var level = statistics.CurrentSeed;
                var checkValue = 10;
                while (level > checkValue)
                {
                    totalGoldCount += 1;
                    totalStarCount += 1;
                    if (checkValue <= 10) checkValue = 25;
                    else if (checkValue <= 25) checkValue = 50;
                    else if (checkValue <= 50) checkValue = 100;
                    else if (checkValue <= 100) checkValue = 250;
                    else if (checkValue <= 250) checkValue = 500;
                    else checkValue += 500;
                }
            }
            else
            {
                var rating = statistics.Rating;
                var streakRating = levelGenerator.CalculateStreakRating(statistics.StreakCount);
                AddRating(rating, streakRating, ref totalStarCount, ref totalGoldCount);
            }
        }

        /// <summary>
        /// A rating of 0.6 gives floor(3.0) = 3 stars and 0 gold; a rating of 1.0 gives 5 stars and
        /// 5 gold.
        /// </summary>
        private static void AddRating(float starRating, float streakRating, ref int totalStarCount, ref int totalGoldCount)
        {
            totalStarCount += RatingToStarCount(starRating);
            totalGoldCount += RatingToGoldCount(starRating, streakRating);
        }
    }
}
