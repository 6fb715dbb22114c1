/*
 * Carries a player's progress from client to server as a keyed member list. WriteMembers emits
 * each field under its MemberKey number, and ReadMember copies values back one member at a time by
 * switching on reader.MemberKey. InitializeMembers sets every field to the value a reader keeps
 * when its member is missing, so those values must agree with the skip conditions in WriteMembers.
 * RequestFlags is always written and gates two whole groups, while DeviceId and the
 * completed-level fields are each skipped on their own when null or zero.
 */
namespace MatchSolitaire.Protocol {
using System;

using NorreTo.Messaging;
using NorreTo.Serialization;

/// <summary>
/// Sends the player's progress. The device statistics are written only with
/// SyncDeviceStatistics and the team points only with UpdateEventStatistics; the members of a
/// completed level only when they are set. Absent members read back as their defaults.
/// </summary>
public sealed class SyncProgressRequestMessage : MessageBody {
    /// <summary>
    /// Bit set that chooses which optional groups WriteMembers includes. SyncDeviceStatistics adds
    /// the six device counters and UpdateEventStatistics adds the two event fields, and both bits
    /// may be set together.
    /// </summary>
    public SyncProgressRequestFlags RequestFlags;
    /// <summary>
    /// Null means the member is not written at all, rather than written empty.
    /// </summary>
    public byte[] DeviceId;

    public int JourneyLevelIndex;
    public int JourneyPerfectGamesCount;
    public int JourneyWorldRecordsCount;

    /// <summary>
    /// Seven level indexes, always written and read back as plain Int32 values under keys 6 to 12.
    /// </summary>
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
    /// <summary>
    /// Both fields are floats, so ReadMember must read them with ReadValueAsSingle to match how
    /// they were written.
    /// </summary>
    public float StreakScore;
    public float StreakRating;

    /// <summary>
    /// Device statistics group. It is sent only when RequestFlags contains SyncDeviceStatistics, so
    /// with that bit clear a reader keeps all six fields at 0 whatever the sender held.
    /// </summary>
    public ulong SyncVersion;
    public int CoinCount;
    public int HintCount;
    public int SinkCount;
    public int WildCount;
    public int CollectCount;

    /// <summary>
    /// Written only under UpdateEventStatistics; otherwise both fields read back as 0.
    /// </summary>
    public int EventTeamId;
    public int EventPointsAdded;

    /// <summary>
    /// Completed-level report. Unlike the flag-gated groups, each member here is skipped on its own
    /// when null or 0. A report for level index 0 therefore sends no CompletedLevelIndex member,
    /// and the field still reads back as 0.
    /// </summary>
    public string CompletedGameId;
    public int CompletedLevelIndex;
    public int CompletedPowerups;
    public int CompletedHints;
    public int CompletedAutoplays;
    public int CompletedMoveCount;
    public int CompletedSolutionMoveCount;
    public byte[] CompletedSolutionBytes;

    /// <summary>
    /// base.InitializeMembers runs first so the base type resets its own state too. Every value set
    /// here doubles as the result for a member that was never written, which is why each one equals
    /// the value WriteMembers skips (0 or null).
    /// </summary>
    protected override void InitializeMembers() {
        base.InitializeMembers();
        // None keeps both flag-gated groups out of the next write until a caller sets bits.
        this.RequestFlags = SyncProgressRequestFlags.None;
        this.DeviceId = null;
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
        this.SyncVersion = 0;
        this.CoinCount = 0;
        this.HintCount = 0;
        this.SinkCount = 0;
        this.WildCount = 0;
        this.CollectCount = 0;
        this.EventTeamId = 0;
        this.EventPointsAdded = 0;
        this.CompletedGameId = null;
        this.CompletedLevelIndex = 0;
        this.CompletedPowerups = 0;
        this.CompletedHints = 0;
        this.CompletedAutoplays = 0;
        this.CompletedMoveCount = 0;
        this.CompletedSolutionMoveCount = 0;
        this.CompletedSolutionBytes = null;
    }

    /// <summary>
    /// For members skipped on null or 0, the reader's default is that same null or 0, so the value
    /// survives the round trip. Flag-gated members do not survive when their bit is clear, whatever
    /// they hold.
    /// </summary>
    protected override void WriteMembers(IObjectWriter writer) {
        // The flags are cast to int for the wire and cast back in ReadMember. A bit with no named
        // flag passes through both casts unchanged.
        writer.WriteMember(MemberKey.RequestFlags, (int)this.RequestFlags);
        if (this.DeviceId != null) {
            writer.WriteMember(MemberKey.DeviceId, this.DeviceId);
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

        // HasFlag is true only when every bit of SyncDeviceStatistics is set in RequestFlags. For
        // example, with RequestFlags set to UpdateEventStatistics alone, this block is skipped and
        // the next one runs.
        if (this.RequestFlags.HasFlag(SyncProgressRequestFlags.SyncDeviceStatistics)) {
            writer.WriteMember(MemberKey.SyncVersion, this.SyncVersion);
            writer.WriteMember(MemberKey.CoinCount, this.CoinCount);
            writer.WriteMember(MemberKey.HintCount, this.HintCount);
            writer.WriteMember(MemberKey.SinkCount, this.SinkCount);
            writer.WriteMember(MemberKey.WildCount, this.WildCount);
            writer.WriteMember(MemberKey.CollectCount, this.CollectCount);
        }

        if (this.RequestFlags.HasFlag(SyncProgressRequestFlags.UpdateEventStatistics)) {
            writer.WriteMember(MemberKey.EventTeamId, this.EventTeamId);
            writer.WriteMember(MemberKey.EventPointsAdded, this.EventPointsAdded);
        }

        // Only null skips the member; an empty string is still written.
        if (this.CompletedGameId != null) {
            writer.WriteMember(MemberKey.CompletedGameId, this.CompletedGameId);
        }
        // For every completed-level count below, zero is treated as not set, so a genuine 0 and an
        // absent member look the same to the reader.
        if (this.CompletedLevelIndex != 0) {
            writer.WriteMember(MemberKey.CompletedLevelIndex, this.CompletedLevelIndex);
        }
        if (this.CompletedPowerups != 0) {
            writer.WriteMember(MemberKey.CompletedPowerups, this.CompletedPowerups);
        }
        if (this.CompletedHints != 0) {
            writer.WriteMember(MemberKey.CompletedHints, this.CompletedHints);
        }
        if (this.CompletedAutoplays != 0) {
            writer.WriteMember(MemberKey.CompletedAutoplays, this.CompletedAutoplays);
        }
        if (this.CompletedMoveCount != 0) {
            writer.WriteMember(MemberKey.CompletedMoveCount, this.CompletedMoveCount);
        }
        if (this.CompletedSolutionMoveCount != 0) {
            writer.WriteMember(MemberKey.CompletedSolutionMoveCount, this.CompletedSolutionMoveCount);
        }
        // Only null skips the member; an empty array is still written.
        if (this.CompletedSolutionBytes != null) {
            writer.WriteMember(MemberKey.CompletedSolutionBytes, this.CompletedSolutionBytes);
        }
    }

    /// <summary>
    /// Assigns one member per call by key, and a key with no case here leaves every field
    /// untouched. RequestFlags is not consulted, so a device or event member that arrives is taken
    /// even if the flags member says its bit is clear.
    /// </summary>
    protected override void ReadMember(IObjectReader reader) {
        switch (reader.MemberKey) {
            case MemberKey.RequestFlags: this.RequestFlags = (SyncProgressRequestFlags)reader.ReadValueAsInt32(); break;
            case MemberKey.DeviceId: this.DeviceId = reader.ReadValueAsBytes(256); break;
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
            // SyncVersion is a ulong and is read as UInt64, which matches the overload it was
            // written with.
            case MemberKey.SyncVersion: this.SyncVersion = reader.ReadValueAsUInt64(); break;
            case MemberKey.CoinCount: this.CoinCount = reader.ReadValueAsInt32(); break;
            case MemberKey.HintCount: this.HintCount = reader.ReadValueAsInt32(); break;
            case MemberKey.SinkCount: this.SinkCount = reader.ReadValueAsInt32(); break;
            case MemberKey.WildCount: this.WildCount = reader.ReadValueAsInt32(); break;
            case MemberKey.CollectCount: this.CollectCount = reader.ReadValueAsInt32(); break;
            case MemberKey.EventTeamId: this.EventTeamId = reader.ReadValueAsInt32(); break;
            case MemberKey.EventPointsAdded: this.EventPointsAdded = reader.ReadValueAsInt32(); break;
            case MemberKey.CompletedGameId: this.CompletedGameId = reader.ReadValueAsString(256); break;
            case MemberKey.CompletedLevelIndex: this.CompletedLevelIndex = reader.ReadValueAsInt32(); break;
            case MemberKey.CompletedPowerups: this.CompletedPowerups = reader.ReadValueAsInt32(); break;
            case MemberKey.CompletedHints: this.CompletedHints = reader.ReadValueAsInt32(); break;
            case MemberKey.CompletedAutoplays: this.CompletedAutoplays = reader.ReadValueAsInt32(); break;
            case MemberKey.CompletedMoveCount: this.CompletedMoveCount = reader.ReadValueAsInt32(); break;
            case MemberKey.CompletedSolutionMoveCount: this.CompletedSolutionMoveCount = reader.ReadValueAsInt32(); break;
            case MemberKey.CompletedSolutionBytes: this.CompletedSolutionBytes = reader.ReadValueAsBytes(16 * 1024); break;
        }
    }

    /// <summary>
    /// These wire identifiers belong to this message only. The response numbers the same names
    /// differently (JourneyLevelIndex is 3 here and 4 there), so keys must not be copied across
    /// classes or renumbered once in use. Each number must also stay unique within the class, since
    /// duplicate case labels in ReadMember do not compile.
    /// </summary>
    private static class MemberKey {
        public const int RequestFlags = 1;
        public const int DeviceId = 2;
        public const int JourneyLevelIndex = 3;
        public const int JourneyPerfectGamesCount = 4;
        public const int JourneyWorldRecordsCount = 5;
        public const int Level1Index = 6;
        public const int Level2Index = 7;
        public const int Level3Index = 8;
        public const int Level4Index = 9;
        public const int Level5Index = 10;
        public const int Level6Index = 11;
        public const int Level7Index = 12;
        public const int DailyPeriod = 13;
        public const int DailyLevel = 14;
        public const int DailyCount = 15;
        public const int StreakPeriod = 16;
        public const int StreakCount = 17;
        public const int StreakScore = 18;
        public const int StreakRating = 19;
        /// <summary>
        /// Keys 20 to 25 form the device statistics group and 26 to 27 the event group; whether
        /// they appear on the wire depends on RequestFlags.
        /// </summary>
        public const int SyncVersion = 20;
        public const int CoinCount = 21;
        public const int HintCount = 22;
        public const int SinkCount = 23;
        public const int WildCount = 24;
        public const int CollectCount = 25;
        public const int EventTeamId = 26;
        public const int EventPointsAdded = 27;
        /// <summary>
        /// Keys 28 to 35 are the completed-level report, each optional by itself.
        /// </summary>
        public const int CompletedGameId = 28;
        public const int CompletedLevelIndex = 29;
        public const int CompletedPowerups = 30;
        public const int CompletedHints = 31;
        public const int CompletedAutoplays = 32;
        public const int CompletedMoveCount = 33;
        public const int CompletedSolutionMoveCount = 34;
        public const int CompletedSolutionBytes = 35;
    }
}
}
