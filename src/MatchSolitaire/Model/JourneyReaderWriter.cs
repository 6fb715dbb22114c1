/*
 * Stores an ordered list of JourneyLevelInfo records in the portable binary format and reads them
 * back, either all of them or one by position. Each public Stream method wraps the stream in a new
 * PortableBinaryObjectReader or PortableBinaryObjectWriter and passes it to a private overload.
 * Those overloads walk the same layout: one object whose LevelInfosList member holds an array with
 * one entry per level, and JourneyLevelInfo writes and reads each entry itself. The class keeps no
 * state.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using NorreTo.Serialization;
using NorreTo.Serialization.PortableBinary;

namespace MatchSolitaire.Model
{
    public sealed class JourneyReaderWriter
    {
        public JourneyReaderWriter()
        {
        }

        public bool TryReadAt(Stream stream, int index, out JourneyLevelInfo levelInfo)
        {
            var reader = new PortableBinaryObjectReader(stream);
            return TryReadAt(reader, index, out levelInfo);
        }

        public IEnumerable<JourneyLevelInfo> ReadFrom(Stream stream)
        {
            var reader = new PortableBinaryObjectReader(stream);
            return ReadFrom(reader);
        }

        public void WriteTo(Stream stream, IEnumerable<JourneyLevelInfo> levelInfos)
        {
            var writer = new PortableBinaryObjectWriter(stream);
            WriteTo(writer, levelInfos);
        }

        /// <summary>
        /// Walks the array counting entries and reads only the entry whose position equals index;
        /// entries before it are passed over with MoveToNextArrayValue alone. On a match it returns
        /// at once, leaving the rest of the array and object unread. A negative index, or one past
        /// the last entry, never matches and falls through to the false result.
        /// </summary>
        private bool TryReadAt(IObjectReader reader, int index, out JourneyLevelInfo levelInfo)
        {
            if (reader == null)
            {
                throw new ArgumentNullException("reader");
            }

            if (reader.ReadStartObject())
            {
                while (reader.MoveToNextMember())
                {
                    if (reader.MemberKey == MemberKey.LevelInfosList && reader.ReadStartArray())
                    {
                        int levelIndex = 0;
                        while (reader.MoveToNextArrayValue())
                        {
                            if (levelIndex == index)
                            {
                                levelInfo = JourneyLevelInfo.ReadFrom(reader);
                                return true;
                            }
                            levelIndex++;
                        }
                        reader.ReadEndArray();
                    }
                }
                reader.ReadEndObject();
            }
            // Reached when the object, the member or the requested position is absent; levelInfo
            // is still assigned because an out parameter must be set before returning.
            levelInfo = JourneyLevelInfo.Empty;
            return false;
        }

        /// <summary>
        /// This is an iterator, so nothing runs until the caller starts enumerating, not even the
        /// null check. Each JourneyLevelInfo.ReadFrom call happens only as the caller advances, so
        /// the reader, and through it the stream, is used only during enumeration.
        /// </summary>
        private IEnumerable<JourneyLevelInfo> ReadFrom(IObjectReader reader)
        {
            if (reader == null)
            {
                throw new ArgumentNullException("reader");
            }

            if (reader.ReadStartObject())
            {
                while (reader.MoveToNextMember())
                {
                    if (reader.MemberKey == MemberKey.LevelInfosList && reader.ReadStartArray())
                    {
                        while (reader.MoveToNextArrayValue())
                        {
                            var levelInfo = JourneyLevelInfo.ReadFrom(reader);
                            yield return levelInfo;
                        }
                        reader.ReadEndArray();
                    }
                }
                reader.ReadEndObject();
            }
        }

        /// <summary>
        /// Entries are written in the enumeration order of levelInfos, which is the order that
        /// TryReadAt positions refer to.
        /// </summary>
        private void WriteTo(IObjectWriter writer, IEnumerable<JourneyLevelInfo> levelInfos)
        {
            if (writer == null)
            {
                throw new ArgumentNullException("writer");
            }

            writer.WriteStartObject();
            writer.WriteStartMember(MemberKey.LevelInfosList);
            writer.WriteStartArray();
            foreach (var levelInfo in levelInfos)
            {
                levelInfo.WriteTo(writer);
            }
            writer.WriteEndArray();
            writer.WriteEndMember();
            writer.WriteEndObject();
        }

        private static class MemberKey
        {
            public const int LevelInfosList = 1;
        }
    }
}
