/*
 * Models the player's progress through a fixed sequence of numbered levels that are grouped into
 * sections, each tied to a collectible. It also keeps the coin, star and power-up balances. Every
 * balance change reads the cached JourneySettings, builds an updated copy and stores it through
 * UpdateSettings, which persists it under SaveName and raises SettingsChanged. Most of these
 * read-modify-write steps run under one lock object. Level data is read lazily from bundled data
 * files one level at a time, with a difficulty suffix for levels 5 to 200. CompleteLevel ties
 * these together: it advances progress, refreshes collectible states, records perfect games and
 * world records, and reports the result to the game client.
 */
using System;
using System.Collections.Generic;
using NorreTo.Library;
using NorreTo.PlatformServices;
using NorreTo.Store;
using System.Security.Cryptography;
using System.IO;
using MatchSolitaire.Model;
using NorreTo.Diagnostics;
using MatchSolitaire.View;
using Microsoft.Xna.Framework;
using MatchSolitaire.Advertising;
using MatchSolitaire.Analytics;

namespace MatchSolitaire.ViewModel
{
    /// <summary>
    /// Represents the journey.
    /// </summary>
    sealed internal class Journey
    {
        /// <summary>
        /// Ordered sections of the active journey. The list is null until InitializeSections builds
        /// it, and ConfigureDemoJourney swaps it between the main and demo lists.
        /// </summary>
        private List<JourneySection> _journeySections = null;

        // Journey management
        private int _journeyLevelsCount;
        /// <summary>
        /// Coins charged per event ticket; CanPurchaseEventTickets and PurchaseEventTickets
        /// multiply the ticket count by it.
        /// </summary>
        public const int EventTicketPrice = 100;

        /// <summary>
        /// Single-entry cache for GetLevel. It is cleared whenever the difficulty or the active
        /// section list changes, because both affect what ReadLevel returns.
        /// </summary>
        private JourneyLevel _cachedLevel;

        /// <summary>
        /// Level indexes are 1-based (the first section starts at level 1), so these thresholds
        /// compare directly against CurrentLevelIndex and FurthestLevelIndex values.
        /// </summary>
        public const int LastTutorialLevel = 3;
        public const int FirstFullLevelIndex = 4;
        public const int FirstHintLevelIndex = 5;
        public const int FirstHomeScreenLevelIndex = 5;
        public const int FirstAutoPlayLevelIndex = 6;
        public const int FirstCoinLevelIndex = 7;
        public const int IntroduceProgressLevelIndex = 6;
        public const int DifficultySelectionLevelIndex = 5;
        public const int DifficultyFeedbackLevelIndex = 8;
        public const int PreviewDailyLevelIndex = 11;
        public const int PreviewTeamEventLevelIndex = 26;
        public const int FirstCharacterUnlockLevelIndex = 0;
        public const int LastFreeHintLevelIndex = 10;
        public const int FirstJackpotLevel = 50;
        public const int FirstDailyChallengeLevelIndex = 20;
        public const int FirstStatisticsLevel = 26;
        public const int PlayModesUnlockLevel = 10;
        public const int TeamEventLevel = 50;

        /// <summary>
        /// Scratch state carried from StartJourneySection to EndJourneySection while
        /// InitializeSections builds the list; it has no meaning outside that build.
        /// </summary>
        private string _sectionName;
        private Collectible _sectionCollectible;
        private PowerUp[] _sectionPowerUps;
        private int _sectionStartLevelIndex;
        private List<JourneySubsection> _subsections;

        /// <summary>
        /// Initializes a new instance of the Journey class.
        /// </summary>
        private Journey(string saveName)
        {
            // The replay save name is derived by suffix, e.g. "journey_main" gives
            // "journey_main_replay" for Main.
            SaveName = saveName;
            ReplaySaveName = saveName + "_replay";
        }

        /// <summary>
        /// Builds the sections once, then brings the collectible flags in line with current
        /// progress. UnlockCollectibles walks Sections, so the sections must exist before it runs.
        /// </summary>
        public void Initialize()
        {
            InitializeSections();
            UnlockCollectibles();
        }

        /// <summary>
        /// Updates the unlocked and selectable state of the section and subsection collectibles.
        /// </summary>
        private void UnlockCollectibles()
        {
            // A section's collectible takes both its unlocked and its selectable flag from the
            // same value. Subsection collectibles separate the two: any reached subsection is
            // unlocked, but only the furthest one can be selected.
            foreach (JourneySection journeySection in Sections)
            {
                bool isCollectibleUnlocked = journeySection.IsCollectibleUnlocked;

                journeySection.SectionCollectible.IsUnlocked = isCollectibleUnlocked;
                journeySection.SectionCollectible.IsSelectable = isCollectibleUnlocked;

                if (journeySection.HasSubsections)
                {
                    foreach (JourneySubsection journeySubsection in journeySection.Subsections)
                    {
                        journeySubsection.Collectible.IsUnlocked = journeySubsection.IsUnlocked;
                        journeySubsection.Collectible.IsSelectable = journeySubsection.IsFurthestSubsection;
                    }
                }
            }
        }

        /// <summary>
        /// Determines if the journey has been activated by the player.
        /// </summary>
        /// <value>Always <c>true</c>.</value>
        public static bool IsActive
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Gets the journey save name.
        /// </summary>
        /// <value>The journey save name.</value>
        public string SaveName { get; }

        /// <summary>
        /// Gets the replay save name.
        /// </summary>
        /// <value>The replay save name.</value>
        public string ReplaySaveName { get; }

        /// <summary>
        /// Gets the journey synchronization version number.
        /// </summary>
        public ulong SyncVersion
        {
            // Read from the cached settings. SyncDeviceStatistics accepts incoming values only
            // when their version is newer than this one.
            get { return GetSettings().Version; } 
        }

        /// <summary>
        /// Gets the coin count.
        /// </summary>
        /// <value>The coin count.</value>
        public int CoinCount
        {
            get
            {
                return GetSettings().CoinCount;
            }
        }

        public int OfferwallCreditsCount
        {
            get
            {
                return GetSettings().OfferwallCreditsCount;
            }
            // The setter stores the given count through UpdateSettings, replacing the old value
            // rather than adding to it, and does so without taking the lock.
            set
            {
                var settings = GetSettings().SetOfferwallCreditsCount(value);
                UpdateSettings(settings);
            }
        }

        /// <summary>
        /// Gets the star chest count.
        /// </summary>
        /// <value>The star chest count.</value>
        public int StarChestCount
        {
            get
            {
                return GetSettings().StarCount;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the star chest is full.
        /// </summary>
        /// <value><c>true</c> if the star chest is full; otherwise, <c>false</c>.</value>
        public bool IsStarChestFull
        {
            get
            {
                // 25 stars is the full threshold. The count itself is not capped here, so any
                // value above 25 also reads as full.
                return StarChestCount >= 25;
            }
        }

        public bool IsAdsRemovedPurchased
        {
            get
            {
                // A non-null override from Settings wins over the stored purchase flag in either
                // direction, so it can force the answer regardless of purchases.
                if (Settings.Instance.IsAdvertisingDisabledOverride != null)
                    return Settings.Instance.IsAdvertisingDisabledOverride.Value;

                return GetSettings().IsRemoveAdsPurchased;
            }
        }

        /// <summary>
        /// Gets an item count for presenting UI.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <returns>The item count.</returns>
        public int GetItemCount(PowerUp item)
        {
            // Undo returns -1 because no count is stored for it. Each other supported power-up
            // maps to its own settings field, and any other value throws NotSupportedException.
            JourneySettings settings = GetSettings();
            if (item == PowerUp.Undo)
                return -1;
            else if (item == PowerUp.Sink)
                return settings.SinkItemCount;
            else if (item == PowerUp.Shuffle)
                return settings.ShuffleItemCount;
            else if (item == PowerUp.Wild)
                return settings.WildItemCount;
            else if (item == PowerUp.Collect)
                return settings.CollectItemCount;
            else if (item == PowerUp.Hint)
                return settings.HintItemCount;
            else
                throw new NotSupportedException();
        }

        /// <summary>
        /// Determines if an item can be used.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <returns>true if it can be used; otherwise, false.</returns>
        public bool CanUseItem(PowerUp item, bool withPurchase = false)
        {
            // With withPurchase set, having enough coins for the item's Cost is enough even when
            // the owned count is zero. This check runs before the item type is looked at. Without
            // it, the answer is whether the owned count is positive, and a type not listed below,
            // such as Undo, throws NotSupportedException.
            JourneySettings settings = GetSettings();
            if (withPurchase && settings.CoinCount >= item.Cost)
                return true;
            else if (item == PowerUp.Sink)
                return settings.SinkItemCount > 0;
            else if (item == PowerUp.Shuffle)
                return settings.ShuffleItemCount > 0;
            else if (item == PowerUp.Wild)
                return settings.WildItemCount > 0;
            else if (item == PowerUp.Collect)
                return settings.CollectItemCount > 0;
            else if (item == PowerUp.Hint)
                return settings.HintItemCount > 0;
            else
                throw new NotSupportedException();
        }

        /// <summary>
        /// Uses an item, decrementing its count by one.
        /// </summary>
        /// <param name="item">The item.</param>
        public void UseItem(PowerUp item)
        {
            // Decrements without checking the count first. AddItemCount applies no lower bound, so
            // the caller decides beforehand whether the item may be used.
            AddItemCount(item, -1);
        }

        /// <summary>
        /// Undoes a use of an item, incrementing its count by one.
        /// </summary>
        /// <param name="item">The item.</param>
        public void UndoUseItem(PowerUp item)
        {
            AddItemCount(item, 1);
        }

        /// <summary>
        /// Adds to an item count.
        /// </summary>
        /// <param name="item">The item.</param>
        private void AddItemCount(PowerUp item, int count)
        {
            // The lock keeps the read of the current count and the write of the new settings
            // together. Without it, two concurrent adjustments could both start from the same old
            // count and one change would be lost.
            lock (_syncObject)
            {
                JourneySettings settings = GetSettings();
                if (item == PowerUp.Sink)
                    settings = settings.SetSinkItemCount(settings.SinkItemCount + count);
                else if (item == PowerUp.Shuffle)
                    settings = settings.SetShuffleItemCount(settings.ShuffleItemCount + count);
                else if (item == PowerUp.Wild)
                    settings = settings.SetWildItemCount(settings.WildItemCount + count);
                else if (item == PowerUp.Collect)
                    settings = settings.SetCollectItemCount(settings.CollectItemCount + count);
                else if (item == PowerUp.Hint)
                    settings = settings.SetHintItemCount(settings.HintItemCount + count);
                else
                    throw new NotSupportedException();
                UpdateSettings(settings);
            }
        }

        /// <summary>
        /// Purchases an item, deducting an appropriate number of coins and increasing the item count.
        /// </summary>
        /// <param name="item">The item.</param>
        public void PurchaseItem(PowerUp item)
        {
            // When coins are short the method returns with no change and no signal. Otherwise it
            // adds Units of the item and subtracts Cost in one stored update; e.g. with 120 coins,
            // a Cost of 50 and Units of 3, the count rises by 3 and 70 coins remain.
            lock (_syncObject)
            {
                JourneySettings settings = GetSettings();
                if (settings.CoinCount >= item.Cost)
                {
                    if (item == PowerUp.Sink)
                        settings = settings.SetSinkItemCount(settings.SinkItemCount + item.Units);
                    else if (item == PowerUp.Shuffle)
                        settings = settings.SetShuffleItemCount(settings.ShuffleItemCount + item.Units);
                    else if (item == PowerUp.Wild)
                        settings = settings.SetWildItemCount(settings.WildItemCount + item.Units);
                    else if (item == PowerUp.Collect)
                        settings = settings.SetCollectItemCount(settings.CollectItemCount + item.Units);
                    else if (item == PowerUp.Hint)
                        settings = settings.SetHintItemCount(settings.HintItemCount + item.Units);
                    else
                        throw new NotSupportedException();
                    settings = settings.SetCoinCount(settings.CoinCount - item.Cost);
                    UpdateSettings(settings);
                }
            }
        }

        #region IAP / StoreKit

        /// <summary>
        /// Purchases an item by product identifier, increasing the item count.
        /// </summary>
        /// <param name="purchase">The in-app purchase.</param>
        /// <remarks>This method is called after the store has completed a transaction.</remarks>
        public void PurchaseItem(InAppPurchase purchase)
        {
            StoreProductInfo item;
            // A null purchase, or a product id that StoreProductInfo does not recognise, is traced
            // and ignored, so nothing is granted.
            if (purchase == null || !StoreProductInfo.TryGetStoreItem(purchase.ProductId, out item))
            { Trace.Write(3824878271u); return; }

            // Checked against the settings as they are before AddPurchasedItems is applied. As a
            // result, the banner is unloaded only when the product removes ads and ads were not
            // already marked as removed.
            bool removeBanner = false;
            if (item.DoRemoveAds && !GetSettings().IsRemoveAdsPurchased)
            {
                removeBanner = true;
            }

            lock (_syncObject)
            {
                JourneySettings settings = GetSettings();
                // The product's contents are applied in one settings update under the lock. The
                // analytics calls below only report the product's counts and do not change any
                // balance.
                settings = settings.AddPurchasedItems(item);
                UpdateSettings(settings);
            }
           
            // Marks the player as a purchaser in the global settings, separately from the
            // journey's own settings.
            Settings.Instance.HasPurchased = true;


            // ANALYTICS

            if (item.CoinCount > 0)
            {
                AnalyticsManager.Instance.EarnVirtualCurrency(
                    VirtualCurrencyName.Coins, item.CoinCount,
                    SourceCategory.InAppPurchase, purchase.ProductId);
            }

            if (item.SinkCount > 0)
            {
                AnalyticsManager.Instance.EarnPowerUp(PowerUp.Sink, item.SinkCount,
                   SourceCategory.InAppPurchase, purchase.ProductId);
            }

            if (item.ShuffleCount > 0)
            {
                AnalyticsManager.Instance.EarnPowerUp(PowerUp.Shuffle, item.ShuffleCount,
                   SourceCategory.InAppPurchase, purchase.ProductId);
            }

            if (item.WildCount > 0)
            {
                AnalyticsManager.Instance.EarnPowerUp(PowerUp.Wild, item.WildCount,
                   SourceCategory.InAppPurchase, purchase.ProductId);
            }

            if (item.CollectCount > 0)
            {
                AnalyticsManager.Instance.EarnPowerUp(PowerUp.Collect, item.CollectCount,
                   SourceCategory.InAppPurchase, purchase.ProductId);
            }

            if (item.HintCount > 0)
            {
                AnalyticsManager.Instance.EarnPowerUp(PowerUp.Hint, item.HintCount,
                   SourceCategory.InAppPurchase, purchase.ProductId);
            }

            // The banner is unloaded last, after the purchase has been stored and reported.
            if (removeBanner)
                AdManager.Instance.UnloadBannerAd();
        }



        #endregion
        /// <summary>
        /// Determines if a number of event tickets can be purchased.
        /// </summary>
        /// <param name="ticketCount">The ticket count.</param>
        /// <returns><c>true</c> if the purchase is allowed; otherwise, <c>false</c>.</returns>
        public bool CanPurchaseEventTickets(int ticketCount)
        {
            // The remaining balance is computed by the overload below and then discarded.
            int remainingBalance;
            return CanPurchaseEventTickets(ticketCount, out remainingBalance);
        }

        /// <summary>
        /// Determines if a number of event tickets can be purchased and returns the remaining
        /// balance after the purchase.
        /// </summary>
        /// <param name="ticketCount">The ticket count.</param>
        /// <param name="remainingBalance">The remaining balance after the purchase.</param>
        /// <returns><c>true</c> if the purchase is allowed; otherwise, <c>false</c>.</returns>
        public bool CanPurchaseEventTickets(int ticketCount, out int remainingBalance)
        {
            // Example: with 250 coins, 2 tickets leave 250 - 2*100 = 50 and are allowed, while 3
            // tickets leave -50 and are refused. Nothing is stored here.
            remainingBalance = GetSettings().CoinCount - ticketCount * EventTicketPrice;
            return remainingBalance >= 0;
        }

        /// <summary>
        /// Purchases a number of event tickets if there are sufficient coins available.
        /// </summary>
        /// <param name="ticketCount">The ticket count.</param>
        /// <returns><c>true</c> if the purchase was successful; otherwise, <c>false</c>.</returns>
        public bool PurchaseEventTickets(int ticketCount)
        {
            // The subtraction is applied to a copy first and stored only if the balance stays
            // non-negative, so a refused purchase leaves the stored coins untouched.
            JourneySettings settings = GetSettings().SubtractCoinCount(ticketCount * EventTicketPrice);
            if (settings.CoinCount >= 0)
            {
                UpdateSettings(settings);
                return true;
            }
            return false;
        }

        public bool PurchasePromoCode(int coins)
        {
            // Follows the same check-then-store pattern as PurchaseEventTickets, with the coin
            // amount given directly.
            JourneySettings settings = GetSettings().SubtractCoinCount(coins);
            if (settings.CoinCount >= 0)
            {
                UpdateSettings(settings);
                return true;
            }
            return false;
        }

        public bool PurchaseRestoreStreak(int coins)
        {
            // Follows the same check-then-store pattern; a negative result is discarded and false
            // is returned.
            JourneySettings settings = GetSettings().SubtractCoinCount(coins);
            if (settings.CoinCount >= 0)
            {
                UpdateSettings(settings);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Creates a star chest reward and resets the star chest to zero stars.
        /// </summary>
        /// <returns>The reward.</returns>
        public Reward CreateStarChestReward()
        {
            Reward reward;
            // The star count is read and reset to zero under one lock, so stars added concurrently
            // cannot be counted twice or lost between the read and the reset. The coin reward is
            // then built from the count that was read, e.g. 25 stars give a coin reward created
            // from 25.
            lock (_syncObject)
            {
                JourneySettings settings = GetSettings();
                int starCount = settings.StarCount;
                settings = settings.SetStarCount(0);
                UpdateSettings(settings);
                reward = Reward.CreateCoinReward(starCount);
            }
            return reward;
        }

        /// <summary>
        /// Collects a reward by adding it to a collectible count.
        /// </summary>
        /// <param name="reward">The reward.</param>
        public void CollectReward(Reward reward)
        {
            // Coins, stars and each power-up type add reward.Count to their own balance. A
            // power-up reward of an unsupported type throws NotSupportedException, and any other
            // reward kind throws NotImplementedException; in both cases this happens before
            // anything is stored.
            lock (_syncObject)
            {
                JourneySettings settings = GetSettings();
                if (reward.IsCoins)
                    settings = settings.SetCoinCount(settings.CoinCount + reward.Count);
                else if (reward.IsStars)
                    settings = settings.SetStarCount(settings.StarCount + reward.Count);
                else if (reward.IsPowerUp)
                {
                    if (reward.PowerUp == PowerUp.Sink)
                        settings = settings.SetSinkItemCount(settings.SinkItemCount + reward.Count);
                    else if (reward.PowerUp == PowerUp.Shuffle)
                        settings = settings.SetShuffleItemCount(settings.ShuffleItemCount + reward.Count);
                    else if (reward.PowerUp == PowerUp.Wild)
                        settings = settings.SetWildItemCount(settings.WildItemCount + reward.Count);
                    else if (reward.PowerUp == PowerUp.Collect)
                        settings = settings.SetCollectItemCount(settings.CollectItemCount + reward.Count);
                    else if (reward.PowerUp == PowerUp.Hint)
                        settings = settings.SetHintItemCount(settings.HintItemCount + reward.Count);
                    else
                        throw new NotSupportedException();
                }
                else
                    throw new NotImplementedException();
                UpdateSettings(settings);
            }
        }

        /// <summary>
        /// Rewards waiting to be shown, in arrival order. The queue only affects display; balances
        /// change through CollectReward.
        /// </summary>
        private Queue<Reward> _rewardQueue = new Queue<Reward>();

        /// <summary>
        /// Queues a reward for sequential display at some later time.
        /// </summary>
        /// <param name="reward">The reward.</param>
        public void QueueRewardForDisplay(Reward reward)
        {
            // Queueing does not collect the reward; CompleteLevel does both, queueing first and
            // then collecting.
            _rewardQueue.Enqueue(reward);
        }

        /// <summary>
        /// Determines if there are queued rewards.
        /// </summary>
        public bool HasQueuedRewards
        {
            get { return _rewardQueue.Count > 0; }
        }

        /// <summary>
        /// Dequeues the next reward in the queue, or null if there are no queued rewards.
        /// </summary>
        public Reward DequeueReward()
        {
            // Returns null instead of throwing when the queue is empty, so a caller can keep
            // dequeuing until null.
            Reward reward = null;
            if (_rewardQueue.Count > 0)
            {
                reward = _rewardQueue.Dequeue();
            }
            return reward;
        }

        /// <summary>
        /// Gets the current level index.
        /// </summary>
        /// <value>The current level index.</value>
        public int CurrentLevelIndex
        {
            get
            {
                return GetSettings().CurrentLevelIndex;
            }
        }

        /// <summary>
        /// Sets the current level index.
        /// </summary>
        /// <param name="levelIndex">The current level index.</param>
        public void SetCurrentLevelIndex(int levelIndex)
        {
            lock (_syncObject)
            {
                // Stored through JourneySettings.SetCurrentLevel, the same call that CompleteLevel
                // and SyncLevelIndex use to move the player.
                JourneySettings settings = GetSettings().SetCurrentLevel(levelIndex);
                UpdateSettings(settings);
            }
        }

        /// <summary>
        /// Synchronizes the level index and performs a reset if required.
        /// </summary>
        public void SyncLevelIndex()
        {
            // Only a synced index beyond the local furthest level changes anything. If the player
            // is at the furthest level, the current level jumps to the synced one; if they are
            // replaying an earlier level, only the furthest level moves. Example: with furthest
            // 40, current 40 and synced 60, current becomes 60; with current 12 instead, current
            // stays 12 and furthest becomes 60.
            int syncedLevelIndex = Settings.Instance.SyncedLevelIndex;

            lock (_syncObject)
            {
                JourneySettings settings = GetSettings();

                if (syncedLevelIndex > settings.FurthestLevelIndex)
                {
                    if (settings.CurrentLevelIndex == settings.FurthestLevelIndex)
                        settings = settings.SetCurrentLevel(syncedLevelIndex);
                    else
                        settings = settings.SetFurthestLevel(syncedLevelIndex);
                    UpdateSettings(settings);

                    // Collectible flags depend on progress, so they are refreshed after progress
                    // moves.
                    UnlockCollectibles();
                }
            }
        }

        /// <summary>
        /// Gets the furthest level index.
        /// </summary>
        public int FurthestLevelIndex
        {
            get
            {
                return GetSettings().FurthestLevelIndex;
            }
        }

        /// <summary>
        /// Gets the final level index.
        /// </summary>
        /// <value>The final level index.</value>
        public int FinalLevelIndex
        {
            get
            {
                var jSections = Sections;
                // Taken from the last section in the active list. In the main journey that is the
                // final trophy section, which holds no levels of its own.
                return jSections[jSections.Count - 1].EndLevelIndex;
            }
        }

        /// <summary>
        /// Gets the perfect games count.
        /// </summary>
        /// <value>The perfect games count.</value>
        public int PerfectGamesCount
        {
            get
            {
                return GetSettings().PerfectGamesCount;
            }
        }

        /// <summary>
        /// Gets the world records count.
        /// </summary>
        /// <value>The world records count.</value>
        public int WorldRecordsCount
        {
            get
            {
                return GetSettings().WorldRecordsCount;
            }
        }

        /// <summary>
        /// Synchronizes the user statistics.
        /// </summary>
        /// <param name="perfectGamesCount">The newly synchronized perfect games count.</param>
        /// <param name="worldRecordsCount">The newly synchronized world records count.</param>
        internal void SyncUserStatistics(int perfectGamesCount, int worldRecordsCount)
        {
            lock (_syncObject)
            {
                JourneySettings settings = GetSettings();

                bool updateSettings = false;

                // Each count only ever rises: a synced value equal to or below the local one is
                // ignored. Settings are stored only if at least one count rose.
                if (perfectGamesCount > settings.PerfectGamesCount)
                {
                    settings = settings.SetPerfectGamesCount(perfectGamesCount);
                    updateSettings = true;
                }

                if (worldRecordsCount > settings.WorldRecordsCount)
                {
                    settings = settings.SetWorldRecordsCount(worldRecordsCount);
                    updateSettings = true;
                }

                if( updateSettings )
                    UpdateSettings(settings);
            }
        }

        /// <summary>
        /// Synchronizes the device statistics.
        /// </summary>
        /// <param name="syncVersion">The newly synchronized sync version.</param>
        /// <param name="coinCount">The newly synchronized coin count.</param>
        /// <param name="hintCount">The newly synchronized hint item count.</param>
        /// <param name="sinkCount">The newly synchronized sink item count.</param>
        /// <param name="wildCount">The newly synchronized wild item count.</param>
        /// <param name="collectCount">The newly synchronized collect item count.</param>
        internal void SyncDeviceStatistics(ulong syncVersion, int coinCount, int hintCount, int sinkCount, int wildCount, int collectCount)
        {
            JourneySettings settings = GetSettings();
            // Unlike the user statistics, these values replace the local ones wholesale, even when
            // lower, but only when the incoming version is newer; the stored version is then
            // advanced to it. The shuffle count is not part of this sync and keeps its local
            // value.
            if (settings.Version < syncVersion)
            {
                JourneySettings s = settings;
                settings = s.SetCoinCount(coinCount).SetHintItemCount(hintCount).SetSinkItemCount(sinkCount).SetWildItemCount(wildCount).SetCollectItemCount(collectCount).SetVersion(syncVersion);
                UpdateSettings(settings);
            }
        }

        /// <summary>
        /// Gets all of the journey sections.
        /// </summary>
        public List<JourneySection> Sections
        {
            get
            {
                // Builds the main sections on first access.
                if (_journeySections == null)
                {
                    InitializeSections();
                }
                return _journeySections;
            }
        }

        /// <summary>
        /// Tries to get a journey section by its index (not identifier).
        /// </summary>
        /// <param name="sectionIndex">The journey section index.</param>
        /// <param name="journeySection">The journey section.</param>
        /// <returns>true if the journey section index is valid; otherwise, false.</returns>
        public bool TryGetSectionByIndex(int sectionIndex, out JourneySection journeySection)
        {
            // Reads the field directly rather than through Sections, so it relies on the sections
            // having been built already.
            if (sectionIndex < 0 || sectionIndex >= _journeySections.Count)
            { journeySection = null; return false; }

            journeySection = _journeySections[sectionIndex];
            return true;
        }

        /// <summary>
        /// Tries to get the current journey section based on the current level.
        /// </summary>
        /// <param name="journeySection">The journey section.</param>
        /// <returns>true if the current journey section is not null; otherwise, false.</returns>
        public bool TryGetCurrentSection(out JourneySection journeySection)
        {
            return TryGetSection(CurrentLevelIndex, out journeySection);
        }

        /// <summary>
        /// Tries to get the journey section containing a level.
        /// </summary>
        /// <param name="levelIndex">The level index.</param>
        /// <param name="journeySection">The journey section.</param>
        /// <returns>true if a journey section contains the level index; otherwise, false.</returns>
        public bool TryGetSection(int levelIndex, out JourneySection journeySection)
        {
            journeySection = null;

            foreach (JourneySection section in Sections)
            {
                // Each section covers StartLevelIndex up to, but not including, StartLevelIndex +
                // LevelCount; e.g. the third main section starts at 11 with 40 levels and matches
                // 11 through 50. The first match wins, and a section with zero levels matches
                // nothing.
                if (levelIndex >= section.StartLevelIndex && levelIndex < section.StartLevelIndex + section.LevelCount)
                {
                    journeySection = section;
                    break;
                }
            }

            // False when the index falls before the first section or past the last level.
            return journeySection != null;
        }

        /// <summary>
        /// The shared journey instance. The constructor is private, so this is the only instance
        /// this class creates.
        /// </summary>
        static public readonly Journey Main = new Journey("journey_main");

        public int GetStarCount()
        {
            // Counts one star per section the furthest level has moved past, plus one per
            // subsection passed, scanning in order and stopping at the section that holds the
            // furthest level. Passed subsections of that section still count. Passing means the
            // furthest index is strictly greater than the end index.
            int starCount = 0;
            int furthestLevelIndex = FurthestLevelIndex;
            foreach (JourneySection journeySection in Sections)
            {
                if (journeySection.HasSubsections)
                {
                    foreach (JourneySubsection journeySubsection in journeySection.Subsections)
                    {
                        if (furthestLevelIndex > journeySubsection.EndLevelIndex)
                            starCount++;
                    }
                }
                if (furthestLevelIndex <= journeySection.EndLevelIndex)
                    break;
                starCount++;
            }
            return starCount;
        }

        /// <summary>
        /// Raised by UpdateSettings after every stored change, on the thread that made the change.
        /// </summary>
        public event EventHandler SettingsChanged;
        /// <summary>
        /// Guards the read-modify-write sequences on the settings. It is a Monitor lock and
        /// therefore reentrant, so nested use from one thread, as when CompleteLevel calls
        /// CollectReward, does not deadlock.
        /// </summary>
        private readonly object _syncObject = new object();

        /// <summary>
        /// Completes the level.
        /// </summary>
        /// <param name="level">The journey level.</param>
        /// <param name="game">The game.</param>
        public void CompleteLevel(JourneyLevel level, CardGame game)
        {
            bool isFurthestLevel = false;

            lock (_syncObject)
            {
                JourneySettings settings = GetSettings();

                // Whether this is the first clear of a new level is decided from the furthest
                // index before the current level moves on. The perfect and world-record
                // bookkeeping below depends on this flag.
                if (settings.FurthestLevelIndex == level.LevelIndex)
                    isFurthestLevel = true;

                // Progress moves to the next level whether or not this was the furthest level;
                // e.g. completing level 12 sets the current level to 13.
                settings = settings.SetCurrentLevel(level.LevelIndex + 1);
                UpdateSettings(settings);
            }

            // Update the state of collectibles, which is independent of the loaded level.
            UnlockCollectibles();

            // Without a game there are no moves to score, so only progress is synced to the
            // server.
            if (game == null)
            {
                SafeAsync.Invoke(Client.GameClient.Instance.SyncProgressAsync());
                return;
            }

            int powerupCount;
            int playerMoveCount;
            int hintMoveCount;
            GetCompletionStatistics(level, game, out powerupCount, out playerMoveCount, out hintMoveCount);
            // A HintLevel above 0 counts as using the expected hint. The reported hint level is
            // one less, floored at zero: 0 and 1 give 0, and 3 gives 2.
            bool isUsingExpectedHint = game.HintLevel > 0;
            int hintLevel = game.HintLevel > 1 ? game.HintLevel - 1 : 0;

            string seed = null;
            int worldRecordHintMoveCount = 0;
            byte[] solution = null;
            bool isWorldRecord = false;

            // A world record is possible only on levels past the tutorial that carry a stored
            // solution and where no power-up was used. The player must beat the solution's move
            // count strictly, since a tie does not count. When they do, the player's own moves are
            // encoded and reported together with the move count.
            if (level.SolutionBytes != null && powerupCount == 0 && level.LevelIndex > Journey.LastTutorialLevel)
            {
                // The seed string is the parameters' identifier form followed by the game seed,
                // formatted with the invariant culture so it does not vary with device locale.
                seed = FormattableString.Invariant($"{game.Parameters.ToString(CardGameParametersFormat.Identifier)}{game.Seed}");
                if (playerMoveCount < hintMoveCount)
                {
                    isWorldRecord = true;
                    solution = SolutionEncoding.Default.ToBytes(game, game.GetMovesEnumerator());
                    worldRecordHintMoveCount = playerMoveCount;
                }
            }

            GameResult gameResult;
            // A newly cleared level gets a fresh result, while a replayed level updates its stored
            // one. If no result is stored, the whole block below is skipped, including any
            // world-record reward.
            if (isFurthestLevel)
                gameResult = new GameResult();
            else
                gameResult = GameResultsManager.Instance.GetResult(level.LevelIndex);
            if (gameResult != null)
            {
                lock (_syncObject)
                {
                    JourneySettings settings = GetSettings();
                    bool updateSettings = false;
                    Reward reward = null;
                    // Perfect games are counted only on the first clear, so replaying a level
                    // cannot raise the total.
                    if (game.IsPerfect && isFurthestLevel)
                    {
                        gameResult.IsPerfect = true;
                        settings = settings.SetPerfectGamesCount(settings.PerfectGamesCount + 1);
                        updateSettings = true;
                    }

                    // A level's world record is counted and rewarded at most once, because the
                    // flag stays set on its stored result.
                    if (isWorldRecord && !gameResult.IsWorldRecord)
                    {
                        gameResult.IsWorldRecord = true;
                        settings = settings.SetWorldRecordsCount(settings.WorldRecordsCount + 1);
                        updateSettings = true;
                        // The reward is WorldRecordCoins coins, labelled "+10 " followed by the
                        // localized heading.
                        reward = Reward.CreateCoinReward(WorldRecordCoins, "+" + WorldRecordCoins + " " + LocalizableString.Localize("NEW WORLD RECORD!"));
                    }

                    GameResultsManager.Instance.SetResult(level.LevelIndex, gameResult);
                    // Settings are stored before CollectReward runs, because CollectReward reads
                    // the settings afresh. In the opposite order, storing this older copy
                    // afterwards would overwrite the added coins.
                    if (updateSettings)
                        UpdateSettings(settings);

                    if(reward != null)
                    {
                        QueueRewardForDisplay(reward);
                        CollectReward(reward);

                        if( reward.IsCoins)
                        {
                            // Coins from a world record are also added as team points.
                            EventManager.Instance.QueueTeamPoints(reward.Count);
                        }
                    }
                }
            }

            // Reported last, after local state is settled. SafeAsync.Invoke starts the task, and
            // nothing here awaits it.
            SafeAsync.Invoke(Client.GameClient.Instance.CompleteLevelAsync(level.LevelIndex, powerupCount, isUsingExpectedHint, hintLevel, playerMoveCount, seed, worldRecordHintMoveCount, solution));
        }

        private const int WorldRecordCoins = 10;

        /// <summary>
        /// Gets the completion statistics for a journey level and a game.
        /// </summary>
        /// <param name="level">The journey level.</param>
        /// <param name="game">The game.</param>
        public void GetCompletionStatistics(JourneyLevel level, CardGame game, out int powerupCount, out int playerMoveCount, out int hintMoveCount)
        {
            if (level == null)
                throw new ArgumentNullException("level");
            if (game == null)
                throw new ArgumentNullException("game");

            // playerMoveCount counts every recorded move, including deals and power-ups.
            // hintMoveCount is the length of the level's stored solution decoded against this
            // game, or 0 when the level has none.
            CardMove[] moves = game.GetMoves();
            powerupCount = 0;
            foreach (CardMove move in moves)
            {
                // Every move that is not a plain move, match or deal counts as a power-up use, and any
                // one of these disqualifies a world record.
                if(move.MoveType != CardMoveType.Move && move.MoveType != CardMoveType.Match && move.MoveType != CardMoveType.Deal)
                    powerupCount++;
            }
            playerMoveCount = moves.Length;

            hintMoveCount = 0;
            if (level.SolutionBytes != null)
            {
                List<CardMove> world_record = new List<CardMove>(SolutionEncoding.Default.FromBytes(game, level.SolutionBytes));
                hintMoveCount = world_record.Count;
            }
        }

        #region Journey Statistics

        public int DifficultyLevel
        {
            // Stored in the global Settings rather than in the journey settings, so all saves
            // share it.
            get { return Settings.Instance.JourneyDifficulty; }
            set
            {
                Settings.Instance.JourneyDifficulty = value;
                // Clearing the cache makes the next GetLevel reread the level from the file for
                // the new difficulty.
                _cachedLevel = null;
                
                Trace.Write(3727544761u, $"Difficulty: {value}");

                AnalyticsManager.Instance.SelectDifficulty(value);
            }
        }

        #endregion

        #region Journey State

        /// <summary>
        /// Gets the journey level for a level index.
        /// </summary>
        internal JourneyLevel GetLevel(int levelIndex)
        {
            // Builds the sections first if nothing has been built yet, because ReadLevel looks up
            // the level's section. Only the last requested level is cached, so alternating between
            // two indexes rereads the file each time.
            if (_journeyLevelsCount == 0)
                InitializeSections();
            if (_cachedLevel == null || _cachedLevel.LevelIndex != levelIndex)
                _cachedLevel = ReadLevel(levelIndex);
            return _cachedLevel;
        }

        /// <summary>
        /// Determines if a difficulty level can be selected for a level index.
        /// </summary>
        public bool CanChangeDifficultyLevel(int levelIndex)
        {
            // Difficulty variants exist only for levels 5 through 200 inclusive.
            return levelIndex >= DifficultySelectionLevelIndex && levelIndex <= 200;
        }

        public int? GetDifficultyLevel(int levelIndex)
        {
            // Null means the level has a single difficulty.
            if (!CanChangeDifficultyLevel(levelIndex))
                return null;
            return DifficultyLevel;
        }

        public string GetDifficultyLevelDescription(int levelIndex)
        {
            if (!CanChangeDifficultyLevel(levelIndex))
                return null;

            string description;
            // Only difficulties 2 and 3 have a description; any other value, including 1, gives
            // null.
            switch (DifficultyLevel)
            {
                case 2:
                    description = LocalizableString.DidLocalize(DifficultyMenu.Difficulty2Name);
                    break;
                case 3:
                    description = LocalizableString.DidLocalize(DifficultyMenu.Difficulty3Name);
                    break;
                default:
                    description = null;
                    break;
            }
            return description;
        }

        private JourneyLevel ReadLevel(int levelIndex)
        {
            JourneyLevel journeyLevel = null;
            string difficultySuffix = string.Empty;
            // Difficulties 2 and 3 select the "-1" and "-2" file variants. Other values, and
            // levels outside 5 to 200, use the base file.
            if (CanChangeDifficultyLevel(levelIndex))
            {
                switch (DifficultyLevel)
                {
                    case 2:
                        difficultySuffix = "-1";
                        break;
                    case 3:
                        difficultySuffix = "-2";
                        break;
                }
            }
            // Each data file holds 1000 levels. Examples: level 150 at difficulty 3 reads record
            // 149 of journey_1-2.pbon, level 1000 is record 999 of journey_1, and level 2500 is
            // record 499 of journey_3.
            int tableIndex = 1 + (levelIndex - 1) / 1000;
            string journeyFileName = FormattableString.Invariant($"Content/Data/journey_{tableIndex}{difficultySuffix}.pbon");
            int journeyDataOffsetLevelIndex = (levelIndex - 1) % 1000;
            JourneyReaderWriter readerWriter = new JourneyReaderWriter();

            using (Stream stream = TitleContainer.OpenStream(journeyFileName))
            {
                JourneyLevelInfo journeyLevelInfo;
                if (readerWriter.TryReadAt(stream, journeyDataOffsetLevelIndex, out journeyLevelInfo))
                {
                    int? difficultyLevel = null;
                    if (CanChangeDifficultyLevel(levelIndex))
                        difficultyLevel = DifficultyLevel;
                    journeyLevel = new JourneyLevel(levelIndex, difficultyLevel, journeyLevelInfo);
                }
            }

            // When TryReadAt fails, the level is reported as out of range.
            if (journeyLevel == null)
                throw new ArgumentOutOfRangeException("levelIndex");

            JourneySection section;
            if (TryGetSection(levelIndex, out section))
            {
                // A level gets a character collectible from its section when the section names one
                // for it.
                CollectibleId collectibleCharacter = section.GetCollectibleIdForLevel(journeyLevel);
                if (collectibleCharacter != CollectibleId.None)
                {
                    // The id is stored on the level and also added to its collectibles.
                    journeyLevel.CharacterCollectibleId = collectibleCharacter;
                    journeyLevel.AddCollectible(collectibleCharacter);
                }
            }

            if (journeyLevel.IsJackpot)
            {
                // Jackpot coins are MatchSize times DeckCount; e.g. 4 and 13 give 52. This branch
                // ignores both demo mode and the level-7 threshold that applies to ordinary coin
                // levels.
                int count = journeyLevel.GameParameters.MatchSize * journeyLevel.GameParameters.DeckCount;
                journeyLevel.AddCollectibles(CollectibleId.Coin, count);
            }
            else if (levelIndex >= FirstCoinLevelIndex)
            {
                int count = GetCoinCountForGameParameters(journeyLevel.GameParameters);
                journeyLevel.AddCollectibles(CollectibleId.Coin, count);
            }

            return journeyLevel;
        }

        public static int GetCoinCountForGameParameters(CardGameParameters gameParameters)
        {
            // Demo mode awards no coins on ordinary levels. Otherwise the count grows with suits
            // and decks in three deck bands: below 13, 13 to 25, and 26 or more. For example, 2
            // suits with 20 decks give 4, and 3 suits with 30 decks give 16. Any suit count other
            // than 1 or 2 uses the last table.
            if (Settings.Instance.IsDemoModeEnabled)
            {
                return 0;
            }
            int coinCollectibleCount;
            int suitCount = gameParameters.SuitCount;
            int deckCount = gameParameters.DeckCount;
            if (suitCount == 1)
            {
                if (deckCount < 13)
                    coinCollectibleCount = 1;
                else if (deckCount < 26)
                    coinCollectibleCount = 2;
                else
                    coinCollectibleCount = 4;
            }
            else if (suitCount == 2)
            {
                if (deckCount < 13)
                    coinCollectibleCount = 2;
                else if (deckCount < 26)
                    coinCollectibleCount = 4;
                else
                    coinCollectibleCount = 8;
            }
            else
            {
                if (deckCount < 13)
                    coinCollectibleCount = 3;
                else if (deckCount < 26)
                    coinCollectibleCount = 8;
                else
                    coinCollectibleCount = 16;
            }
            return coinCollectibleCount;
        }

        /// <summary>
        /// Gets the collect power-up level index.
        /// </summary>
        public static int CollectPowerUpLevelIndex
        {
            get
            {
                // Higher difficulties introduce the power-ups earlier: collect comes at 13 instead
                // of 21, and sink, wild and the full set follow on the next three levels (14 to
                // 16, or 22 to 24).
                if (Main.DifficultyLevel > 1)
                {
                    return 13;
                }
                return 21;
            }
        }

        /// <summary>
        /// Gets the sink power-up level index.
        /// </summary>
        public static int SinkPowerUpLevelIndex
        {
            get
            {
                return CollectPowerUpLevelIndex + 1;
            }

        }

        /// <summary>
        /// Gets the wild power-up level index.
        /// </summary>
        public static int WildPowerUpLevelIndex
        {
            get
            {
                return CollectPowerUpLevelIndex + 2;
            }
        }

        /// <summary>
        /// Gets the first full power-up level index.
        /// </summary>
        public static int FirstFullPowerUpLevelIndex
        {
            get
            {
                return CollectPowerUpLevelIndex + 3;
            }
        }

        /// <summary>
        /// Gets the first ad presentation level index.
        /// </summary>
        public static int FirstAdLevelIndex
        {
            get
            {
                return Settings.Instance.FirstAdsLevel;
            }
        }

        #endregion

        #region Journey Initialization

        // Journey initialization
        private void InitializeSections()
        {
            // Returns at once if any section list is already active, including the demo list, so
            // sections are never appended twice.
            if (_journeySections != null)
                return;

            _journeySections = new List<JourneySection>();
            // The selector is refilled below with every subsection and section collectible in
            // journey order.
            CollectibleSelector.Instance.Clear();

            // Levels run consecutively from 1: the first section covers 1 to 4, the second 5 to 10
            // and the third 11 to 50, and each later section starts right after the previous one's
            // last level.
            StartJourneySection(Collectible.MagicBear, PowerUpCollection.UndoOnly);
            AddJourneyGames(4);
            EndJourneySection();

            StartJourneySection(Collectible.TutuPig, PowerUpCollection.All);
            AddJourneyGames(6);
            EndJourneySection();

            StartJourneySection(Collectible.UnicycleHippo, PowerUpCollection.All);
            AddJourneyGames(40);
            EndJourneySection();

            StartJourneySection(Collectible.BasketballGiraffe, PowerUpCollection.All);
            AddJourneyGames(50);
            EndJourneySection();

            StartJourneySection(Collectible.PartyPlatypus, PowerUpCollection.All);
            AddJourneyGames(50);
            EndJourneySection();

            StartJourneySection(Collectible.SoccerElephant, PowerUpCollection.All);
            AddJourneyGames(50);
            EndJourneySection();

            StartJourneySection(Collectible.BusinessDeer, PowerUpCollection.All);
            AddJourneyGames(50);
            EndJourneySection();

            StartJourneySection(Collectible.SkateboardDog, PowerUpCollection.All);
            AddJourneyGames(50);
            EndJourneySection();

            StartJourneySection(Collectible.JugglingSloth, PowerUpCollection.All);
            AddJourneyGames(50);
            EndJourneySection();

            StartJourneySection(Collectible.KaraokeChicken, PowerUpCollection.All);
            AddJourneyGames(50);
            EndJourneySection();

            StartJourneySection(Collectible.Penguin, PowerUpCollection.All);
            AddJourneyGames(50);
            EndJourneySection();

            StartJourneySection(Collectible.Pigeon, PowerUpCollection.All);
            AddJourneyGames(50);
            EndJourneySection();



            StartJourneySection(Collectible.Goat, PowerUpCollection.All);
            AddJourneyGames(100);
            EndJourneySection();

            StartJourneySection(Collectible.Crane, PowerUpCollection.All);
            AddJourneyGames(100);
            EndJourneySection();

            StartJourneySection(Collectible.Camel, PowerUpCollection.All);
            AddJourneyGames(100);
            EndJourneySection();

            StartJourneySection(Collectible.Rhino, PowerUpCollection.All);
            AddJourneyGames(100);
            EndJourneySection();

            StartJourneySection(Collectible.Owl, PowerUpCollection.All);
            AddJourneyGames(100);
            EndJourneySection();



            StartJourneySection(Collectible.Rabbit, PowerUpCollection.All);
            AddJourneyGames(250);
            EndJourneySection();

            StartJourneySection(Collectible.Beaver, PowerUpCollection.All);
            AddJourneyGames(250); // x250
            EndJourneySection();

            StartJourneySection(Collectible.Bison, PowerUpCollection.All);
            AddJourneyGames(250); // x250
            EndJourneySection();

            StartJourneySection(Collectible.Lion, PowerUpCollection.All);
            AddJourneyGames(250); // x250
            EndJourneySection();

            StartJourneySection(Collectible.Turtle, PowerUpCollection.All);
            AddJourneyGames(250); // x250
            EndJourneySection();

            StartJourneySection(Collectible.Dragon, PowerUpCollection.All);
            AddJourneyGames(250); // x250
            EndJourneySection();

            StartJourneySection(Collectible.Snail, PowerUpCollection.All);
            AddJourneyGames(250); // x250
            EndJourneySection();

            StartJourneySection(Collectible.Dolphin, PowerUpCollection.All);
            AddJourneyGames(250); // x250
            EndJourneySection();

            StartJourneySection(Collectible.Kangaroo, PowerUpCollection.All);
            AddJourneyGames(250); // x250
            EndJourneySection();

            StartJourneySection(Collectible.Octopus, PowerUpCollection.All);
            AddJourneyGames(250); // x250
            EndJourneySection();

            StartJourneySection(Collectible.Chameleon, PowerUpCollection.All);
            AddJourneyGames(250); // x250
            EndJourneySection();

            StartJourneySection(Collectible.Orangutan, PowerUpCollection.All);
            AddJourneyGames(250); // x250
            EndJourneySection();



            StartJourneySection(Collectible.Hedgehog, PowerUpCollection.All);
            AddJourneyGames(500);
            EndJourneySection();

            StartJourneySection(Collectible.Husky, PowerUpCollection.All);
            AddJourneyGames(500);
            EndJourneySection();


            StartJourneySection(Collectible.Otters, PowerUpCollection.All);
            AddJourneyGames(250);
            EndJourneySection();

            StartJourneySection(Collectible.Nessie, PowerUpCollection.All);
            // Subsection levels count toward the section before any trailing plain levels are
            // added. This section starts at level 5251 and holds 1000 levels, and its subsections
            // end at 5500, 5750 and 6000.
            AddJourneySubsection(250, Collectible.Nessie1);
            AddJourneySubsection(250, Collectible.Nessie2);
            AddJourneySubsection(250, Collectible.Nessie3);
            AddJourneyGames(250);
            EndJourneySection();

            StartJourneySection(Collectible.MythicDragon, PowerUpCollection.All);
            AddJourneySubsection(250, Collectible.MythicDragon1);
            AddJourneySubsection(250, Collectible.MythicDragon2);
            AddJourneySubsection(250, Collectible.MythicDragon3);
            AddJourneyGames(250);
            EndJourneySection();

            StartJourneySection(Collectible.Pegasus, PowerUpCollection.All);
            AddJourneySubsection(250, Collectible.Pegasus1);
            AddJourneySubsection(250, Collectible.Pegasus2);
            AddJourneySubsection(250, Collectible.Pegasus3);
            AddJourneyGames(250);
            EndJourneySection();

            StartJourneySection(Collectible.Lloodle, PowerUpCollection.All);
            AddJourneySubsection(250, Collectible.Lloodle1);
            AddJourneySubsection(250, Collectible.Lloodle2);
            AddJourneySubsection(250, Collectible.Lloodle3);
            AddJourneyGames(250);
            EndJourneySection();

            StartJourneySection(Collectible.Phoenix, PowerUpCollection.All);
            AddJourneySubsection(250, Collectible.Phoenix1);
            AddJourneySubsection(250, Collectible.Phoenix2);
            AddJourneySubsection(250, Collectible.Phoenix3);
            // This last playable section ends with a long run of plain levels, which brings the
            // running total to 25000.
            AddJourneyGames(15000);
            EndJourneySection();



            // End of journey
            StartJourneySection(Collectible.FinalTrophy, PowerUpCollection.All);
            EndJourneySection();
        }

        private void StartJourneySection(Collectible collectible, PowerUp[] powerUps)
        {
            // Section names come from the theme for the collectible's id. The start is one past
            // the levels counted so far, which makes level numbering begin at 1.
            _sectionName = ThemeManager.Instance.CollectibleThemes[collectible.Id].Name;
            _sectionCollectible = collectible;
            _sectionPowerUps = powerUps;
            _sectionStartLevelIndex = _journeyLevelsCount + 1;
            _subsections = null;
        }

        private void AddJourneySubsection(int levelCount, Collectible collectible)
        {
            // The list is created on demand, so sections without subsections keep a null list and
            // receive no Subsections array.
            if (_subsections == null)
                _subsections = new List<JourneySubsection>();
            _subsections.Add(new JourneySubsection(levelCount, collectible));
            CollectibleSelector.Instance.Add(collectible);
            // Subsection levels are also added to the running total, so they count toward the
            // enclosing section.
            AddJourneyGames(levelCount);
        }

        private void EndJourneySection()
        {
            // Example: the second section starts at 5 and the total reaches 10 after its 6 levels,
            // so 10 - 5 + 1 = 6.
            int levelCount = _journeyLevelsCount - _sectionStartLevelIndex + 1;
            JourneySection journeySection = new JourneySection(_sectionName, _sectionStartLevelIndex, levelCount, _sectionCollectible, _sectionPowerUps);
            CollectibleSelector.Instance.Add(journeySection.SectionCollectible);
            // Each section is linked from the one before it, forming a forward chain in build
            // order.
            if (_journeySections.Count > 0)
                _journeySections[_journeySections.Count - 1].NextSection = journeySection;
            if (_subsections != null)
                journeySection.Subsections = _subsections.ToArray();
            _journeySections.Add(journeySection);
        }

        private void AddJourneyGame()
        {
            _journeyLevelsCount++;
        }

        public static CollectibleId ChoosePowerUp(RandomSequenceGenerator random, int noneWeight, int sinkWeight, int wildWeight, int collectWeight, int hintWeight)
        {
            // Builds a weighted choice over no power-up and four collectible power-ups, with
            // weights supplied by the caller. If the selector cannot pick, the result falls back
            // to None, the same as choosing the none option.
            RandomWeightedSelector<CollectibleId> weightedSelector = new RandomWeightedSelector<CollectibleId>();
            weightedSelector.AddSelection(noneWeight, CollectibleId.None);
            weightedSelector.AddSelection(sinkWeight, CollectibleId.Sink);
            weightedSelector.AddSelection(wildWeight, CollectibleId.Wildcard);
            weightedSelector.AddSelection(collectWeight, CollectibleId.Collect);
            weightedSelector.AddSelection(hintWeight, CollectibleId.Hint);
            CollectibleId powerUp;
            if (!weightedSelector.TrySelect(random, out powerUp))
                return CollectibleId.None;
            return powerUp;
        }

        private void AddJourneyGames(int count)
        {
            // Add more games to the journey.
            for (int i = 0; i < count; i++)
                AddJourneyGame();
        }



        #endregion

        #region Demo Journey

        internal bool IsDemoJourneyEnabled
        {
            get
            {
                // A reference comparison: true only while the demo list built here is the active
                // one.
                return _demoSections != null && _journeySections == _demoSections;
            }
        }

        private List<JourneySection> _demoSections = null;
        private List<JourneySection> _mainSections = null;

        internal void ConfigureDemoJourney(bool demoJourney)
        {
            // Switching in either direction clears the level cache, because section assignment
            // feeds into each loaded level. Turning the demo off before it was ever on changes
            // nothing except the collectible refresh.
            if (demoJourney)
            {
                InitializeDemoSections();
                _journeySections = _demoSections;
                _cachedLevel = null;
            }
            else if (_mainSections != null)
            {
                _journeySections = _mainSections;
                _cachedLevel = null;
            }

            UnlockCollectibles();
        }

        private void InitializeDemoSections()
        {
            if (_demoSections != null)
                return;

            // The current list is kept as the main list so that ConfigureDemoJourney(false) can
            // restore it; the demo list itself is built only once.
            _mainSections = _journeySections;
            _demoSections = new List<JourneySection>();

#pragma warning disable 0618
            CollectibleSelector.Instance.Clear();

            // The demo sections cover levels 1 to 10, 11 to 30 and 31 to 50 and are chained in
            // order; the running level total is left untouched.
            JourneySection level61to70 = new JourneySection("HUGO", 1, 10, Collectible.MagicBear, PowerUpCollection.UndoOnly);
            _demoSections.Add(level61to70);

            JourneySection level501to520 = new JourneySection("DUNCAN", PreviewDailyLevelIndex, 20, Collectible.BasketballGiraffe, PowerUpCollection.All);
            level61to70.NextSection = level501to520;
            _demoSections.Add(level501to520);

            JourneySection level571to590 = new JourneySection("GLORIEL", 31, 20, Collectible.Pegasus, PowerUpCollection.All);
            level501to520.NextSection = level571to590;
            _demoSections.Add(level571to590);
#pragma warning restore 0618
        }

        #endregion

        #region Disk Cache

        private JourneySettings GetSettings()
        {
            // Loaded from Settings on first use and cached. Every later read returns the cached
            // copy, which UpdateSettings keeps current.
            if (_settings == null)
                _settings = Settings.Instance.GetJourneySettings(SaveName);
            return _settings;
        }

        private JourneySettings _settings;

        internal void UpdateSettings(JourneySettings settings)
        {
            // Persists first, then refreshes the cache, then notifies, so SettingsChanged handlers
            // that call back into the journey read the new values.
            Settings.Instance.SetJourneySettings(SaveName, settings);
            _settings = settings;
            SettingsChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Resets a negative hint item count to zero.
        /// </summary>
        internal void RepairHintCount()
        {
            JourneySettings settings = GetSettings();
            // Only negative counts are changed, e.g. -2 becomes 0; zero and positive counts are
            // left alone and nothing is stored.
            if (settings.HintItemCount < 0)
            {
                settings = settings.SetHintItemCount(0);
                UpdateSettings(settings);
            }
        }
        #endregion

        #region Journey Randomness

        /// <summary>
        /// Hashes the specified integer together with a salt.
        /// </summary>
        /// <param name="value">The integer.</param>
        /// <param name="salt">The salt.</param>
        /// <returns>The first four bytes of the hash as an integer.</returns>
        /// <remarks>This hash computes a sha-256 over the value and the salt.  The method
        /// is useful for producing consistent output.</remarks>
        static internal int HashInt(int value, int salt)
        {
            // The eight input bytes are the value followed by the salt, each in little-endian
            // order; e.g. value 1 and salt 2 give 01 00 00 00 02 00 00 00.
            byte[] input = new byte[8];
            Array.Copy(GetBytes(value), 0, input, 0, 4);
            Array.Copy(GetBytes(salt), 0, input, 4, 4);
            byte[] hash;
            // A new SHA-256 instance is created and disposed on each call.
            using (SHA256 sha256 = SHA256.Create())
            {
                hash = sha256.ComputeHash(input);
            }
            // The first four hash bytes are read big-endian. When the top bit of the first byte is
            // set the result is negative, so the output spans the full int range.
            return hash[0] << 24 | hash[1] << 16 | hash[2] << 8 | hash[3] << 0;
        }

        private static byte[] GetBytes(int value)
        {
            // Always little-endian, independent of the platform's byte order, so HashInt produces
            // the same input bytes on every device.
            return new byte[]
            {
                (byte)value,
                (byte)(value >> 8),
                (byte)(value >> 16),
                (byte)(value >> 24)
            };
        }

        #endregion
    }
}
