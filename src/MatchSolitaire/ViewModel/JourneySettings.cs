/*
 * Holds the player's journey progress and inventory as an immutable snapshot: level indices,
 * coins, stars, five item counts, an ads-removed flag, offerwall credits and two achievement
 * tallies. Every change goes through a Set, Subtract or Add method that copies all fields into a
 * new instance through the single private constructor. That constructor adds one to the version it
 * receives, so each derived snapshot carries a higher Version than its source. FromBytes and
 * ToBytes move a snapshot to and from a portable binary object keyed by MemberKeys, and Default is
 * returned when there is nothing to read.
 */
using System;
using System.IO;

using NorreTo.Serialization;
using NorreTo.Serialization.PortableBinary;

namespace MatchSolitaire.ViewModel
{
    /// <summary>
    /// Fields are readonly, so a caller holding an old reference keeps seeing the old values after
    /// a Set call. Only the returned instance reflects the change.
    /// </summary>
    internal sealed class JourneySettings
    {
        /// <summary>
        /// The starting snapshot passes version 0, so its Version is 1. It begins on level 1 with
        /// three of each item and an offerwall credit count of -1.
        /// </summary>
        public static readonly JourneySettings Default = new JourneySettings(
            version: 0,
            currentLevelIndex: 1,
            furthestLevelIndex: 1,
            coinCount: 0,
            starCount: 0,
            swapItemCount: 3,
            shuffleItemCount: 3,
            wildItemCount: 3,
            collectItemCount: 3,
            hintItemCount: 3,
            isRemoveAdsPurchased: false,
            offerwallCreditsCount: -1,
            perfectGamesCount: 0,
            worldRecordsCount: 0);

        /// <summary>
        /// Always one more than the value handed to the constructor. SetVersion is the only way to
        /// land on an exact value.
        /// </summary>
        public readonly ulong Version;

        public readonly int CurrentLevelIndex;
        public readonly int FurthestLevelIndex;

        public readonly int CoinCount;
        public readonly int StarCount;

        /// <summary>
        /// Filled from the constructor's swapItemCount parameter and stored under
        /// MemberKeys.SwapItemCount, so the sink count and the swap key carry the same value from
        /// end to end.
        /// </summary>
        public readonly int SinkItemCount;
        public readonly int ShuffleItemCount;
        public readonly int WildItemCount;
        public readonly int CollectItemCount;
        public readonly int HintItemCount;
        /// <summary>
        /// -1 both in Default and when the member is missing from stored data, which keeps an unset
        /// count apart from a stored zero.
        /// </summary>
        public readonly int OfferwallCreditsCount;

        public readonly bool IsRemoveAdsPurchased;
        public readonly int PerfectGamesCount;
        public readonly int WorldRecordsCount;

        private JourneySettings(
            ulong version,
            int currentLevelIndex,
            int furthestLevelIndex,
            int coinCount,
            int starCount,
            int swapItemCount,
            int shuffleItemCount,
            int wildItemCount,
            int collectItemCount,
            int hintItemCount,
            bool isRemoveAdsPurchased,
            int offerwallCreditsCount,
            int perfectGamesCount,
            int worldRecordsCount)
        {
            // This increment advances Version on every copy. A snapshot at Version 4 passed
            // through SetCoinCount yields Version 5, and a ToBytes/FromBytes round trip of Version
            // 5 yields 6.
            Version = version + 1;

            CurrentLevelIndex = currentLevelIndex;
            FurthestLevelIndex = furthestLevelIndex;

            CoinCount = coinCount;
            StarCount = starCount;

            SinkItemCount = swapItemCount;
            ShuffleItemCount = shuffleItemCount;
            WildItemCount = wildItemCount;
            CollectItemCount = collectItemCount;
            HintItemCount = hintItemCount;

            IsRemoveAdsPurchased = isRemoveAdsPurchased;
            OfferwallCreditsCount = offerwallCreditsCount;

            PerfectGamesCount = perfectGamesCount;
            WorldRecordsCount = worldRecordsCount;
        }

        public JourneySettings SetVersion(ulong version)
        {
            // Passes version - 1 so the constructor's +1 lands on exactly the requested value:
            // SetVersion(9) yields Version 9. For 0, in an unchecked context, the subtraction
            // wraps to ulong.MaxValue and the +1 wraps back to 0.
            return new JourneySettings(
                version - 1,
                CurrentLevelIndex,
                FurthestLevelIndex,
                CoinCount,
                StarCount,
                SinkItemCount,
                ShuffleItemCount,
                WildItemCount,
                CollectItemCount,
                HintItemCount,
                IsRemoveAdsPurchased,
                OfferwallCreditsCount,
                PerfectGamesCount,
                WorldRecordsCount);
        }

        public JourneySettings SetCurrentLevel(int levelIndex)
        {
            // The furthest level only ever grows here. With FurthestLevelIndex 12,
            // SetCurrentLevel(15) makes both values 15, while SetCurrentLevel(3) sets current to 3
            // and keeps furthest at 12.
            return new JourneySettings(
                Version,
                levelIndex,
                levelIndex > FurthestLevelIndex ? levelIndex : FurthestLevelIndex,
                CoinCount,
                StarCount,
                SinkItemCount,
                ShuffleItemCount,
                WildItemCount,
                CollectItemCount,
                HintItemCount,
                IsRemoveAdsPurchased,
                OfferwallCreditsCount,
                PerfectGamesCount,
                WorldRecordsCount);
        }

        /// <summary>
        /// Unlike SetCurrentLevel, this writes the furthest index as given, so it can lower it.
        /// CurrentLevelIndex is left as is, even if it ends up above the new furthest value.
        /// </summary>
        public JourneySettings SetFurthestLevel(int levelIndex)
        {
            return new JourneySettings(
                Version,
                CurrentLevelIndex,
                levelIndex,
                CoinCount,
                StarCount,
                SinkItemCount,
                ShuffleItemCount,
                WildItemCount,
                CollectItemCount,
                HintItemCount,
                IsRemoveAdsPurchased,
                OfferwallCreditsCount,
                PerfectGamesCount,
                WorldRecordsCount);
        }

        /// <summary>
        /// Each Set method replaces one field and copies the rest in the constructor's positional
        /// order. Adding a field means extending the constructor and every one of these calls, plus
        /// FromBytes, ToBytes and MemberKeys.
        /// </summary>
        public JourneySettings SetCoinCount(int coinCount)
        {
            return new JourneySettings(
                Version,
                CurrentLevelIndex,
                FurthestLevelIndex,
                coinCount,
                StarCount,
                SinkItemCount,
                ShuffleItemCount,
                WildItemCount,
                CollectItemCount,
                HintItemCount,
                IsRemoveAdsPurchased,
                OfferwallCreditsCount,
                PerfectGamesCount,
                WorldRecordsCount);
        }

        /// <summary>
        /// Plain subtraction with no lower bound: 10 coins minus 25 gives -15.
        /// </summary>
        public JourneySettings SubtractCoinCount(int coinCount)
        {
            return SetCoinCount(CoinCount - coinCount);
        }

        public JourneySettings SetStarCount(int starCount)
        {
            return new JourneySettings(
                Version,
                CurrentLevelIndex,
                FurthestLevelIndex,
                CoinCount,
                starCount,
                SinkItemCount,
                ShuffleItemCount,
                WildItemCount,
                CollectItemCount,
                HintItemCount,
                IsRemoveAdsPurchased,
                OfferwallCreditsCount,
                PerfectGamesCount,
                WorldRecordsCount);
        }

        /// <summary>
        /// This is the value written under the SwapItemCount key.
        /// </summary>
        public JourneySettings SetSinkItemCount(int sinkItemCount)
        {
            return new JourneySettings(
                Version,
                CurrentLevelIndex,
                FurthestLevelIndex,
                CoinCount,
                StarCount,
                sinkItemCount,
                ShuffleItemCount,
                WildItemCount,
                CollectItemCount,
                HintItemCount,
                IsRemoveAdsPurchased,
                OfferwallCreditsCount,
                PerfectGamesCount,
                WorldRecordsCount);
        }

        public JourneySettings SetShuffleItemCount(int shuffleItemCount)
        {
            return new JourneySettings(
                Version,
                CurrentLevelIndex,
                FurthestLevelIndex,
                CoinCount,
                StarCount,
                SinkItemCount,
                shuffleItemCount,
                WildItemCount,
                CollectItemCount,
                HintItemCount,
                IsRemoveAdsPurchased,
                OfferwallCreditsCount,
                PerfectGamesCount,
                WorldRecordsCount);
        }

        public JourneySettings SetWildItemCount(int wildItemCount)
        {
            return new JourneySettings(
                Version,
                CurrentLevelIndex,
                FurthestLevelIndex,
                CoinCount,
                StarCount,
                SinkItemCount,
                ShuffleItemCount,
                wildItemCount,
                CollectItemCount,
                HintItemCount,
                IsRemoveAdsPurchased,
                OfferwallCreditsCount,
                PerfectGamesCount,
                WorldRecordsCount);
        }

        public JourneySettings SetCollectItemCount(int collectItemCount)
        {
            return new JourneySettings(
                Version,
                CurrentLevelIndex,
                FurthestLevelIndex,
                CoinCount,
                StarCount,
                SinkItemCount,
                ShuffleItemCount,
                WildItemCount,
                collectItemCount,
                HintItemCount,
                IsRemoveAdsPurchased,
                OfferwallCreditsCount,
                PerfectGamesCount,
                WorldRecordsCount);
        }

        public JourneySettings SetHintItemCount(int hintItemCount)
        {
            return new JourneySettings(
                Version,
                CurrentLevelIndex,
                FurthestLevelIndex,
                CoinCount,
                StarCount,
                SinkItemCount,
                ShuffleItemCount,
                WildItemCount,
                CollectItemCount,
                hintItemCount,
                IsRemoveAdsPurchased,
                OfferwallCreditsCount,
                PerfectGamesCount,
                WorldRecordsCount);
        }

        public JourneySettings SetOfferwallCreditsCount(int offerwallCreditsCount)
        {
            return new JourneySettings(
                Version,
                CurrentLevelIndex,
                FurthestLevelIndex,
                CoinCount,
                StarCount,
                SinkItemCount,
                ShuffleItemCount,
                WildItemCount,
                CollectItemCount,
                HintItemCount,
                IsRemoveAdsPurchased,
                offerwallCreditsCount,
                PerfectGamesCount,
                WorldRecordsCount);
        }

        /// <summary>
        /// Adds a store product's coins and each item count to the current totals. The ads-removed
        /// flag is ORed, so once true it stays true whatever later products carry. A null product
        /// throws before any copy is made. Stars, level indices, offerwall credits and the two
        /// tallies carry over unchanged.
        /// </summary>
        public JourneySettings AddPurchasedItems(StoreProductInfo productInfo)
        {
            if (productInfo == null)
                throw new ArgumentNullException(nameof(productInfo));

            return new JourneySettings(
                Version,
                CurrentLevelIndex,
                FurthestLevelIndex,
                CoinCount + productInfo.CoinCount,
                StarCount,
                SinkItemCount + productInfo.SinkCount,
                ShuffleItemCount + productInfo.ShuffleCount,
                WildItemCount + productInfo.WildCount,
                CollectItemCount + productInfo.CollectCount,
                HintItemCount + productInfo.HintCount,
                IsRemoveAdsPurchased || productInfo.DoRemoveAds,
                OfferwallCreditsCount,
                PerfectGamesCount,
                WorldRecordsCount);
        }

        public JourneySettings SetPerfectGamesCount(int perfectGamesCount)
        {
            return new JourneySettings(
                Version,
                CurrentLevelIndex,
                FurthestLevelIndex,
                CoinCount,
                StarCount,
                SinkItemCount,
                ShuffleItemCount,
                WildItemCount,
                CollectItemCount,
                HintItemCount,
                IsRemoveAdsPurchased,
                OfferwallCreditsCount,
                perfectGamesCount,
                WorldRecordsCount);
        }

        public JourneySettings SetWorldRecordsCount(int worldRecordsCount)
        {
            return new JourneySettings(
                Version,
                CurrentLevelIndex,
                FurthestLevelIndex,
                CoinCount,
                StarCount,
                SinkItemCount,
                ShuffleItemCount,
                WildItemCount,
                CollectItemCount,
                HintItemCount,
                IsRemoveAdsPurchased,
                OfferwallCreditsCount,
                PerfectGamesCount,
                worldRecordsCount);
        }

        /// <summary>
        /// Returns Default for null or empty bytes, and also when the data does not open with an
        /// object. Otherwise every field comes from the stream or from the local fallbacks below,
        /// not from Default.
        /// </summary>
        public static JourneySettings FromBytes(byte[] bytes)
        {
            JourneySettings journeySettings = Default;

            if (bytes == null || bytes.Length == 0) return journeySettings;

            using (var stream = new MemoryStream(bytes))
            {
                var reader = new PortableBinaryObjectReader(stream);
                if (reader.ReadStartObject())
                {
                    // Fallbacks for members absent from the stream differ from Default. Item
                    // counts start at 0 rather than 3, the current level starts at -1 as a
                    // not-stored marker, and offerwall credits start at -1.
                    var version = 0ul;
                    var currentLevelIndex = -1;
                    var furthestLevelIndex = 0;
                    var coinCount = 0;
                    var swapItemCount = 0;
                    var shuffleItemCount = 0;
                    var wildItemCount = 0;
                    var collectItemCount = 0;
                    var hintItemCount = 0;
                    var starCount = 0;
                    var isRemoveAdsPurchased = false;
                    var offerwallCreditsCount = -1;
                    var perfectGamesCount = 0;
                    var worldRecordsCount = 0;

                    // Members may arrive in any order. Keys that match no branch are not read into
                    // any field.
                    while (reader.MoveToNextMember())
                    {
                        if (reader.MemberKey == MemberKeys.Version)
                        {
                            version = reader.ReadValueAsUInt64();
                        }
                        else if (reader.MemberKey == MemberKeys.CurrentLevelIndex)
                        {
                            currentLevelIndex = reader.ReadValueAsInt32();
                        }
                        else if (reader.MemberKey == MemberKeys.FurthestLevelIndex)
                        {
                            furthestLevelIndex = reader.ReadValueAsInt32();
                        }
                        else if (reader.MemberKey == MemberKeys.CoinCount)
                        {
                            coinCount = reader.ReadValueAsInt32();
                        }
                        else if (reader.MemberKey == MemberKeys.StarCount)
                        {
                            starCount = reader.ReadValueAsInt32();
                        }
                        else if (reader.MemberKey == MemberKeys.SwapItemCount)
                        {
                            swapItemCount = reader.ReadValueAsInt32();
                        }
                        else if (reader.MemberKey == MemberKeys.ShuffleItemCount)
                        {
                            shuffleItemCount = reader.ReadValueAsInt32();
                        }
                        else if (reader.MemberKey == MemberKeys.WildItemCount)
                        {
                            wildItemCount = reader.ReadValueAsInt32();
                        }
                        else if (reader.MemberKey == MemberKeys.CollectItemCount)
                        {
                            collectItemCount = reader.ReadValueAsInt32();
                        }
                        else if (reader.MemberKey == MemberKeys.HintItemCount)
                        {
                            hintItemCount = reader.ReadValueAsInt32();
                        }
                        else if (reader.MemberKey == MemberKeys.IsAdsRemovedPurchased)
                        {
                            isRemoveAdsPurchased = reader.ReadValueAsBoolean();
                        }
                        else if (reader.MemberKey == MemberKeys.OfferwallCreditsCount)
                        {
                            offerwallCreditsCount = reader.ReadValueAsInt32();
                        }
                        else if (reader.MemberKey == MemberKeys.PerfectGamesCount)
                        {
                            perfectGamesCount = reader.ReadValueAsInt32();
                        }
                        else if (reader.MemberKey == MemberKeys.WorldRecordsCount)
                        {
                            worldRecordsCount = reader.ReadValueAsInt32();
                        }
                    }
                    reader.ReadEndObject();

                    // A missing or non-positive current level falls back to the furthest level.
                    // Stored furthest 9 with no current index gives current 9, and with neither
                    // stored both end at 0.
                    if (currentLevelIndex < 1)
                    {
                        currentLevelIndex = furthestLevelIndex;
                    }

                    // The stored version goes through the constructor, so the loaded snapshot's
                    // Version is one above what was saved.
                    journeySettings = new JourneySettings(
                        version,
                        currentLevelIndex,
                        furthestLevelIndex,
                        coinCount,
                        starCount,
                        swapItemCount,
                        shuffleItemCount,
                        wildItemCount,
                        collectItemCount,
                        hintItemCount,
                        isRemoveAdsPurchased,
                        offerwallCreditsCount,
                        perfectGamesCount,
                        worldRecordsCount);
                }
            }

            return journeySettings;
        }

        /// <summary>
        /// Writes every field as a member keyed by MemberKeys. FromBytes accepts members in any
        /// order, so the write order here may change, but the key numbers may not.
        /// </summary>
        public byte[] ToBytes()
        {
            using (var stream = new MemoryStream())
            {
                var writer = new PortableBinaryObjectWriter(stream);

                writer.WriteStartObject();
                writer.WriteMember(MemberKeys.Version, Version);
                writer.WriteMember(MemberKeys.CurrentLevelIndex, CurrentLevelIndex);
                writer.WriteMember(MemberKeys.FurthestLevelIndex, FurthestLevelIndex);
                writer.WriteMember(MemberKeys.CoinCount, CoinCount);
                writer.WriteMember(MemberKeys.StarCount, StarCount);
                writer.WriteMember(MemberKeys.SwapItemCount, SinkItemCount);
                writer.WriteMember(MemberKeys.ShuffleItemCount, ShuffleItemCount);
                writer.WriteMember(MemberKeys.WildItemCount, WildItemCount);
                writer.WriteMember(MemberKeys.CollectItemCount, CollectItemCount);
                writer.WriteMember(MemberKeys.HintItemCount, HintItemCount);
                writer.WriteMember(MemberKeys.IsAdsRemovedPurchased, IsRemoveAdsPurchased);
                writer.WriteMember(MemberKeys.OfferwallCreditsCount, OfferwallCreditsCount);
                writer.WriteMember(MemberKeys.PerfectGamesCount, PerfectGamesCount);
                writer.WriteMember(MemberKeys.WorldRecordsCount, WorldRecordsCount);
                writer.WriteEndObject();

                writer.Flush();
                return stream.ToArray();
            }
        }

        /// <summary>
        /// Wire keys for the stored members. Their numbers, not their names or order, tie stored
        /// bytes to fields. Renumbering one makes existing data decode into the wrong field or fall
        /// back to its default.
        /// </summary>
        private static class MemberKeys
        {
            public const int FurthestLevelIndex = 1;
            public const int CoinCount = 2;
            public const int SwapItemCount = 3;
            public const int ShuffleItemCount = 4;
            public const int WildItemCount = 5;
            public const int CollectItemCount = 6;
            public const int IsAdsRemovedPurchased = 7;
            public const int CurrentLevelIndex = 8;
            public const int StarCount = 9;
            public const int HintItemCount = 10;
            public const int OfferwallCreditsCount = 11;
            public const int Version = 12;
            public const int PerfectGamesCount = 13;
            public const int WorldRecordsCount = 14;
        }
    }
}
