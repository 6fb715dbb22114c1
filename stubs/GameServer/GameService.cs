// Stand-in for the game's web service: what the stand-in game server answers to each request,
// worked out from the request and the state it keeps.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using MatchSolitaire.Protocol;

namespace MatchSolitaire.GameServer
{
    public sealed class GameService
    {
        /// <summary>Error codes of invite, promo and link replies (0 is success).</summary>
        public const int ErrorUnknown = 1;
        public const int ErrorExpired = 2;
        public const int ErrorAlreadyUsed = 3;
        /// <summary>
        /// The caller's own code; the value of the client's ErrorCode.InvalidOperation, which
        /// LinkEnterCodeScene tells apart from other failures.
        /// </summary>
        public const int ErrorOwnCode = unchecked((int)0x80131509);
        /// <summary>The sync error code that makes the client register again.</summary>
        public const int SyncUnauthorized = 1;

        public const int InvitationReward = 100;
        public const int JackpotBase = 1000;
        public const int TicketPrice = 100;
        public const int LevelsPerHistogramBar = 500;
        public static readonly TimeSpan PromoCodeLifetime = TimeSpan.FromMinutes(10);
        public static readonly TimeSpan LinkNonceLifetime = TimeSpan.FromMinutes(5);
        public static readonly TimeSpan LinkCodeLifetime = TimeSpan.FromMinutes(5);

        readonly ServerState _state;
        readonly TokenService _tokens;
        readonly TimeSpan _eventPhase;

        public GameService(ServerState state, TokenService tokens, TimeSpan eventPhaseLength)
        {
            _state = state;
            _tokens = tokens;
            _eventPhase = eventPhaseLength;
        }

        // ---------------------------------------------------------------- rst

        public RequestSecurityTokenResponseMessage RequestSecurityToken(RequestSecurityTokenRequestMessage request)
        {
            var response = new RequestSecurityTokenResponseMessage();
            // Only anonymous registration is offered.
            if (request.FacebookAccessToken != null || request.Email != null || request.Pin != null || request.PlayerName != null)
            {
                response.ErrorCode = AuthorizationErrorCode.NotSupported;
                return response;
            }

            var account = new Account { Id = _state.NextAccountId++, UserId = Guid.NewGuid() };
            _state.Accounts.Add(account.Id, account);
            var credential = new Credential { Id = _state.NextCredentialId++, AccountId = account.Id };
            _state.Credentials.Add(credential.Id, credential);

            response.ErrorCode = AuthorizationErrorCode.Success;
            response.AccessToken = _tokens.IssueToken(credential.Id);
            response.ProofKey = _tokens.GetProofKey(credential.Id);
            response.UserId = account.UserId;
            response.PlayerLevel = account.JourneyLevelIndex;
            return response;
        }

        // ---------------------------------------------------------------- sync

        public SyncProgressResponseMessage SyncProgress(Credential credential, SyncProgressRequestMessage request)
        {
            var response = new SyncProgressResponseMessage();
            Account account = GetAccount(credential);
            if (account == null)
            {
                response.ErrorCode = SyncUnauthorized;
                return response;
            }

            // Progress only rises.
            account.JourneyLevelIndex = Math.Max(account.JourneyLevelIndex, request.JourneyLevelIndex);
            account.JourneyPerfectGamesCount = Math.Max(account.JourneyPerfectGamesCount, request.JourneyPerfectGamesCount);
            account.JourneyWorldRecordsCount = Math.Max(account.JourneyWorldRecordsCount, request.JourneyWorldRecordsCount);
            int[] levels = { request.Level1Index, request.Level2Index, request.Level3Index, request.Level4Index,
                             request.Level5Index, request.Level6Index, request.Level7Index };
            for (int i = 0; i < levels.Length; i++)
            {
                account.LevelIndices[i] = Math.Max(account.LevelIndices[i], levels[i]);
            }

            // Daily challenge and streak follow the later period.
            if (request.DailyPeriod > account.DailyPeriod)
            {
                account.DailyPeriod = request.DailyPeriod;
                account.DailyLevel = request.DailyLevel;
                account.DailyCount = request.DailyCount;
            }
            else if (request.DailyPeriod == account.DailyPeriod)
            {
                account.DailyLevel = Math.Max(account.DailyLevel, request.DailyLevel);
                account.DailyCount = Math.Max(account.DailyCount, request.DailyCount);
            }
            if (request.StreakPeriod > account.StreakPeriod ||
                (request.StreakPeriod == account.StreakPeriod && request.StreakCount >= account.StreakCount))
            {
                account.StreakPeriod = request.StreakPeriod;
                account.StreakCount = request.StreakCount;
                account.StreakScore = request.StreakScore;
                account.StreakRating = request.StreakRating;
            }
            account.StreakHigh = Math.Max(account.StreakHigh, account.StreakCount);

            // Coins and items: the newer version wins, except on a freshly linked device, which
            // takes the account's and gets a version above its own.
            if (request.RequestFlags.HasFlag(SyncProgressRequestFlags.SyncDeviceStatistics))
            {
                if (credential.AdoptDeviceStatistics && account.HasDeviceStatistics)
                {
                    account.SyncVersion = Math.Max(account.SyncVersion, request.SyncVersion) + 1;
                }
                else if (!account.HasDeviceStatistics || request.SyncVersion > account.SyncVersion)
                {
                    account.HasDeviceStatistics = true;
                    account.SyncVersion = request.SyncVersion;
                    account.CoinCount = request.CoinCount;
                    account.HintCount = request.HintCount;
                    account.SinkCount = request.SinkCount;
                    account.WildCount = request.WildCount;
                    account.CollectCount = request.CollectCount;
                }
                credential.AdoptDeviceStatistics = false;
            }

            // Team points count for the running event when they come from the account's team.
            EventClock clock = GetEventClock(DateTime.UtcNow);
            if (request.RequestFlags.HasFlag(SyncProgressRequestFlags.UpdateEventStatistics) &&
                request.EventPointsAdded > 0 && request.EventTeamId == account.TeamId && account.TeamId >= 1 &&
                account.TeamId <= 4 && (clock.Status == EventStatus.ActiveOpen || clock.Status == EventStatus.ActiveClosed))
            {
                GetEvent(clock.EventId).TeamScores[account.TeamId - 1] += request.EventPointsAdded;
            }

            if (request.CompletedLevelIndex != 0 || request.CompletedMoveCount != 0)
            {
                account.CompletedLevelCount++;
                if (request.CompletedSolutionBytes != null)
                {
                    account.WorldRecordSolutionCount++;
                }
            }

            response.ErrorCode = 0;
            response.TeamId = account.TeamId;
            response.JourneyLevelIndex = account.JourneyLevelIndex;
            response.JourneyPerfectGamesCount = account.JourneyPerfectGamesCount;
            response.JourneyWorldRecordsCount = account.JourneyWorldRecordsCount;
            response.Level1Index = account.LevelIndices[0];
            response.Level2Index = account.LevelIndices[1];
            response.Level3Index = account.LevelIndices[2];
            response.Level4Index = account.LevelIndices[3];
            response.Level5Index = account.LevelIndices[4];
            response.Level6Index = account.LevelIndices[5];
            response.Level7Index = account.LevelIndices[6];
            response.DailyPeriod = account.DailyPeriod;
            response.DailyLevel = account.DailyLevel;
            response.DailyCount = account.DailyCount;
            response.StreakPeriod = account.StreakPeriod;
            response.StreakCount = account.StreakCount;
            response.StreakScore = account.StreakScore;
            response.StreakRating = account.StreakRating;
            response.StreakHigh = account.StreakHigh;

            if (account.HasDeviceStatistics)
            {
                response.ResponseFlags |= SyncProgressResponseFlags.IncludesDeviceStatistics;
                response.SyncVersion = account.SyncVersion;
                response.CoinCount = account.CoinCount;
                response.HintCount = account.HintCount;
                response.SinkCount = account.SinkCount;
                response.WildCount = account.WildCount;
                response.CollectCount = account.CollectCount;
            }

            if (request.RequestFlags.HasFlag(SyncProgressRequestFlags.GetEventStatistics))
            {
                TeamEvent teamEvent = GetEvent(clock.EventId);
                response.ResponseFlags |= SyncProgressResponseFlags.IncludesEventStatistics;
                response.EventId = clock.EventId;
                response.EventStatus = clock.Status;
                response.EventEndTime = clock.End;
                response.EventNextStartTime = clock.NextStart;
                response.EventValue = GetJackpot(teamEvent);
                response.EventTeam1Score = teamEvent.TeamScores[0];
                response.EventTeam2Score = teamEvent.TeamScores[1];
                response.EventTeam3Score = teamEvent.TeamScores[2];
                response.EventTeam4Score = teamEvent.TeamScores[3];
                response.EventUserTicketCount = GetTickets(account, clock.EventId);
                response.EventWinningTicketValue = (clock.Status == EventStatus.Complete) ? GetWinningTicketValue(teamEvent) : 0;
            }

            // Coins earned by friends who claimed this player's invitation are handed out once.
            response.CoinReward = account.PendingReferralCoins;
            account.PendingReferralCoins = 0;
            return response;
        }

        // ---------------------------------------------------------------- stats

        public StatsResponseMessage GetStats(Credential credential, StatsRequestMessage request)
        {
            Account account = GetAccount(credential);
            int level = request.JourneyLevel;
            if (account != null)
            {
                account.JourneyLevelIndex = Math.Max(account.JourneyLevelIndex, level);
            }

            var others = _state.Accounts.Values.Where(a => a != account).Select(a => a.JourneyLevelIndex).ToList();
            var response = new StatsResponseMessage();
            response.Rank = 1 + others.Count(l => l > level);
            response.TopPercent = (int)Math.Ceiling(100.0 * response.Rank / (others.Count + 1));
            response.NextLevelId = others.Where(l => l > level).DefaultIfEmpty(0).Min();
            response.PreviousLevelId = others.Where(l => l <= level).DefaultIfEmpty(0).Max();

            if (request.RequestFlags.HasFlag(StatsRequestFlags.Histogram))
            {
                var all = others.Append(level).ToList();
                int bars = all.Max() / LevelsPerHistogramBar + 1;
                var counts = new List<int>(new int[bars]);
                foreach (int l in all)
                {
                    counts[Math.Max(0, l) / LevelsPerHistogramBar]++;
                }
                response.HistogramData = HistogramEncoding.Encode(counts);
            }
            return response;
        }

        // ---------------------------------------------------------------- event

        public EventResponseMessage HandleEvent(Credential credential, EventRequestMessage request)
        {
            var response = new EventResponseMessage();
            Account account = GetAccount(credential);
            if (account == null)
            {
                return response;
            }

            DateTime now = DateTime.UtcNow;
            if (request.RequestFlags.HasFlag(EventRequestFlags.JoinTeam))
            {
                if (account.TeamId == 0)
                {
                    if (request.TeamId < 1 || request.TeamId > 4)
                    {
                        return response;
                    }
                    account.TeamId = request.TeamId;
                }
                response.Success = true;
                response.TeamId = account.TeamId;
                response.RefreshTokenBytes = _tokens.IssueToken(credential.Id);
            }
            else if (request.RequestFlags.HasFlag(EventRequestFlags.EnterEvent))
            {
                EventClock clock = GetEventClock(now);
                if (request.EventId != clock.EventId || clock.Status != EventStatus.ActiveOpen ||
                    account.TeamId == 0 || request.TicketCount < 1)
                {
                    return response;
                }
                account.EventTickets[clock.EventId] = GetTickets(account, clock.EventId) + request.TicketCount;
                GetEvent(clock.EventId).TicketsSold += request.TicketCount;
                response.Success = true;
                response.TeamId = account.TeamId;
                response.TicketCount = account.EventTickets[clock.EventId];
            }
            else if (request.RequestFlags.HasFlag(EventRequestFlags.ClaimReward))
            {
                if (request.EventId < 1 || now < GetEventStart(request.EventId) + 2 * _eventPhase ||
                    !_state.Events.TryGetValue(request.EventId, out TeamEvent teamEvent))
                {
                    return response;
                }
                int tickets = GetTickets(account, request.EventId);
                if (tickets <= 0 || account.ClaimedEvents.Contains(request.EventId) ||
                    !GetWinningTeams(teamEvent).Contains(account.TeamId))
                {
                    return response;
                }
                account.ClaimedEvents.Add(request.EventId);
                response.Success = true;
                response.TeamId = account.TeamId;
                response.CoinReward = tickets * GetWinningTicketValue(teamEvent);
            }
            return response;
        }

        // ---------------------------------------------------------------- invite

        public InvitationResponseMessage HandleInvitation(Credential credential, InvitationRequestMessage request)
        {
            var response = new InvitationResponseMessage();
            Account account = GetAccount(credential);
            if (account == null)
            {
                response.ErrorCode = ErrorUnknown;
                return response;
            }

            if (request.RequestFlags.HasFlag(InvitationRequestFlags.GetInvitationCode))
            {
                if (account.InvitationCode == 0)
                {
                    account.InvitationCode = NewCode(100000000000UL, 3000000000000UL, c => _state.InvitationCodes.ContainsKey(c));
                    _state.InvitationCodes.Add(account.InvitationCode, account.Id);
                }
                response.InvitationCode = account.InvitationCode;
            }
            else if (request.RequestFlags.HasFlag(InvitationRequestFlags.ClaimInvitationReward))
            {
                if (!_state.InvitationCodes.TryGetValue(request.InvitationCode, out long inviterId) ||
                    !_state.Accounts.TryGetValue(inviterId, out Account inviter))
                {
                    response.ErrorCode = ErrorUnknown;
                }
                else if (inviter == account)
                {
                    response.ErrorCode = ErrorOwnCode;
                }
                else if (account.HasClaimedInvitation)
                {
                    response.ErrorCode = ErrorAlreadyUsed;
                }
                else
                {
                    account.HasClaimedInvitation = true;
                    inviter.PendingReferralCoins += InvitationReward;
                    response.InvitationCode = request.InvitationCode;
                    response.CoinReward = InvitationReward;
                }
            }
            else
            {
                response.ErrorCode = ErrorUnknown;
            }
            return response;
        }

        // ---------------------------------------------------------------- promo

        public PromoResponseMessage HandlePromo(Credential credential, PromoRequestMessage request)
        {
            var response = new PromoResponseMessage();
            Account account = GetAccount(credential);
            if (account == null)
            {
                response.ErrorCode = ErrorUnknown;
                return response;
            }

            DateTime now = DateTime.UtcNow;
            if (request.RequestFlags.HasFlag(PromoRequestFlags.GetPromoCode))
            {
                ulong code = NewCode(3000000000000UL, 5000000000000UL,
                    c => _state.Gifts.ContainsKey(c) || _state.PendingGifts.ContainsKey(c));
                var pending = new PendingGift { Code = code, Nonce = NewNonce(), CreatorAccountId = account.Id, Expires = now + PromoCodeLifetime };
                _state.PendingGifts.Add(code, pending);
                response.PromoCode = code;
                response.Nonce = pending.Nonce;
            }
            else if (request.RequestFlags.HasFlag(PromoRequestFlags.ActivatePromoCode))
            {
                if (!_state.PendingGifts.TryGetValue(request.PromoCode, out PendingGift pending) ||
                    pending.CreatorAccountId != account.Id || pending.Nonce != request.Nonce ||
                    request.Coins <= 0 || request.Coins > 1000000)
                {
                    response.ErrorCode = ErrorUnknown;
                }
                else if (pending.Expires < now)
                {
                    _state.PendingGifts.Remove(request.PromoCode);
                    response.ErrorCode = ErrorExpired;
                }
                else
                {
                    _state.PendingGifts.Remove(request.PromoCode);
                    _state.Gifts.Add(request.PromoCode, new Gift
                    {
                        Code = request.PromoCode,
                        CreatorAccountId = account.Id,
                        Coins = request.Coins,
                        Created = now,
                    });
                    response.PromoCode = request.PromoCode;
                }
            }
            else if (request.RequestFlags.HasFlag(PromoRequestFlags.ClaimPromoReward))
            {
                if (!_state.Gifts.TryGetValue(request.PromoCode, out Gift gift))
                {
                    response.ErrorCode = ErrorUnknown;
                }
                else if (gift.CreatorAccountId == account.Id)
                {
                    response.ErrorCode = ErrorOwnCode;
                }
                else if (gift.Claimed != null)
                {
                    response.ErrorCode = ErrorAlreadyUsed;
                }
                else
                {
                    gift.Claimed = now;
                    gift.ClaimedByAccountId = account.Id;
                    response.PromoCode = gift.Code;
                    response.CoinReward = gift.Coins;
                }
            }
            else if (request.RequestFlags.HasFlag(PromoRequestFlags.GetPromoHistory))
            {
                response.PromoInfos = _state.Gifts.Values
                    .Where(g => g.CreatorAccountId == account.Id)
                    .OrderByDescending(g => g.Created)
                    .Select(g => new PromoInfo { PromoCode = g.Code, Coins = g.Coins, Created = g.Created, Claimed = g.Claimed })
                    .ToArray();
            }
            else
            {
                response.ErrorCode = ErrorUnknown;
            }
            return response;
        }

        // ---------------------------------------------------------------- link

        public LinkResponseMessage HandleLink(Credential credential, LinkRequestMessage request)
        {
            var response = new LinkResponseMessage();
            Account account = GetAccount(credential);
            if (account == null)
            {
                response.ErrorCode = ErrorUnknown;
                return response;
            }

            DateTime now = DateTime.UtcNow;
            if (request.RequestFlags.HasFlag(LinkRequestFlags.GetNonce))
            {
                var nonce = new LinkNonce { Nonce = NewNonce(), CredentialId = credential.Id, Expires = now + LinkNonceLifetime };
                _state.LinkNonces[nonce.Nonce] = nonce;
                response.Nonce = nonce.Nonce;
                return response;
            }

            // Every other request spends a nonce this credential fetched.
            if (!_state.LinkNonces.TryGetValue(request.Nonce, out LinkNonce linkNonce) ||
                linkNonce.CredentialId != credential.Id || linkNonce.Expires < now)
            {
                response.ErrorCode = ErrorUnknown;
                return response;
            }
            _state.LinkNonces.Remove(request.Nonce);

            if (request.RequestFlags.HasFlag(LinkRequestFlags.CreateLinkCode))
            {
                ulong code = NewCode(1000000000000UL, 10000000000000UL, c => _state.LinkCodes.ContainsKey(c));
                _state.LinkCodes.Add(code, new LinkCode { Code = code, AccountId = account.Id, Expires = now + LinkCodeLifetime });
                response.LinkCode = code;
            }
            else if (request.RequestFlags.HasFlag(LinkRequestFlags.LinkDevice))
            {
                if (!_state.LinkCodes.TryGetValue(request.LinkCode, out LinkCode linkCode))
                {
                    response.ErrorCode = ErrorUnknown;
                }
                else if (linkCode.Expires < now)
                {
                    _state.LinkCodes.Remove(request.LinkCode);
                    response.ErrorCode = ErrorExpired;
                }
                else if (linkCode.AccountId == account.Id)
                {
                    response.ErrorCode = ErrorOwnCode;
                }
                else
                {
                    // The calling credential now speaks for the old device's account; its proof key
                    // stays the same.
                    _state.LinkCodes.Remove(request.LinkCode);
                    credential.AccountId = linkCode.AccountId;
                    credential.AdoptDeviceStatistics = true;
                    response.LinkCode = request.LinkCode;
                    response.RefreshTokenBytes = _tokens.IssueToken(credential.Id);
                }
            }
            else
            {
                response.ErrorCode = ErrorUnknown;
            }
            return response;
        }

        // ---------------------------------------------------------------- helpers

        Account GetAccount(Credential credential)
        {
            if (credential == null || !_state.Accounts.TryGetValue(credential.AccountId, out Account account))
            {
                return null;
            }
            return account;
        }

        static int GetTickets(Account account, int eventId)
        {
            return account.EventTickets.TryGetValue(eventId, out int tickets) ? tickets : 0;
        }

        TeamEvent GetEvent(int eventId)
        {
            if (!_state.Events.TryGetValue(eventId, out TeamEvent teamEvent))
            {
                teamEvent = new TeamEvent { Id = eventId };
                _state.Events.Add(eventId, teamEvent);
            }
            return teamEvent;
        }

        static int GetJackpot(TeamEvent teamEvent)
        {
            return JackpotBase + TicketPrice * teamEvent.TicketsSold;
        }

        /// <summary>The teams with the top score, none when nobody scored.</summary>
        static List<int> GetWinningTeams(TeamEvent teamEvent)
        {
            int top = teamEvent.TeamScores.Max();
            var winners = new List<int>();
            for (int i = 0; i < 4 && top > 0; i++)
            {
                if (teamEvent.TeamScores[i] == top)
                {
                    winners.Add(i + 1);
                }
            }
            return winners;
        }

        /// <summary>The jackpot split over the tickets held by the winning teams' players.</summary>
        int GetWinningTicketValue(TeamEvent teamEvent)
        {
            List<int> winners = GetWinningTeams(teamEvent);
            int winningTickets = _state.Accounts.Values
                .Where(a => winners.Contains(a.TeamId))
                .Sum(a => GetTickets(a, teamEvent.Id));
            return (winningTickets > 0) ? GetJackpot(teamEvent) / winningTickets : 0;
        }

        DateTime GetEventStart(int eventId)
        {
            return _state.EventEpoch + (eventId - 1) * 3 * _eventPhase;
        }

        struct EventClock
        {
            public int EventId;
            public EventStatus Status;
            public DateTime End;
            public DateTime NextStart;
        }

        /// <summary>
        /// Events follow each other from the epoch: open for one phase (tickets on sale), closed for
        /// one, complete (rewards claimed) for one, then the next starts.
        /// </summary>
        EventClock GetEventClock(DateTime now)
        {
            long cycle = 3 * _eventPhase.Ticks;
            long elapsed = Math.Max(0, (now - _state.EventEpoch).Ticks);
            int eventId = (int)(elapsed / cycle) + 1;
            DateTime start = GetEventStart(eventId);
            var clock = new EventClock
            {
                EventId = eventId,
                End = start + 2 * _eventPhase,
                NextStart = start + 3 * _eventPhase,
            };
            if (now < start + _eventPhase)
                clock.Status = EventStatus.ActiveOpen;
            else if (now < clock.End)
                clock.Status = EventStatus.ActiveClosed;
            else
                clock.Status = EventStatus.Complete;
            return clock;
        }

        static ulong NewCode(ulong minimum, ulong maximum, Func<ulong, bool> isTaken)
        {
            while (true)
            {
                ulong code = minimum + BitConverter.ToUInt64(RandomNumberGenerator.GetBytes(8), 0) % (maximum - minimum);
                if (!isTaken(code))
                {
                    return code;
                }
            }
        }

        static ulong NewNonce()
        {
            return BitConverter.ToUInt64(RandomNumberGenerator.GetBytes(8), 0) | 1;
        }
    }
}
