// Stand-in for Android.Provider.Settings (Mono.Android): system, secure and global settings of a plain device.
using System.IO;
using Android.Content;

namespace Android.Provider
{
    public static class Settings
    {
        public static class Global
        {
            public const string AnimatorDurationScale = "animator_duration_scale";

            /// <summary>
            /// Always returns def, whatever the setting holds; Android returns the stored value and
            /// def only when it is unset or not a number.
            /// </summary>
            public static float GetFloat(ContentResolver cr, string name, float def) => def;
        }

        public static class System
        {
            public const string AnimatorDurationScale = "animator_duration_scale";

            /// <summary>
            /// Same as Global: def is returned for every name.
            /// </summary>
            public static float GetFloat(ContentResolver cr, string name, float def) => def;

            /// <summary>Unset names read null; android_id is a stable id for this installation.</summary>
            public static string GetString(ContentResolver cr, string name) =>
                name == Secure.AndroidId ? Secure.GetAndroidId() : null;
        }

        public static class Secure
        {
            public const string AndroidId = "android_id";

            private static readonly object _sync = new();

            internal static string GetAndroidId()
            {
                lock (_sync)
                {
                    string path = Path.Combine(Context.DataDirectory, "android_id");
                    if (!File.Exists(path))
                    {
                        File.WriteAllText(path, global::System.Guid.NewGuid().ToString("N").Substring(0, 16));
                    }
                    return File.ReadAllText(path).Trim();
                }
            }
        }
    }
}
