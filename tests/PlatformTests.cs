/*
 * Two groups of platform tests. StartPlatformTests builds the AndroidHost project into a temporary
 * folder and launches it as a child process with a play link as its argument. It gathers the
 * process's output and error lines into one queue and waits for the seed each link names, first
 * from the launch argument and then from a link written to standard input. Dispose kills the
 * process tree and removes the folder. PlatformTests runs sharing, purchase and ad calls against
 * one shared MainActivity.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using MatchSolitaire.Android;
using MatchSolitaire.Model;
using NorreTo.Advertising;
using NorreTo.Sharing;
using NorreTo.Store;
using Xunit;

namespace MatchSolitaire.Tests
{
    /// <summary>
    /// The program's start (stubs/AndroidHost) in a process of its own, as the README starts it: links given at
    /// launch and typed on its standard input reach the game.
    /// </summary>
    public sealed class StartPlatformTests : IDisposable
    {
        /// <summary>
        /// Each test instance gets its own folder, which holds both the build output and the app's
        /// data home, so runs never share an install.
        /// </summary>
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "platform-start-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Filled by the output and error handlers, which run on other threads; WaitForLine blocks
        /// on it until a line arrives.
        /// </summary>
        private readonly BlockingCollection<string> _lines = new BlockingCollection<string>();
        private Process _process;

        private static string RepositoryRoot()
        {
            string folder = AppContext.BaseDirectory;
            // Climbs parent folders from the test binaries until one holds the solution file. At
            // the filesystem root GetDirectoryName yields null, and the search carries on from the
            // fixed fallback path.
            while (!File.Exists(Path.Combine(folder, "MatchSolitaire.sln")))
            {
                folder = Path.GetDirectoryName(folder) ?? "/work/main";
            }
            return folder;
        }

        /// <summary>
        /// The link uses the default match, suit and deck types with the given seed, which the app
        /// reports back as "Generate: Seed: &lt;seed&gt;".
        /// </summary>
        private static string PlayLink(int seed) =>
            CardGameParameters.Create(CardGameParameters.DefaultMatchType, CardGameParameters.DefaultSuitType, CardGameParameters.DefaultDeckType)
                .ToString(CardGameParametersFormat.Link, seed);

        private void Start(string link)
        {
            string project = Path.Combine(RepositoryRoot(), "stubs", "AndroidHost", "AndroidHost.csproj");
            var build = Process.Start("dotnet", $"build \"{project}\" -nologo -v q -o \"{Path.Combine(_folder, "bin")}\"");
            // The build runs to completion first; a nonzero exit fails the test before anything is
            // launched.
            build.WaitForExit();
            Assert.Equal(0, build.ExitCode);

            // A fresh install, and a game server address where nothing listens.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            // Port 0 lets the OS choose a free loopback port. Stopping the listener right away
            // frees that port again, so nothing answers at the resulting API address.
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            var start = new ProcessStartInfo("dotnet", $"\"{Path.Combine(_folder, "bin", "AndroidHost.dll")}\" \"{link}\"")
            {
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            start.Environment["XDG_DATA_HOME"] = Path.Combine(_folder, "data");
            start.Environment["GAME_API_URL"] = $"http://127.0.0.1:{port}/api/";
            // Selects OpenAL Soft's null backend, so sound starts without an audio device.
            start.Environment["ALSOFT_DRIVERS"] = "null,";
            _process = Process.Start(start);
            // Handlers are attached before reading begins, so no early line is lost; a null Data
            // marks the end of the stream.
            _process.OutputDataReceived += (sender, e) => { if (e.Data != null) _lines.Add(e.Data); };
            _process.ErrorDataReceived += (sender, e) => { if (e.Data != null) _lines.Add(e.Data); };
            _process.BeginOutputReadLine();
            _process.BeginErrorReadLine();
        }

        private void WaitForLine(string text, int seconds = 90)
        {
            // One deadline covers the whole search, and lines that do not match are consumed and
            // dropped. For example, if 30 of the 90 seconds went to earlier lines, the next
            // TryTake waits at most 60 seconds.
            DateTime end = DateTime.UtcNow.AddSeconds(seconds);
            while (true)
            {
                TimeSpan left = end - DateTime.UtcNow;
                string line = null;
                // Once the time left is not positive, the short-circuit skips TryTake and the
                // assert fails with the timeout message.
                Assert.True(left > TimeSpan.Zero && _lines.TryTake(out line, left), $"Timed out waiting for \"{text}\"");
                if (line.Contains(text, StringComparison.Ordinal))
                {
                    return;
                }
            }
        }

        public void Dispose()
        {
            if (_process != null && !_process.HasExited)
            {
                // Killing the entire tree also ends any processes the host started.
                _process.Kill(entireProcessTree: true);
                _process.WaitForExit();
            }
            try
            {
                // A failed delete leaves the folder behind rather than failing the test.
                Directory.Delete(_folder, true);
            }
            catch (IOException)
            {
            }
        }

        [Fact]
        public void PlayLinksAtLaunchAndTypedLaterOpenTheGameTheyName()
        {
            Start(PlayLink(1101));
            WaitForLine("Generate: Seed: 1101");
            // The game has started (its level_start event), as a player sees it before typing.
            WaitForLine("level_name=freeplay:level0001101");

            // This is written only after the level has started, so the link reaches a running game
            // rather than one still starting up.
            _process.StandardInput.WriteLine(PlayLink(2202));
            _process.StandardInput.Flush();
            WaitForLine("Generate: Seed: 2202");
        }
    }

    /// <summary>
    /// Sharing, purchases and ads, through the game's own managers and providers and the stand-ins of the
    /// outside SDKs, with the activity as MainActivity's base.OnCreate leaves it (no game is started).
    /// </summary>
    public sealed class PlatformTests
    {
        private static readonly MainActivity Activity = new MainActivity();

        static PlatformTests()
        {
            // ??= keeps any activity already set, so every test here shares a single instance.
            Microsoft.Xna.Framework.Game.Activity ??= Activity;
        }

        [Fact]
        public async Task ShareEndsInThePrintedIntent()
        {
            ShareManager.Initialize(Activity, "com.draritia.matchsolitaire.fileprovider");
            TextWriter output = Console.Out;
            var printed = new StringWriter();
            // The writer is synchronized because output may come from other threads; the finally
            // block restores the console for other tests.
            Console.SetOut(TextWriter.Synchronized(printed));
            bool shared;
            try
            {
                shared = await ShareManager.TryShareUrlAsync("https://gift-redeem.example/redeem?code=42", "A gift");
            }
            finally
            {
                Console.SetOut(output);
            }

            Assert.True(shared);
            Assert.Contains("act=android.intent.action.SEND", printed.ToString());
            Assert.Contains("android.intent.extra.TEXT=https://gift-redeem.example/redeem?code=42", printed.ToString());
        }

        [Fact]
        public async Task PurchaseEndsUnpaidAndGrantsNothing()
        {
            int granted = 0;
            InAppPurchaseManager.Instance.Initialize(new[] { "coins_small" }, new[] { "remove_ads" }, purchase => granted++);
            InAppPurchaseProduct product = (await InAppPurchaseManager.Instance.GetProductsAsync()).First();

            // The purchase ends canceled, and the restore afterwards must not call the grant
            // callback either, so the count stays zero.
            Assert.Equal(InAppPurchaseResult.Canceled, await InAppPurchaseManager.Instance.PurchaseProductAsync(product));
            await InAppPurchaseManager.Instance.RestorePurchasesAsync();
            Assert.Equal(0, granted);
        }

        [Fact]
        public async Task RewardedAdGrantsItsReward()
        {
            var provider = new AdMobAdProvider();
            Assert.True(await provider.InitializeAsync());
            // RunContinuationsAsynchronously keeps the test's continuation from running inside the
            // call that raises the event.
            var loaded = new TaskCompletionSource<AdEventArgs>(TaskCreationOptions.RunContinuationsAsynchronously);
            provider.RewardedAdLoadCompleted += (sender, e) => loaded.TrySetResult(e);
            provider.LoadRewardedAd();
            // Each WaitAsync bounds its wait to 20 seconds, so a missing event fails with a
            // timeout instead of hanging the test run.
            Assert.Equal(AdState.Loaded, (await loaded.Task.WaitAsync(TimeSpan.FromSeconds(20))).State);

            Assert.True(await provider.ShowRewardedAdAsync().WaitAsync(TimeSpan.FromSeconds(20)));
        }

        [Fact]
        public async Task BannerLoadedTwiceBeforeTheUiThreadRunsAppearsOnce()
        {
            var provider = new AdMobAdProvider();
            int appeared = 0;
            // Interlocked is used because the handler may run on the UI thread rather than the
            // test thread.
            provider.BannerAdWillAppear += (sender, view) => Interlocked.Increment(ref appeared);

            provider.LoadBannerAd();
            provider.LoadBannerAd();
            // Both loads, queued on the UI thread, run before this.
            var drained = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            Activity.RunOnUiThread(() => drained.SetResult(true));
            await drained.Task.WaitAsync(TimeSpan.FromSeconds(20));
            provider.UnloadBannerAd();

            // Two loads queued before the UI thread runs must raise BannerAdWillAppear exactly
            // once.
            Assert.Equal(1, appeared);
        }
    }
}
