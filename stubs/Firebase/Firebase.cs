// Stand-in for Firebase (Xamarin.Firebase.Common, .Analytics, .Crashlytics, .Config): analytics and Crashlytics
// record what they are given (in memory and on standard error); remote config answers with the defaults the
// app sets. Tasks complete later on the main thread.
using System;
using System.Collections.Generic;
using Android.Content;

namespace Firebase
{
    public sealed class FirebaseApp : Java.Lang.Object
    {
        private static FirebaseApp _instance;

        private FirebaseApp()
        {
        }

        public static FirebaseApp InitializeApp(Context context) => _instance ??= new FirebaseApp();

        internal static void Record(List<string> records, string area, string text)
        {
            lock (records)
            {
                // Like Crashlytics' own log, only the latest entries are kept.
                if (records.Count >= 1000)
                {
                    records.RemoveRange(0, 100);
                }
                records.Add(text);
            }
            Console.Error.WriteLine($"[{area}] {text}");
        }
    }
}

namespace Firebase.Analytics
{
    public sealed class FirebaseAnalytics : Java.Lang.Object
    {
        private static readonly FirebaseAnalytics _instance = new FirebaseAnalytics();
        private readonly List<string> _records = new();

        private FirebaseAnalytics()
        {
        }

        /// <summary>What the app logged: "event name Bundle[...]", "userId ...", "collection ...".</summary>
        public IReadOnlyList<string> Records
        {
            get { lock (_records) return _records.ToArray(); }
        }

        public static FirebaseAnalytics GetInstance(Context context) => _instance;

        public void SetAnalyticsCollectionEnabled(bool enabled) => FirebaseApp.Record(_records, "analytics", $"collection {enabled}");

        public void SetUserId(string id) => FirebaseApp.Record(_records, "analytics", $"userId {id}");

        public void LogEvent(string name, Android.OS.Bundle parameters) => FirebaseApp.Record(_records, "analytics", $"event {name} {parameters}");

        public static class Event
        {
            public const string EarnVirtualCurrency = "earn_virtual_currency";
            public const string LevelEnd = "level_end";
            public const string LevelStart = "level_start";
            public const string LevelUp = "level_up";
            public const string ScreenView = "screen_view";
            public const string SelectContent = "select_content";
            public const string SignUp = "sign_up";
            public const string SpendVirtualCurrency = "spend_virtual_currency";
            public const string TutorialBegin = "tutorial_begin";
            public const string TutorialComplete = "tutorial_complete";
        }

        public static class Param
        {
            public const string ContentType = "content_type";
            public const string ItemCategory = "item_category";
            public const string ItemId = "item_id";
            public const string ItemName = "item_name";
            public const string Level = "level";
            public const string Method = "method";
            public const string ScreenClass = "screen_class";
            public const string ScreenName = "screen_name";
            public const string Value = "value";
            public const string VirtualCurrencyName = "virtual_currency_name";
        }
    }
}

namespace Firebase.Crashlytics
{
    public sealed class FirebaseCrashlytics : Java.Lang.Object
    {
        private readonly List<string> _records = new();

        private FirebaseCrashlytics()
        {
        }

        public static FirebaseCrashlytics Instance { get; } = new FirebaseCrashlytics();

        public IReadOnlyList<string> Records
        {
            get { lock (_records) return _records.ToArray(); }
        }

        public void SetCrashlyticsCollectionEnabled(bool enabled) => FirebaseApp.Record(_records, "crashlytics", $"collection {enabled}");

        /// <summary>
        /// Does nothing; Crashlytics uploads the reports it kept while collection was off.
        /// </summary>
        public void SendUnsentReports()
        {
        }

        /// <summary>The app's trace lines (NorreTo.Diagnostics.Trace): kept and written to standard error.</summary>
        public void Log(string message) => FirebaseApp.Record(_records, "log", message);

        /// <summary>
        /// Keeps only the message; Crashlytics records the whole throwable, stack trace included,
        /// as a non-fatal report.
        /// </summary>
        public void RecordException(Java.Lang.Throwable throwable) => FirebaseApp.Record(_records, "crashlytics", $"exception {throwable.Message}");
    }
}

namespace Firebase.RemoteConfig
{
    public sealed class FirebaseRemoteConfigSettings : Java.Lang.Object
    {
        private FirebaseRemoteConfigSettings(long minimumFetchIntervalInSeconds)
        {
            MinimumFetchIntervalInSeconds = minimumFetchIntervalInSeconds;
        }

        public long MinimumFetchIntervalInSeconds { get; }

        public sealed class Builder : Java.Lang.Object
        {
            private long _minimumFetchIntervalInSeconds = 43200;

            public Builder SetMinimumFetchIntervalInSeconds(long duration)
            {
                _minimumFetchIntervalInSeconds = duration;
                return this;
            }

            public FirebaseRemoteConfigSettings Build() => new FirebaseRemoteConfigSettings(_minimumFetchIntervalInSeconds);
        }
    }

    /// <summary>No server values: every key reads the default the app set, and a key without one reads 0 / false.</summary>
    public sealed class FirebaseRemoteConfig : Java.Lang.Object
    {
        private readonly Dictionary<string, Java.Lang.Object> _defaults = new();

        private FirebaseRemoteConfig()
        {
        }

        public static FirebaseRemoteConfig Instance { get; } = new FirebaseRemoteConfig();

        public FirebaseRemoteConfigSettings Settings { get; private set; }

        public Android.Gms.Tasks.Task SetConfigSettingsAsync(FirebaseRemoteConfigSettings settings)
        {
            Settings = settings;
            return Android.Gms.Tasks.Task.FromResult(null);
        }

        public Android.Gms.Tasks.Task SetDefaultsAsync(IDictionary<string, Java.Lang.Object> defaults)
        {
            lock (_defaults)
            {
                // Merges into earlier defaults; Firebase replaces the whole default set, so a key
                // left out of a later call would lose its default there.
                foreach (var item in defaults)
                {
                    _defaults[item.Key] = item.Value;
                }
            }
            return Android.Gms.Tasks.Task.FromResult(null);
        }

        /// <summary>Completes with false: there are no fetched values to activate.</summary>
        public Android.Gms.Tasks.Task FetchAndActivate() => Android.Gms.Tasks.Task.FromResult(false);

        private Java.Lang.Object GetValue(string key)
        {
            lock (_defaults)
            {
                return _defaults.TryGetValue(key, out Java.Lang.Object value) ? value : null;
            }
        }

        /// <summary>
        /// Only Integer and numeric String defaults are read; a Java.Lang.Long or Double default
        /// reads 0 here, whereas Firebase keeps defaults as strings and parses any number.
        /// </summary>
        public long GetLong(string key) => GetValue(key) switch
        {
            Java.Lang.Integer value => value.IntValue,
            Java.Lang.String value => long.TryParse(value.ToString(), out long result) ? result : 0L,
            _ => 0L,
        };

        /// <summary>
        /// Only "true" and "1" read true, case-sensitively; Firebase also accepts t, yes, y and on,
        /// in any case.
        /// </summary>
        public bool GetBoolean(string key) => GetValue(key) switch
        {
            Java.Lang.Boolean value => value.BooleanValue,
            Java.Lang.String value => value.ToString() is "true" or "1",
            _ => false,
        };
    }
}
