/*
 * Holds the player's invitation code and converts it to and from a portable binary object with a
 * single UInt64 member.
 */
using System.IO;

using NorreTo.Serialization;
using NorreTo.Serialization.PortableBinary;

namespace MatchSolitaire.ViewModel
{
    internal sealed class PlayerSettings
    {
        private static class MemberKeys
        {
            /// <summary>
            /// Bytes that store the code under any other key read back as zero.
            /// </summary>
            public static readonly int InvitationCode = 1;
        }

        internal ulong InvitationCode;

        internal PlayerSettings()
        {
        }

        /// <summary>
        /// Null or empty bytes, or bytes whose object start cannot be read, give an InvitationCode
        /// of 0.
        /// </summary>
        internal static PlayerSettings FromBytes(byte[] bytes)
        {
            var result = new PlayerSettings();

            if ((bytes != null) && (bytes.Length > 0))
            {
                using (var stream = new MemoryStream(bytes))
                {
                    var reader = new PortableBinaryObjectReader(stream);

                    if (reader.ReadStartObject())
                    {
                        while (reader.MoveToNextMember())
                        {
                            if (reader.MemberKey == MemberKeys.InvitationCode)
                                result.InvitationCode = reader.ReadValueAsUInt64();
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

            using (var stream = new MemoryStream())
            {
                var writer = new PortableBinaryObjectWriter(stream);

                writer.WriteStartObject();
                writer.WriteMember(MemberKeys.InvitationCode, InvitationCode);
                writer.WriteEndObject();
                writer.Flush();
                result = stream.ToArray();
            }

            return result;
        }
    }
}
