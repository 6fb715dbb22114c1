// Stand-in for the rest of Android.OS used by the project (Mono.Android): Build, Bundle, Process, IBinder,
// IParcelable.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Android.OS
{
    public interface IParcelable
    {
    }

    public interface IBinder
    {
    }

    public enum BuildVersionCodes
    {
        P = 28,
        Q = 29,
        R = 30,
        S = 31,
        Tiramisu = 33,
        UpsideDownCake = 34,
    }

    public class Build : Java.Lang.Object
    {
        public static string Manufacturer => "Desktop";

        public static string Model => "MonoGame DesktopGL";

        public static class VERSION
        {
            /// <summary>
            /// These are fixed values: the stub always reports Android 14, whatever the host system
            /// is.
            /// </summary>
            public static BuildVersionCodes SdkInt => BuildVersionCodes.UpsideDownCake;

            public static string Release => "14";
        }
    }

    public sealed class Bundle : Java.Lang.Object
    {
        private readonly Dictionary<string, object> _values = new();

        public void PutString(string key, string value) => _values[key] = value;

        public void PutLong(string key, long value) => _values[key] = value;

        public void PutDouble(string key, double value) => _values[key] = value;

        public IReadOnlyDictionary<string, object> Values => _values;

        public override string ToString() =>
            "Bundle[{" + string.Join(", ", _values.Select(kv => kv.Key + "=" + Convert.ToString(kv.Value, CultureInfo.InvariantCulture))) + "}]";
    }

    public static class Process
    {
        public static int MyPid() => Environment.ProcessId;

        /// <summary>Ending this process ends the program, as on Android.</summary>
        public static void KillProcess(int pid)
        {
            // Any other pid is ignored here; Android sends the kill signal to it when allowed.
            if (pid == Environment.ProcessId)
            {
                Console.Out.Flush();
                Environment.Exit(0);
            }
        }
    }
}
