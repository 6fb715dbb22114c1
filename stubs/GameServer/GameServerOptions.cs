// Stand-in for the game's web service: the settings of the stand-in game server.
using System;
using System.Globalization;
using System.IO;

namespace MatchSolitaire.GameServer
{
    /// <summary>
    /// Settings of the stand-in. Each comes from a command-line option or else an environment
    /// variable: --port / GAME_SERVER_PORT, --data / GAME_SERVER_DATA, --event-phase-seconds /
    /// GAME_SERVER_EVENT_PHASE_SECONDS, --min-protocol / GAME_SERVER_MIN_PROTOCOL, and the app
    /// secret GAME_API_APP_SECRET (Base64).
    /// </summary>
    public sealed class GameServerOptions
    {
        /// <summary>
        /// The TCP port on 127.0.0.1; the address is http://127.0.0.1:Port/api/.
        /// </summary>
        public int Port { get; set; } = 8080;

        /// <summary>
        /// The folder holding the keys (keys.json) and the accounts, events, gifts and codes
        /// (state.json).
        /// </summary>
        public string DataDirectory { get; set; } = Path.Combine(Environment.CurrentDirectory, "gameserver-data");

        /// <summary>
        /// Length of each of an event's three phases (open, closed, complete); the next event starts
        /// when the complete phase ends. Two days by default; tests shorten it to seconds.
        /// </summary>
        public TimeSpan EventPhaseLength { get; set; } = TimeSpan.FromDays(2);

        /// <summary>
        /// Requests with a lower protocol version are answered with UpdateRequired.
        /// </summary>
        public int MinimumProtocolVersion { get; set; } = 3;

        /// <summary>
        /// The secret the client signs with; GameClient's placeholder is 64 zero bytes.
        /// </summary>
        public byte[] AppSecret { get; set; } = new byte[64];

        public static GameServerOptions Parse(string[] args)
        {
            var options = new GameServerOptions();
            string Env(string name) => Environment.GetEnvironmentVariable(name);

            string value;
            if ((value = Env("GAME_SERVER_PORT")) != null)
                options.Port = int.Parse(value, CultureInfo.InvariantCulture);
            if ((value = Env("GAME_SERVER_DATA")) != null)
                options.DataDirectory = value;
            if ((value = Env("GAME_SERVER_EVENT_PHASE_SECONDS")) != null)
                options.EventPhaseLength = TimeSpan.FromSeconds(double.Parse(value, CultureInfo.InvariantCulture));
            if ((value = Env("GAME_SERVER_MIN_PROTOCOL")) != null)
                options.MinimumProtocolVersion = int.Parse(value, CultureInfo.InvariantCulture);
            if ((value = Env("GAME_API_APP_SECRET")) != null)
                options.AppSecret = Convert.FromBase64String(value);

            for (int i = 0; i < args.Length; i++)
            {
                string arg = args[i];
                string next = (i + 1 < args.Length) ? args[i + 1] : throw new ArgumentException("Missing value after " + arg);
                switch (arg)
                {
                    case "--port": options.Port = int.Parse(next, CultureInfo.InvariantCulture); break;
                    case "--data": options.DataDirectory = next; break;
                    case "--event-phase-seconds": options.EventPhaseLength = TimeSpan.FromSeconds(double.Parse(next, CultureInfo.InvariantCulture)); break;
                    case "--min-protocol": options.MinimumProtocolVersion = int.Parse(next, CultureInfo.InvariantCulture); break;
                    default: throw new ArgumentException("Unknown option " + arg);
                }
                i++;
            }

            return options;
        }
    }
}
