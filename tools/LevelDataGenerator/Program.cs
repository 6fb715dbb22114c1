// LevelDataGenerator: writes the level data the journey reads, Content/Data/journey_N.pbon
// (N = 1..25, 1000 levels each) with the harder variants journey_1-1.pbon and journey_1-2.pbon
// for levels 5-200, and Content/Data/unsolvable.pbon, all with the game's own
// JourneyReaderWriter and SeedValidator, so the files are in the format the game reads.
// Placeholder data: no solutions are stored (the game checks for their absence), the seed
// list is empty (the validator then accepts every seed), and the level parameters follow the
// ladder below.
//
// Usage: dotnet run --project tools/LevelDataGenerator -- <Content folder>

using System;
using System.Collections.Generic;
using System.IO;
using MatchSolitaire.Model;
using NorreTo.Serialization.PortableBinary;

namespace LevelDataGenerator
{
    internal static class Program
    {
        const int TableCount = 25;
        const int LevelsPerTable = 1000;
        const int FirstDifficultyLevel = 5;
        const int LastDifficultyLevel = 200;

        /// <summary>
        /// Seeds are drawn below this: the validator's mask without a seed list (2^20 - 1).
        /// </summary>
        const int SeedLimit = 1 << 20;

        /// <summary>
        /// The ladder of games, easiest first: the free-play levels (LevelGenerator) with two-
        /// and three-card matches between them. A level's rung rises with its number; harder
        /// difficulty variants stand one or two rungs higher.
        /// </summary>
        static readonly CardGameParameters[] Ladder =
        {
            CardGameParameters.Create(3, 1, 5),
            CardGameParameters.Create(4, 1, 8),
            CardGameParameters.Create(2, 2, 10),
            CardGameParameters.Create(4, 2, 10),
            CardGameParameters.Create(3, 3, 12),
            CardGameParameters.Create(4, 2, 13),
            CardGameParameters.Create(4, 3, 13, GameType.HalfDeal),
            CardGameParameters.Create(4, 4, 13),
            CardGameParameters.Create(4, 4, 13, GameType.Closed),
            CardGameParameters.Create(4, 4, 26),
            CardGameParameters.Create(4, 4, 26, GameType.Closed | GameType.Blockers),
        };

        /// <summary>
        /// The three tutorial levels, as TutorialGame builds them.
        /// </summary>
        static readonly CardGameParameters[] Tutorial =
        {
            CardGameParameters.Create(3, 1, 5),
            CardGameParameters.Create(3, 1, 3),
            CardGameParameters.Create(3, 1, 5),
        };

        static int Main(string[] args)
        {
            if (args.Length != 1)
            {
                Console.Error.WriteLine("usage: LevelDataGenerator <Content folder>");
                return 2;
            }

            string data = Path.Combine(Path.GetFullPath(args[0]), "Data");
            Directory.CreateDirectory(data);

            var readerWriter = new JourneyReaderWriter();
            for (int table = 1; table <= TableCount; table++)
            {
                WriteTable(readerWriter, Path.Combine(data, "journey_" + table + ".pbon"), table, 0);
                if ((table - 1) * LevelsPerTable < LastDifficultyLevel)
                {
                    WriteTable(readerWriter, Path.Combine(data, "journey_" + table + "-1.pbon"), table, 1);
                    WriteTable(readerWriter, Path.Combine(data, "journey_" + table + "-2.pbon"), table, 2);
                }
            }

            using (var stream = File.Create(Path.Combine(data, "unsolvable.pbon")))
            {
                new SeedValidator(new Dictionary<CardGameParameters, SeedList>()).WriteTo(new PortableBinaryObjectWriter(stream));
            }

            Console.WriteLine("LevelDataGenerator: {0} levels in {1}", TableCount * LevelsPerTable, data);
            return 0;
        }

        /// <summary>
        /// A difficulty variant holds the same levels; those from 5 to 200 stand higher on the
        /// ladder.
        /// </summary>
        static void WriteTable(JourneyReaderWriter readerWriter, string path, int table, int extraDifficulty)
        {
            var levels = new List<JourneyLevelInfo>(LevelsPerTable);
            for (int index = 0; index < LevelsPerTable; index++)
            {
                int level = (table - 1) * LevelsPerTable + index + 1;
                int difficulty = level >= FirstDifficultyLevel && level <= LastDifficultyLevel ? extraDifficulty : 0;
                levels.Add(new JourneyLevelInfo(GetParameters(level, difficulty), GetSeed(level)));
            }

            using (var stream = File.Create(path))
            {
                readerWriter.WriteTo(stream, levels);
            }
        }

        /// <summary>
        /// Past the tutorial a level climbs one rung every 25 levels, varying one rung down or up
        /// from level to level; from level 250 on it is any of the upper five rungs.
        /// </summary>
        static CardGameParameters GetParameters(int level, int extraDifficulty)
        {
            if (level <= Tutorial.Length)
                return Tutorial[level - 1];

            int rung = level < 250
                ? 1 + level / 25 + (int)(Mix(level) % 3) - 1
                : Ladder.Length - 5 + (int)(Mix(level) % 5);
            rung += extraDifficulty;
            return Ladder[Math.Min(Math.Max(rung, 1), Ladder.Length - 1)];
        }

        /// <summary>
        /// A fixed, non-zero seed per level.
        /// </summary>
        static int GetSeed(int level)
        {
            return 1 + (int)(Mix(level * 7919 + 17) % (SeedLimit - 1));
        }

        static uint Mix(int value)
        {
            unchecked
            {
                uint x = (uint)value * 0x9E3779B1u;
                x ^= x >> 15;
                x *= 0x85EBCA77u;
                x ^= x >> 13;
                x *= 0xC2B2AE3Du;
                x ^= x >> 16;
                return x;
            }
        }
    }
}
