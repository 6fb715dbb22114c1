/*
 * Defines the request and response bodies that the game client and server exchange, plus small
 * helpers for token bytes, move-count histograms and a compact integer encoding. Each message
 * class derives from MessageBody and follows one pattern: InitializeMembers resets the fields to
 * defaults, WriteMembers emits fields through an IObjectWriter tagged with integer keys, and
 * ReadMember is handed one key at a time and stores the matching value. The keys live in a private
 * MemberKey class per message, so the same number can mean different fields in different messages.
 * Several writers skip a field while it holds null, zero or false, and ReadMember then sets
 * nothing for that field. PackedIntEncoding supplies the variable-length integers that
 * HistogramEncoding uses to turn a list of counts into bytes and back.
 */
namespace MatchSolitaire.Protocol {
using System;
using System.Collections.Generic;

using NorreTo.Messaging;
using NorreTo.Serialization;

/// <summary>
/// Holds a token as raw bytes; the constructor rejects null but accepts an empty array, and it
/// stores the caller's array by reference without copying it.
/// </summary>
public sealed class Authorization {
    /// <summary>
    /// Set once by the constructor; nothing in this class reassigns it.
    /// </summary>
    private byte[] _tokenBytes;

    public Authorization(byte[] tokenBytes) {
        if (tokenBytes == null) {
            throw new ArgumentNullException("tokenBytes");
        }

        _tokenBytes = tokenBytes;
    }

    /// <summary>
    /// Returns the stored array itself, not a copy, so a caller that modifies the result changes
    /// the token held here.
    /// </summary>
    public byte[] GetBytes() {
        return _tokenBytes;
    }
}

/// <summary>
/// Request body carrying the identity fields a client sends to obtain a security token; all four
/// are strings that may be null.
/// </summary>
public sealed class RequestSecurityTokenRequestMessage : MessageBody {
    public RequestSecurityTokenRequestMessage() {
    }

    public string FacebookAccessToken { get; set; }

    public string PlayerName { get; set; }

    public string Email { get; set; }

    public string Pin { get; set; }

    /// <summary>
    /// Writes all four members on every call, null ones included; how a null string is encoded is
    /// left to the writer.
    /// </summary>
    protected override void WriteMembers(IObjectWriter writer) {
        writer.WriteMember(MemberKey.FacebookAccessToken, FacebookAccessToken);
        writer.WriteMember(MemberKey.PlayerName, PlayerName);
        writer.WriteMember(MemberKey.Email, Email);
        writer.WriteMember(MemberKey.Pin, Pin);
    }

    /// <summary>
    /// Resets every string to null, the value a field keeps if ReadMember never sees its key after
    /// this reset.
    /// </summary>
    protected override void InitializeMembers() {
        FacebookAccessToken = null;
        PlayerName = null;
        Email = null;
        Pin = null;
    }

    /// <summary>
    /// Dispatches on the key the reader is positioned at, and each string gets its own length
    /// limit: the access token allows 16 * 1024 = 16384, player name and pin allow 150, and email
    /// allows 1024. The switch has no default, so an unknown key sets no field here.
    /// </summary>
    protected override void ReadMember(IObjectReader reader) {
        switch (reader.MemberKey) {
            case MemberKey.FacebookAccessToken:
                FacebookAccessToken = reader.ReadValueAsString(16 * 1024);
                break;
            case MemberKey.PlayerName:
                PlayerName = reader.ReadValueAsString(150);
                break;
            case MemberKey.Email:
                Email = reader.ReadValueAsString(1024);
                break;
            case MemberKey.Pin:
                Pin = reader.ReadValueAsString(150);
                break;
        }
    }

    /// <summary>
    /// Wire keys for this message; the other side matches members by these numbers, so existing
    /// values must stay as they are.
    /// </summary>
    private static class MemberKey {
        public const int FacebookAccessToken = 1;
        public const int PlayerName = 2;
        public const int Email = 3;
        public const int Pin = 4;
    }
}

/// <summary>
/// Response to the token request, carrying the issued token bytes, an error code and the player's
/// profile.
/// </summary>
public sealed class RequestSecurityTokenResponseMessage : MessageBody {
    public RequestSecurityTokenResponseMessage() {
    }

    public byte[] AccessToken { get; set; }

    public byte[] ProofKey { get; set; }

    // ErrorCode is a member of AuthorizationErrorCode enumeration.
    public AuthorizationErrorCode ErrorCode { get; set; }

    public Guid UserId { get; set; }

    public string PlayerName { get; set; }

    // Flag to indicate whether the server lets the player change his name.
    public bool IsPlayerNameChangeEnabled { get; set; }

    public int PlayerLevel { get; set; }

    /// <summary>
    /// Access token, user id, player name and level are always written; proof key, error code and
    /// the name-change flag are written only when they differ from null, zero and false
    /// respectively.
    /// </summary>
    protected override void WriteMembers(IObjectWriter writer) {
        writer.WriteMember(MemberKey.AccessToken, AccessToken);
        if (ProofKey != null) {
            writer.WriteMember(MemberKey.ProofKey, ProofKey);
        }
        // ErrorCode is compared as an integer, so a code whose numeric value is 0 is never sent.
        if ((int)ErrorCode != 0) {
            writer.WriteMember(MemberKey.ErrorCode, (int)ErrorCode);
        }
        writer.WriteMember(MemberKey.UserId, UserId);
        writer.WriteMember(MemberKey.PlayerName, PlayerName);
        // Only true is sent; a false flag is represented by the key being absent.
        if (IsPlayerNameChangeEnabled) {
            writer.WriteMember(MemberKey.IsPlayerNameChangeEnabled, IsPlayerNameChangeEnabled);
        }
        writer.WriteMember(MemberKey.PlayerLevel, PlayerLevel);
    }

    /// <summary>
    /// ProofKey is reset to null and IsPlayerNameChangeEnabled to false, the same values
    /// WriteMembers leaves out, so after this reset an omitted member reads back as these values.
    /// </summary>
    protected override void InitializeMembers() {
        AccessToken = null;
        ProofKey = null;
        ErrorCode = AuthorizationErrorCode.Success;
        UserId = Guid.Empty;
        PlayerName = null;
        IsPlayerNameChangeEnabled = false;
        PlayerLevel = 0;
    }

    /// <summary>
    /// Both byte arrays are read with a 16384 limit and the player name with 150, matching the
    /// request's limit for that field. The error code arrives as an Int32 and is cast straight to
    /// AuthorizationErrorCode, so any integer is taken as is.
    /// </summary>
    protected override void ReadMember(IObjectReader reader) {
        switch (reader.MemberKey) {
            case MemberKey.AccessToken:
                AccessToken = reader.ReadValueAsBytes(16 * 1024);
                break;
            case MemberKey.ProofKey:
                ProofKey = reader.ReadValueAsBytes(16 * 1024);
                break;
            case MemberKey.ErrorCode:
                ErrorCode = (AuthorizationErrorCode)reader.ReadValueAsInt32();
                break;
            case MemberKey.UserId:
                UserId = reader.ReadValueAsGuid();
                break;
            case MemberKey.PlayerName:
                PlayerName = reader.ReadValueAsString(150);
                break;
            case MemberKey.IsPlayerNameChangeEnabled:
                IsPlayerNameChangeEnabled = reader.ReadValueAsBoolean();
                break;
            case MemberKey.PlayerLevel:
                PlayerLevel = reader.ReadValueAsInt32();
                break;
        }
    }

    /// <summary>
    /// Keys 1 to 7 are independent of the request's keys, so PlayerName is 2 there and 5 here.
    /// </summary>
    private static class MemberKey {
        public const int AccessToken = 1;
        public const int ProofKey = 2;
        public const int ErrorCode = 3;
        public const int UserId = 4;
        public const int PlayerName = 5;
        public const int IsPlayerNameChangeEnabled = 6;
        public const int PlayerLevel = 7;
    }
}

/// <summary>
/// Counts how many times each move count has been recorded, with move counts kept in ascending key
/// order by the SortedDictionary.
/// </summary>
public sealed class GameStatistics {
    /// <summary>
    /// Maps a move count to the number of times it was recorded; being internal, other code in the
    /// assembly reads it directly.
    /// </summary>
    internal readonly SortedDictionary<int, int> _histogramDictionary;

    public GameStatistics() {
        _histogramDictionary = new SortedDictionary<int, int>();
    }

    /// <summary>
    /// Increments the tally for moveCount: recording 42 twice leaves the entry 42 -&gt; 2. Any int,
    /// negatives included, is accepted as a key.
    /// </summary>
    public void UpdateHistogram(
                    int moveCount) {
        int count;
        // On a miss the tally starts at 0, so the first recording stores 1.
        if (!_histogramDictionary.TryGetValue(moveCount, out count)) {
            count = 0;
        }

        _histogramDictionary[moveCount] = count + 1;
    }
}

/// <summary>
/// Request body for linking; flags, link code and nonce are always written, so none of them depends
/// on a default when read back.
/// </summary>
public sealed class LinkRequestMessage : MessageBody {
    public LinkRequestFlags RequestFlags;
    public ulong LinkCode;
    public ulong Nonce;

    /// <summary>
    /// Runs the base reset first, then clears the three fields.
    /// </summary>
    protected override void InitializeMembers() {
        base.InitializeMembers();
        this.RequestFlags = LinkRequestFlags.None;
        this.LinkCode = 0;
        this.Nonce = 0;
    }

    protected override void WriteMembers(IObjectWriter writer) {
        writer.WriteMember(MemberKey.RequestFlags, (int)this.RequestFlags);
        writer.WriteMember(MemberKey.LinkCode, this.LinkCode);
        writer.WriteMember(MemberKey.Nonce, this.Nonce);
    }

    /// <summary>
    /// Flags arrive as an Int32 and are cast to LinkRequestFlags with any bit pattern accepted;
    /// both codes are read as UInt64.
    /// </summary>
    protected override void ReadMember(IObjectReader reader) {
        switch (reader.MemberKey) {
            case MemberKey.RequestFlags:
                this.RequestFlags = (LinkRequestFlags)reader.ReadValueAsInt32();
                break;
            case MemberKey.LinkCode:
                this.LinkCode = reader.ReadValueAsUInt64();
                break;
            case MemberKey.Nonce:
                this.Nonce = reader.ReadValueAsUInt64();
                break;
        }
    }

    private static class MemberKey {
        public const int RequestFlags = 1;
        public const int LinkCode = 2;
        public const int Nonce = 3;
    }
}

/// <summary>
/// Writes and reads signed 32-bit integers in one to five bytes. The first byte carries a
/// continuation flag in bit 7 (0x80), a sign flag in bit 6 (0x40) and the top six data bits; each
/// following byte carries a continuation flag and seven data bits, most significant group first,
/// and the last byte has 0x80 clear.
/// </summary>
internal static class PackedIntEncoding {
    /// <summary>
    /// Chooses the shortest form for the value after sign folding: up to 63 takes one byte, 8191
    /// two, 1048575 three, 134217727 four, anything larger five. Example: 300 is above 63 and at
    /// most 8191, so it becomes 0x82 (continuation plus 300 &gt;&gt; 7 = 2) followed by 0x2C (300
    /// &amp; 0x7f = 44).
    /// </summary>
    public static void WritePackedInt(System.IO.Stream stream, int value) {
        byte signBit = 0;

        // A negative value is stored as its bitwise complement, which is non-negative: -1 becomes
        // 0 and is written as the single byte 0x40, while int.MinValue becomes int.MaxValue and
        // needs the five-byte form.
        if (value < 0) {
            signBit = 64;
            value = ~value;
        }
         
        // Each threshold keeps the leading group within six bits, so it never overlaps the sign
        // flag or the continuation flag in the first byte.
        if (value <= 0x3f) {
            // encode 6 bits
            stream.WriteByte((byte)(value | signBit));
        } else if (value <= 0x1fff) {
            // encode 13 bits
            stream.WriteByte((byte)(0x80 | (value >> 7) | signBit));
            // This final byte has bit 7 clear, which tells ReadPackedInt to stop.
            stream.WriteByte((byte)(value & 0x7f));
        } else if (value <= 0xfffff) {
            // encode 20 bits
            stream.WriteByte((byte)(0x80 | (value >> 14) | signBit));
            // The byte cast keeps only the low eight bits and OR-ing 0x80 sets the top one, so
            // each middle byte carries exactly the next seven data bits, and higher bits are
            // dropped by the cast.
            stream.WriteByte((byte)(0x80 | (value >> 7)));
            stream.WriteByte((byte)(value & 0x7f));
        } else if (value <= 0x7ffffff) {
            // encode 27 bits
            stream.WriteByte((byte)(0x80 | (value >> 21) | signBit));
            stream.WriteByte((byte)(0x80 | (value >> 14)));
            stream.WriteByte((byte)(0x80 | (value >> 7)));
            stream.WriteByte((byte)(value & 0x7f));
        } else {
            // encode 32 bits
            stream.WriteByte((byte)(0x80 | (value >> 28) | signBit));
            stream.WriteByte((byte)(0x80 | (value >> 21)));
            stream.WriteByte((byte)(0x80 | (value >> 14)));
            stream.WriteByte((byte)(0x80 | (value >> 7)));
            stream.WriteByte((byte)(value & 0x7f));
        }
    }

    /// <summary>
    /// Reverses WritePackedInt: takes the sign and six bits from the first byte, then shifts in
    /// seven bits per byte while the previous byte had 0x80 set. Decoding 0x82 0x2C gives 2, then
    /// (2 &lt;&lt; 7) | 44 = 300. If the stream ends before the last byte, it throws
    /// InvalidOperationException.
    /// </summary>
    public static int ReadPackedInt(System.IO.Stream stream) {
        int b = stream.ReadByte();
        if (b == -1) {
            throw new InvalidOperationException();
        }

        // After the -1 check ReadByte has returned a value from 0 to 255, so the cast loses
        // nothing.
        byte current = (byte)b;

        bool isNegative = ((current & 0x40) != 0);
        int value = (current & 0x3f);

        // The loop ends on the first byte whose 0x80 bit is clear, so the data itself decides how
        // many continuation bytes are read.
        while ((current & 0x80) != 0) {
            b = stream.ReadByte();
            if (b == -1) {
                throw new InvalidOperationException();
            }
            current = (byte)b;
            value = (value << 7) | (current & 0x7f);
        }

        // Undoes the complement applied to negative input, so the byte 0x40 decodes to ~0 = -1.
        if (isNegative) {
            value = ~value;
        }

        return value;
    }
}
 
/// <summary>
/// Request body for a promo action; all four fields are always written.
/// </summary>
public sealed class PromoRequestMessage : MessageBody {
    public PromoRequestFlags RequestFlags;
    public ulong PromoCode;
    public ulong Nonce;
    public int Coins;

    protected override void InitializeMembers() {
        base.InitializeMembers();
        this.RequestFlags = PromoRequestFlags.None;
        this.PromoCode = 0;
        this.Nonce = 0;
        this.Coins = 0;
    }

    protected override void WriteMembers(IObjectWriter writer) {
        writer.WriteMember(MemberKey.RequestFlags, (int)this.RequestFlags);
        writer.WriteMember(MemberKey.PromoCode, this.PromoCode);
        writer.WriteMember(MemberKey.Nonce, this.Nonce);
        writer.WriteMember(MemberKey.Coins, this.Coins);
    }

    /// <summary>
    /// Flags are cast from Int32 without restriction, and Coins is a plain Int32, so negative
    /// values pass through as sent.
    /// </summary>
    protected override void ReadMember(IObjectReader reader) {
        switch (reader.MemberKey) {
            case MemberKey.RequestFlags:
                this.RequestFlags = (PromoRequestFlags)reader.ReadValueAsInt32();
                break;
            case MemberKey.PromoCode:
                this.PromoCode = reader.ReadValueAsUInt64();
                break;
            case MemberKey.Nonce:
                this.Nonce = reader.ReadValueAsUInt64();
                break;
            case MemberKey.Coins:
                this.Coins = reader.ReadValueAsInt32();
                break;
        }
    }

    private static class MemberKey {
        public const int RequestFlags = 1;
        public const int PromoCode = 2;
        public const int Nonce = 3;
        public const int Coins = 4;
    }
}


/// <summary>
/// Request body for invitations; the invitation code travels only when the ClaimInvitationReward
/// flag is set.
/// </summary>
public sealed class InvitationRequestMessage : MessageBody {
    public InvitationRequestFlags RequestFlags;
    public ulong InvitationCode;

    protected override void InitializeMembers() {
        base.InitializeMembers();
        this.RequestFlags = InvitationRequestFlags.None;
        this.InvitationCode = 0;
    }

    protected override void WriteMembers(IObjectWriter writer) {
        // With no flags set nothing is written for them, so ReadMember sets no flags field and
        // RequestFlags keeps its earlier value.
        if (this.RequestFlags != InvitationRequestFlags.None) {
            writer.WriteMember(MemberKey.RequestFlags, (int)this.RequestFlags);
        }

        // HasFlag tests the ClaimInvitationReward bit alone; without it, InvitationCode is not
        // written even if it is non-zero.
        if (this.RequestFlags.HasFlag(InvitationRequestFlags.ClaimInvitationReward)) {
            writer.WriteMember(MemberKey.InvitationCode, this.InvitationCode);
        }
    }

    /// <summary>
    /// Reads whichever keys are present and does not check that an InvitationCode came with the
    /// claim flag.
    /// </summary>
    protected override void ReadMember(IObjectReader reader) {
        switch (reader.MemberKey) {
            case MemberKey.RequestFlags:
                this.RequestFlags = (InvitationRequestFlags)reader.ReadValueAsInt32();
                break;
            case MemberKey.InvitationCode:
                this.InvitationCode = reader.ReadValueAsUInt64();
                break;
        }
    }

    private static class MemberKey {
        public const int RequestFlags = 1;
        public const int InvitationCode = 2;
    }
}

/// <summary>
/// Response to a link request, echoing nonce and link code and optionally carrying refresh token
/// bytes.
/// </summary>
public sealed class LinkResponseMessage : MessageBody {
    public int ErrorCode;
    public ulong Nonce;
    public ulong LinkCode;
    public byte[] RefreshTokenBytes;

    protected override void InitializeMembers() {
        base.InitializeMembers();
        this.ErrorCode = 0;
        this.LinkCode = 0;
        this.Nonce = 0;
        this.RefreshTokenBytes = null;
    }

    /// <summary>
    /// LinkCode is written under the key named PromoCode, number 2; RefreshTokenBytes is written
    /// only when not null.
    /// </summary>
    protected override void WriteMembers(IObjectWriter writer) {
        writer.WriteMember(MemberKey.ErrorCode, this.ErrorCode);
        writer.WriteMember(MemberKey.PromoCode, this.LinkCode);
        writer.WriteMember(MemberKey.Nonce, this.Nonce);
        if (this.RefreshTokenBytes != null) {
            writer.WriteMember(MemberKey.RefreshTokenBytes, this.RefreshTokenBytes);
        }
    }

    /// <summary>
    /// The PromoCode key fills LinkCode, mirroring WriteMembers; refresh token bytes are limited to
    /// 16384.
    /// </summary>
    protected override void ReadMember(IObjectReader reader) {
        switch (reader.MemberKey) {
            case MemberKey.ErrorCode:
                this.ErrorCode = reader.ReadValueAsInt32();
                break;
            case MemberKey.PromoCode:
                this.LinkCode = reader.ReadValueAsUInt64();
                break;
            case MemberKey.Nonce:
                this.Nonce = reader.ReadValueAsUInt64();
                break;
            case MemberKey.RefreshTokenBytes:
                this.RefreshTokenBytes = reader.ReadValueAsBytes(16 * 1024);
                break;
        }
    }

    private static class MemberKey {
        public const int ErrorCode = 1;
        public const int PromoCode = 2;
        public const int Nonce = 3;
        public const int RefreshTokenBytes = 4;
    }
}

/// <summary>
/// Response to a promo request; besides the error code, nonce, code and reward, it can carry a list
/// of PromoInfo records written as a nested array of objects.
/// </summary>
public sealed class PromoResponseMessage : MessageBody {
    public int ErrorCode;
    public ulong Nonce;
    public ulong PromoCode;
    public int CoinReward;
    public PromoInfo[] PromoInfos;

    protected override void InitializeMembers() {
        base.InitializeMembers();
        this.ErrorCode = 0;
        this.PromoCode = 0;
        this.Nonce = 0;
        this.CoinReward = 0;
        this.PromoInfos = null;
    }

    /// <summary>
    /// The scalar fields are always written; the array member is written only when PromoInfos is
    /// not null, each PromoInfo inside it as its own object.
    /// </summary>
    protected override void WriteMembers(IObjectWriter writer) {
        writer.WriteMember(MemberKey.ErrorCode, this.ErrorCode);
        writer.WriteMember(MemberKey.PromoCode, this.PromoCode);
        writer.WriteMember(MemberKey.Nonce, this.Nonce);
        writer.WriteMember(MemberKey.CoinReward, this.CoinReward);
        if (this.PromoInfos != null) {
            // The start calls are closed in reverse order after the loop: array end first, then
            // member end.
            writer.WriteStartMember(MemberKey.PromoInfos);
            writer.WriteStartArray();
            foreach (PromoInfo promoInfo in this.PromoInfos) {
                PromoInfoReaderWriter.WritePromoInfo(writer, promoInfo);
            }

            writer.WriteEndArray();
            writer.WriteEndMember();
        }
    }

    /// <summary>
    /// When the array key is present PromoInfos is always set to an array: if ReadStartArray
    /// returns false the list stays empty and an empty array is stored.
    /// </summary>
    protected override void ReadMember(IObjectReader reader) {
        switch (reader.MemberKey) {
            case MemberKey.ErrorCode:
                this.ErrorCode = reader.ReadValueAsInt32();
                break;
            case MemberKey.PromoCode:
                this.PromoCode = reader.ReadValueAsUInt64();
                break;
            case MemberKey.Nonce:
                this.Nonce = reader.ReadValueAsUInt64();
                break;
            case MemberKey.CoinReward:
                this.CoinReward = reader.ReadValueAsInt32();
                break;
            case MemberKey.PromoInfos:
                // Elements are collected in a list because the count is not known until the array
                // ends.
                List<PromoInfo> promoListTemporary = new List<PromoInfo>();
                if (reader.ReadStartArray()) {
                    while (reader.MoveToNextArrayValue()) {
                        PromoInfo promoInfo = PromoInfoReaderWriter.ReadPromoInfo(reader);
                        promoListTemporary.Add(promoInfo);
                    }

                    reader.ReadEndArray();
                }

                PromoInfos = promoListTemporary.ToArray();
                break;
        }
    }

    /// <summary>
    /// Writes and reads one PromoInfo as a nested object with its own key numbers 1 to 4, separate
    /// from the message's keys.
    /// </summary>
    private static class PromoInfoReaderWriter {
        private static class MemberKey {
            public const int PromoCode = 1;
            public const int Coins = 2;
            public const int Created = 3;
            public const int Claimed = 4;
        }

        /// <summary>
        /// Claimed is written only when it has a value; the other three members are always written.
        /// </summary>
        internal static void WritePromoInfo(IObjectWriter writer, PromoInfo promoInfo) {
            writer.WriteStartObject();
            writer.WriteMember(PromoInfoReaderWriter.MemberKey.PromoCode, promoInfo.PromoCode);
            writer.WriteMember(PromoInfoReaderWriter.MemberKey.Coins, promoInfo.Coins);
            writer.WriteMember(PromoInfoReaderWriter.MemberKey.Created, promoInfo.Created);
            if (promoInfo.Claimed != null) {
                writer.WriteMember(PromoInfoReaderWriter.MemberKey.Claimed, promoInfo.Claimed.Value);
            }

            writer.WriteEndObject();
        }

        /// <summary>
        /// Starts from a default PromoInfo, so any member missing from the object stays zero,
        /// default DateTime, or null for Claimed. Unknown keys fall through the if chain and set
        /// nothing, and if ReadStartObject returns false the default record is returned.
        /// </summary>
        internal static PromoInfo ReadPromoInfo(IObjectReader reader) {
            PromoInfo promoInfo = new PromoInfo();
            if (reader.ReadStartObject()) {
                while (reader.MoveToNextMember()) {
                    if (reader.MemberKey == PromoInfoReaderWriter.MemberKey.PromoCode) {
                        promoInfo.PromoCode = reader.ReadValueAsUInt64();
                    } else if (reader.MemberKey == PromoInfoReaderWriter.MemberKey.Coins) {
                        promoInfo.Coins = reader.ReadValueAsInt32();
                    } else if (reader.MemberKey == PromoInfoReaderWriter.MemberKey.Created) {
                        promoInfo.Created = reader.ReadValueAsDateTime();
                    } else if (reader.MemberKey == PromoInfoReaderWriter.MemberKey.Claimed) {
                        // This key is the only way Claimed becomes non-null here, which in turn
                        // makes IsComplete true.
                        promoInfo.Claimed = reader.ReadValueAsDateTime();
                    }
                }

                reader.ReadEndObject();
            }

            return promoInfo;
        }
    }

    private static class MemberKey {
        public const int ErrorCode = 1;
        public const int PromoCode = 2;
        public const int Nonce = 3;
        public const int CoinReward = 4;
        public const int PromoInfos = 5;
    }
}

/// <summary>
/// A promo code record; as a value type, a copy taken from PromoInfos is independent of the array
/// element.
/// </summary>
public struct PromoInfo {
    public ulong PromoCode;
    public int Coins;
    public DateTime Created;
    public DateTime? Claimed;

    /// <summary>
    /// True exactly when Claimed has a value.
    /// </summary>
    public bool IsComplete => this.Claimed != null;
}

/// <summary>
/// Response to an invitation request; all three fields are always written.
/// </summary>
public sealed class InvitationResponseMessage : MessageBody {
    public int ErrorCode;
    public ulong InvitationCode;
    public int CoinReward;

    protected override void InitializeMembers() {
        base.InitializeMembers();
        this.ErrorCode = 0;
        this.InvitationCode = 0;
        this.CoinReward = 0;
    }

    protected override void WriteMembers(IObjectWriter writer) {
        writer.WriteMember(MemberKey.ErrorCode, this.ErrorCode);
        writer.WriteMember(MemberKey.InvitationCode, this.InvitationCode);
        writer.WriteMember(MemberKey.CoinReward, this.CoinReward);
    }

    protected override void ReadMember(IObjectReader reader) {
        switch (reader.MemberKey) {
            case MemberKey.ErrorCode:
                this.ErrorCode = reader.ReadValueAsInt32();
                break;
            case MemberKey.InvitationCode:
                this.InvitationCode = reader.ReadValueAsUInt64();
                break;
            case MemberKey.CoinReward:
                this.CoinReward = reader.ReadValueAsInt32();
                break;
        }
    }

    private static class MemberKey {
        public const int ErrorCode = 1;
        public const int InvitationCode = 2;
        public const int CoinReward = 3;
    }
}

/// <summary>
/// Converts a list of counts to bytes and back: a packed entry count followed by one packed int per
/// entry. Example: [3, 0, 70] encodes as 03 03 00 80 46, where 70 takes two bytes because it
/// exceeds 63.
/// </summary>
internal static class HistogramEncoding {
    /// <summary>
    /// A null histogramData throws when Count is read; an empty list encodes as the single byte
    /// 0x00.
    /// </summary>
    public static byte[] Encode(List<int> histogramData) {
        using (System.IO.MemoryStream memoryStream = new System.IO.MemoryStream()) {
            PackedIntEncoding.WritePackedInt(memoryStream, histogramData.Count);
            foreach (int count in histogramData) {
                PackedIntEncoding.WritePackedInt(memoryStream, count);
            }

            // ToArray copies the written bytes out before the stream is disposed.
            return memoryStream.ToArray();
        }
    }

    /// <summary>
    /// Rebuilds the list in the same order; truncated input makes ReadPackedInt throw
    /// InvalidOperationException. In the example above, the count 3 is checked against the four
    /// remaining bytes and passes. Any bytes after the last entry are ignored.
    /// </summary>
    public static int[] Decode(byte[] encoded) {
        using (System.IO.MemoryStream memoryStream = new System.IO.MemoryStream(encoded)) {
            int countOfEntries = PackedIntEncoding.ReadPackedInt(memoryStream);

            // Every entry takes at least one byte, so the count cannot exceed the bytes left.
            if (countOfEntries < 0 || countOfEntries > memoryStream.Length - memoryStream.Position) {
                throw new InvalidOperationException();
            }

            // The check above bounds this capacity, so a large count in the data cannot request
            // more slots than there are remaining bytes.
            List<int> histogramData = new List<int>(countOfEntries);
            for (int index = 0; index < countOfEntries; ++index) {
                int count = PackedIntEncoding.ReadPackedInt(memoryStream);
                histogramData.Add(count);
            }

            return histogramData.ToArray();
        }
    }
}

/// <summary>
/// Request body for an event action; flags are omitted when None, and the three ints are always
/// written.
/// </summary>
public sealed class EventRequestMessage : MessageBody {
    public EventRequestFlags RequestFlags;
    public int EventId;
    public int TeamId;
    public int TicketCount;

    protected override void InitializeMembers() {
        base.InitializeMembers();
        this.RequestFlags = EventRequestFlags.None;
        this.EventId = 0;
        this.TeamId = 0;
        this.TicketCount = 0;
    }

    protected override void WriteMembers(IObjectWriter writer) {
        if (this.RequestFlags != EventRequestFlags.None) {
            writer.WriteMember(MemberKey.RequestFlags, (int)this.RequestFlags);
        }

        writer.WriteMember(MemberKey.EventId, this.EventId);
        writer.WriteMember(MemberKey.TeamId, this.TeamId);
        writer.WriteMember(MemberKey.TicketCount, this.TicketCount);
    }

    /// <summary>
    /// Flags are cast from Int32; when the flags key is absent the field keeps whatever value it
    /// had before reading.
    /// </summary>
    protected override void ReadMember(IObjectReader reader) {
        switch (reader.MemberKey) {
            case MemberKey.RequestFlags:
                this.RequestFlags = (EventRequestFlags)reader.ReadValueAsInt32();
                break;
            case MemberKey.EventId:
                this.EventId = reader.ReadValueAsInt32();
                break;
            case MemberKey.TeamId:
                this.TeamId = reader.ReadValueAsInt32();
                break;
            case MemberKey.TicketCount:
                this.TicketCount = reader.ReadValueAsInt32();
                break;
        }
    }

    private static class MemberKey {
        public const int RequestFlags = 1;
        public const int EventId = 2;
        public const int TeamId = 3;
        public const int TicketCount = 4;
    }
}

/// <summary>
/// Asks for game information by id; a null GameId writes no member at all.
/// </summary>
public sealed class GameInfoRequestMessage : MessageBody {
    public string GameId;

    protected override void InitializeMembers() {
        base.InitializeMembers();
        this.GameId = null;
    }

    protected override void WriteMembers(IObjectWriter writer) {
        if (this.GameId != null) {
            writer.WriteMember(MemberKey.GameId, this.GameId);
        }
    }

    /// <summary>
    /// Reads the id with a limit of 256.
    /// </summary>
    protected override void ReadMember(IObjectReader reader) {
        switch (reader.MemberKey) {
            case MemberKey.GameId:
                this.GameId = reader.ReadValueAsString(256);
                break;
        }
    }

    private static class MemberKey {
        public const int GameId = 1;
    }
}

/// <summary>
/// Stats request; flags and journey level are always written, histogram bytes only when not null.
/// </summary>
public sealed class StatsRequestMessage : MessageBody {
    public StatsRequestFlags RequestFlags;
    public int JourneyLevel;
    public byte[] HistogramData;

    protected override void InitializeMembers() {
        base.InitializeMembers();
        this.RequestFlags = StatsRequestFlags.None;
        this.JourneyLevel = 0;
        this.HistogramData = null;
    }

    protected override void WriteMembers(IObjectWriter writer) {
        writer.WriteMember(MemberKey.RequestFlags, (int)this.RequestFlags);
        writer.WriteMember(MemberKey.JourneyLevel, this.JourneyLevel);
        if (this.HistogramData != null) {
            writer.WriteMember(MemberKey.HistogramData, this.HistogramData);
        }
    }

    /// <summary>
    /// HistogramData is limited to 8 * 1024 = 8192, half the limit used for token bytes in this
    /// file.
    /// </summary>
    protected override void ReadMember(IObjectReader reader) {
        switch (reader.MemberKey) {
            case MemberKey.RequestFlags:
                this.RequestFlags = (StatsRequestFlags)reader.ReadValueAsInt32();
                break;
            case MemberKey.JourneyLevel:
                this.JourneyLevel = reader.ReadValueAsInt32();
                break;
            case MemberKey.HistogramData:
                this.HistogramData = reader.ReadValueAsBytes(8 * 1024);
                break;
        }
    }

    /// <summary>
    /// Here JourneyLevel has key 1 and RequestFlags key 2, the reverse of the request messages
    /// above where RequestFlags is 1; the numbers, not the write order, identify each member.
    /// </summary>
    private static class MemberKey {
        public const int JourneyLevel = 1;
        public const int RequestFlags = 2;
        public const int HistogramData = 3;
    }
}

/// <summary>
/// Event response; Success, CoinReward and TicketCount are always written, TeamId only when
/// non-zero, and the refresh token only when not null.
/// </summary>
public sealed class EventResponseMessage : MessageBody {
    public bool Success;
    public int CoinReward;
    public int TeamId;
    public byte[] RefreshTokenBytes;
    public int TicketCount;

    protected override void InitializeMembers() {
        base.InitializeMembers();
        this.Success = false;
        this.CoinReward = 0;
        this.TeamId = 0;
        this.RefreshTokenBytes = null;
        this.TicketCount = 0;
    }

    protected override void WriteMembers(IObjectWriter writer) {
        writer.WriteMember(MemberKey.Success, this.Success);
        writer.WriteMember(MemberKey.CoinReward, this.CoinReward);
        // A zero TeamId is left out, so a reader cannot tell 0 from an absent key.
        if (this.TeamId != 0) {
            writer.WriteMember(MemberKey.TeamId, this.TeamId);
        }

        if (this.RefreshTokenBytes != null) {
            writer.WriteMember(MemberKey.RefreshTokenBytes, this.RefreshTokenBytes);
        }

        writer.WriteMember(MemberKey.TicketCount, this.TicketCount);
    }

    protected override void ReadMember(IObjectReader reader) {
        switch (reader.MemberKey) {
            case MemberKey.Success:
                this.Success = reader.ReadValueAsBoolean();
                break;
            case MemberKey.CoinReward:
                this.CoinReward = reader.ReadValueAsInt32();
                break;
            case MemberKey.TeamId:
                this.TeamId = reader.ReadValueAsInt32();
                break;
            case MemberKey.RefreshTokenBytes:
                this.RefreshTokenBytes = reader.ReadValueAsBytes(16 * 1024);
                break;
            case MemberKey.TicketCount:
                this.TicketCount = reader.ReadValueAsInt32();
                break;
        }
    }

    private static class MemberKey {
        public const int Success = 1;
        public const int CoinReward = 2;
        public const int TeamId = 3;
        public const int RefreshTokenBytes = 4;
        public const int TicketCount = 5;
    }
}

/// <summary>
/// Carries only optional histogram bytes; when HistogramData is null the body writes no members.
/// </summary>
public sealed class GameInfoResponseMessage : MessageBody {
    public byte[] HistogramData;

    protected override void InitializeMembers() {
        base.InitializeMembers();
        this.HistogramData = null;
    }

    protected override void WriteMembers(IObjectWriter writer) {
        if (this.HistogramData != null) {
            writer.WriteMember(MemberKey.HistogramData, this.HistogramData);
        }
    }

    /// <summary>
    /// Uses the same 8192 limit as the stats messages.
    /// </summary>
    protected override void ReadMember(IObjectReader reader) {
        switch (reader.MemberKey) {
            case MemberKey.HistogramData:
                this.HistogramData = reader.ReadValueAsBytes(8 * 1024);
                break;
        }
    }

    private static class MemberKey {
        public const int HistogramData = 1;
    }
}

/// <summary>
/// Stats response; Rank and TopPercent are always written, the two level ids only when non-zero,
/// and the histogram only when not null.
/// </summary>
public sealed class StatsResponseMessage : MessageBody {
    public int Rank;
    public int TopPercent;
    public byte[] HistogramData;
    public int NextLevelId;
    public int PreviousLevelId;

    protected override void InitializeMembers() {
        base.InitializeMembers();
        this.Rank = 0;
        this.TopPercent = 0;
        this.HistogramData = null;
        this.NextLevelId = 0;
        this.PreviousLevelId = 0;
    }

    /// <summary>
    /// The write order (Rank, TopPercent, NextLevelId, PreviousLevelId, HistogramData) differs from
    /// the key numbers 1, 2, 4, 5, 3; ReadMember dispatches on the key, so it accepts them in any
    /// order.
    /// </summary>
    protected override void WriteMembers(IObjectWriter writer) {
        writer.WriteMember(MemberKey.Rank, this.Rank);
        writer.WriteMember(MemberKey.TopPercent, this.TopPercent);

        // A level id of 0 is treated as none and not sent.
        if (this.NextLevelId != 0) {
            writer.WriteMember(MemberKey.NextLevelId, this.NextLevelId);
        }

        if (this.PreviousLevelId != 0) {
            writer.WriteMember(MemberKey.PreviousLevelId, this.PreviousLevelId);
        }

        if (this.HistogramData != null) {
            writer.WriteMember(MemberKey.HistogramData, this.HistogramData);
        }
    }

    protected override void ReadMember(IObjectReader reader) {
        switch (reader.MemberKey) {
            case MemberKey.Rank:
                this.Rank = reader.ReadValueAsInt32();
                break;
            case MemberKey.TopPercent:
                this.TopPercent = reader.ReadValueAsInt32();
                break;
            case MemberKey.NextLevelId:
                this.NextLevelId = reader.ReadValueAsInt32();
                break;
            case MemberKey.PreviousLevelId:
                this.PreviousLevelId = reader.ReadValueAsInt32();
                break;
            case MemberKey.HistogramData:
                this.HistogramData = reader.ReadValueAsBytes(8 * 1024);
                break;
        }
    }

    private static class MemberKey {
        public const int Rank = 1;
        public const int TopPercent = 2;
        public const int HistogramData = 3;
        public const int NextLevelId = 4;
        public const int PreviousLevelId = 5;
    }
}
}
