/*
 * Keeps an in-memory ring of the most recent trace entries, each with a UTC timestamp, thread id,
 * numeric tag, optional message and optional exception. Each entry is also forwarded, without its
 * timestamp, to CrashReportProvider.Log. The ring and the shared string builder are guarded by one
 * lock. Readers copy a snapshot under that lock and print it newest first, for example to attach
 * to a crash or diagnostic report.
 */
using System;
using System.Diagnostics;
using System.Text;

namespace NorreTo.Diagnostics
{
    internal static class Trace
    {
        /// <summary>
        /// Trace the tag.
        /// </summary>
        public static void Write(uint tag)
        {
            WriteInternal(tag, null, null);
        }

        /// <summary>
        /// Trace an exception from a catch block.
        /// </summary>
        public static void Write(uint tag, Exception e)
        {
            WriteInternal(tag, e, null);
        }

        /// <summary>
        /// Trace an exception raised to a try/finally.
        /// </summary>
        public static void Write(uint tag, Exception e, string message)
        {
            WriteInternal(tag, e, message);
        }

        /// <summary>
        /// Trace a generic string with the tag.
        /// Useful for when it is obvious what exception is associated
        /// with the trace statement.
        /// </summary>
        public static void Write(uint tag, string message)
        {
            // The null argument array keeps the message verbatim, even if it contains braces.
            WriteInternal(tag, null, message, null);
        }

        /// <summary>
        /// Trace a generic string with the tag.
        /// Useful for when it is obvious what exception is associated
        /// with the trace statement.
        /// </summary>
        public static void Write(uint tag, string formatString, params object[] args)
        {
            // With no arguments the text is stored as is. With arguments it is formatted with the
            // invariant culture, and a bad format string is swallowed in WriteInternal, so that
            // entry is dropped.
            WriteInternal(tag, null, formatString, args);
        }

        /// <summary>
        /// Trace a generic string with the tag.
        /// Useful for when it is obvious what exception is associated
        /// with the trace statement.
        /// </summary>
        public static void Write(uint tag, Exception exception, string formatString, params object[] args)
        {
            WriteInternal(tag, exception, formatString, args);
        }

        /// <summary>
        /// Trace a point in the code without a tag (logged with tag 0).
        /// </summary>
        public static void Write()
        {
            WriteInternal(0u, null, null);
        }

        /// <summary>
        /// Trace an exception from a catch block without a tag (logged with tag 0).
        /// </summary>
        public static void Write(Exception e)
        {
            WriteInternal(0u, e, null);
        }

        /// <summary>
        /// Trace a generic string without a tag (logged with tag 0).
        /// </summary>
        public static void Write(string message)
        {
            WriteInternal(0u, null, message, null);
        }

        /// <summary>
        /// Trace a formatted string without a tag (logged with tag 0).
        /// </summary>
        public static void Write(string formatString, params object[] args)
        {
            WriteInternal(0u, null, formatString, args);
        }

        /// <summary>
        /// Records the tag only when the condition holds.
        /// </summary>
        public static void WriteIf(uint tag, bool condition)
        {
            if (condition)
            {
                WriteInternal(tag, null, null);
            }
        }

        /// <summary>
        /// Every failure here is swallowed, so tracing never throws into the caller. The shared
        /// string builder is used only inside the lock, because ToString clears and refills it.
        /// </summary>
        private static void WriteInternal(uint tag, Exception exception, string formatString, params object[] args)
        {
            try
            {
                int threadId = Environment.CurrentManagedThreadId;
                TraceEntry traceEntry = new TraceEntry(threadId, tag, exception, formatString, args);
                lock (_SyncObject)
                {
                    _TraceLog.Add(traceEntry);
                    CrashReportProvider.Log(traceEntry.ToString(_TraceEntryStringBuilder, includeTimestamp: false));
                }
            }
            catch { }
        }

        /// <summary>
        /// Calls are left out of any build that does not define DEBUG, arguments included.
        /// </summary>
        [Conditional("DEBUG")]
        public static void DebugWrite(uint tag, string formatString, params object[] args)
        {
            Write(tag, formatString, args);
        }

        /// <summary>
        /// Puts the exception text first, then the trace log newest first. It returns an empty
        /// string if building the text fails.
        /// </summary>
        public static string GetExceptionTrace(Exception e)
        {
            string traceLog;
            try
            {
                StringBuilder sb = new StringBuilder();
                if (e != null)
                {
                    sb.AppendLine(e.ToString());
                }
                TraceEntry[]? traceEntries;
                lock (_SyncObject)
                {
                    traceEntries = _TraceLog.ToArray();
                }
                if (traceEntries != null)
                {
                    StringBuilder stringBuilder = new StringBuilder();
                    // Walks backwards so the newest entry comes first. One builder is reused for
                    // every line.
                    for (int index = traceEntries.Length - 1; index >= 0; --index)
                    {
                        sb.AppendLine(traceEntries[index].ToString(stringBuilder, true));
                    }
                }
                traceLog = sb.ToString();
            }
            catch
            {
                traceLog = string.Empty;
            }
            return traceLog;
        }

        /// <summary>
        /// Follows the inner-exception chain for at most 10 levels, joining levels with " --&gt; ".
        /// An exception with one inner exception gives "OuterType: 'outer message' (0x…) --&gt;
        /// InnerType: 'inner message' (0x…)".
        /// </summary>
        public static string GetExceptionMessage(Exception e)
        {
            StringBuilder sb = new StringBuilder();
            const int MaxExceptions = 10;
            int iterations = 0;
            while (e != null && iterations < MaxExceptions)
            {
                if (iterations != 0)
                {
                    sb.Append(" --> ");
                }
                sb.Append(FormattableString.Invariant($"{e.GetType()}: '{e.Message}' (0x{e.HResult:x})"));
                e = e.InnerException!;
                iterations++;
            }
            return sb.ToString();
        }

        public static string GetTraceLog()
        {
            string traceLog;
            try
            {
                StringBuilder sb = new StringBuilder();
                TraceEntry[]? traceEntries;
                lock (_SyncObject)
                {
                    traceEntries = _TraceLog.ToArray();
                }
                if (traceEntries != null)
                {
                    StringBuilder stringBuilder = new StringBuilder();
                    for (int index = traceEntries.Length - 1; index >= 0; --index)
                    {
                        sb.AppendLine(traceEntries[index].ToString(stringBuilder, true));
                    }
                }
                traceLog = sb.ToString();
            }
            catch
            {
                traceLog = string.Empty;
            }
            return traceLog;
        }

        /// <summary>
        /// Captures the thread, tag, timestamp and final message text at the moment of the Write
        /// call.
        /// </summary>
        private struct TraceEntry
        {
            private int _threadId;
            private uint _tag;
            private DateTime _timestamp;
            private string _message;
            Exception? _exception;

            public TraceEntry(int threadId, uint tag, Exception? exception, string format, object[] parameters)
            {
                _threadId = threadId;
                _tag = tag;
                _timestamp = DateTime.UtcNow;
                _exception = exception;
                // With no parameters, the format text is stored as the message unformatted, and it
                // may be null.
                if (parameters == null || parameters.Length == 0)
                {
                    _message = format;
                }
                else
                {
                    _message = string.Format(System.Globalization.CultureInfo.InvariantCulture, format, parameters);
                }
            }

            /// <summary>
            /// Clears and reuses the caller's builder, so the caller must own it for the duration
            /// of the call. Fields are tab-separated: an optional round-trip UTC timestamp, then
            /// the thread id and tag in hex, the message, and the exception chain.
            /// </summary>
            public string ToString(StringBuilder stringBuilder, bool includeTimestamp)
            {
                stringBuilder.Clear();
                if (includeTimestamp)
                {
                    stringBuilder.Append(FormattableString.Invariant($"{_timestamp:O}\t"));
                }
                stringBuilder.Append(FormattableString.Invariant($"0x{_threadId:x}\t{_tag:x}\t"));
                if (_message != null)
                {
                    stringBuilder.Append(_message);
                }
                if (_exception != null)
                {
                    string exceptionMessage = GetExceptionMessage(_exception);
                    stringBuilder.Append('\t');
                    stringBuilder.Append(exceptionMessage);
                }
                return stringBuilder.ToString();
            }
        }

        /// <summary>
        /// A fixed ring that overwrites the oldest entry. Because a full ring moves head forward,
        /// it holds at most length − 1 entries.
        /// </summary>
        private sealed class TraceLog
        {
            private TraceEntry[] _list;
            private int _head;
            private int _tail;

            public TraceLog(int length)
            {
                _list = new TraceEntry[length];
                _head = _tail = 0;
            }

            /// <summary>
            /// With length 3: adding A gives tail 1; adding B gives tail 2; adding C wraps tail to
            /// 0, which equals head, so head moves to 1 and the ring holds B and C.
            /// </summary>
            public void Add(TraceEntry tag)
            {
                _list[_tail] = tag;
                _tail++;
                if (_tail >= _list.Length)
                {
                    _tail = 0;
                }
                if (_tail == _head)
                {
                    _head++;
                }
                if (_head >= _list.Length)
                {
                    _head = 0;
                }
            }

            /// <summary>
            /// Returns null when empty, that is when head equals tail. Otherwise it returns the
            /// entries oldest first.
            /// </summary>
            internal TraceEntry[]? ToArray()
            {
                TraceEntry[]? list = null;
                if (_tail > _head)
                {
                    list = new TraceEntry[_tail - _head];
                    Array.Copy(_list, _head, list, 0, list.Length);
                }
                else if (_tail < _head)
                {
                    // Handles the wrapped case. With length 5, head 3 and tail 2, it copies 5 − 3
                    // + 2 = 4 entries from indexes 3, 4, 0 and 1.
                    list = new TraceEntry[_list.Length - _head + _tail];
                    int numElementsToCopy = _list.Length - _head;
                    Array.Copy(_list, _head, list, 0, numElementsToCopy);
                    Array.Copy(_list, 0, list, numElementsToCopy, _tail);
                }
                return list;
            }
        }

        /// <summary>
        /// A capacity of 500 keeps at most the last 499 entries.
        /// </summary>
        private static readonly TraceLog _TraceLog = new TraceLog(500);
        private static readonly object _SyncObject = new object();

        /// <summary>
        /// Shared by every WriteInternal call and touched only while _SyncObject is held.
        /// </summary>
        private static readonly StringBuilder _TraceEntryStringBuilder = new StringBuilder();
    }
}
