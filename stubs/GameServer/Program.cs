// Stand-in for the game's web service (http://game-api.example/api/): starts the stand-in game
// server on 127.0.0.1 and prints the two settings that point the game at it.
using System;
using System.Threading;

namespace MatchSolitaire.GameServer
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            GameServerOptions options;
            try
            {
                options = GameServerOptions.Parse(args);
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex.Message);
                Console.Error.WriteLine("usage: GameServer [--port N] [--data DIR] [--event-phase-seconds S] [--min-protocol V]");
                return 2;
            }

            using (var host = new GameServerHost(options))
            {
                host.Start();
                Console.WriteLine("GAME_API_URL=" + host.BaseAddress);
                Console.WriteLine("GAME_API_PUBLIC_KEY=" + host.PublicKeyBase64);
                Console.WriteLine("Data in " + options.DataDirectory + "; event phase " + options.EventPhaseLength + ". Ctrl+C to stop.");

                var stop = new ManualResetEventSlim();
                Console.CancelKeyPress += (sender, e) => { e.Cancel = true; stop.Set(); };
                AppDomain.CurrentDomain.ProcessExit += (sender, e) => stop.Set();
                stop.Wait();
            }
            return 0;
        }
    }
}
