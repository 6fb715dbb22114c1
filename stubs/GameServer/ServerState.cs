// Stand-in for the game's web service: the state the stand-in game server keeps (accounts,
// credentials, events, invitation, gift and link codes), saved as JSON in its data folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text.Json;

namespace MatchSolitaire.GameServer
{
    public sealed class Account
    {
        public long Id;
        public Guid UserId;

        public int JourneyLevelIndex;
        public int JourneyPerfectGamesCount;
        public int JourneyWorldRecordsCount;
        public int[] LevelIndices = new int[7];

        public int DailyPeriod;
        public int DailyLevel;
        public int DailyCount;
        public int StreakPeriod;
        public int StreakCount;
        public float StreakScore;
        public float StreakRating;
        public int StreakHigh;

        public bool HasDeviceStatistics;
        public ulong SyncVersion;
        public int CoinCount;
        public int HintCount;
        public int SinkCount;
        public int WildCount;
        public int CollectCount;

        public int TeamId;
        /// <summary>Tickets held per event id.</summary>
        public Dictionary<int, int> EventTickets = new Dictionary<int, int>();
        public List<int> ClaimedEvents = new List<int>();

        public ulong InvitationCode;
        public bool HasClaimedInvitation;
        public int PendingReferralCoins;

        public int CompletedLevelCount;
        public int WorldRecordSolutionCount;
    }

    public sealed class Credential
    {
        public long Id;
        public long AccountId;
        /// <summary>
        /// Set when the credential was linked to another account: its next sync takes the account's
        /// device statistics instead of the device's.
        /// </summary>
        public bool AdoptDeviceStatistics;
    }

    public sealed class TeamEvent
    {
        public int Id;
        public int[] TeamScores = new int[4];
        public int TicketsSold;
    }

    public sealed class PendingGift
    {
        public ulong Code;
        public ulong Nonce;
        public long CreatorAccountId;
        public DateTime Expires;
    }

    public sealed class Gift
    {
        public ulong Code;
        public long CreatorAccountId;
        public int Coins;
        public DateTime Created;
        public DateTime? Claimed;
        public long ClaimedByAccountId;
    }

    public sealed class LinkNonce
    {
        public ulong Nonce;
        public long CredentialId;
        public DateTime Expires;
    }

    public sealed class LinkCode
    {
        public ulong Code;
        public long AccountId;
        public DateTime Expires;
    }

    /// <summary>
    /// Everything but the keys. Deleting state.json forgets every account while tokens issued
    /// before stay verifiable (the keys live in keys.json).
    /// </summary>
    public sealed class ServerState
    {
        public long NextAccountId = 1;
        public long NextCredentialId = 1;
        /// <summary>Start of event 1; events follow each other from here.</summary>
        public DateTime EventEpoch;

        public Dictionary<long, Account> Accounts = new Dictionary<long, Account>();
        public Dictionary<long, Credential> Credentials = new Dictionary<long, Credential>();
        public Dictionary<int, TeamEvent> Events = new Dictionary<int, TeamEvent>();
        public Dictionary<ulong, long> InvitationCodes = new Dictionary<ulong, long>();
        public Dictionary<ulong, PendingGift> PendingGifts = new Dictionary<ulong, PendingGift>();
        public Dictionary<ulong, Gift> Gifts = new Dictionary<ulong, Gift>();
        public Dictionary<ulong, LinkNonce> LinkNonces = new Dictionary<ulong, LinkNonce>();
        public Dictionary<ulong, LinkCode> LinkCodes = new Dictionary<ulong, LinkCode>();

        static readonly JsonSerializerOptions _JsonOptions = new JsonSerializerOptions { IncludeFields = true, WriteIndented = true };

        public static ServerState Load(string path)
        {
            if (File.Exists(path))
            {
                return JsonSerializer.Deserialize<ServerState>(File.ReadAllText(path), _JsonOptions);
            }
            return new ServerState { EventEpoch = DateTime.UtcNow };
        }

        public void Save(string path)
        {
            string temporaryPath = path + ".tmp";
            File.WriteAllText(temporaryPath, JsonSerializer.Serialize(this, _JsonOptions));
            File.Move(temporaryPath, path, true);
        }
    }

    /// <summary>
    /// The server's secrets: the token key and the RSA key pair whose public half the client
    /// wraps its session keys with.
    /// </summary>
    public sealed class ServerKeys
    {
        public byte[] TokenKey;
        public byte[] RsaPrivateKey;

        static readonly JsonSerializerOptions _JsonOptions = new JsonSerializerOptions { IncludeFields = true, WriteIndented = true };

        public static ServerKeys LoadOrCreate(string path)
        {
            if (File.Exists(path))
            {
                return JsonSerializer.Deserialize<ServerKeys>(File.ReadAllText(path), _JsonOptions);
            }

            using (RSA rsa = RSA.Create(2048))
            {
                var keys = new ServerKeys
                {
                    TokenKey = RandomNumberGenerator.GetBytes(32),
                    RsaPrivateKey = rsa.ExportPkcs8PrivateKey(),
                };
                File.WriteAllText(path, JsonSerializer.Serialize(keys, _JsonOptions));
                return keys;
            }
        }
    }
}
