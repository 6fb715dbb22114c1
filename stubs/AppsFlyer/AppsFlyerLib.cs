// Stand-in for AppsFlyer (AppsFlyerXamarinBinding: Com.Appsflyer): records the events it is given, in memory and
// on standard error.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;

namespace Com.Appsflyer
{
    public interface IAppsFlyerConversionListener
    {
    }

    public class AppsFlyerLib : Java.Lang.Object
    {
        private readonly List<string> _records = new();

        protected AppsFlyerLib()
        {
        }

        public static AppsFlyerLib Instance { get; } = new AppsFlyerLib();

        /// <summary>What the app gave: "init ...", "start", "event name {key=value, ...}".</summary>
        public IReadOnlyList<string> Records
        {
            get { lock (_records) return _records.ToArray(); }
        }

        private void Record(string text)
        {
            lock (_records)
            {
                _records.Add(text);
            }
            Console.Error.WriteLine($"[appsflyer] {text}");
        }

        public AppsFlyerLib Init(string devKey, IAppsFlyerConversionListener conversionDataListener, Context context)
        {
            Record($"init {devKey}");
            return this;
        }

        /// <summary>
        /// The dev key and context are ignored and nothing is sent; AppsFlyer's Start begins
        /// tracking the session with its servers.
        /// </summary>
        public void Start(Context context, string devKey) => Record("start");

        public void LogEvent(Context context, string eventName, IDictionary<string, Java.Lang.Object> eventValues) =>
            Record($"event {eventName} {{{string.Join(", ", (eventValues ?? new Dictionary<string, Java.Lang.Object>()).Select(kv => kv.Key + "=" + kv.Value))}}}");
    }
}
