/*
 * Runs GameClient end to end against a game server process built from the repository and started
 * on this machine. A module initializer picks a free loopback port, writes the server's key file
 * and sets the two environment variables the client reads. The collection fixture then builds the
 * server project, starts it, checks that the URL and public key it prints match those variables,
 * and fills any missing platform services. Every ClientTests test shares that one server,
 * serialized by the collection, and uses NewInstall to clear the client's credentials and act as a
 * fresh device. The game-thread parts run through GameTestHost and end by restoring the journey
 * level and Home.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using MatchSolitaire.Client;
using MatchSolitaire.Protocol;
using MatchSolitaire.View;
using MatchSolitaire.ViewModel;
using NorreTo.Game;
using NorreTo.Library;
using NorreTo.PlatformServices;
using Xunit;
using static MatchSolitaire.Tests.GameTestHost;

namespace MatchSolitaire.Tests
{
    /// <summary>
    /// Builds and starts the stand-in game server (stubs/GameServer) on 127.0.0.1 with a fresh data
    /// folder and a 3-second event phase. GameClient reads GAME_API_URL and GAME_API_PUBLIC_KEY once,
    /// whenever another test first touches it, so the port and the server's keys are chosen when the
    /// test assembly loads.
    /// </summary>
    public sealed class GameServerFixture : IDisposable
    {
        /// <summary>
        /// Event phase handed to the server on its command line; the event test derives its wait
        /// budgets from it, e.g. four phases make 12 s.
        /// </summary>
        public static readonly TimeSpan EventPhase = TimeSpan.FromSeconds(3);

        /// <summary>
        /// One temp folder per test run holds the built server under bin and its data under data.
        /// </summary>
        static readonly string _folder = Path.Combine(Path.GetTempPath(), "gameserver-test-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Set once by ChooseServer and reused by every Start, so a restarted server listens on the
        /// same port the client's URL names.
        /// </summary>
        static int _port;
        /// <summary>
        /// The running server process, or null while stopped.
        /// </summary>
        Process _process;

        /// <summary>
        /// The module initializer runs when the assembly loads, before any test and so before
        /// GameClient can read its environment variables.
        /// </summary>
        [ModuleInitializer]
        internal static void ChooseServer()
        {
            // Binding to port 0 lets the OS pick a free loopback port; the listener is stopped at
            // once so the server can bind that port.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            _port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();

            // The server's keys.json: its token key and RSA key pair.
            Directory.CreateDirectory(Path.Combine(_folder, "data"));
            // Generating the pair here makes the client's public key, in the environment, match
            // the server's private key, in keys.json; the RSA object is disposed after both
            // exports.
            using (var rsa = RSA.Create(2048))
            {
                // System.Text.Json writes the random 32-byte token key and the PKCS#8 private key
                // as base64 strings.
                File.WriteAllText(Path.Combine(_folder, "data", "keys.json"), JsonSerializer.Serialize(new
                {
                    TokenKey = RandomNumberGenerator.GetBytes(32),
                    RsaPrivateKey = rsa.ExportPkcs8PrivateKey(),
                }));
                Environment.SetEnvironmentVariable("GAME_API_URL", $"http://127.0.0.1:{_port}/api/");
                Environment.SetEnvironmentVariable("GAME_API_PUBLIC_KEY", Convert.ToBase64String(rsa.ExportSubjectPublicKeyInfo()));
            }
        }

        /// <summary>
        /// xUnit creates this once for the GameServer collection; a failed build throws from Run
        /// with the build output.
        /// </summary>
        public GameServerFixture()
        {
            string project = Path.Combine(RepositoryRoot(), "stubs", "GameServer", "GameServer.csproj");
            // -v q keeps the build quiet, and -o puts GameServer.dll under the temp folder where
            // Start looks for it.
            Run("dotnet", $"build \"{project}\" -nologo -v q -o \"{Path.Combine(_folder, "bin")}\"");

            // Start returns the URL and public key the server prints; comparing them with the
            // environment variables catches a server running on another port or with other keys.
            string[] settings = Start();
            Assert.Equal(Environment.GetEnvironmentVariable("GAME_API_URL"), settings[0]);
            Assert.Equal(Environment.GetEnvironmentVariable("GAME_API_PUBLIC_KEY"), settings[1]);

            // What GameMain.InitializePlatformServices does at start-up.
            var registry = ServiceRegistry.Default;
            // ??= only fills services that are still null, so services registered earlier are
            // kept.
            registry.ApplicationIdentity ??= new ApplicationIdentityService();
            registry.Dispatcher ??= new DispatcherService();
            registry.LocalSettings ??= new LocalSettingsService();
            registry.RandomSequence ??= new RandomSequenceService();
            registry.TimerService ??= new TimerService();
        }

        /// <summary>
        /// Stops the server and starts it again on the same port and keys; with forgetAccounts it
        /// has lost its accounts (state.json) but still knows every token it issued.
        /// </summary>
        public void Restart(bool forgetAccounts)
        {
            // Stopping first frees the port; Start then retries while the old process lets go of
            // it.
            Stop();
            if (forgetAccounts)
            {
                // Only state.json is deleted; keys.json stays, so the restarted server has the
                // same keys.
                File.Delete(Path.Combine(_folder, "data", "state.json"));
            }
            Start();
        }

        public void Dispose()
        {
            Stop();
            // An IOException while deleting the folder is swallowed, so a file still held open
            // does not fail the run.
            try { Directory.Delete(_folder, true); } catch (IOException) { }
        }

        /// <summary>
        /// Launches the built server and blocks until it prints both settings lines, returning them
        /// as [url, publicKey]; there are at most 11 attempts, each waiting up to 30 s, with 500 ms
        /// between them.
        /// </summary>
        string[] Start()
        {
            for (int attempt = 0; ; attempt++)
            {
                // ArgumentList passes each value as its own argument, so paths containing spaces
                // need no quoting.
                var info = new ProcessStartInfo("dotnet")
                {
                    RedirectStandardOutput = true,
                    RedirectStandardError = true,
                    UseShellExecute = false,
                };
                foreach (string arg in new[] { Path.Combine(_folder, "bin", "GameServer.dll"), "--port", _port.ToString(),
                                               "--data", Path.Combine(_folder, "data"), "--event-phase-seconds", EventPhase.TotalSeconds.ToString() })
                {
                    info.ArgumentList.Add(arg);
                }

                var settings = new string[2];
                // RunContinuationsAsynchronously keeps continuations from running inline on the
                // output callback's thread when the callback completes the task.
                var ready = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
                _process = new Process { StartInfo = info };
                // Only the public key line completes the wait with true, so the URL line has to
                // arrive before it for settings[0] to be filled.
                _process.OutputDataReceived += (sender, e) =>
                {
                    // Null data means standard output has closed, for instance when the process
                    // exits; the wait then ends at once with false instead of running into the
                    // timeout.
                    if (e.Data == null) { ready.TrySetResult(false); return; }
                    // 13 is the length of the GAME_API_URL= prefix and 20 that of
                    // GAME_API_PUBLIC_KEY=, so Substring keeps only the value.
                    if (e.Data.StartsWith("GAME_API_URL=")) settings[0] = e.Data.Substring(13);
                    if (e.Data.StartsWith("GAME_API_PUBLIC_KEY=")) { settings[1] = e.Data.Substring(20); ready.TrySetResult(true); }
                };
                // Standard error is redirected and drained by an empty handler, so its pipe never
                // fills.
                _process.ErrorDataReceived += (sender, e) => { };
                _process.Start();
                _process.BeginOutputReadLine();
                _process.BeginErrorReadLine();
                // Wait returns false on the 30-second timeout, and Result is false when output
                // closed before the key line.
                if (ready.Task.Wait(TimeSpan.FromSeconds(30)) && ready.Task.Result)
                {
                    return settings;
                }

                // The port may still be held by the stopped server for a moment.
                Stop();
                // attempt counts from 0, so the exception follows the eleventh failed start.
                if (attempt == 10)
                {
                    throw new InvalidOperationException("The stand-in game server did not start.");
                }
                Thread.Sleep(500);
            }
        }

        /// <summary>
        /// Does nothing when no process is running, and clears _process afterwards, so Restart and
        /// Dispose can both call it.
        /// </summary>
        void Stop()
        {
            if (_process != null)
            {
                if (!_process.HasExited)
                {
                    // Kill is skipped for a process that has already exited; WaitForExit then
                    // waits for it to end before Dispose.
                    _process.Kill();
                }
                _process.WaitForExit();
                _process.Dispose();
                _process = null;
            }
        }

        /// <summary>
        /// Runs a command to completion and throws with its standard output when the exit code is
        /// not zero.
        /// </summary>
        static void Run(string file, string arguments)
        {
            using (var process = Process.Start(new ProcessStartInfo(file, arguments) { RedirectStandardOutput = true, UseShellExecute = false }))
            {
                // All output is read before WaitForExit so the child cannot stall on a full output
                // pipe.
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                if (process.ExitCode != 0)
                {
                    throw new InvalidOperationException("Building the stand-in game server failed:\n" + output);
                }
            }
        }

        /// <summary>
        /// CallerFilePath fills path with this source file's compile-time path; the parent of its
        /// folder is the repository root that holds stubs.
        /// </summary>
        static string RepositoryRoot([CallerFilePath] string path = null)
        {
            return Path.GetFullPath(Path.Combine(Path.GetDirectoryName(path), ".."));
        }
    }

    /// <summary>
    /// Every test class in this collection shares one GameServerFixture, and xUnit runs the
    /// collection without parallelizing it.
    /// </summary>
    [CollectionDefinition("GameServer", DisableParallelization = true)]
    public sealed class GameServerCollection : ICollectionFixture<GameServerFixture>
    {
    }

    /// <summary>
    /// GameClient against the stand-in game server, one test per client feature. An "install" is
    /// the pair of access token and proof key in the keychain and settings; a new install starts
    /// without them and registers on its first call.
    /// </summary>
    [Collection("GameServer")]
    public sealed class ClientTests : IDisposable
    {
        /// <summary>
        /// Used only to restart the server in UnauthorizedSyncRegistersAgain.
        /// </summary>
        readonly GameServerFixture _server;
        /// <summary>
        /// Static, so every test clears and sets the same accessToken and proofKey entries.
        /// </summary>
        static readonly NorreTo.KeyChain.KeyChain _keyChain = new NorreTo.KeyChain.KeyChain("com.draritia.matchsolitaire");

        /// <summary>
        /// xUnit makes a new instance per test, so each test starts with the client enabled;
        /// Dispose switches it off again.
        /// </summary>
        public ClientTests(GameServerFixture server)
        {
            _server = server;
            Settings.Instance.IsGameClientDisabled = false;
        }

        /// <summary>
        /// The other tests run with the client off, as the game host switches it, and with no level
        /// synced that would move the journey past the levels they set.
        /// </summary>
        public void Dispose()
        {
            Settings.Instance.IsGameClientDisabled = true;
            Settings.Instance.SyncedLevelIndex = 0;
        }

        static GameClient Client => GameClient.Instance;

        /// <summary>
        /// Clears the credentials in both the keychain and Settings and drops any team, so the next
        /// client call has no stored credentials and has to register.
        /// </summary>
        static void NewInstall()
        {
            _keyChain.RemoveValue("accessToken");
            _keyChain.RemoveValue("proofKey");
            Settings.Instance.AccessToken = null;
            Settings.Instance.ProofKey = null;
            Settings.Instance.EventTeamId = 0;
        }

        /// <summary>
        /// Captures the current install's token and proof key so a test can switch back to it after
        /// acting as another device.
        /// </summary>
        static (byte[] Token, byte[] ProofKey) CurrentInstall()
        {
            return (Settings.Instance.AccessToken, Settings.Instance.ProofKey);
        }

        /// <summary>
        /// Writes a captured install back to both the keychain and Settings; it is the reverse of
        /// NewInstall, except that the team is left as it is.
        /// </summary>
        static void UseInstall((byte[] Token, byte[] ProofKey) install)
        {
            _keyChain.SetValue("accessToken", install.Token);
            _keyChain.SetValue("proofKey", install.ProofKey);
            Settings.Instance.AccessToken = install.Token;
            Settings.Instance.ProofKey = install.ProofKey;
        }

        /// <summary>
        /// Resets the client's sync timer before each sync, since tests sync several times within
        /// seconds; the result is the client's success flag.
        /// </summary>
        static Task<bool> SyncAsync()
        {
            Client.ResetSyncTimer();
            return Client.SyncProgressAsync();
        }

        [Fact]
        public async Task RegistersThenSyncsProgressAndEvent()
        {
            NewInstall();

            // On a new install, this first sync registers and then syncs; both credentials are
            // stored in Settings afterwards.
            Assert.True(await SyncAsync());
            byte[] token = Settings.Instance.AccessToken;
            Assert.NotNull(token);
            Assert.NotNull(Settings.Instance.ProofKey);
            // The synced level index must equal the journey's furthest level, and an event id
            // above zero shows the event was synced too.
            Assert.Equal(Journey.Main.FurthestLevelIndex, Settings.Instance.SyncedLevelIndex);
            Assert.True(EventManager.Instance.EventId > 0);

            // A second sync uses the stored credentials instead of registering again.
            Assert.True(await SyncAsync());
            Assert.Equal(token, Settings.Instance.AccessToken);
        }

        [Fact]
        public async Task StatsRankAgainstOtherPlayers()
        {
            NewInstall();
            // The first player reports level 4000; the second, a new install, reports 3999 with
            // the flag set and must rank behind at least the first.
            Assert.True((await Client.TryGetStatsAsync(4000, false)).Success);

            NewInstall();
            var stats = await Client.TryGetStatsAsync(3999, true);

            Assert.True(stats.Success);
            Assert.True(stats.Rank >= 2);
            // The next level above 3999 among known players is the first player's 4000.
            Assert.Equal(4000, stats.NextLevelId);
            // Bars 7 and 8 of the decoded histogram must each count at least one player.
            int[] bars = HistogramEncoding.Decode(stats.HistogramData);
            Assert.True(bars[7] >= 1 && bars[8] >= 1);
        }

        [Fact]
        public async Task JoinsEntersAndClaimsTeamEvent()
        {
            NewInstall();
            var events = EventManager.Instance;
            // Joining team 2 stores the team id in Settings at once.
            Assert.True(await Client.TryJoinTeamAsync(2));
            Assert.Equal(2, Settings.Instance.EventTeamId);

            // Wait for an event whose ticket sales stay open long enough.
            var deadline = DateTime.UtcNow + 4 * GameServerFixture.EventPhase;
            // Polls every 200 ms for at most four phases (12 s) until the event is open with more
            // than one phase plus 1.5 s (4.5 s) left, enough time for the points, sync and entry
            // below.
            do
            {
                Assert.True(await SyncAsync());
                if (events.IsOpen && events.GetTimeRemaining() > GameServerFixture.EventPhase + TimeSpan.FromSeconds(1.5))
                    break;
                await Task.Delay(200);
            }
            while (DateTime.UtcNow < deadline);
            Assert.True(events.IsOpen);
            int eventId = events.EventId;

            // Points are queued and sent by the next sync before the test enters with one ticket,
            // after which the ticket count is 1.
            events.QueueTeamPoints(10);
            Assert.True(await SyncAsync());
            Assert.True(await Client.TryEnterEventAsync(eventId, 1));
            Assert.Equal(1, events.TicketCount);

            deadline = DateTime.UtcNow + 3 * GameServerFixture.EventPhase;
            // Polls every 500 ms for up to three phases (9 s) until the event is complete; the
            // event id must still be the one entered.
            do
            {
                await Task.Delay(500);
                Assert.True(await SyncAsync());
            }
            while (!events.IsComplete && DateTime.UtcNow < deadline);
            Assert.Equal(eventId, events.EventId);
            Assert.True(events.CanClaimReward);
            // Expected coins are tickets times the winning ticket's value, e.g. 1 ticket × a value
            // of 5 gives 5; this must be positive and equal the claim, and a second claim of the
            // same event must fail.
            int expected = events.TicketCount * events.WinningTicketValue;

            var reward = await Client.TryClaimRewardAsync(eventId);
            Assert.True(reward.Success);
            Assert.True(expected > 0);
            Assert.Equal(expected, reward.CoinReward);
            Assert.False((await Client.TryClaimRewardAsync(eventId)).Success);

            // A new player past level 50 picks a team from Home's event button; the overlay then
            // shown closes on a tap outside it.
            NewInstall();
            var host = GameTestHost.Instance;
            // The game-thread part needs the client enabled while the new install picks a team.
            Settings.Instance.IsGameClientDisabled = false;
            host.Invoke(game =>
            {
                var journey = Journey.Main;
                var home = SceneManager.JourneyStartScene;
                try
                {
                    // Levels 60 put the player past level 50, so Home shows the event button.
                    journey.UpdateSettings(Settings.Instance.GetJourneySettings(journey.SaveName).SetFurthestLevel(60).SetCurrentLevel(60));
                    JobsHomeTests.ShowHomePage(game, 1);
                    var eventButton = Descendants(home).OfType<EventButton>().Single();
                    RunUntil(game, () => eventButton.Visible, "the event button shows");
                    JobsMenuTests.TapControl(game, eventButton);
                    var eventView = Descendants(home).OfType<EventView>().Single();
                    // Any first-time hint is closed as a player would; the overlay takes the input after it.
                    Func<bool> eventViewTakesInput = () => { CloseHomeBubble(game, eventView); return home.ModalControl == eventView; };
                    RunUntil(game, eventViewTakesInput, "the teams are shown");
                    // Taps the first visible button whose text starts with TEAM, joining that
                    // team.
                    JobsMenuTests.TapControl(game, Descendants(home).OfType<TextButton>().First(button => button.Visible && button.Text.StartsWith("TEAM")));
                    RunUntil(game, () => events.HasSelectedTeam, "a team is joined");
                    // Runs 30 frames before waiting again for the overlay to take input, now
                    // showing the event.
                    RunFrames(game, 30);
                    RunUntil(game, eventViewTakesInput, "the event is shown");
                    // (-20, -20) relative to the overlay lies above and left of it, so this is a
                    // tap outside it.
                    Tap(game, eventView, new Microsoft.Xna.Framework.Vector2(-20, -20));
                    RunFrames(game, 10);
                    Assert.False(eventView.Visible);
                    Assert.NotSame(eventView, home.ModalControl);
                }
                finally
                {
                    // The finally block returns the journey to the host's level and goes Home even
                    // when an assertion fails, so later tests start from the host's state.
                    journey.UpdateSettings(Settings.Instance.GetJourneySettings(journey.SaveName).SetFurthestLevel(GameTestHost.JourneyLevel).SetCurrentLevel(GameTestHost.JourneyLevel));
                    GoHome(game);
                }
            });
        }

        [Fact]
        public async Task InvitationClaimedOnceAndRewardsInviter()
        {
            NewInstall();
            Assert.True(await Client.TryGetInvitationCodeAsync());
            ulong code = Settings.Instance.InvitationCode;
            // Invitation codes must lie in 100000000000 to 2999999999999, below the range asserted
            // for gift codes.
            Assert.InRange(code, 100000000000UL, 2999999999999UL);
            var inviter = CurrentInstall();

            NewInstall();
            // Another new install claims: the first claim pays 100 coins, and the same install's
            // second claim is refused.
            var first = await Client.TryClaimInvitationRewardAsync(code);
            Assert.True(first.ErrorCode == ErrorCode.Success);
            Assert.Equal(100, first.CoinReward);
            var second = await Client.TryClaimInvitationRewardAsync(code);
            Assert.True(second.ErrorCode != ErrorCode.Success);

            // The inviter's reward arrives with its next sync.
            UseInstall(inviter);
            // The balance is read after switching back, so the +100 is measured on the inviter's
            // own coins.
            int coins = Journey.Main.CoinCount;
            Assert.True(await SyncAsync());
            Assert.Equal(coins + 100, Journey.Main.CoinCount);
        }

        [Fact]
        public async Task GiftCreatedClaimedOnceAndListedInHistory()
        {
            NewInstall();
            // 100 coins are collected first so this install can afford a 40-coin gift.
            Journey.Main.CollectReward(Reward.CreateCoinReward(100));
            int coins = Journey.Main.CoinCount;
            var created = await Client.TryCreatePromoCodeAsync(40);
            Assert.True(created.ErrorCode == ErrorCode.Success);
            Assert.InRange(created.PromoCode, 3000000000000UL, 4999999999999UL);
            // Creating the code takes the 40 coins from the giver at once.
            Assert.Equal(coins - 40, Journey.Main.CoinCount);
            var giver = CurrentInstall();

            NewInstall();
            var claim = await Client.TryClaimPromoRewardAsync(created.PromoCode);
            Assert.True(claim.ErrorCode == ErrorCode.Success);
            Assert.Equal(40, claim.CoinReward);
            Assert.True((await Client.TryClaimPromoRewardAsync(created.PromoCode)).ErrorCode != ErrorCode.Success);

            UseInstall(giver);
            var history = await Client.TryGetPromoHistoryAsync();
            Assert.True(history.ErrorCode == ErrorCode.Success);
            // The giver's history lists exactly this gift, with its 40 coins, marked complete once
            // it has been claimed.
            var gift = Assert.Single(history.PromoInfos);
            Assert.Equal(created.PromoCode, gift.PromoCode);
            Assert.Equal(40, gift.Coins);
            Assert.True(gift.IsComplete);

            // Sent from the game (Title › SOCIAL › GIFT), a second tap on SEND before the server has
            // answered the first neither spends the coins again nor makes another code.
            var host = GameTestHost.Instance;
            Settings.Instance.IsGameClientDisabled = false;
            host.Invoke(game =>
            {
                var community = JobsMenuTests.OpenFromTitle<CommunityScene>(game, "SOCIAL");
                JobsMenuTests.TapButton(game, community, "GIFT");
                var send = JobsMenuTests.WaitForScene<GiftSendScene>(game);
                JobsMenuTests.TapButton(game, send, "4");
                JobsMenuTests.TapButton(game, send, "0");
                coins = Journey.Main.CoinCount;
                var sendButton = JobsMenuTests.Button(send, "SEND");
                var at = sendButton.ToViewportPosition(sendButton.RenderBounds.Center.ToVector2());
                using var printed = new JobsMenuTests.PrintedOutput();
                // Both tap pairs are dispatched with no frames run between them, so the second
                // SEND arrives while the first request is still pending.
                for (int tap = 0; tap < 2; tap++)
                {
                    game.DispatchPointerEvent(new PointerEventArgs(PointerEventState.Began, JobsHomeTests.TouchPointerId, at));
                    game.DispatchPointerEvent(new PointerEventArgs(PointerEventState.Ended, JobsHomeTests.TouchPointerId, at));
                }
                // Waits until the share text is printed, then 120 more frames so that any second
                // request has time to finish.
                RunUntil(game, () => printed.Text.Contains("https://gift-redeem.example/redeem?code="), "the gift is shared");
                RunFrames(game, 120);
                // The scene is back on SOCIAL, and the coins have dropped by 40 only once.
                Assert.Same(community, game.Navigation.CurrentScene);
                Assert.Equal(coins - 40, Journey.Main.CoinCount);
                GoHome(game);
                JobsMenuTests.ShowPage(game, 1);
            });
            history = await Client.TryGetPromoHistoryAsync();
            // The history now holds two gifts: the one made through the API and the single one
            // from the two taps.
            Assert.Equal(2, history.PromoInfos.Length);
        }

        [Fact]
        public async Task LinkCodeMovesAccountToAnotherInstall()
        {
            // Old device: its coins are on the server, then it shows a link code.
            NewInstall();
            // Syncing puts this device's coins on the server before the link code is created.
            Assert.True(await SyncAsync());
            int coins = Journey.Main.CoinCount;
            var created = await Client.TryCreateLinkCodeAsync();
            Assert.True(created.ErrorCode == ErrorCode.Success);
            // The shown form is the code with a Verhoeff check digit, 14 characters long.
            string shown = VerhoeffCheckDigitEncoding.EncodeValueWithCheckDigit(created.LinkCode);
            Assert.Equal(14, shown.Length);
            // A device cannot link with its own code; the call returns InvalidOperation.
            Assert.True(await Client.TryLinkDeviceAsync(created.LinkCode) == ErrorCode.InvalidOperation);

            // New device, with other coins of its own, enters the code.
            NewInstall();
            // 7 extra coins make the new device's balance differ, so after linking and syncing it
            // must equal the old device's count.
            Journey.Main.CollectReward(Reward.CreateCoinReward(7));
            // Decoding checks the check digit and yields the number a player would type.
            Assert.True(VerhoeffCheckDigitEncoding.TryDecodeValueWithCheckDigit(shown, out ulong entered));
            Assert.True(await Client.TryLinkDeviceAsync(entered) == ErrorCode.None);
            Assert.True(await SyncAsync());
            Assert.Equal(coins, Journey.Main.CoinCount);

            // A code links once.
            Assert.True(await Client.TryLinkDeviceAsync(entered) > 0);
        }

        /// <summary>
        /// A new device links from the Title page (SETTINGS › LINK › NEW DEVICE, the old device's
        /// code, LINK): the sync that follows is handled on the game thread, and Home, flipped to
        /// afterwards, shows the daily button of the linked account's level.
        /// </summary>
        [Fact]
        public async Task LinkNewDevice_SyncsOnTheGameThread_AndHomeThenShowsTheLinkedLevelsDailyButton()
        {
            var host = GameTestHost.Instance;
            Settings.Instance.IsGameClientDisabled = false;
            var journey = Journey.Main;
            // The old device, at the host's level, past the daily challenge's.
            NewInstall();
            Assert.True(await SyncAsync());
            var created = await Client.TryCreateLinkCodeAsync();
            Assert.True(created.ErrorCode == ErrorCode.Success);

            NewInstall();
            // Holds the managed thread id on which ProgressSynced fired; 0 means no sync has been
            // seen yet.
            int syncedOn = 0;
            EventHandler synced = (sender, e) => syncedOn = Environment.CurrentManagedThreadId;
            host.Invoke(game =>
            {
                try
                {
                    // The new device is at level 5, where Home has no daily button.
                    journey.UpdateSettings(Settings.Instance.GetJourneySettings(journey.SaveName).SetFurthestLevel(5).SetCurrentLevel(5));
                    GoHome(game);
                    JobsMenuTests.ShowPage(game, 0);
                    JobsMenuTests.ShowPage(game, 1);
                    // The same daily button is checked again after linking, so it has to reappear
                    // once the level rises.
                    var daily = Descendants(SceneManager.JourneyStartScene).OfType<ChallengeButton>().Single();
                    RunUntil(game, () => !daily.Visible, "the daily button shrinks away");

                    var settings = JobsMenuTests.OpenFromTitle<SettingsScene>(game, "SETTINGS");
                    JobsMenuTests.TapButton(game, settings, "LINK");
                    JobsMenuTests.TapButton(game, JobsMenuTests.WaitForScene<LinkScene>(game), "NEW DEVICE");
                    var enterCode = JobsMenuTests.WaitForScene<LinkEnterCodeScene>(game);
                    // Closes a bubble, runs 30 frames and closes one again before the digits are
                    // typed.
                    CloseBubble(game, enterCode);
                    RunFrames(game, 30);
                    CloseBubble(game, enterCode);
                    // Each character of the shown code is tapped as its own button.
                    foreach (char digit in VerhoeffCheckDigitEncoding.EncodeValueWithCheckDigit(created.LinkCode))
                    {
                        JobsMenuTests.TapButton(game, enterCode, digit.ToString());
                    }
                    // The handler is attached just before LINK, so only the sync that follows the
                    // link is recorded; the finally block detaches it.
                    GameClient.Instance.ProgressSynced += synced;
                    JobsMenuTests.TapButton(game, enterCode, "LINK");
                    var bubble = Descendants(enterCode).OfType<InstructionsView>().Single();
                    RunUntil(game, () => bubble.Visible && bubble.Text == "DEVICE SUCCESSFULLY LINKED.", "the device is linked");
                    CloseBubble(game, enterCode);
                    RunUntil(game, () => syncedOn != 0, "the progress is synced");

                    // The sync ran on the host's game thread, the linked account's level replaced
                    // level 5, and the scene is Home again.
                    Assert.Equal(host.ThreadId, syncedOn);
                    Assert.Equal(GameTestHost.JourneyLevel, journey.FurthestLevelIndex);
                    Assert.Same(SceneManager.JourneyStartScene, game.Navigation.CurrentScene);
                    JobsMenuTests.ShowPage(game, 1);
                    Assert.True(daily.Visible);
                }
                finally
                {
                    GameClient.Instance.ProgressSynced -= synced;
                    journey.UpdateSettings(Settings.Instance.GetJourneySettings(journey.SaveName).SetFurthestLevel(GameTestHost.JourneyLevel).SetCurrentLevel(GameTestHost.JourneyLevel));
                    GoHome(game);
                }
            });
        }

        [Fact]
        public async Task UnauthorizedSyncRegistersAgain()
        {
            NewInstall();
            Assert.True(await SyncAsync());
            byte[] token = Settings.Instance.AccessToken;

            // The server loses its accounts but keeps the same port and keys.
            _server.Restart(forgetAccounts: true);

            // The first sync after that fails and clears the access token; the next one registers
            // and gets a different token.
            Assert.False(await SyncAsync());
            Assert.Null(Settings.Instance.AccessToken);
            Assert.True(await SyncAsync());
            Assert.NotNull(Settings.Instance.AccessToken);
            Assert.NotEqual(token, Settings.Instance.AccessToken);
        }
    }
}
