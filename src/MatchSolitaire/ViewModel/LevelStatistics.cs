/*
 * Keeps per-level progress: the current seed, completion and skip counts, a float rating, a streak
 * count and a synced seed. FromBytes and ToBytes move it to and from a portable binary object
 * keyed by MemberKeys. Because it is a struct with public fields, each assignment copies it, so
 * changing a copy leaves Default and the original untouched.
 */
using NorreTo.Serialization;
using NorreTo.Serialization.PortableBinary;
using System.IO;

namespace MatchSolitaire.ViewModel
{
    public struct LevelStatistics
    {
        /// <summary>
        /// Default starts at seed 1 with everything else zero.
        /// </summary>
        public static readonly LevelStatistics Default = new LevelStatistics(1, 0, 0, 0.0f, 0, 0);

        public int CurrentSeed;
        public int CompletedCount;
        public int SkippedCount;
        public float Rating;
        public int StreakCount;
        public int SyncedSeed;

        private LevelStatistics(int currentSeed, int completedCount, int skippedCount, float rating, int streakCount, int syncedSeed)
        {
            CurrentSeed = currentSeed;
            CompletedCount = completedCount;
            SkippedCount = skippedCount;
            Rating = rating;
            StreakCount = streakCount;
            SyncedSeed = syncedSeed;
        }

        public static LevelStatistics FromBytes(byte[] bytes)
        {
            // Null or empty input yields Default, and so does data that does not open with an
            // object.
            if (bytes == null || bytes.Length == 0) return Default;

            var levelStatistics = Default;

            using (var stream = new MemoryStream(bytes))
            {
                var reader = new PortableBinaryObjectReader(stream);

                if (reader.ReadStartObject())
                {
                    // Absent members fall back to 0 here, not to Default, so a stream without
                    // CurrentSeed yields seed 0 rather than 1.
                    var currentSeed = 0;
                    var completedCount = 0;
                    var skippedCount = 0;
                    var rating = 0.0f;
                    var syncedSeed = 0;
                    var streakCount = 0;

                    while (reader.MoveToNextMember())
                    {
                        if (reader.MemberKey == MemberKeys.CurrentSeed)
                        {
                            currentSeed = reader.ReadValueAsInt32();
                        }
                        else if (reader.MemberKey == MemberKeys.CompletedCount)
                        {
                            completedCount = reader.ReadValueAsInt32();
                        }
                        else if (reader.MemberKey == MemberKeys.SkippedCount)
                        {
                            skippedCount = reader.ReadValueAsInt32();
                        }
                        else if (reader.MemberKey == MemberKeys.Rating)
                        {
                            // Rating is stored as a single-precision float and read back with
                            // ReadValueAsSingle, which matches the field's float type.
                            rating = reader.ReadValueAsSingle();
                        }
                        else if (reader.MemberKey == MemberKeys.StreakCount)
                        {
                            streakCount = reader.ReadValueAsInt32();
                        }
                        else if (reader.MemberKey == MemberKeys.SyncedSeed)
                        {
                            syncedSeed = reader.ReadValueAsInt32();
                        }
                    }
                    reader.ReadEndObject();

                    // The stored completion count is used unchanged.
                    int totalCompleted = completedCount;
                    
                    levelStatistics = new LevelStatistics(currentSeed, totalCompleted, skippedCount, rating, streakCount, syncedSeed);
                }
            }

            return levelStatistics;
        }

        public byte[] ToBytes()
        {
            using (var stream = new MemoryStream())
            {
                var writer = new PortableBinaryObjectWriter(stream);

                writer.WriteStartObject();
                // All six members are written every time. FromBytes matches them by key, so their
                // order here does not matter.
                writer.WriteMember(MemberKeys.CurrentSeed, CurrentSeed);
                writer.WriteMember(MemberKeys.CompletedCount, CompletedCount);
                writer.WriteMember(MemberKeys.SkippedCount, SkippedCount);
                writer.WriteMember(MemberKeys.Rating, Rating);
                writer.WriteMember(MemberKeys.StreakCount, StreakCount);
                writer.WriteMember(MemberKeys.SyncedSeed, SyncedSeed);
                writer.WriteEndObject();

                writer.Flush();
                return stream.ToArray();
            }
        }

        /// <summary>
        /// Wire keys for the stored members. Renumbering one makes saved data load into the wrong
        /// field or fall back to 0.
        /// </summary>
        private static class MemberKeys
        {
            public static readonly int CurrentSeed = 1;
            public static readonly int CompletedCount = 2;
            public static readonly int SkippedCount = 3;
            public static readonly int Rating = 4;
            public static readonly int StreakCount = 5;
            public static readonly int SyncedSeed = 6;
        }
    }
}
