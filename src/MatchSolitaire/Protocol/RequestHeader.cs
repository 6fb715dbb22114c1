namespace MatchSolitaire.Protocol {
using System;

using NorreTo.Messaging;
using NorreTo.Serialization;

/// <summary>
/// Header of every request: the client's protocol version and, for an authenticated exchange, the
/// access token. A null Authorization leaves the token out, which marks an anonymous request.
/// </summary>
public sealed class RequestHeader : MessageHeader {
    public RequestHeader() {
    }

    public int ProtocolVersion { get; set; }

    public Authorization Authorization { get; set; }

    protected override void WriteMembers(IObjectWriter writer) {
        writer.WriteMember(MemberKey.ProtocolVersion, ProtocolVersion);
        if (Authorization != null) {
            writer.WriteMember(MemberKey.Authorization, Authorization.GetBytes());
        }
    }

    protected override void ReadMember(IObjectReader reader) {
        switch (reader.MemberKey) {
            case MemberKey.ProtocolVersion:
                ProtocolVersion = reader.ReadValueAsInt32();
                break;
            case MemberKey.Authorization:
                byte[] tokenBytes = reader.ReadValueAsBytes(16 * 1024);
                Authorization = (tokenBytes != null) ? new Authorization(tokenBytes) : null;
                break;
        }
    }

    private static class MemberKey {
        public const int ProtocolVersion = 1;
        public const int Authorization = 2;
    }
}
}
