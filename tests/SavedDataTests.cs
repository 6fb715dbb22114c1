/*
 * Checks that what the game stores reads back the same after a simulated restart. Each test
 * instance points FileStorage at its own new temporary folder and puts the run's folder back on
 * Dispose. Restart clears the settings service's loaded flag and builds a new service and a new
 * Settings, so values come from storage again rather than from memory. The PortableBinary tests
 * work on in-memory streams; the others go through Settings, JourneyReaderWriter, SaveManager and
 * GameResultsManager, including files that are missing or damaged.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using MatchSolitaire.Model;
using MatchSolitaire.ViewModel;
using NorreTo.PlatformServices;
using NorreTo.Serialization;
using NorreTo.Serialization.PortableBinary;
using Xunit;

namespace MatchSolitaire.Tests
{
    /// <summary>
    /// What is kept across a restart: the PortableBinary format, the settings store, the journey
    /// tables and saved games.
    /// </summary>
    public class SavedDataTests : IDisposable
    {
        /// <summary>
        /// Reflection handle on LocalSettingsService's private static _initialized flag, shared by
        /// every service instance, which Restart and Dispose clear.
        /// </summary>
        private static readonly FieldInfo SettingsLoadedField = typeof(LocalSettingsService).GetField("_initialized", BindingFlags.NonPublic | BindingFlags.Static);
        /// <summary>
        /// Captured as the instance is built, before the constructor changes DirectoryPath, so
        /// Dispose can restore it.
        /// </summary>
        private readonly string _runFolder = FileStorage.DirectoryPath;

        /// <summary>
        /// xUnit builds a new instance for each test, so every test gets a fresh, empty folder.
        /// </summary>
        public SavedDataTests()
        {
            // A data folder of its own, so a restart here reads only what these tests wrote.
            FileStorage.DirectoryPath = Path.Combine(Path.GetTempPath(), "MatchSolitaireTests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(FileStorage.DirectoryPath);
            // A settings service already registered is kept; one is created only when none is.
            ServiceRegistry.Default.LocalSettings ??= new LocalSettingsService();
        }

        public void Dispose()
        {
            // Back to the run's folder, whose settings file is read again when next used.
            FileStorage.DirectoryPath = _runFolder;
            SettingsLoadedField.SetValue(null, false);
        }

        /// <summary>
        /// A new process: the settings service reads its file again and Settings loads anew.
        /// </summary>
        private static Settings Restart()
        {
            SettingsLoadedField.SetValue(null, false);
            ServiceRegistry.Default.LocalSettings = new LocalSettingsService();
            // Settings is built through its non-public constructor, giving an instance apart from
            // Settings.Instance that loads from the new service.
            return (Settings)Activator.CreateInstance(typeof(Settings), nonPublic: true);
        }

        [Fact]
        public void PortableBinaryHasItsLayoutAndReadsBack()
        {
            // A two-member object written key by key must give exactly these bytes, so any change
            // to the writer's layout shows here.
            var stream = new MemoryStream();
            var writer = new PortableBinaryObjectWriter(stream);
            writer.WriteStartObject();
            writer.WriteMember(1, 3);
            writer.WriteMember(2, new byte[] { 0xAA, 0xBB });
            writer.WriteEndObject();
            Assert.Equal(new byte[] { 0x7B, 0x01, 0x01, 0x03, 0x02, 0x02, 0xAA, 0xBB, 0x7D }, stream.ToArray());

            // The same stream is emptied and reused for the round trip.
            stream.SetLength(0);
            // A UTC time, so the read can be checked to keep both its value and its Kind.
            var created = new DateTime(2024, 2, 29, 12, 30, 0, DateTimeKind.Utc);
            var id = Guid.NewGuid();
            writer.WriteStartObject();
            writer.WriteMember(1, -129L);
            writer.WriteMember(2, ulong.MaxValue);
            writer.WriteMember(3, 0.25f);
            writer.WriteMember(4, "grüße");
            // A null string is written as a value of its own and must read back as null.
            writer.WriteMember(5, (string)null);
            writer.WriteMember(6, created);
            writer.WriteMember(7, id);
            writer.WriteMember(8, int.MinValue);
            writer.WriteEndObject();

            stream.Position = 0;
            var reader = new PortableBinaryObjectReader(stream);
            Assert.True(reader.ReadStartObject());
            Assert.True(reader.MoveToNextMember());
            Assert.Equal(-129L, reader.ReadValueAsInt64());
            Assert.True(reader.MoveToNextMember());
            Assert.Equal(ulong.MaxValue, reader.ReadValueAsUInt64());
            Assert.True(reader.MoveToNextMember());
            Assert.Equal(0.25f, reader.ReadValueAsSingle());
            Assert.True(reader.MoveToNextMember());
            // 100 is the quota passed to each string read; both strings here are far below it.
            Assert.Equal("grüße", reader.ReadValueAsString(100));
            Assert.True(reader.MoveToNextMember());
            Assert.Null(reader.ReadValueAsString(100));
            Assert.True(reader.MoveToNextMember());
            var readCreated = reader.ReadValueAsDateTime();
            Assert.Equal(created, readCreated);
            Assert.Equal(DateTimeKind.Utc, readCreated.Kind);
            Assert.True(reader.MoveToNextMember());
            Assert.Equal(id, reader.ReadValueAsGuid());
            Assert.True(reader.MoveToNextMember());
            Assert.Equal(int.MinValue, reader.ReadValueAsInt32());
            // No ninth member follows, and the stream ends exactly where the object does.
            Assert.False(reader.MoveToNextMember());
            reader.ReadEndObject();
            Assert.Equal(stream.Length, stream.Position);
        }

        /// <summary>
        /// Inspector that appends every chunk the reader reports into Bytes, so the test can
        /// compare them with the stream.
        /// </summary>
        private sealed class Recorder : ISerializationInspector
        {
            public readonly MemoryStream Bytes = new MemoryStream();

            public void AddContent(byte[] bytes, int offset, int count) => Bytes.Write(bytes, offset, count);
        }

        [Fact]
        public void ReaderSkipsUnreadValuesAndInspectsExactlyWhatItConsumes()
        {
            // { 9: { 1: [1, {2: "x"}, [true]] }, 1: 7 } then a second object, as a message body
            // is followed by its signature.
            var stream = new MemoryStream();
            var writer = new PortableBinaryObjectWriter(stream);
            writer.WriteStartObject();
            writer.WriteStartMember(9);
            writer.WriteStartObject();
            writer.WriteStartMember(1);
            writer.WriteStartArray();
            writer.WriteValue(1);
            writer.WriteStartObject();
            writer.WriteMember(2, "x");
            writer.WriteEndObject();
            writer.WriteStartArray();
            writer.WriteValue(true);
            writer.WriteEndArray();
            writer.WriteEndArray();
            writer.WriteEndMember();
            writer.WriteEndObject();
            writer.WriteEndMember();
            writer.WriteMember(1, 7);
            writer.WriteEndObject();
            // End of the first object; the second object after it must not reach the inspector.
            long firstLength = stream.Length;
            writer.WriteStartObject();
            writer.WriteMember(1, new byte[] { 5 });
            writer.WriteEndObject();

            stream.Position = 0;
            var recorder = new Recorder();
            var reader = new PortableBinaryObjectReader(stream) { Inspector = recorder };
            // Read the way the settings classes do: only the keys they know.
            int value = 0;
            Assert.True(reader.ReadStartObject());
            // Only key 1 is read; key 9's nested object and arrays are never read, so
            // MoveToNextMember must skip them whole to reach the next key.
            while (reader.MoveToNextMember())
            {
                if (reader.MemberKey == 1)
                    value = reader.ReadValueAsInt32();
            }
            reader.ReadEndObject();
            Assert.Equal(7, value);
            // The inspector saw exactly the first object's bytes, those skipped included, and
            // nothing of the second.
            Assert.Equal(stream.ToArray().Take((int)firstLength).ToArray(), recorder.Bytes.ToArray());

            // With the inspector removed, the second object still reads and the recorder does not
            // grow.
            reader.Inspector = null;
            Assert.True(reader.ReadStartObject());
            Assert.True(reader.MoveToNextMember());
            Assert.Equal(new byte[] { 5 }, reader.ReadValueAsBytes(1));
            Assert.Equal(firstLength, recorder.Bytes.Length);

            // A null where an array may stand, and a value above its quota.
            var nulls = new MemoryStream();
            var nullWriter = new PortableBinaryObjectWriter(nulls);
            nullWriter.WriteNullValue();
            nullWriter.WriteValue(new byte[10]);
            nulls.Position = 0;
            var nullReader = new PortableBinaryObjectReader(nulls);
            // ReadStartArray returns false on a null, and ReadEndArray is still called after it,
            // as a reader of an optional array does.
            Assert.False(nullReader.ReadStartArray());
            nullReader.ReadEndArray();
            // Ten bytes read against a quota of 9 throw InvalidDataException.
            Assert.Throws<InvalidDataException>(() => nullReader.ReadValueAsBytes(9));
        }

        [Fact]
        public void SettingsSurviveARestart()
        {
            // A fresh Settings over the empty test folder.
            var settings = Restart();
            settings.DarkMode = true;
            settings.SoundEnabled = false;
            settings.Locale = "de";
            settings.DailyStatistics = new GameSeriesStatistics(812, 0.5f, 3, 1f, 9, 4);
            settings.HintFlagsDictionary = new Dictionary<int, bool> { { 5, true }, { 7, false } };
            settings.InvitationCode = 123456789012UL;
            settings.EventSettings = new EventSettings { QueueEventId = 17, QueuedTeamPoints = -3 };
            var journey = JourneySettings.Default.SetCurrentLevel(41).SetFurthestLevel(42).SetCoinCount(1250).SetHintItemCount(7);
            settings.SetJourneySettings("journey_test", journey);
            var level = LevelStatistics.Default;
            level.CurrentSeed = 77;
            level.Rating = 0.75f;
            settings.SetLevelStatistics("level_test", level);

            // A second restart reads back everything the first one stored.
            var restarted = Restart();
            Assert.True(restarted.DarkMode);
            Assert.False(restarted.SoundEnabled);
            Assert.Equal("de", restarted.Locale);
            Assert.Equal(new GameSeriesStatistics(812, 0.5f, 3, 1f, 9, 4), restarted.DailyStatistics);
            Assert.True(restarted.HintFlagsDictionary[5]);
            Assert.False(restarted.HintFlagsDictionary[7]);
            Assert.Equal(123456789012UL, restarted.InvitationCode);
            Assert.Equal(17, restarted.EventSettings.QueueEventId);
            Assert.Equal(-3, restarted.EventSettings.QueuedTeamPoints);
            var readJourney = restarted.GetJourneySettings("journey_test");
            Assert.Equal(41, readJourney.CurrentLevelIndex);
            Assert.Equal(42, readJourney.FurthestLevelIndex);
            Assert.Equal(1250, readJourney.CoinCount);
            Assert.Equal(7, readJourney.HintItemCount);
            // ShuffleItemCount is never set here, so 3 must come through the round trip from
            // JourneySettings.Default.
            Assert.Equal(3, readJourney.ShuffleItemCount);
            var readLevel = restarted.GetLevelStatistics("level_test");
            Assert.Equal(77, readLevel.CurrentSeed);
            Assert.Equal(0.75f, readLevel.Rating);
        }

        [Fact]
        public void JourneyTableReadsTheLevelAtItsIndex()
        {
            var levels = new[]
            {
                new JourneyLevelInfo(CardGameParameters.Create(3, 1, 10, GameType.Open), 11, new byte[] { 1, 2, 3 }),
                new JourneyLevelInfo(CardGameParameters.Create(2, 2, 12, GameType.Closed), 22, null),
                new JourneyLevelInfo(CardGameParameters.Create(4, 4, 13, GameType.HalfDeal | GameType.Blockers), 33, new byte[] { 0x42 }),
            };
            // The three levels are written into one stream as a table.
            var readerWriter = new JourneyReaderWriter();
            var stream = new MemoryStream();
            readerWriter.WriteTo(stream, levels);

            stream.Position = 0;
            // Each lookup rewinds to the start of the table and asks for a zero-based index: 2 is
            // the third level.
            Assert.True(readerWriter.TryReadAt(stream, 2, out var third));
            Assert.Equal(33, third.Seed);
            Assert.Equal(levels[2].GameParameters, third.GameParameters);
            Assert.Equal(new byte[] { 0x42 }, third.Solution);

            stream.Position = 0;
            Assert.True(readerWriter.TryReadAt(stream, 1, out var second));
            Assert.Equal(22, second.Seed);
            // A level written with no solution reads back with a null one.
            Assert.Null(second.Solution);

            stream.Position = 0;
            // Index 3 is past the three levels: TryReadAt returns false and hands back the shared
            // JourneyLevelInfo.Empty.
            Assert.False(readerWriter.TryReadAt(stream, 3, out var none));
            Assert.Same(JourneyLevelInfo.Empty, none);
        }

        [Fact]
        public void SavedGameReadsBackWithItsMoves()
        {
            var game = CardGame.Create(CardGameParameters.Create(3, 2, 10, GameType.Closed));
            // Three first available moves, each of which must succeed, then one undo: the save
            // holds two moves and one redo.
            game.Generate(4711);
            for (int i = 0; i < 3; i++)
            {
                Assert.True(game.Move(game.EnumerateUniqueMoves().First()));
            }
            game.Undo();

            SaveManager.Instance.SaveGame("saved_test", game);
            Assert.True(SaveManager.Instance.TryReadGame("saved_test", out var saved));

            Assert.Equal(game.Parameters, saved.Parameters);
            Assert.Equal(game.Seed, saved.Seed);
            Assert.Equal(2, saved.MoveCount);
            Assert.Equal(1, saved.RedoCount);
            // The boards must match stack by stack and card by card, facing included.
            Assert.Equal(Describe(game), Describe(saved));

            // Undo and redo carry on from the save as they would have in the game.
            game.Undo();
            // The extra undo leaves one move and two redos; the two redos then bring both games to
            // three moves.
            saved.Undo();
            Assert.Equal(Describe(game), Describe(saved));
            game.Redo();
            saved.Redo();
            game.Redo();
            saved.Redo();
            Assert.Equal(Describe(game), Describe(saved));

            // Removing the save makes it unreadable again.
            SaveManager.Instance.RemoveGame("saved_test");
            Assert.False(SaveManager.Instance.TryReadGame("saved_test", out _));
        }

        /// <summary>
        /// Lists each stack's type and cards, v for face down and ^ for face up.
        /// </summary>
        private static string Describe(CardGame game)
        {
            return string.Join("|", game.Board.AllStacks.Select(stack =>
                stack.StackType + ":" + string.Join(",", stack.Cards.Select(card => card + (card.IsFaceDown ? "v" : "^")))));
        }

        [Fact]
        public void MissingOrDamagedFilesGiveTheDefaults()
        {
            // A name never saved reads as false with a null game.
            Assert.False(SaveManager.Instance.TryReadGame("never_saved", out var missing));
            Assert.Null(missing);

            var damaged = new byte[] { 0x7B, 0x01, 0x85 };
            // The same damaged bytes are written through the legacy settings store under two file
            // names.
            using (var storage = FileStorage.GetLegacySettingsStore())
            {
                using (var stream = storage.OpenFile("damaged.pbon", FileMode.Create))
                {
                    stream.Write(damaged, 0, damaged.Length);
                }
                using (var stream = storage.OpenFile("lastresult.pbon", FileMode.Create))
                {
                    stream.Write(damaged, 0, damaged.Length);
                }
            }
            // A damaged save reads as false instead of throwing.
            Assert.False(SaveManager.Instance.TryReadGame("damaged", out _));

            // A new GameResultsManager built through its non-public constructor; its result for 0
            // is a blank that is not perfect, and for 12 it is null.
            var results = (GameResultsManager)Activator.CreateInstance(typeof(GameResultsManager), nonPublic: true);
            var blank = results.GetResult(0);
            Assert.False(blank.IsPerfect);
            Assert.Null(results.GetResult(12));

            // Settings with no stored entries, and with damaged hint flags.
            var settings = Restart();
            // The dictionary is cleared, then the raw hint-flag setting is replaced by the damaged
            // bytes in Base64, past Settings.
            settings.HintFlagsDictionary = null;
            ServiceRegistry.Default.LocalSettings.SetValue("hintFlags", Convert.ToBase64String(damaged));
            var restarted = Restart();
            // Damaged flags give an empty dictionary, not null, and names never stored give the
            // default journey and level values.
            Assert.Empty(restarted.HintFlagsDictionary);
            Assert.Equal(JourneySettings.Default.HintItemCount, restarted.GetJourneySettings("journey_never").HintItemCount);
            Assert.Equal(LevelStatistics.Default.CurrentSeed, restarted.GetLevelStatistics("level_never").CurrentSeed);
        }
    }
}
