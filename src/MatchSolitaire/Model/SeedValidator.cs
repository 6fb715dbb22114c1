/*
 * Answers whether a numbered deal for a given game setup is known to be solvable, using per-setup
 * SeedList tables that ReadFrom loads and WriteTo saves. Every query goes through TryGetSeedList,
 * which relaxes the setup before the lookup: it drops the Closed flag, and the HalfDeal flag when
 * needed. GetSeedStatus then checks the seed against the table's range and its unsolved list,
 * while GetSeedMask turns the table size into a bit mask.
 */
using System;
using System.Collections.Generic;
using NorreTo.Serialization;

namespace MatchSolitaire.Model
{
    public sealed class SeedValidator
    {
        private Dictionary<CardGameParameters, SeedList> _seedLists;

        public SeedValidator(Dictionary<CardGameParameters, SeedList> seedLists)
        {
            if (seedLists == null)
            {
                throw new ArgumentNullException("seedLists");
            }
            _seedLists = seedLists;
        }

        /// <summary>
        /// Returns NotInitialized only when no tables are loaded. It returns Unknown when no table
        /// fits the setup or the seed lies outside [0, Count). Otherwise it returns KnownUnsolvable
        /// if the seed's bytes are in the unsolved list and KnownSolvable if not, so every in-range
        /// seed that is not listed counts as solvable.
        /// </summary>
        public SeedStatus GetSeedStatus(CardGameParameters parameters, int seed)
        {
            if (_seedLists == null || _seedLists.Count == 0)
            {
                return SeedStatus.NotInitialized;
            }

            SeedStatus status;
            SeedList seedList;
            if (TryGetSeedList(parameters, out seedList))
            {
                if (seed >= 0 && seed < seedList.Count)
                {
                    // The unsolved list holds seeds as three big-endian bytes, so seed 70000
                    // (0x011170) is looked up as {0x01, 0x11, 0x70}.
                    var seedBytes = ToBigEndianBytes(seed);
                    if (seedList.UnsolvedSeeds.Contains(seedBytes))
                    {
                        status = SeedStatus.KnownUnsolvable;
                    }
                    else
                    {
                        status = SeedStatus.KnownSolvable;
                    }
                }
                else
                {
                    status = SeedStatus.Unknown;
                }
            }
            else
            {
                status = SeedStatus.Unknown;
            }

            return status;
        }

        /// <summary>
        /// Count is a power of two, so Count - 1 has every lower bit set, e.g. Count 4096 gives
        /// 0xFFF. With no matching table, including when none are loaded, the mask covers 20 bits:
        /// (1 &lt;&lt; 20) - 1 = 1048575.
        /// </summary>
        public int GetSeedMask(CardGameParameters parameters)
        {
            int seedMask;
            SeedList seedList;
            if (TryGetSeedList(parameters, out seedList))
            {
                seedMask = seedList.Count - 1;
            }
            else
            {
                seedMask = (1 << 20) - 1;
            }

            return seedMask;
        }

        private bool TryGetSeedList(CardGameParameters parameters, out SeedList seedList)
        {
            seedList = null;
            if (_seedLists == null || _seedLists.Count == 0)
            {
                return false;
            }

            // The Closed flag is removed before any lookup, so setups that differ only in Closed
            // share one table.
            if (parameters.GameType.HasFlag(GameType.Closed))
            {
                parameters = CardGameParameters.Create(parameters.MatchSize, parameters.SuitCount, parameters.DeckCount, parameters.GameType & ~GameType.Closed);
            }

            // A second lookup without HalfDeal happens only when the first one misses and HalfDeal
            // is set. For example, Closed|HalfDeal tries HalfDeal first and then no flag.
            if (!(_seedLists.TryGetValue(parameters, out seedList)) && parameters.GameType.HasFlag(GameType.HalfDeal))
            {
                parameters = CardGameParameters.Create(parameters.MatchSize, parameters.SuitCount, parameters.DeckCount, parameters.GameType & ~GameType.HalfDeal);
                _seedLists.TryGetValue(parameters, out seedList);
            }

            return seedList != null;
        }

        /// <summary>
        /// Keeps only the low 24 bits, most significant byte first; any higher bits are dropped.
        /// </summary>
        private byte[] ToBigEndianBytes(int value)
        {
            return new byte[]
            {
                (byte)(value >> (2 * 8)),
                (byte)(value >> (1 * 8)),
                (byte)(value >> (0 * 8))
            };
        }

        public static SeedValidator ReadFrom(IObjectReader reader)
        {
            if (reader == null)
            {
                throw new ArgumentNullException("reader");
            }

            var seedLists = new Dictionary<CardGameParameters, SeedList>();
            if (reader.ReadStartObject())
            {
                while (reader.MoveToNextMember())
                {
                    if (reader.MemberKey == MemberKey.SeedList && reader.ReadStartArray())
                    {
                        // Each table takes three consecutive array values: setup, size and
                        // unsolved list. The reader therefore steps to the next value between the
                        // parts instead of treating each part as its own entry.
                        while (reader.MoveToNextArrayValue())
                        {
                            var gameParameters = CardGameParameters.ReadFrom(reader);
                            reader.MoveToNextArrayValue();
                            var alignment = reader.ReadValueAsInt32();
                            reader.MoveToNextArrayValue();
                            var unsolvedSeeds = ByteArrayList.ReadFrom(reader);
                            // A setup that appears twice makes Dictionary.Add throw
                            // ArgumentException, and a size that is not a power of two makes the
                            // SeedList constructor throw.
                            seedLists.Add(gameParameters, new SeedList(alignment, unsolvedSeeds));
                        }
                        reader.ReadEndArray();
                    }
                }
                reader.ReadEndObject();
            }
            return new SeedValidator(seedLists);
        }

        public void WriteTo(IObjectWriter writer)
        {
            if (writer == null)
            {
                throw new ArgumentNullException("writer");
            }

            writer.WriteStartObject();
            writer.WriteStartMember(MemberKey.SeedList);
            writer.WriteStartArray();
            // Writes the same flat triples that ReadFrom expects, in dictionary enumeration order.
            foreach (var entry in _seedLists)
            {
                entry.Key.WriteTo(writer);
                writer.WriteValue(entry.Value.Count);
                entry.Value.UnsolvedSeeds.WriteTo(writer);
            }
            writer.WriteEndArray();
            writer.WriteEndMember();
            writer.WriteEndObject();
        }

        private static class MemberKey
        {
            public const int SeedList = 1;
        }
    }
}
