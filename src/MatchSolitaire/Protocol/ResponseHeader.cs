namespace MatchSolitaire.Protocol {
using System;

using NorreTo.Messaging;
using NorreTo.Serialization;

/// <summary>
/// Header of every response. ErrorCode is written only when it is not None, so an absent member
/// reads back as None.
/// </summary>
public sealed class ResponseHeader : MessageHeader {
    public ResponseHeader() {
    }

    public ResponseErrorCode ErrorCode { get; set; }

    protected override void WriteMembers(IObjectWriter writer) {
        if (ErrorCode != ResponseErrorCode.None) {
            writer.WriteMember(MemberKey.ErrorCode, (int)ErrorCode);
        }
    }

    protected override void ReadMember(IObjectReader reader) {
        switch (reader.MemberKey) {
            case MemberKey.ErrorCode:
                ErrorCode = (ResponseErrorCode)reader.ReadValueAsInt32();
                break;
        }
    }

    private static class MemberKey {
        public const int ErrorCode = 1;
    }
}
}
