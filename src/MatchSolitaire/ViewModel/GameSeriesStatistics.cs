/*
 * Tracks a player's rating and winning streak across numbered periods and stores them as portable
 * binary bytes. Two pairs of static methods roll saved statistics forward to a later period. The
 * smoothed pair uses exponential smoothing, and the linear pair adds a fixed step. In both pairs,
 * the ForCurrentPeriod method first builds the figures as of the previous period through its
 * ForPeriod partner. It then may swap in a candidate that already counts the pending score.
 * FromBytes and ToBytes turn values into bytes and back using the keys in MemberKeys.
 */
using NorreTo.Serialization.PortableBinary;
using Microsoft.Xna.Framework;
using System;
using System.IO;

namespace MatchSolitaire.ViewModel
{
	public struct GameSeriesStatistics
	{
		/// <summary>
		/// A period's score at or above this threshold extends the streak in every calculation
		/// below.
		/// </summary>
		public const float AlmostOne = 0.999f;

		public readonly int Period;
		public readonly float Rating;
		public readonly int Streak;
		public readonly float NextPeriodScore;
		public int CompletedCount;
        public readonly int StreakHigh;

		internal GameSeriesStatistics(int period, float rating, int streak, float nextPeriodScore, int completedCount, int streakHigh)
		{
			this.Period = period;
			this.Rating = rating;
			this.Streak = streak;
			this.NextPeriodScore = nextPeriodScore;

			// CompletedCount is raised to at least the streak. For example, streak 4 with
			// completedCount 2 stores 4.
			if (streak > completedCount)
				this.CompletedCount = streak;
			else
				this.CompletedCount = completedCount;

            this.StreakHigh = streakHigh;
        }

		/// <summary>
		/// These keys are written into saved bytes, so changing a value stops older bytes from
		/// being read into that field.
		/// </summary>
		static class MemberKeys
		{
			public static readonly int Rating = 1;
			public static readonly int Period = 2;
			public static readonly int NextPeriodScore = 3;
			public static readonly int Streak = 4;
			public static readonly int CompletedCount = 5;
            public static readonly int StreakHigh = 6;
        }

		/// <summary>
		/// A Period of 0 marks missing history, which both ForPeriod calculations treat as a reset.
		/// </summary>
		public static readonly GameSeriesStatistics Empty = new GameSeriesStatistics(0, 0, 0, 0, 0, 0);

		public static GameSeriesStatistics CalculateSmoothedStatisticsForPeriod(GameSeriesStatistics savedStatistics, float ratingAlpha, int period, float nextScore)
		{
			int savedStatisticsPeriod = savedStatistics.Period;
			float initRating = savedStatistics.Rating;
			int initStreak = savedStatistics.Streak;

			// If the saved period is 0 or less, there is no history, so the result starts from
			// zero.
			if (savedStatisticsPeriod <= 0)
			{
				initRating = 0;
				initStreak = 0;
			}
			else if (period > savedStatisticsPeriod)
			{
				// Blends the pending score into the rating and then boosts it by 2% up to 1. For
				// example, alpha 0.5, rating 0.4 and score 1.0 give 0.7, then 0.714.
				initRating = ratingAlpha * savedStatistics.NextPeriodScore + (1 - ratingAlpha) * initRating;
				initRating = (float)Math.Min(1, 1.02f * initRating);

				if (savedStatistics.NextPeriodScore >= AlmostOne)
					initStreak += 1;
				else
					initStreak = 0;

				int periodsMissed = period - (savedStatisticsPeriod + 1);

				// A gap longer than 30 periods wipes the history entirely.
				if (periodsMissed > 30)
				{
					initRating = 0;
					initStreak = 0;
				}
				else if (periodsMissed > 0)
				{
					// Each skipped period decays the rating by (1 - alpha). For example, 0.714
					// with two periods missed and alpha 0.5 gives about 0.1785.
					for (int t = 0; t < periodsMissed; t++)
						initRating = (1 - ratingAlpha) * initRating;

					initStreak = 0;
				}
			}

			return new GameSeriesStatistics(period, initRating, initStreak, nextScore, savedStatistics.CompletedCount, savedStatistics.StreakHigh);
		}

		public static GameSeriesStatistics CalculateSmoothedStatisticsForCurrentPeriod(GameSeriesStatistics savedStatistics, float ratingAlpha, int currentPeriod, bool isPeriodComplete)
		{
			// Passing currentPeriod - 1 with score 0 gives the figures as they stood before the
			// current period's score counts.
			GameSeriesStatistics curStatistics = CalculateSmoothedStatisticsForPeriod(savedStatistics, ratingAlpha, currentPeriod - 1, 0);

			// A candidate already moved into currentPeriod is built only when the saved record is
			// exactly one period behind.
			if (savedStatistics.Period == (currentPeriod - 1))
			{
				float nextRating = ratingAlpha * savedStatistics.NextPeriodScore + (1 - ratingAlpha) * savedStatistics.Rating;
				nextRating = (float)Math.Min(1, 1.02f * nextRating);

				// Unlike the ForPeriod methods, a score below AlmostOne leaves the streak as it is
				// here instead of setting it to 0.
				int nextStreak = savedStatistics.Streak;
				if (savedStatistics.NextPeriodScore >= AlmostOne)
					nextStreak += 1;

				var nextStatistics = new GameSeriesStatistics(currentPeriod, nextRating, nextStreak, 0, savedStatistics.CompletedCount, savedStatistics.StreakHigh);

				// The candidate is used once the period is complete, or earlier if it would
				// already raise the rating.
				if (isPeriodComplete || nextStatistics.Rating > curStatistics.Rating)
					curStatistics = nextStatistics;
			}

			return curStatistics;
		}

		public static GameSeriesStatistics CalculateLinearStatisticsForPeriod(GameSeriesStatistics savedStatistics, float ratingScorePerPeriod, int period, float nextScore)
		{
			int savedStatisticsPeriod = savedStatistics.Period;
			float initRating = savedStatistics.Rating;
			int initStreak = savedStatistics.Streak;

			if (savedStatisticsPeriod <= 0)
			{
				initRating = 0;
				initStreak = 0;
			}
			else if (period > savedStatisticsPeriod)
			{
				// Adds the pending score scaled by the per-period step. For example, rating 0.4,
				// score 0.5 and step 0.1 give 0.45.
				initRating += savedStatistics.NextPeriodScore * ratingScorePerPeriod;

				if (savedStatistics.NextPeriodScore >= AlmostOne)
					initStreak += 1;
				else
					initStreak = 0;

				int periodsMissed = period - (savedStatisticsPeriod + 1);

				if (periodsMissed > 100)
				{
					initRating = 0;
					initStreak = 0;
				}
				else if (periodsMissed > 0)
				{
					// Each missed period subtracts one step. For example, 0.45 with three periods
					// missed gives 0.15, and the clamp below keeps the result within 0 to 1.
					initRating -= periodsMissed * ratingScorePerPeriod;
					initStreak = 0;
				}
			}

			initRating = MathHelper.Clamp(initRating, 0, 1);
			return new GameSeriesStatistics(period, initRating, initStreak, nextScore, savedStatistics.CompletedCount, savedStatistics.StreakHigh);
		}

		public static GameSeriesStatistics CalculateLinearStatisticsForCurrentPeriod(GameSeriesStatistics savedStatistics, float ratingScorePerPeriod, int currentPeriod, bool isPeriodComplete)
		{
			GameSeriesStatistics curStatistics = CalculateLinearStatisticsForPeriod(savedStatistics, ratingScorePerPeriod, currentPeriod - 1, 0);

			if (savedStatistics.Period == (currentPeriod - 1))
			{
				float nextRating = savedStatistics.Rating + savedStatistics.NextPeriodScore * ratingScorePerPeriod;
				nextRating = MathHelper.Clamp(nextRating, 0, 1);

				int nextStreak = savedStatistics.Streak;
				if (savedStatistics.NextPeriodScore >= AlmostOne)
					nextStreak += 1;

				var nextStatistics = new GameSeriesStatistics(currentPeriod, nextRating, nextStreak, 0, savedStatistics.CompletedCount, savedStatistics.StreakHigh);

				if (isPeriodComplete || nextStatistics.Rating > curStatistics.Rating)
					curStatistics = nextStatistics;
			}

			return curStatistics;
		}

		public static GameSeriesStatistics FromBytes(byte[] bytes)
		{
			// Null or empty input gives Empty, and so does input whose object start is not read.
			if (bytes == null || bytes.Length == 0)
				return GameSeriesStatistics.Empty;

			var statistics = GameSeriesStatistics.Empty;

			using (var ms = new MemoryStream(bytes))
			{
				var reader = new PortableBinaryObjectReader(ms);
				if (reader.ReadStartObject())
				{
					float rating = 0;
					int period = 0;
					float nextPeriodScore = 0;
					int streak = 0;
					int completedCount = 0;
					int streakHigh = 0;

					// A member whose key is missing from the bytes keeps its default of 0. Members
					// with other keys are not read into any field.
					while (reader.MoveToNextMember())
					{
						if (reader.MemberKey == MemberKeys.Rating)
							rating = reader.ReadValueAsSingle();
						else if (reader.MemberKey == MemberKeys.Period)
							period = reader.ReadValueAsInt32();
						else if (reader.MemberKey == MemberKeys.NextPeriodScore)
							nextPeriodScore = reader.ReadValueAsSingle();
						else if (reader.MemberKey == MemberKeys.Streak)
							streak = reader.ReadValueAsInt32();
						else if (reader.MemberKey == MemberKeys.CompletedCount)
							completedCount = reader.ReadValueAsInt32();
						else if (reader.MemberKey == MemberKeys.StreakHigh)
							streakHigh = reader.ReadValueAsInt32();
					}

					reader.ReadEndObject();

					statistics = new GameSeriesStatistics(period, rating, streak, nextPeriodScore, completedCount, streakHigh);
				}
			}

			return statistics;
		}

		public byte[] ToBytes()
		{
			byte[] bytes;
			using (var ms = new MemoryStream())
			{
				var writer = new PortableBinaryObjectWriter(ms);

				writer.WriteStartObject();
				writer.WriteMember(MemberKeys.Rating, this.Rating);
				writer.WriteMember(MemberKeys.Period, this.Period);
				writer.WriteMember(MemberKeys.NextPeriodScore, this.NextPeriodScore);
				writer.WriteMember(MemberKeys.Streak, this.Streak);
				writer.WriteMember(MemberKeys.CompletedCount, this.CompletedCount);
                writer.WriteMember(MemberKeys.StreakHigh, this.StreakHigh);
                writer.WriteEndObject();

				// Flush runs before ToArray so the copied bytes hold everything the writer has
				// written.
				writer.Flush();

				bytes = ms.ToArray();
			}

			return bytes;
		}

		public override bool Equals(object obj)
		{
			return (obj is GameSeriesStatistics) && this == (GameSeriesStatistics)obj;
		}

		public override int GetHashCode()
		{
			// StreakHigh is left out of the hash. Values that == treats as equal still hash alike.
			return HashCode.Combine(Period, Rating, Streak, NextPeriodScore, CompletedCount);
		}

		public static bool operator ==(GameSeriesStatistics a, GameSeriesStatistics b)
		{
			// Compares all six fields, with exact float equality on Rating and NextPeriodScore.
			return a.Period == b.Period && a.Rating == b.Rating && a.Streak == b.Streak
				&& a.NextPeriodScore == b.NextPeriodScore && a.CompletedCount == b.CompletedCount &&
				a.StreakHigh == b.StreakHigh;
		}

		public static bool operator !=(GameSeriesStatistics a, GameSeriesStatistics b)
		{
			return a.Period != b.Period || a.Rating != b.Rating || a.Streak != b.Streak
				|| a.NextPeriodScore != b.NextPeriodScore || a.CompletedCount != b.CompletedCount ||
				a.StreakHigh != b.StreakHigh;
		}
	}
}
