// LevelDataGenerator: writes the level data the journey reads, Content/Data/journey_N.pbon
// (N = 1..25, 1000 levels each) with the harder variants journey_1-1.pbon and journey_1-2.pbon
// for levels 5-200, and Content/Data/unsolvable.pbon, all with the game's own
// JourneyReaderWriter and SeedValidator, so the files are in the format the game reads.
// Placeholder data: levels 4-100 of the tables that hold them store the solution the game's
// own GameSolver finds (a seed it cannot solve within its limit gives way to the next seed, so
// these levels are known to be winnable), for the hints and the world record; the tutorial's
// fixed deals (1-3) and the levels past 100 store none (the game checks for their absence).
// The seed list is empty (the validator then accepts every seed), and the level parameters
// follow the ladder below.
//
// Usage: dotnet run --project tools/LevelDataGenerator -- <Content folder>

using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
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
        /// The levels past the tutorial up to this one are solved, and store their solution.
        /// </summary>
        const int SolvedLevelCount = 100;

        /// <summary>
        /// The solver's limit for one seed, its estimate of the memory it uses (GameSolver
        /// ResourceLimit): it bounds the search by its size rather than by time, so every machine
        /// chooses the same seeds. 12 MB takes the least time in all: a smaller limit passes over
        /// more seeds, a larger one searches longer on seeds that are passed over anyway.
        /// </summary>
        const long SolverResourceLimit = 12L << 20;

        static int _solvedCount;
        static int _laterSeedCount;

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

            Console.WriteLine("LevelDataGenerator: {0} levels in {1}, {2} solved ({3} on a later seed)", TableCount * LevelsPerTable, data, _solvedCount, _laterSeedCount);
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

            // Solving takes nearly all of the time; each level is solved on its own, so the order
            // makes no difference.
            int solvedLevels = Math.Min(SolvedLevelCount - (table - 1) * LevelsPerTable, LevelsPerTable);
            Parallel.For(Tutorial.Length, solvedLevels, new ParallelOptions { MaxDegreeOfParallelism = Environment.ProcessorCount }, index =>
            {
                levels[index] = Solve(levels[index].GameParameters, levels[index].Seed);
            });

            using (var stream = File.Create(path))
            {
                readerWriter.WriteTo(stream, levels);
            }
        }

        /// <summary>
        /// Solves the game as the hint deals it again, from the seed alone; a seed the solver
        /// cannot solve within its limit gives way to the next one.
        /// </summary>
        static JourneyLevelInfo Solve(CardGameParameters parameters, int seed)
        {
            var solver = new GameSolver { ResourceLimit = SolverResourceLimit };
            solver.SetSolverParameters(parameters);
            Interlocked.Increment(ref _solvedCount);
            for (int attempt = 0; ; attempt++)
            {
                var game = CardGame.Create(parameters);
                game.Generate(seed);
                if (solver.Solve(game))
                {
                    if (attempt > 0)
                        Interlocked.Increment(ref _laterSeedCount);
                    return new JourneyLevelInfo(parameters, seed, SolutionEncoding.Default.ToBytes(game));
                }

                seed = seed % (SeedLimit - 1) + 1;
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
