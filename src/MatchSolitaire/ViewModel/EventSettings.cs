/*
 * Holds the per-event team point queue that EventManager saves and restores, and converts it to
 * and from a portable binary object with two keyed Int32 members.
 */
using NorreTo.Serialization;
using NorreTo.Serialization.PortableBinary;

namespace MatchSolitaire.ViewModel
{
    internal sealed class EventSettings
    {
        /// <summary>
        /// These keys are the stored format; changing a value makes earlier saved bytes read back
        /// as zero for that member.
        /// </summary>
        private static class MemberKeys
        {
            public const int QueueEventId = 1;
            public const int QueuedTeamPoints = 2;
        }

        internal int QueueEventId;
        internal int QueuedTeamPoints;

        internal EventSettings()
        {
        }

        /// <summary>
        /// Null or empty input, or bytes whose object start cannot be read, give both fields as
        /// zero. Members with other keys are not assigned.
        /// </summary>
        internal static EventSettings FromBytes(byte[] bytes)
        {
            var result = new EventSettings();

            if ((bytes != null) && (bytes.Length > 0))
            {
                using (var stream = new System.IO.MemoryStream(bytes))
                {
                    var reader = new PortableBinaryObjectReader(stream);

                    if (reader.ReadStartObject())
                    {
                        while (reader.MoveToNextMember())
                        {
                            if (reader.MemberKey == MemberKeys.QueueEventId)
                                result.QueueEventId = reader.ReadValueAsInt32();
                            else if (reader.MemberKey == MemberKeys.QueuedTeamPoints)
                                result.QueuedTeamPoints = reader.ReadValueAsInt32();
                        }

                        reader.ReadEndObject();
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Flush runs before ToArray so that any output the writer still holds reaches the stream
        /// before it is copied.
        /// </summary>
        internal byte[] ToBytes()
        {
            byte[] result;

            using (var stream = new System.IO.MemoryStream())
            {
                var writer = new PortableBinaryObjectWriter(stream);

                writer.WriteStartObject();
                writer.WriteMember(MemberKeys.QueueEventId, QueueEventId);
                writer.WriteMember(MemberKeys.QueuedTeamPoints, QueuedTeamPoints);
                writer.WriteEndObject();
                writer.Flush();
                result = stream.ToArray();
            }

            return result;
        }
    }
}
