/*
 * Wraps the game's HTTP service so the rest of the app can sync progress, fetch level stats, join
 * events, and handle invitation, promo and device-link codes. A single GameClient instance builds
 * every endpoint URI up front and sends each request through one messaging client, signed with
 * credentials read from the key chain or, failing that, from Settings. Each public call first
 * requests a security token if none is stored, then re-checks credentials before sending, so a
 * failed token request simply skips the call. Sync responses are written back into Settings, the
 * journey, level generators, the daily challenge and the event manager, and then ProgressSynced is
 * raised. The _nextSyncTime field throttles and serialises progress syncs.
 */
using System;
using System.Threading.Tasks;
using NorreTo.PlatformServices;
using NorreTo.Messaging;
using NorreTo.KeyChain;
using NorreTo.Library;
using NorreTo.Diagnostics;
using MatchSolitaire.ViewModel;
using MatchSolitaire.Protocol;

namespace MatchSolitaire.Client
{
    /// <summary>
    /// Only reachable through the static Instance, since the constructor is private. Every public
    /// method returns a default result without touching the network when
    /// Settings.Instance.IsGameClientDisabled is set.
    /// </summary>
    sealed class GameClient : IDisposable
    {
        #region Fields

        /// <summary>
        /// Passed to the messaging client with every request; the server side must agree on this
        /// value for the message format.
        /// </summary>
        const int ProtocolVersion = 3;

        /// <summary>
        /// Base for every endpoint URI unless GAME_API_URL overrides it. The endpoints are resolved
        /// relative to it, so it must end with a slash.
        /// </summary>
        public const string ServiceAddress = "http://game-api.example/api/";

        // Placeholder: supply the application secret.
        static readonly byte[] AppSecret = new byte[64];

        // Placeholder: supply the encrypted session public key.
        static readonly byte[] EncryptedSessionPublicKey = new byte[]
        {
            0x00
        };

        // The GAME_API_URL and GAME_API_PUBLIC_KEY settings (environment variables, the key in
        // Base64) replace the address and the key above; read before Instance is created.
        static readonly string ConfiguredServiceAddress =
            Environment.GetEnvironmentVariable("GAME_API_URL") ?? ServiceAddress;
        /// <summary>
        /// Convert.FromBase64String throws FormatException on a malformed GAME_API_PUBLIC_KEY
        /// value. Because this runs in the static initializer, the failure surfaces as a
        /// TypeInitializationException on first use of the class.
        /// </summary>
        static readonly byte[] ConfiguredPublicKey = Environment.GetEnvironmentVariable("GAME_API_PUBLIC_KEY") is string publicKey
            ? Convert.FromBase64String(publicKey) : EncryptedSessionPublicKey;

        /// <summary>
        /// Key-chain entry names for the two halves of the credential pair. GetCredentials,
        /// UpdateCredentials and the unauthorized branch of TrySyncProgressAsync always read or
        /// clear them together.
        /// </summary>
        const string AccessTokenKey = "accessToken";
        const string ProofKeyKey = "proofKey";

        /// <summary>
        /// Static fields initialise in textual order, so this line must stay below the two
        /// Configured fields the constructor reads. The constructor does not touch DefaultKeyChain,
        /// which is why that field can follow it.
        /// </summary>
        public static readonly GameClient Instance = new GameClient();

        /// <summary>
        /// Platform key chain that holds the access token and proof key as byte arrays. Settings
        /// keeps a mirrored copy that is used as a fallback.
        /// </summary>
        static readonly NorreTo.KeyChain.KeyChain DefaultKeyChain =
            new NorreTo.KeyChain.KeyChain("com.draritia.matchsolitaire");

        /// <summary>
        /// Shared by all requests. Dispose sets it to null, after which every send throws inside
        /// its try block and the call reports failure.
        /// </summary>
        HttpMessagingClient _messagingClient;
        /// <summary>
        /// Base URI; each field below is the same base with one handler name appended, one per
        /// server function.
        /// </summary>
        Uri _serviceAddress;
        Uri _rstEndpointAddress;
        Uri _syncEndpointAddress;
        Uri _statsEndpointAddress;
        Uri _eventEndpointAddress;
        Uri _invitationEndpointAddress;
        Uri _promoEndpointAddress;
        Uri _linkEndpointAddress;

        /// <summary>
        /// Raised at the end of UpdateProgress, after every synced value has been applied, so
        /// handlers see the updated state.
        /// </summary>
        public event EventHandler ProgressSynced;

        /// <summary>
        /// MinValue means a sync may start immediately and MaxValue means a sync is in flight. Any
        /// other value is the earliest time the next periodic sync may run.
        /// </summary>
        DateTime _nextSyncTime = DateTime.MinValue;
        /// <summary>
        /// Gap enforced after each sync attempt, whether it succeeded or not; see
        /// SyncProgressAsync.
        /// </summary>
        TimeSpan _minSyncInterval = TimeSpan.FromSeconds(30);
        /// <summary>
        /// Guards only the check-and-claim of _nextSyncTime in SyncProgressAsync.
        /// </summary>
        readonly object _syncObject = new object();

        #endregion


        #region Constructor / Finalizer

        /// <summary>
        /// new Uri(base, relative) replaces everything after the base's last slash. For a base
        /// ending in /api/, "sync.ashx" resolves to /api/sync.ashx; without the trailing slash it
        /// would replace "api" instead.
        /// </summary>
        GameClient()
        {
            _messagingClient = new HttpMessagingClient(GetUserAgent(), ProtocolVersion, ConfiguredPublicKey);
            _serviceAddress = new Uri(ConfiguredServiceAddress);
            _rstEndpointAddress = new Uri(_serviceAddress, "rst.ashx");
            _syncEndpointAddress = new Uri(_serviceAddress, "sync.ashx");
            _statsEndpointAddress = new Uri(_serviceAddress, "stats.ashx");
            _eventEndpointAddress = new Uri(_serviceAddress, "event.ashx");
            _invitationEndpointAddress = new Uri(_serviceAddress, "invite.ashx");
            _promoEndpointAddress = new Uri(_serviceAddress, "promo.ashx");
            _linkEndpointAddress = new Uri(_serviceAddress, "link.ashx");
        }

        #endregion


        #region IDisposable

        /// <summary>
        /// The messaging client is held as a concrete type and disposed through the interface. The
        /// field is then cleared, so a second Dispose would throw NullReferenceException.
        /// </summary>
        public void Dispose()
        {
            ((IDisposable)_messagingClient).Dispose();
            _messagingClient = null;
        }

        #endregion


        #region Properties / Methods

        /// <summary>
        /// Builds a user agent of the form matchsolitaire/&lt;build&gt; &lt;os&gt;
        /// (&lt;device&gt;). Parentheses are stripped from the device description so they cannot
        /// unbalance the surrounding pair.
        /// </summary>
        string GetUserAgent()
        {
            var appIdentity = ServiceRegistry.Default.ApplicationIdentity;
            return String.Format(System.Globalization.CultureInfo.InvariantCulture,
                "matchsolitaire/{0} {1} ({2})", appIdentity.BuildVersion,
                appIdentity.OperatingSystem, appIdentity.DeviceDescription.Replace("(", "").Replace(")", ""));
        }

        /// <summary>
        /// True when the key chain holds both entries; otherwise true only if Settings holds both.
        /// A key chain with just one entry therefore falls back to Settings completely, rather than
        /// mixing the two sources.
        /// </summary>
        bool HasValidCredentials
        {
            get
            {
                // The discard keeps only the presence test; the bytes themselves are read again in
                // GetCredentials.
                bool hasValidCredentials = DefaultKeyChain.TryGetValue(AccessTokenKey, out _);
                hasValidCredentials &= DefaultKeyChain.TryGetValue(ProofKeyKey, out _);
                if (!hasValidCredentials) {
                    hasValidCredentials = Settings.Instance.AccessToken != null;
                    hasValidCredentials &= Settings.Instance.ProofKey != null;
                }
                return hasValidCredentials;
            }
        }

        /// <summary>
        /// Returns the access token, which may be null, together with a signer factory. The key
        /// chain wins when it holds both values and its copy is pushed into Settings if the two
        /// differ. Otherwise both values come from Settings. A proof-keyed signer is used only when
        /// both values are non-null; any other case falls back to an app-secret-only signer, so the
        /// request goes out anonymously, as a token request needs.
        /// </summary>
        MessageCredentials GetCredentials()
        {
            byte[] accessTokenBytes, proofKeyBytes;
            bool hasAccessTokenBytes = DefaultKeyChain.TryGetValue(AccessTokenKey, out accessTokenBytes);
            bool hasProofKeyBytes = DefaultKeyChain.TryGetValue(ProofKeyKey, out proofKeyBytes);
            if (hasAccessTokenBytes && hasProofKeyBytes) {
                // Remove credentials in settings from previous versions.
                var accessTokenBytes1 = Settings.Instance.AccessToken;
                var proofKeyBytes1 = Settings.Instance.ProofKey;
                // Compares by content, so nothing is written back when Settings already mirrors
                // the key chain and no change is triggered on every call.
                if (!ByteArrayComparer.Equals(accessTokenBytes, accessTokenBytes1) ||
                    !ByteArrayComparer.Equals(proofKeyBytes, proofKeyBytes1))
                {
                    // Clearing both values before assigning them means Settings never holds a new
                    // access token next to the old proof key, even briefly.
                    Settings.Instance.AccessToken = null;
                    Settings.Instance.ProofKey = null;
                    Settings.Instance.AccessToken = accessTokenBytes;
                    Settings.Instance.ProofKey = proofKeyBytes;
                }
            }
            else {
                // Reached when either key-chain entry is missing, so the Settings copy supplies
                // both values, possibly as nulls.
                accessTokenBytes = Settings.Instance.AccessToken;
                proofKeyBytes = Settings.Instance.ProofKey;
            }
            IMessageSignerFactory messageSigner = null;
            if (accessTokenBytes != null && proofKeyBytes != null) {    // Allow anonymous messaging.
                messageSigner = MessageSignerService.Default.Create(AppSecret, proofKeyBytes);
            }
            else {
                messageSigner = MessageSignerService.Default.Create(AppSecret);
            }
            return new MessageCredentials(accessTokenBytes, messageSigner);
        }

        /// <summary>
        /// Stores a fresh credential pair from a token response; a null in either half leaves all
        /// existing credentials untouched. Because this is a new identity, the cached event team is
        /// reset so that the next sync response's TeamId is applied.
        /// </summary>
        void UpdateCredentials(byte[] accessToken, byte[] proofKey)
        {
            if (accessToken != null && proofKey != null) {

                // Delete existing access token / proof key.
                DefaultKeyChain.RemoveValue(AccessTokenKey);
                DefaultKeyChain.RemoveValue(ProofKeyKey);

                // Cache new access token / proof key.
                DefaultKeyChain.SetValue(AccessTokenKey, accessToken);
                DefaultKeyChain.SetValue(ProofKeyKey, proofKey);

                // Remove credentials in settings from previous versions.
                Settings.Instance.AccessToken = null;
                Settings.Instance.ProofKey = null;

                // Reset event team.
                Settings.Instance.EventTeamId = 0;

                // Notify settings when credentials change
                Settings.Instance.AccessToken = accessToken;
                Settings.Instance.ProofKey = proofKey;
            }
        }

        /// <summary>
        /// Replaces only the access token and keeps the current proof key. Callers pass refresh
        /// tokens straight from responses, and the null check turns a missing token into a no-op.
        /// </summary>
        void UpdateAccessToken(byte[] accessToken)
        {
            if (accessToken != null) {

                // Cache new access token.
                DefaultKeyChain.SetValue(AccessTokenKey, accessToken);

                // Notify settings when credentials change
                Settings.Instance.AccessToken = accessToken;
            }
        }

        /// <summary>
        /// Lets the next SyncProgressAsync run at once, whatever remains of the interval; it does
        /// not cancel a sync already in flight.
        /// </summary>
        public void ResetSyncTimer()
        {
            _nextSyncTime = DateTime.MinValue;
        }

        /// <summary>
        /// Periodic sync with throttling; returns true only when a sync request was sent and the
        /// server answered with error code 0. Throttled, disabled, unauthenticated and failed calls
        /// all return false. Whatever the outcome, the next sync is pushed _minSyncInterval past
        /// the moment this call finishes.
        /// </summary>
        public async Task<bool> SyncProgressAsync()
        {
            if (Settings.Instance.IsGameClientDisabled)
                return false;

            // Check for a pending sync operation.
            lock (_syncObject) {
                // Example: an attempt finishing at t=5s sets the next time to t=35s, so a call at
                // t=20s returns false right away.
                if (DateTime.UtcNow < _nextSyncTime)
                    return false;
                // Claiming the slot inside the lock makes any concurrent caller see MaxValue and
                // back out, so only one sync runs at a time.
                _nextSyncTime = DateTime.MaxValue;
            }

            // Sync user progress.
            bool succeeded = false;
            try {

                // Request security token when no valid credentials are available.
                if (!HasValidCredentials) {
                    await TryRequestSecurityToken();
                }

                // Sync user progress when credentials are valid.
                if (HasValidCredentials) {

                    // Pushes device totals and asks for event statistics; completed-level fields
                    // stay unset.
                    var request = new SyncProgressRequestMessage();
                    request.RequestFlags = SyncProgressRequestFlags.SyncDeviceStatistics |
                                           SyncProgressRequestFlags.GetEventStatistics;
                    bool didSyncProgress = await TrySyncProgressAsync(request);
                    succeeded = didSyncProgress;
                }
            }
            finally {
                // Runs in finally so an exception cannot leave MaxValue behind, which would block
                // periodic syncs forever.
                _nextSyncTime = DateTime.UtcNow + _minSyncInterval;
            }
            return succeeded;
        }

        /// <summary>
        /// Reports a finished level and carries a full sync with it. Unlike SyncProgressAsync, it
        /// skips the throttle check and runs even if a periodic sync is due or in flight. It does
        /// hold off periodic syncs until it finishes, and then restarts the interval.
        /// </summary>
        public async Task CompleteLevelAsync(int levelIndex, int powerupCount, bool didUseHints, int autoplayCount,
                                             int moveCount, string gameId, int solutionMoveCount, byte[] solutionBytes)
        {
            if (Settings.Instance.IsGameClientDisabled)
                return;

            // Suspend periodic syncing while the completed level is synced.
            _nextSyncTime = DateTime.MaxValue;
            try {

                // Request security token when no valid credentials are available.
                if (!HasValidCredentials) {
                    await TryRequestSecurityToken();
                }

                // Sync user progress when credentials are valid.
                if (HasValidCredentials) {

                    var request = new SyncProgressRequestMessage();
                    request.CompletedGameId = gameId;
                    request.CompletedLevelIndex = levelIndex;
                    request.CompletedPowerups = powerupCount;
                    // Hints are sent as a 0/1 flag rather than a count.
                    request.CompletedHints = didUseHints ? 1 : 0;
                    request.CompletedAutoplays = autoplayCount;
                    request.CompletedMoveCount = moveCount;
                    // The solution replay is attached only for a game with an id, non-null bytes,
                    // at least one solution move and no powerups. For example, powerupCount 1
                    // sends the completion counts but no solution.
                    if (gameId != null && solutionBytes != null && solutionMoveCount > 0 && powerupCount == 0) {
                        request.CompletedSolutionMoveCount = solutionMoveCount;
                        request.CompletedSolutionBytes = solutionBytes;
                    }
                    request.RequestFlags = SyncProgressRequestFlags.SyncDeviceStatistics |
                                           SyncProgressRequestFlags.GetEventStatistics;
                    await TrySyncProgressAsync(request);

                }
            }
            finally {
                _nextSyncTime = DateTime.UtcNow + _minSyncInterval;
            }
        }

        /// <summary>
        /// Returns a stable device id and persists it in Settings on first use. It prefers the
        /// platform's per-application identifier and falls back to a random one, so later calls
        /// return the same value without asking the platform again.
        /// </summary>
        DeviceIdentifier EnsureDeviceId()
        {
            var deviceId = Settings.Instance.DeviceId;
            if (deviceId == null) {
                deviceId = DeviceIdentification.GetDeviceIdentifierForApplication("com.draritia.matchsolitaire");
                if (deviceId == null) {
                    deviceId = DeviceIdentifier.CreateRandomDeviceIdentifier();
                }
                Settings.Instance.DeviceId = deviceId;
            }
            return deviceId;
        }

        /// <summary>
        /// Applies a successful sync response to local state. Team and level index are written only
        /// when they differ. Per-level seeds, journey totals and daily challenge stats are always
        /// applied, while device and event statistics are applied only when the matching response
        /// flag is set. A positive coin reward is handed to the invitation manager.
        /// </summary>
        void UpdateProgress(SyncProgressResponseMessage response)
        {
            // Update team allegience.
            if (response.TeamId != Settings.Instance.EventTeamId) {
                UpdateTeam(response.TeamId);
            }

            // Update access token.
            if (response.RefreshTokenBytes != null) {
                UpdateAccessToken(response.RefreshTokenBytes);
            }

            // Update user progress.
            if (response.JourneyLevelIndex != Settings.Instance.SyncedLevelIndex) {
                Settings.Instance.SyncedLevelIndex = response.JourneyLevelIndex;
            }
            Journey.Main.SyncUserStatistics(response.JourneyPerfectGamesCount, response.JourneyWorldRecordsCount);

            // Save level statistics.
            LevelGenerator.Level1.SetSyncedStatistics(response.Level1Index);
            LevelGenerator.Level2.SetSyncedStatistics(response.Level2Index);
            LevelGenerator.Level3.SetSyncedStatistics(response.Level3Index);
            LevelGenerator.Level4.SetSyncedStatistics(response.Level4Index);
            LevelGenerator.Level5.SetSyncedStatistics(response.Level5Index);
            LevelGenerator.Level6.SetSyncedStatistics(response.Level6Index);
            LevelGenerator.Level7.SetSyncedStatistics(response.Level7Index);

            // Apply daily challenge stats.
            DailyChallenge.Instance.SyncStatistics(response.DailyPeriod, response.DailyLevel, response.DailyCount,
                                                   response.StreakPeriod, response.StreakCount, response.StreakScore,
                                                   response.StreakRating, response.StreakHigh);

            // Update device statistics.
            if (response.ResponseFlags.HasFlag(SyncProgressResponseFlags.IncludesDeviceStatistics)) {
                Journey.Main.SyncDeviceStatistics(response.SyncVersion, response.CoinCount, response.HintCount,
                                response.SinkCount, response.WildCount, response.CollectCount);
            }

            // Update event statistics.
            if (response.ResponseFlags.HasFlag(SyncProgressResponseFlags.IncludesEventStatistics)) {
                EventManager.Instance.UpdateStatistics(
                    response.EventId, response.EventStatus, response.EventEndTime, response.EventNextStartTime,
                    response.EventValue, response.EventTeam1Score, response.EventTeam2Score, response.EventTeam3Score,
                    response.EventTeam4Score, response.EventUserTicketCount, response.EventWinningTicketValue);
            }

            // Process invitation reward.
            if (response.CoinReward > 0) {
                InvitationManager.Instance.ClaimReferralReward(response.CoinReward);
            }

            // Raised last so subscribers observe every value written above.
            ProgressSynced?.Invoke(this, EventArgs.Empty);
        }

        void UpdateTeam(int teamId)
        {
            Settings.Instance.EventTeamId = teamId;
        }

        void UpdateInvitation(ulong invitationCode)
        {
            Settings.Instance.InvitationCode = invitationCode;
        }

        /// <summary>
        /// Asks the token endpoint for a credential pair. With nothing stored, GetCredentials signs
        /// anonymously with the app secret. Returns true and stores the pair only on error code 0;
        /// transport exceptions are traced and return false. Callers ignore the result and check
        /// HasValidCredentials again.
        /// </summary>
        async Task<bool> TryRequestSecurityToken()
        {
            Trace.Write("TryRequestSecurityToken");
            var request = new RequestSecurityTokenRequestMessage();
            var response = new RequestSecurityTokenResponseMessage();
            try {
                await _messagingClient.SendMessage(_rstEndpointAddress, GetCredentials(), request, response, true);
                if (response.ErrorCode == 0) {

                    // Update the device credentials.
                    UpdateCredentials(response.AccessToken, response.ProofKey);

                    return true;
                }
                return false;
            }
            catch (Exception ex) {
                Trace.Write(ex);
                return false;
            }
        }

        /// <summary>
        /// Fills the caller's request with the local snapshot: journey progress, the seven level
        /// seeds, daily challenge and streak stats, the device id and, when the
        /// SyncDeviceStatistics flag is set, coins and powerup counts. Pending team points are
        /// added when a team is selected and at least one point is queued. On error code 0 the
        /// response is applied through UpdateProgress.
        /// </summary>
        async Task<bool> TrySyncProgressAsync(SyncProgressRequestMessage request)
        {
            Trace.Write("SyncProgressAsync");

            // Check for valid credentials.
            if (!HasValidCredentials) {
                return false;
            }

            // Set level index to current campaign index.
            request.JourneyLevelIndex = Journey.Main.FurthestLevelIndex;
            request.JourneyPerfectGamesCount = Journey.Main.PerfectGamesCount;
            request.JourneyWorldRecordsCount = Journey.Main.WorldRecordsCount;

            // Set level statistics.
            request.Level1Index = LevelGenerator.Level1.GetStatistics().CurrentSeed;
            request.Level2Index = LevelGenerator.Level2.GetStatistics().CurrentSeed;
            request.Level3Index = LevelGenerator.Level3.GetStatistics().CurrentSeed;
            request.Level4Index = LevelGenerator.Level4.GetStatistics().CurrentSeed;
            request.Level5Index = LevelGenerator.Level5.GetStatistics().CurrentSeed;
            request.Level6Index = LevelGenerator.Level6.GetStatistics().CurrentSeed;
            request.Level7Index = LevelGenerator.Level7.GetStatistics().CurrentSeed;

            // Set daily challenge stats.
            DailyChallenge.Instance.GetSyncStatistics(out int period, out int level, out GameSeriesStatistics streakStats);
            request.DailyPeriod = period;
            request.DailyLevel = level;
            request.DailyCount = streakStats.CompletedCount;
            request.StreakPeriod = streakStats.Period;
            request.StreakCount = streakStats.Streak;
            request.StreakScore = streakStats.NextPeriodScore;
            request.StreakRating = streakStats.Rating;

            // Set device statistics.
            request.DeviceId = EnsureDeviceId().ToByteArray();
            if (request.RequestFlags.HasFlag(SyncProgressRequestFlags.SyncDeviceStatistics)) {
                request.SyncVersion = Journey.Main.SyncVersion;
                request.CoinCount = Journey.Main.CoinCount;
                request.HintCount = Journey.Main.GetItemCount(PowerUp.Hint);
                request.SinkCount = Journey.Main.GetItemCount(PowerUp.Sink);
                request.WildCount = Journey.Main.GetItemCount(PowerUp.Wild);
                request.CollectCount = Journey.Main.GetItemCount(PowerUp.Collect);
            }

            // Send pending team points.
            var eventManager = EventManager.Instance;
            if (eventManager.HasSelectedTeam) {
                // Dequeuing removes the points from the event manager's queue before the request
                // is sent.
                var points = eventManager.DequeueTeamPoints();
                if (points > 0) {
                    request.EventTeamId = eventManager.TeamId;
                    request.EventPointsAdded = points;
                    // The flag is added only when points are present, so a zero-point sync never
                    // asks the server to update event statistics.
                    request.RequestFlags |= SyncProgressRequestFlags.UpdateEventStatistics;
                }
            }

            var response = new SyncProgressResponseMessage();
            try {
                await _messagingClient.SendMessage(_syncEndpointAddress, GetCredentials(), request, response);
                if (response.ErrorCode == 0) {

                    // Update the user progress.
                    UpdateProgress(response);

                    return true;
                }
                else if (response.ErrorCode == 1) { // unauthorized

                    // Delete existing access token / proof key.
                    DefaultKeyChain.RemoveValue(AccessTokenKey);
                    DefaultKeyChain.RemoveValue(ProofKeyKey);

                    // Remove credentials in settings from previous versions.
                    Settings.Instance.AccessToken = null;
                    Settings.Instance.ProofKey = null;
                }
                return false;
            }
            catch (Exception ex) {
                Trace.Write(ex);
                return false;
            }
        }

        /// <summary>
        /// Fetches rank and neighbouring level ids for a journey level, plus histogram data when
        /// asked. Success is set whenever the send returns without throwing, and the response's own
        /// error code is not consulted. When the client is disabled or credentials are unavailable,
        /// the default result is returned.
        /// </summary>
        public async Task<GetStatsResult> TryGetStatsAsync(int journeyLevel, bool requestHistogramData)
        {
            var result = new GetStatsResult();

            if (Settings.Instance.IsGameClientDisabled)
                return result;

            // Request security token when no valid credentials are available.
            if (!HasValidCredentials) {
                await TryRequestSecurityToken();
            }

            // Perform Get Stats request when credentials are valid.
            if (HasValidCredentials) {
                var request = new StatsRequestMessage() {
                    JourneyLevel = journeyLevel,
                    RequestFlags = requestHistogramData ? StatsRequestFlags.Histogram : 0
                };
                var response = new StatsResponseMessage();
                try {
                    await _messagingClient.SendMessage(_statsEndpointAddress, GetCredentials(), request, response);
                    result.Rank = response.Rank;
                    result.NextLevelId = response.NextLevelId;
                    result.PreviousLevelId = response.PreviousLevelId;
                    result.TopPercent = response.TopPercent;
                    result.HistogramData = response.HistogramData;
                    result.Success = true;
                }
                catch (Exception ex) {
                    result.Success = false;
                    Trace.Write(ex);
                }
            }
            return result;
        }

        /// <summary>
        /// Joins an event team and returns the server's Success flag. On success it stores any
        /// refreshed access token and records the team id from the response, which may differ from
        /// the id requested.
        /// </summary>
        public async Task<bool> TryJoinTeamAsync(int teamId)
        {
            bool success = false;

            if (Settings.Instance.IsGameClientDisabled)
                return success;

            // Request security token when no valid credentials are available.
            if (!HasValidCredentials) {
                await TryRequestSecurityToken();
            }

            // Perform request when credentials are valid.
            if (HasValidCredentials) {
                var request = new EventRequestMessage() {
                    RequestFlags = EventRequestFlags.JoinTeam,
                    TeamId = teamId,
                };
                var response = new EventResponseMessage();
                try {
                    await _messagingClient.SendMessage(_eventEndpointAddress, GetCredentials(), request, response);
                    success = response.Success;
                    if (success) {

                        // Update access token.
                        UpdateAccessToken(response.RefreshTokenBytes);

                        // Notify of completion.
                        UpdateTeam(response.TeamId);
                    }
                }
                catch (Exception ex) {
                    success = false;
                    Trace.Write(ex);
                }
            }
            return success;
        }

        /// <summary>
        /// Buys or enters tickets for an event. On success the event manager gets the server's
        /// ticket count, not the requested ticketCount.
        /// </summary>
        public async Task<bool> TryEnterEventAsync(int eventId, int ticketCount)
        {
            bool success = false;

            if (Settings.Instance.IsGameClientDisabled)
                return success;

            // Request security token when no valid credentials are available.
            if (!HasValidCredentials) {
                await TryRequestSecurityToken();
            }

            // Perform request when credentials are valid.
            if (HasValidCredentials) {
                var request = new EventRequestMessage() {
                    RequestFlags = EventRequestFlags.EnterEvent,
                    EventId = eventId,
                    TicketCount = ticketCount,
                };
                var response = new EventResponseMessage();
                try {
                    await _messagingClient.SendMessage(_eventEndpointAddress, GetCredentials(), request, response);
                    success = response.Success;
                    if (success) {

                        // Notify of completion.
                        EventManager.Instance.UpdateTicketCount(eventId, response.TicketCount);
                    }
                }
                catch (Exception ex) {
                    success = false;
                    Trace.Write(ex);
                }
            }
            return success;
        }

        /// <summary>
        /// Claims an event reward. CoinReward is filled only when the server reports success, and
        /// the event's ticket count is then reset to 0 locally. An exception leaves the result at
        /// its defaults.
        /// </summary>
        public async Task<EventRewardResult> TryClaimRewardAsync(int eventId)
        {
            var result = new EventRewardResult();

            if (Settings.Instance.IsGameClientDisabled)
                return result;

            // Request security token when no valid credentials are available.
            if (!HasValidCredentials) {
                await TryRequestSecurityToken();
            }

            // Perform request when credentials are valid.
            if (HasValidCredentials) {
                var request = new EventRequestMessage() {
                    RequestFlags = EventRequestFlags.ClaimReward,
                    EventId = eventId,
                };
                var response = new EventResponseMessage();
                try {
                    await _messagingClient.SendMessage(_eventEndpointAddress, GetCredentials(), request, response);
                    result.Success = response.Success;
                    if (response.Success) {
                        result.CoinReward = response.CoinReward;

                        // Notify of completion.
                        EventManager.Instance.UpdateTicketCount(eventId, 0);
                    }
                }
                catch (Exception ex) {
                    Trace.Write(ex);
                }
            }
            return result;
        }

        /// <summary>
        /// Requests this user's invitation code and stores it in Settings when the server returns
        /// error code 0.
        /// </summary>
        public async Task<bool> TryGetInvitationCodeAsync()
        {
            bool success = false;

            if (Settings.Instance.IsGameClientDisabled)
                return success;

            // Request security token when no valid credentials are available.
            if (!HasValidCredentials) {
                await TryRequestSecurityToken();
            }

            // Perform request when credentials are valid.
            if (HasValidCredentials) {
                var request = new InvitationRequestMessage() {
                    RequestFlags = InvitationRequestFlags.GetInvitationCode,
                };
                var response = new InvitationResponseMessage();
                try {
                    await _messagingClient.SendMessage(_invitationEndpointAddress, GetCredentials(), request, response);
                    success = response.ErrorCode == 0;
                    if (success) {
                        UpdateInvitation(response.InvitationCode);
                    }
                }
                catch (Exception ex) {
                    success = false;
                    Trace.Write(ex);
                }
            }
            return success;
        }

        /// <summary>
        /// Redeems someone else's invitation code. The raw server error code is cast to ErrorCode,
        /// and the coin reward is narrowed to int only on code 0. An exception leaves the result at
        /// its defaults.
        /// </summary>
        public async Task<InvitationRewardResult> TryClaimInvitationRewardAsync(ulong invitationCode)
        {
            var result = new InvitationRewardResult();

            if (Settings.Instance.IsGameClientDisabled)
                return result;

            // Request security token when no valid credentials are available.
            if (!HasValidCredentials) {
                await TryRequestSecurityToken();
            }

            // Perform request when credentials are valid.
            if (HasValidCredentials) {
                var request = new InvitationRequestMessage() {
                    RequestFlags = InvitationRequestFlags.ClaimInvitationReward,
                    InvitationCode = invitationCode
                };
                var response = new InvitationResponseMessage();
                try {
                    await _messagingClient.SendMessage(_invitationEndpointAddress, GetCredentials(), request, response);
                    result.ErrorCode = (ErrorCode)response.ErrorCode;
                    if (result.ErrorCode == 0) {
                        result.CoinReward = (int)response.CoinReward;
                    }
                }
                catch (Exception ex) {
                    Trace.Write(ex);
                }
            }
            return result;
        }

        /// <summary>
        /// Creates a promo code worth the given number of coins in two round trips. The first asks
        /// for a code and nonce; the second activates that code with the nonce and the coin amount.
        /// The returned code is the one from the first response. A local balance below coins
        /// returns the default result before any network call.
        /// </summary>
        public async Task<CreatePromoCodeResult> TryCreatePromoCodeAsync(int coins)
        {
            var result = new CreatePromoCodeResult();

            if (Settings.Instance.IsGameClientDisabled)
                return result;

            if (Journey.Main.CoinCount < coins) {
                return result;
            }

            // Request security token when no valid credentials are available.
            if (!HasValidCredentials) {
                await TryRequestSecurityToken();
            }

            // Perform request when credentials are valid.
            if (HasValidCredentials) {
                var getRequest = new PromoRequestMessage() {
                    RequestFlags = PromoRequestFlags.GetPromoCode,
                };
                var getResponse = new PromoResponseMessage();
                try {
                    await _messagingClient.SendMessage(_promoEndpointAddress, GetCredentials(), getRequest, getResponse, true);
                    if (getResponse.ErrorCode == 0) {
                        // Runs only after the get step succeeds and before the activate request is
                        // sent.
                        Journey.Main.PurchasePromoCode(coins);
                        var activateRequest = new PromoRequestMessage() {
                            RequestFlags = PromoRequestFlags.ActivatePromoCode,
                            PromoCode = getResponse.PromoCode,
                            Nonce = getResponse.Nonce,
                            Coins = coins
                        };
                        var activateResponse = new PromoResponseMessage();
                        await _messagingClient.SendMessage(_promoEndpointAddress, GetCredentials(), activateRequest, activateResponse, true);
                        if (activateResponse.ErrorCode == 0) {
                            result.ErrorCode = 0;
                            result.PromoCode = getResponse.PromoCode;
                        }
                        else {
                            result.ErrorCode = (ErrorCode)activateResponse.ErrorCode;
                        }
                    } 
                    else {
                        result.ErrorCode = (ErrorCode)getResponse.ErrorCode;
                    }
                }
                catch (Exception ex) {
                    // A transport exception is reported as -1, separate from any server error
                    // code.
                    result.ErrorCode = (ErrorCode)(-1);
                    Trace.Write(ex);
                }
            }
            return result;
        }
        /// <summary>
        /// Redeems a promo code; CoinReward is set only on error code 0. An exception leaves the
        /// result at its defaults.
        /// </summary>
        public async Task<PromoRewardResult> TryClaimPromoRewardAsync(ulong promoCode)
        {
            var result = new PromoRewardResult();

            if (Settings.Instance.IsGameClientDisabled)
                return result;

            // Request security token when no valid credentials are available.
            if (!HasValidCredentials) {
                await TryRequestSecurityToken();
            }

            // Perform request when credentials are valid.
            if (HasValidCredentials) {
                var request = new PromoRequestMessage() {
                    RequestFlags = PromoRequestFlags.ClaimPromoReward,
                    PromoCode = promoCode,
                };
                var response = new PromoResponseMessage();
                try {
                    await _messagingClient.SendMessage(_promoEndpointAddress, GetCredentials(), request, response, true);
                    result.ErrorCode = (ErrorCode)response.ErrorCode;
                    if (result.ErrorCode == 0) {
                        result.CoinReward = (int)response.CoinReward;
                    }
                }
                catch (Exception ex) {
                    Trace.Write(ex);
                }
            }
            return result;
        }

        /// <summary>
        /// Lists the user's promo codes; PromoInfos is copied only when the server returns error
        /// code 0.
        /// </summary>
        public async Task<PromoHistoryResult> TryGetPromoHistoryAsync()
        {
            var result = new PromoHistoryResult();

            if (Settings.Instance.IsGameClientDisabled)
                return result;

            // Request security token when no valid credentials are available.
            if (!HasValidCredentials) {
                await TryRequestSecurityToken();
            }

            // Perform request when credentials are valid.
            if (HasValidCredentials) {
                var request = new PromoRequestMessage() {
                    RequestFlags = PromoRequestFlags.GetPromoHistory,
                };
                var response = new PromoResponseMessage();
                try {
                    await _messagingClient.SendMessage(_promoEndpointAddress, GetCredentials(), request, response, true);
                    result.ErrorCode = (ErrorCode)response.ErrorCode;
                    if (result.ErrorCode == 0) {
                        result.PromoInfos = response.PromoInfos;
                    }
                }
                catch (Exception ex) {
                    Trace.Write(ex);
                }
            }
            return result;
        }

        /// <summary>
        /// Creates a code for linking another device, in the same nonce handshake as promo
        /// creation. This time the code comes from the second, CreateLinkCode response. A transport
        /// exception maps to -1.
        /// </summary>
        public async Task<CreateLinkCodeResult> TryCreateLinkCodeAsync()
        {
            var result = new CreateLinkCodeResult();

            if (Settings.Instance.IsGameClientDisabled)
                return result;

            // Request security token when no valid credentials are available.
            if (!HasValidCredentials) {
                await TryRequestSecurityToken();
            }

            // Perform request when credentials are valid.
            if (HasValidCredentials) {
                var getRequest = new LinkRequestMessage() {
                    RequestFlags = LinkRequestFlags.GetNonce,
                };
                var getResponse = new LinkResponseMessage();
                try {
                    await _messagingClient.SendMessage(_linkEndpointAddress, GetCredentials(), getRequest, getResponse, true);
                    if (getResponse.ErrorCode == 0) {
                        var activateRequest = new LinkRequestMessage() {
                            RequestFlags = LinkRequestFlags.CreateLinkCode,
                            Nonce = getResponse.Nonce,
                        };
                        var activateResponse = new LinkResponseMessage();
                        await _messagingClient.SendMessage(_linkEndpointAddress, GetCredentials(), activateRequest, activateResponse, true);
                        if (activateResponse.ErrorCode == 0) {
                            result.ErrorCode = 0;
                            result.LinkCode = activateResponse.LinkCode;
                        }
                        else {
                            result.ErrorCode = (ErrorCode)activateResponse.ErrorCode;
                        }
                    }
                    else {
                        result.ErrorCode = (ErrorCode)getResponse.ErrorCode;
                    }
                }
                catch (Exception ex) {
                    result.ErrorCode = (ErrorCode)(-1);
                    Trace.Write(ex);
                }
            }
            return result;
        }
        /// <summary>
        /// Links this device to an account using a code created elsewhere. A nonce is fetched
        /// first, then the code is sent with it. On success the returned refresh token replaces the
        /// stored access token and the proof key is kept. A transport exception leaves the default
        /// ErrorCode.
        /// </summary>
        public async Task<ErrorCode> TryLinkDeviceAsync(ulong linkCode)
        {
            var result = default(ErrorCode);
            if (Settings.Instance.IsGameClientDisabled)
                return result;

            // Request security token when no valid credentials are available.
            if (!HasValidCredentials) {
                await TryRequestSecurityToken();
            }

            // Perform request when credentials are valid.
            if (HasValidCredentials) {
                var getRequest = new LinkRequestMessage() {
                    RequestFlags = LinkRequestFlags.GetNonce,
                };
                var getResponse = new LinkResponseMessage();
                try {
                    await _messagingClient.SendMessage(_linkEndpointAddress, GetCredentials(), getRequest, getResponse, true);
                    if (getResponse.ErrorCode == 0) {
                        var linkRequest = new LinkRequestMessage() {
                            RequestFlags = LinkRequestFlags.LinkDevice,
                            Nonce = getResponse.Nonce,
                            LinkCode = linkCode
                        };
                        var linkResponse = new LinkResponseMessage();
                        await _messagingClient.SendMessage(_linkEndpointAddress, GetCredentials(), linkRequest, linkResponse, true);
                        // The server's code is returned as is, so callers see the link step's
                        // error rather than a generic failure.
                        result = (ErrorCode)linkResponse.ErrorCode;
                        if (result == 0) {
                            UpdateAccessToken(linkResponse.RefreshTokenBytes);
                        }
                    }
                    else {
                        result = (ErrorCode)getResponse.ErrorCode;
                    }
                }
                catch (Exception ex) {
                    Trace.Write(ex);
                }
            }
            return result;
        }

        #endregion
    }
}
