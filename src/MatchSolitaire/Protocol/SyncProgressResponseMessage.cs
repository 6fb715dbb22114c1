/*
 * Carries the server's answer to a progress sync as keyed members. WriteMembers emits fields under
 * MemberKey numbers, and ReadMember assigns them back one key at a time. ErrorCode, TeamId, the
 * progress fields and ResponseFlags are always written. ResponseFlags then gates the device
 * statistics and the event snapshot as whole blocks, while RefreshTokenBytes and CoinReward are
 * each skipped when null or 0. InitializeMembers supplies the value a reader keeps for every
 * member that does not arrive.
 */
namespace MatchSolitaire.Protocol {
using System;

using NorreTo.Messaging;
using NorreTo.Serialization;

/// <summary>
/// Answers a progress sync. The device statistics are written only with IncludesDeviceStatistics
/// and the event snapshot only with IncludesEventStatistics; a reader tests ResponseFlags before
/// it uses them. ErrorCode 1 means the credentials are unknown to the server.
/// </summary>
public sealed class SyncProgressResponseMessage : MessageBody {
    /// <summary>
    /// A plain int result code, separate from the ResponseErrorCode that ResponseHeader carries. It
    /// is written even when 0.
    /// </summary>
    public int ErrorCode;
    public int TeamId;
    /// <summary>
    /// Sent only when non-null; an empty array is still written.
    /// </summary>
    public byte[] RefreshTokenBytes;

    public int JourneyLevelIndex;
    public int JourneyPerfectGamesCount;
    public int JourneyWorldRecordsCount;

    public int Level1Index;
    public int Level2Index;
    public int Level3Index;
    public int Level4Index;
    public int Level5Index;
    public int Level6Index;
    public int Level7Index;

    public int DailyPeriod;
    public int DailyLevel;
    public int DailyCount;
    public int StreakPeriod;
    public int StreakCount;
    public float StreakScore;
    public float StreakRating;
    /// <summary>
    /// Response-only field: the request message has no StreakHigh member.
    /// </summary>
    public int StreakHigh;

    /// <summary>
    /// Decides which of the two optional blocks below are written. A reader needs it because an
    /// omitted block reads back as zeros, which look the same as real zero values.
    /// </summary>
    public SyncProgressResponseFlags ResponseFlags;

    /// <summary>
    /// The same six device fields as in the request, but under keys 23 to 28 here instead of 20 to
    /// 25.
    /// </summary>
    public ulong SyncVersion;
    public int CoinCount;
    public int HintCount;
    public int SinkCount;
    public int WildCount;
    public int CollectCount;

    /// <summary>
    /// Event snapshot: eleven members, written together only when IncludesEventStatistics is set.
    /// </summary>
    public int EventId;
    /// <summary>
    /// Travels as an int and is cast back without a range check, so a number with no named
    /// EventStatus arrives as an unnamed enum value.
    /// </summary>
    public EventStatus EventStatus;
    /// <summary>
    /// When the block is absent, both times stay at default(DateTime).
    /// </summary>
    public DateTime EventEndTime;
    public DateTime EventNextStartTime;
    public int EventValue;
    public int EventTeam1Score;
    public int EventTeam2Score;
    public int EventTeam3Score;
    public int EventTeam4Score;
    public int EventUserTicketCount;
    public int EventWinningTicketValue;

    /// <summary>
    /// Written only when nonzero, so a reader cannot tell a zero reward from no reward.
    /// </summary>
    public int CoinReward;

    /// <summary>
    /// base.InitializeMembers runs first so the base type resets its own state. Every field then
    /// gets the value a reader keeps when its member is missing.
    /// </summary>
    protected override void InitializeMembers() {
        base.InitializeMembers();
        this.ErrorCode = 0;
        this.TeamId = 0;
        this.RefreshTokenBytes = null;
        this.JourneyLevelIndex = 0;
        this.JourneyPerfectGamesCount = 0;
        this.JourneyWorldRecordsCount = 0;
        this.Level1Index = 0;
        this.Level2Index = 0;
        this.Level3Index = 0;
        this.Level4Index = 0;
        this.Level5Index = 0;
        this.Level6Index = 0;
        this.Level7Index = 0;
        this.DailyPeriod = 0;
        this.DailyLevel = 0;
        this.DailyCount = 0;
        this.StreakPeriod = 0;
        this.StreakCount = 0;
        this.StreakScore = 0;
        this.StreakRating = 0;
        this.StreakHigh = 0;
        this.ResponseFlags = SyncProgressResponseFlags.None;
        this.SyncVersion = 0;
        this.CoinCount = 0;
        this.HintCount = 0;
        this.SinkCount = 0;
        this.WildCount = 0;
        this.CollectCount = 0;
        this.EventId = 0;
        // The absent-block value for the status is Inactive rather than a bare number, so code
        // that tests EventStatus sees Inactive whenever IncludesEventStatistics was clear.
        this.EventStatus = EventStatus.Inactive;
        this.EventEndTime = default(DateTime);
        this.EventNextStartTime = default(DateTime);
        this.EventValue = 0;
        this.EventTeam1Score = 0;
        this.EventTeam2Score = 0;
        this.EventTeam3Score = 0;
        this.EventTeam4Score = 0;
        this.EventUserTicketCount = 0;
        this.EventWinningTicketValue = 0;
        this.CoinReward = 0;
    }

    /// <summary>
    /// ResponseFlags is always written, even when no gated block follows. A reader relies on it to
    /// know whether the zeros in the gated fields are real values.
    /// </summary>
    protected override void WriteMembers(IObjectWriter writer) {
        writer.WriteMember(MemberKey.ErrorCode, this.ErrorCode);
        writer.WriteMember(MemberKey.TeamId, this.TeamId);
        if (this.RefreshTokenBytes != null) {
            writer.WriteMember(MemberKey.RefreshTokenBytes, this.RefreshTokenBytes);
        }

        writer.WriteMember(MemberKey.JourneyLevelIndex, this.JourneyLevelIndex);
        writer.WriteMember(MemberKey.JourneyPerfectGamesCount, this.JourneyPerfectGamesCount);
        writer.WriteMember(MemberKey.JourneyWorldRecordsCount, this.JourneyWorldRecordsCount);

        writer.WriteMember(MemberKey.Level1Index, this.Level1Index);
        writer.WriteMember(MemberKey.Level2Index, this.Level2Index);
        writer.WriteMember(MemberKey.Level3Index, this.Level3Index);
        writer.WriteMember(MemberKey.Level4Index, this.Level4Index);
        writer.WriteMember(MemberKey.Level5Index, this.Level5Index);
        writer.WriteMember(MemberKey.Level6Index, this.Level6Index);
        writer.WriteMember(MemberKey.Level7Index, this.Level7Index);

        writer.WriteMember(MemberKey.DailyPeriod, this.DailyPeriod);
        writer.WriteMember(MemberKey.DailyLevel, this.DailyLevel);
        writer.WriteMember(MemberKey.DailyCount, this.DailyCount);
        writer.WriteMember(MemberKey.StreakPeriod, this.StreakPeriod);
        writer.WriteMember(MemberKey.StreakCount, this.StreakCount);
        writer.WriteMember(MemberKey.StreakScore, this.StreakScore);
        writer.WriteMember(MemberKey.StreakRating, this.StreakRating);
        writer.WriteMember(MemberKey.StreakHigh, this.StreakHigh);

        writer.WriteMember(MemberKey.ResponseFlags, (int)this.ResponseFlags);

        // Example: if ResponseFlags holds only IncludesEventStatistics, this block is skipped. The
        // client then reads SyncVersion 0 and CoinCount 0 and can tell them from real zeros only
        // by the clear flag.
        if (this.ResponseFlags.HasFlag(SyncProgressResponseFlags.IncludesDeviceStatistics)) {
            writer.WriteMember(MemberKey.SyncVersion, this.SyncVersion);
            writer.WriteMember(MemberKey.CoinCount, this.CoinCount);
            writer.WriteMember(MemberKey.HintCount, this.HintCount);
            writer.WriteMember(MemberKey.SinkCount, this.SinkCount);
            writer.WriteMember(MemberKey.WildCount, this.WildCount);
            writer.WriteMember(MemberKey.CollectCount, this.CollectCount);
        }

        if (this.ResponseFlags.HasFlag(SyncProgressResponseFlags.IncludesEventStatistics)) {
            writer.WriteMember(MemberKey.EventId, this.EventId);
            // Cast to int here and back to EventStatus in ReadMember.
            writer.WriteMember(MemberKey.EventStatus, (int)this.EventStatus);
            writer.WriteMember(MemberKey.EventEndTime, this.EventEndTime);
            writer.WriteMember(MemberKey.EventNextStartTime, this.EventNextStartTime);
            writer.WriteMember(MemberKey.EventValue, this.EventValue);
            writer.WriteMember(MemberKey.EventTeam1Score, this.EventTeam1Score);
            writer.WriteMember(MemberKey.EventTeam2Score, this.EventTeam2Score);
            writer.WriteMember(MemberKey.EventTeam3Score, this.EventTeam3Score);
            writer.WriteMember(MemberKey.EventTeam4Score, this.EventTeam4Score);
            writer.WriteMember(MemberKey.EventUserTicketCount, this.EventUserTicketCount);
            writer.WriteMember(MemberKey.EventWinningTicketValue, this.EventWinningTicketValue);
        }

        if (this.CoinReward != 0) {
            writer.WriteMember(MemberKey.CoinReward, this.CoinReward);
        }
    }

    /// <summary>
    /// Assigns one member per call by key, and keys with no case are ignored. The flag-gated fields
    /// are assigned whenever their key arrives, whatever ResponseFlags says.
    /// </summary>
    protected override void ReadMember(IObjectReader reader) {
        switch (reader.MemberKey) {
            case MemberKey.ErrorCode: this.ErrorCode = reader.ReadValueAsInt32(); break;
            case MemberKey.TeamId: this.TeamId = reader.ReadValueAsInt32(); break;
            // Read with the argument 16 * 1024, the same value RequestHeader passes when it reads
            // its Authorization bytes.
            case MemberKey.RefreshTokenBytes: this.RefreshTokenBytes = reader.ReadValueAsBytes(16 * 1024); break;
            case MemberKey.JourneyLevelIndex: this.JourneyLevelIndex = reader.ReadValueAsInt32(); break;
            case MemberKey.JourneyPerfectGamesCount: this.JourneyPerfectGamesCount = reader.ReadValueAsInt32(); break;
            case MemberKey.JourneyWorldRecordsCount: this.JourneyWorldRecordsCount = reader.ReadValueAsInt32(); break;
            case MemberKey.Level1Index: this.Level1Index = reader.ReadValueAsInt32(); break;
            case MemberKey.Level2Index: this.Level2Index = reader.ReadValueAsInt32(); break;
            case MemberKey.Level3Index: this.Level3Index = reader.ReadValueAsInt32(); break;
            case MemberKey.Level4Index: this.Level4Index = reader.ReadValueAsInt32(); break;
            case MemberKey.Level5Index: this.Level5Index = reader.ReadValueAsInt32(); break;
            case MemberKey.Level6Index: this.Level6Index = reader.ReadValueAsInt32(); break;
            case MemberKey.Level7Index: this.Level7Index = reader.ReadValueAsInt32(); break;
            case MemberKey.DailyPeriod: this.DailyPeriod = reader.ReadValueAsInt32(); break;
            case MemberKey.DailyLevel: this.DailyLevel = reader.ReadValueAsInt32(); break;
            case MemberKey.DailyCount: this.DailyCount = reader.ReadValueAsInt32(); break;
            case MemberKey.StreakPeriod: this.StreakPeriod = reader.ReadValueAsInt32(); break;
            case MemberKey.StreakCount: this.StreakCount = reader.ReadValueAsInt32(); break;
            case MemberKey.StreakScore: this.StreakScore = reader.ReadValueAsSingle(); break;
            case MemberKey.StreakRating: this.StreakRating = reader.ReadValueAsSingle(); break;
            case MemberKey.StreakHigh: this.StreakHigh = reader.ReadValueAsInt32(); break;
            // ResponseFlags is stored as received; the gated members are neither cleared nor
            // checked against it here.
            case MemberKey.ResponseFlags: this.ResponseFlags = (SyncProgressResponseFlags)reader.ReadValueAsInt32(); break;
            case MemberKey.SyncVersion: this.SyncVersion = reader.ReadValueAsUInt64(); break;
            case MemberKey.CoinCount: this.CoinCount = reader.ReadValueAsInt32(); break;
            case MemberKey.HintCount: this.HintCount = reader.ReadValueAsInt32(); break;
            case MemberKey.SinkCount: this.SinkCount = reader.ReadValueAsInt32(); break;
            case MemberKey.WildCount: this.WildCount = reader.ReadValueAsInt32(); break;
            case MemberKey.CollectCount: this.CollectCount = reader.ReadValueAsInt32(); break;
            case MemberKey.EventId: this.EventId = reader.ReadValueAsInt32(); break;
            case MemberKey.EventStatus: this.EventStatus = (EventStatus)reader.ReadValueAsInt32(); break;
            case MemberKey.EventEndTime: this.EventEndTime = reader.ReadValueAsDateTime(); break;
            case MemberKey.EventNextStartTime: this.EventNextStartTime = reader.ReadValueAsDateTime(); break;
            case MemberKey.EventValue: this.EventValue = reader.ReadValueAsInt32(); break;
            case MemberKey.EventTeam1Score: this.EventTeam1Score = reader.ReadValueAsInt32(); break;
            case MemberKey.EventTeam2Score: this.EventTeam2Score = reader.ReadValueAsInt32(); break;
            case MemberKey.EventTeam3Score: this.EventTeam3Score = reader.ReadValueAsInt32(); break;
            case MemberKey.EventTeam4Score: this.EventTeam4Score = reader.ReadValueAsInt32(); break;
            case MemberKey.EventUserTicketCount: this.EventUserTicketCount = reader.ReadValueAsInt32(); break;
            case MemberKey.EventWinningTicketValue: this.EventWinningTicketValue = reader.ReadValueAsInt32(); break;
            case MemberKey.CoinReward: this.CoinReward = reader.ReadValueAsInt32(); break;
        }
    }

    /// <summary>
    /// This numbering is independent of the request message. ErrorCode, TeamId and
    /// RefreshTokenBytes take keys 1 to 3, which shifts every shared progress name up by one
    /// compared with the request's keys. Values must stay unique, since duplicate case labels do
    /// not compile, and must not change once messages are exchanged.
    /// </summary>
    private static class MemberKey {
        public const int ErrorCode = 1;
        public const int TeamId = 2;
        public const int RefreshTokenBytes = 3;
        public const int JourneyLevelIndex = 4;
        public const int JourneyPerfectGamesCount = 5;
        public const int JourneyWorldRecordsCount = 6;
        public const int Level1Index = 7;
        public const int Level2Index = 8;
        public const int Level3Index = 9;
        public const int Level4Index = 10;
        public const int Level5Index = 11;
        public const int Level6Index = 12;
        public const int Level7Index = 13;
        public const int DailyPeriod = 14;
        public const int DailyLevel = 15;
        public const int DailyCount = 16;
        public const int StreakPeriod = 17;
        public const int StreakCount = 18;
        public const int StreakScore = 19;
        public const int StreakRating = 20;
        public const int StreakHigh = 21;
        /// <summary>
        /// Keys 23 to 28 hold the device statistics, 29 to 39 the event snapshot, and 40
        /// CoinReward.
        /// </summary>
        public const int ResponseFlags = 22;
        public const int SyncVersion = 23;
        public const int CoinCount = 24;
        public const int HintCount = 25;
        public const int SinkCount = 26;
        public const int WildCount = 27;
        public const int CollectCount = 28;
        public const int EventId = 29;
        public const int EventStatus = 30;
        public const int EventEndTime = 31;
        public const int EventNextStartTime = 32;
        public const int EventValue = 33;
        public const int EventTeam1Score = 34;
        public const int EventTeam2Score = 35;
        public const int EventTeam3Score = 36;
        public const int EventTeam4Score = 37;
        public const int EventUserTicketCount = 38;
        public const int EventWinningTicketValue = 39;
        public const int CoinReward = 40;
    }
}
}
