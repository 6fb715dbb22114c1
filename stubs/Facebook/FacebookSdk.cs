// Stand-in for the Facebook SDK (Xamarin.Facebook.Core: Xamarin.Facebook): keeps the logging behaviours set.
using System.Collections.Generic;

namespace Xamarin.Facebook
{
    public enum LoggingBehavior
    {
        AppEvents,
    }

    public static class FacebookSdk
    {
        private static readonly HashSet<LoggingBehavior> _loggingBehaviors = new();

        public static bool IsLoggingBehaviorEnabled(LoggingBehavior behavior)
        {
            // Ignores debug mode; the Facebook SDK also requires isDebugEnabled to be true.
            lock (_loggingBehaviors) return _loggingBehaviors.Contains(behavior);
        }

        public static void AddLoggingBehavior(LoggingBehavior behavior)
        {
            lock (_loggingBehaviors) _loggingBehaviors.Add(behavior);
        }
    }
}
