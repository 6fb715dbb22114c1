/*
 * Stores named boolean flags as entries of an int-to-bool dictionary held in
 * Settings.Instance.HintFlagsDictionary. Each static instance carries one fixed integer key.
 * Reading Value looks that key up, and writing it updates the dictionary and assigns it back
 * through the Settings property. FromBytes and ToBytes convert the whole dictionary to and from a
 * portable binary object whose single member is a flat array of alternating keys and values.
 * ClearAll drops every stored entry at once.
 */
using System.Collections.Generic;
using System.IO;

using NorreTo.Serialization;
using NorreTo.Serialization.PortableBinary;

namespace MatchSolitaire.ViewModel
{
    /// <summary>
    /// Each instance is only a key, and the stored bool lives in Settings. Two instances built with
    /// the same number would read and write the same entry.
    /// </summary>
    public sealed class HintFlags
    {
        /// <summary>
        /// These numbers are the stored dictionary keys. Changing one makes the flag read whatever
        /// was saved under the new number, and reusing a number ties two flags to one stored value.
        /// </summary>
        public static HintFlags IsLevelsPageIntroComplete = new HintFlags(2);
        public static HintFlags IsChallengesPageIntroComplete = new HintFlags(3);
        public static HintFlags IsCollectiblesPageIntroComplete = new HintFlags(4);
        public static HintFlags EveryGameIsWinnable = new HintFlags(5);
        public static HintFlags HasShownCollectCoinHint = new HintFlags(7);
        public static HintFlags HasShownUndoHint = new HintFlags(8);
        public static HintFlags HasShownPowerupHint = new HintFlags(9);
        public static HintFlags HasShownBlockerHint = new HintFlags(10);
        public static HintFlags HasShownTwylaHint = new HintFlags(12);
        public static HintFlags HasShownCoinHint = new HintFlags(13);
        public static HintFlags HasShownHalfDealHint = new HintFlags(14);
        public static HintFlags HasShownBlockerCollectedHint = new HintFlags(15);
        public static HintFlags HasShownCollectPowerUpHint = new HintFlags(16);
        public static HintFlags HasShownWildPowerUpHint = new HintFlags(17);
        public static HintFlags HasShownSinkPowerUpHint = new HintFlags(18);
        public static HintFlags HasShownDailyChallengeHint = new HintFlags(19);
        public static HintFlags HasShownTopHatHint = new HintFlags(20);
        public static HintFlags HasShownAdOptions = new HintFlags(21);
        public static HintFlags HasShownDoubleDeckHint = new HintFlags(22);
        public static HintFlags HasShownHintButtonHint = new HintFlags(23);
        public static HintFlags HasShownHintEnabledHint = new HintFlags(24);
        public static HintFlags HasShownHintAutoplayButtonHint = new HintFlags(25);
        public static HintFlags HasShownHintAutoplayStartHint = new HintFlags(26);
        public static HintFlags HasShowCollectMatchHint = new HintFlags(27);
        public static HintFlags HasShownHintDisableHint = new HintFlags(28);
        public static HintFlags HasShownHelpButtonHint = new HintFlags(29);
        public static HintFlags HasShownRewindRedoHint = new HintFlags(30);
        public static HintFlags HasShownRewindHint = new HintFlags(31);
        public static HintFlags HasPlayedDailyChallenge = new HintFlags(32);
        public static HintFlags HasScrolledToCollectible = new HintFlags(33);
        public static HintFlags HasShownProgressButtonHint = new HintFlags(34);
        public static HintFlags HasLongPressedLevelButton = new HintFlags(35);
        public static HintFlags HasShownTitlePage = new HintFlags(36);
        public static HintFlags HasShownStorePage = new HintFlags(37);
        public static HintFlags HasShownStuckHelp = new HintFlags(38);
        public static HintFlags HasShownStuckHint = new HintFlags(39);
        public static HintFlags HasShownPlanterHint = new HintFlags(40);
        public static HintFlags HasShownMatch4Hint = new HintFlags(41);
        public static HintFlags HasShownMatch2Hint = new HintFlags(42);
        public static HintFlags HasShownLongPressUndoHint = new HintFlags(43);
        public static HintFlags HasShownTeamEventChooseHint = new HintFlags(45);
        public static HintFlags HasShownTeamEventTicketHint = new HintFlags(46);
        public static HintFlags HasShownTeamEventScoringHint = new HintFlags(47);
        public static HintFlags HasShownTeamEventNextHint = new HintFlags(48);
        public static HintFlags HasShownTeamEventHint = new HintFlags(49);
        public static HintFlags HasCompletedMultiSuitLevel = new HintFlags(50);
        public static HintFlags HasCompletedHalfDealLevel = new HintFlags(51);
        public static HintFlags HasCompletedClosedDealLevel = new HintFlags(52);
        public static HintFlags HasCompletedBlockerLevel = new HintFlags(53);
        public static HintFlags HasCompletedPlanterLevel = new HintFlags(54);
        public static HintFlags HasRevealMatchingCardsHint = new HintFlags(55);
        public static HintFlags HasIntroducedProgressHint = new HintFlags(56);
        public static HintFlags HasTappedLevelButton = new HintFlags(57);
        public static HintFlags HasIntroducedCollectPowerUpHint = new HintFlags(58);
        public static HintFlags HasIntroducedWildPowerUpHint = new HintFlags(59);
        public static HintFlags HasIntroducedSinkPowerUpHint = new HintFlags(60);
        public static HintFlags HasIntroducedDailyHint = new HintFlags(61);
        public static HintFlags HasIntroducedTeamEventHint = new HintFlags(62);
        public static HintFlags HasIntroducedDifficultySelection = new HintFlags(63);
        public static HintFlags HasCollectedDifficultyFeedback = new HintFlags(64);
        public static HintFlags HasIntroducedDifficultySelection1 = new HintFlags(65);
        public static HintFlags HasIntroducedDiscordHints = new HintFlags(66);

        /// <summary>
        /// Dictionary key this flag reads and writes; it is fixed at construction.
        /// </summary>
        private int _key;

        /// <summary>
        /// The constructor is private, so the static fields above are the only flags that exist.
        /// </summary>
        private HintFlags(int key)
        {
            _key = key;
        }

        /// <summary>
        /// Drops every flag's stored entry in one step by assigning null to the Settings dictionary
        /// property, instead of removing keys one by one.
        /// </summary>
        public static void ClearAll()
        {
            Settings.Instance.HintFlagsDictionary = null;
        }

        public bool Value
        {
            get
            {
                // Demo mode forces every flag to read true, whatever is stored. The setter has no
                // such check, so writes made in demo mode still land in the dictionary.
                if (Settings.Instance.IsDemoModeEnabled) return true;

                // A key that was never written reads as false, so an empty dictionary leaves every
                // flag unset.
                if (!Settings.Instance.HintFlagsDictionary.TryGetValue(_key, out var value)) value = false;

                return value;
            }
            set
            {
                // The setter changes the dictionary in place and then assigns the same reference
                // back. That assignment is what runs the Settings property setter, which an
                // in-place change alone would not reach.
                var dictionary = Settings.Instance.HintFlagsDictionary;
                dictionary[_key] = value;
                Settings.Instance.HintFlagsDictionary = dictionary;
            }
        }

        /// <summary>
        /// Lets a flag be tested directly in a condition, as in if (HintFlags.HasShownUndoHint). A
        /// null reference reads as false instead of throwing.
        /// </summary>
        public static implicit operator bool(HintFlags hintFlags)
        {
            if (hintFlags == null) return false;

            return hintFlags.Value;
        }

        /// <summary>
        /// Rebuilds the flag dictionary from bytes written by ToBytes. Null or empty input yields
        /// an empty dictionary, and so does data that does not open with an object.
        /// </summary>
        public static Dictionary<int, bool> FromBytes(byte[] bytes)
        {
            Dictionary<int, bool> map = new Dictionary<int, bool>();

            if (bytes == null || bytes.Length == 0) return map;

            using (var stream = new MemoryStream(bytes))
            {
                var reader = new PortableBinaryObjectReader(stream);
                if (reader.ReadStartObject())
                {
                    while (reader.MoveToNextMember())
                    {
                        // Only the DictionaryValues member is read. Its array holds pairs
                        // flattened as key, value, key, value, so {2: true, 7: false} arrives as
                        // [2, true, 7, false].
                        if (reader.MemberKey == MemberKeys.DictionaryValues)
                        {
                            if (reader.ReadStartArray())
                            {
                                while (reader.MoveToNextArrayValue())
                                {
                                    // Each loop pass uses two array slots: the loop condition
                                    // moves onto the key, and the extra MoveToNextArrayValue moves
                                    // onto its bool.
                                    var key = reader.ReadValueAsInt32();
                                    reader.MoveToNextArrayValue();
                                    var value = reader.ReadValueAsBoolean();
                                    // Add throws if a key repeats in the stream. ToBytes never
                                    // writes a repeat, because it copies the keys of a dictionary.
                                    map.Add(key, value);
                                }
                            }
                            reader.ReadEndArray();
                        }
                    }
                    reader.ReadEndObject();
                }
            }

            return map;
        }

        /// <summary>
        /// Writes one object holding the DictionaryValues member: an array of alternating Int32
        /// keys and Boolean values, in the dictionary's enumeration order. FromBytes reads exactly
        /// this layout.
        /// </summary>
        public static byte[] ToBytes(Dictionary<int, bool> dictionary)
        {
            using (var stream = new MemoryStream())
            {
                var writer = new PortableBinaryObjectWriter(stream);

                writer.WriteStartObject();
                writer.WriteStartMember(MemberKeys.DictionaryValues);
                writer.WriteStartArray();

                foreach (var pair in dictionary)
                {
                    writer.WriteValue(pair.Key);
                    writer.WriteValue(pair.Value);
                }

                writer.WriteEndArray();
                writer.WriteEndMember();
                writer.WriteEndObject();

                // Flushing before ToArray makes the returned copy include everything the writer
                // has produced.
                writer.Flush();
                return stream.ToArray();
            }
        }

        private static class MemberKeys
        {
            /// <summary>
            /// Wire key of the only member. FromBytes matches on it, so it must stay 1 for saved
            /// data to load.
            /// </summary>
            public static readonly int DictionaryValues = 1;
        }
    }
}
