/*
 * Remembers the outcome of the most recently won level (whether it was perfect and whether it was
 * a world record), keyed by its level index, in one small file in the legacy settings store. The
 * result is loaded lazily on the first GetResult and then kept in memory. SetResult replaces it
 * and writes the file at once. Read and write errors are traced and swallowed, so a missing or
 * unreadable file just yields an all-false result for level 0.
 */
using System;
using System.IO;

using NorreTo.Diagnostics;
using NorreTo.PlatformServices;
using NorreTo.Serialization;
using NorreTo.Serialization.PortableBinary;

namespace MatchSolitaire.ViewModel
{
    public sealed class GameResultsManager
    {
        /// <summary>Instance of the GameResults manager.</summary>
        public static readonly GameResultsManager Instance = new GameResultsManager();

        /// <summary>
        /// Changing this name loses any result already stored under the old one.
        /// </summary>
        private const string ResultsFilename = "lastresult.pbon";

        private int _levelIndex;
        private GameResult _result;


        private GameResultsManager()
        {
        }


        /// <summary>
        /// Gets the last game result that matches the given level index.
        /// If there is no game result that can be matched, null will be returned.
        /// </summary>
        /// <param name="levelIndex">The level index to match with.</param>
        /// <returns>
        /// The game result if one exists, otherwise null.
        /// </returns>
        public GameResult GetResult(int levelIndex)
        {
            // The file is read at most once, because ReadLastResult always leaves _result
            // non-null.
            if (_result == null)
                ReadLastResult();

            GameResult result = null;

            // A result is returned only for the level it was stored under: after SetResult(12, r),
            // GetResult(12) gives r and GetResult(13) gives null. With no file, the default index
            // 0 matches, so GetResult(0) returns an all-false result rather than null.
            if (levelIndex == _levelIndex)
                result = _result;

            return result;
        }

        /// <summary>
        /// Sets the last game result
        /// </summary>
        /// <param name="levelIndex">The level index that was just won.</param>
        /// <param name="result">The last game result.</param>
        public void SetResult(int levelIndex, GameResult result)
        {
            // A null result is refused because GetResult treats a null _result as not yet loaded.
            if (result == null)
                throw new ArgumentNullException("result");

            _levelIndex = levelIndex;
            _result = result;
            WriteLastResult();
        }

        /// <summary>
        /// Starts from index 0 and an all-false result so that a missing file or an error still
        /// leaves a usable value. Values read before an exception are kept, since the locals are
        /// assigned after the catch.
        /// </summary>
        private void ReadLastResult()
        {
            int levelIndex = 0;
            var result = new GameResult();

            try
            {
                using (var storage = FileStorage.GetLegacySettingsStore())
                {
                    if (storage.FileExists(ResultsFilename))
                    {
                        using (var stream = storage.OpenFile(ResultsFilename, FileMode.Open))
                        {
                            var reader = new PortableBinaryObjectReader(stream);

                            if (reader.ReadStartObject())
                            {
                                while (reader.MoveToNextMember())
                                {
                                    if (reader.MemberKey == MemberKey.LevelIndex)
                                        levelIndex = reader.ReadValueAsInt32();
                                    else if (reader.MemberKey == MemberKey.IsPerfect)
                                        result.IsPerfect = reader.ReadValueAsBoolean();
                                    else if (reader.MemberKey == MemberKey.IsWorldRecord)
                                        result.IsWorldRecord = reader.ReadValueAsBoolean();
                                }

                                reader.ReadEndObject();
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.Write(3286650636u, ex);
            }

            _levelIndex = levelIndex;
            _result = result;
        }

        /// <summary>
        /// Overwrites the file with the current index and result, and does nothing before any
        /// result exists. FileMode.Create replaces an existing file.
        /// </summary>
        public void WriteLastResult()
        {
            int levelIndex = _levelIndex;
            GameResult result = _result;

            if (result != null)
            {
                try
                {
                    using (var storage = FileStorage.GetLegacySettingsStore())
                    using (var stream = storage.OpenFile(ResultsFilename, FileMode.Create))
                    {
                        var writer = new PortableBinaryObjectWriter(stream);

                        writer.WriteStartObject();
                        writer.WriteMember(MemberKey.LevelIndex, levelIndex);
                        writer.WriteMember(MemberKey.IsPerfect, result.IsPerfect);
                        writer.WriteMember(MemberKey.IsWorldRecord, result.IsWorldRecord);
                        writer.WriteEndObject();
                    }
                }
                catch (Exception ex)
                {
                    Trace.Write(2943909579u, ex);
                }
            }
        }

        /// <summary>
        /// The stored file's member keys; the reader matches these numbers, so changing one makes
        /// saved data read back as defaults.
        /// </summary>
        private static class MemberKey
        {
            public const int LevelIndex = 1;
            public const int IsPerfect = 2;
            public const int IsWorldRecord = 3;
        }
    }
}
