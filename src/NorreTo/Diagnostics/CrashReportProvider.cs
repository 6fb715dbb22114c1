/*
 * Sends managed exceptions and log lines to Firebase Crashlytics. Initialize turns on collection
 * and hooks Android's unhandled-exception event and unobserved task exceptions. Only after
 * Initialize does Log or ReportException reach Crashlytics; before it, Log does nothing and
 * ReportException only writes to the trace log. An exception is reported by turning its managed
 * stack frames into a Java exception whose stack trace Crashlytics can record.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace NorreTo.Diagnostics
{
    internal static class CrashReportProvider
    {
        /// <summary>
        /// Set only after both handlers are attached, which is what opens Log and ReportException.
        /// </summary>
        private static bool IsInitialized { get; set; } = false;

        public static void Initialize()
        {
            global::Firebase.Crashlytics.FirebaseCrashlytics firebaseCrashlytics = global::Firebase.Crashlytics.FirebaseCrashlytics.Instance;
            firebaseCrashlytics.SetCrashlyticsCollectionEnabled(true);
            Android.Runtime.AndroidEnvironment.UnhandledExceptionRaiser += AndroidEnvironment_UnhandledExceptionRaiser;
            System.Threading.Tasks.TaskScheduler.UnobservedTaskException += TaskScheduler_UnobservedTaskException;
            IsInitialized = true;

            // Queued reports are sent only after collection has been enabled.
            firebaseCrashlytics.SendUnsentReports();
        }

        public static void Log(string message)
        {
            if (IsInitialized)
            {
                global::Firebase.Crashlytics.FirebaseCrashlytics firebaseCrashlytics = global::Firebase.Crashlytics.FirebaseCrashlytics.Instance;
                firebaseCrashlytics.Log(message);
            }
        }

        public static void ReportException(uint tag, Exception e)
        {
            // Always traced, even before initialization, so the entry shows up in later trace
            // dumps.
            NorreTo.Diagnostics.Trace.Write(tag, e);

            if (!IsInitialized)
            {
                return;
            }

            {
                // The full exception text goes into the Crashlytics log before the converted
                // exception is recorded.
                LogException(e);
                // This is null only when e is null. In that case nothing is recorded.
                var ceToReport = CrashlyticsException.FromException(e);
                if (ceToReport != null)
                {
                    global::Firebase.Crashlytics.FirebaseCrashlytics firebaseCrashlytics = global::Firebase.Crashlytics.FirebaseCrashlytics.Instance;
                    firebaseCrashlytics.RecordException(ceToReport);
                }
            }
        }

        private static void AndroidEnvironment_UnhandledExceptionRaiser(object? sender, Android.Runtime.RaiseThrowableEventArgs? e)
        {
            if (e != null)
            {
                LogException(e.Exception);
                var ceToReport = CrashlyticsException.FromException(e.Exception);
                if (ceToReport != null)
                {
                    // The original throwable is marked handled, and the converted exception
                    // carrying the managed frames is raised in its place. When the conversion
                    // gives null, the default handling continues.
                    e.Handled = true;
                    Android.Runtime.AndroidEnvironment.RaiseThrowable(ceToReport);
                }
            }
        }

        private static void TaskScheduler_UnobservedTaskException(object? sender, System.Threading.Tasks.UnobservedTaskExceptionEventArgs? e)
        {
            // The event args or their exception may be null. Then only a trace entry with the tag
            // is written, because LogException and FromException both skip null.
            ReportException(2314106625u, e?.Exception);
        }

        private static void LogException(Exception e)
        {
            // Any failure while logging is swallowed, so the reporting path itself never throws.
            try
            {
                if (e != null)
                {
                    global::Firebase.Crashlytics.FirebaseCrashlytics firebaseCrashlytics = global::Firebase.Crashlytics.FirebaseCrashlytics.Instance;
                    firebaseCrashlytics.Log(e.ToString().Replace("%", "%%"));
                }
            }
            catch { }
        }

        /// <summary>
        /// A Java exception built only to carry a managed exception's message and frames.
        /// </summary>
        internal sealed class CrashlyticsException : Java.Lang.Exception
        {
            private CrashlyticsException(string message, Java.Lang.StackTraceElement[] stack)
                : base(message)
            {
                // These checks run after the base constructor, so a null message reaches Java
                // before it is rejected.
                if (message == null)
                {
                    throw new ArgumentNullException("message");
                }
                if (stack == null)
                {
                    throw new ArgumentNullException("stack");
                }
                SetStackTrace(stack);
            }

            public static CrashlyticsException? FromException(Exception e)
            {
                if (e == null)
                {
                    return null;
                }

                List<Java.Lang.StackTraceElement> elements = new List<Java.Lang.StackTraceElement>();

                foreach (StackFrameInfo frame in StackTraceInfo.Create(e).FrameInfos)
                {
                    string methodSource;
                    if (!string.IsNullOrEmpty(frame.FileName))
                    {
                        methodSource = frame.FileName;
                    }
                    else
                    {
                        methodSource = frame.MethodFullName;
                    }

                    int lineOrOffset;
                    if (frame.LineNumber > 0)
                    {
                        lineOrOffset = frame.LineNumber;
                    }
                    else
                    {
                        lineOrOffset = frame.Offset;
                    }

                    var element = new Java.Lang.StackTraceElement(frame.DeclaringTypeName, frame.MethodName, methodSource, lineOrOffset);
                    elements.Add(element);
                }

                return new CrashlyticsException(e.Message, elements.ToArray());
            }
        }
    }
}
