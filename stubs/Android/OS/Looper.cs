// Stand-in for Android.OS.Looper and Android.OS.Handler (Mono.Android): the main looper is a message queue
// drained by its own thread, started on first use, as Android's main thread drains its queue.
using System;
using System.Collections.Generic;
using System.Threading;

namespace Android.OS
{
    public sealed class Looper : Java.Lang.Object
    {
        private static readonly Lazy<Looper> _mainLooper = new(() => new Looper("main"));

        private readonly object _sync = new();
        private readonly SortedDictionary<(long Due, long Sequence), Action> _queue = new();
        private readonly System.Threading.Thread _thread;
        private long _sequence;
        private Java.Lang.Thread _javaThread;

        private Looper(string name)
        {
            using ManualResetEventSlim started = new();
            _thread = new System.Threading.Thread(() =>
            {
                _javaThread = Java.Lang.Thread.CurrentThread();
                SynchronizationContext.SetSynchronizationContext(new LooperSynchronizationContext(this));
                started.Set();
                Loop();
            })
            {
                // As a background thread, it does not keep the process alive; Android's main
                // looper runs on the process's first thread, while here it is a separate thread.
                IsBackground = true,
                Name = name,
            };
            _thread.Start();
            started.Wait();
        }

        /// <summary>The application's main looper (Android's UI thread).</summary>
        public static Looper MainLooper => _mainLooper.Value;

        public bool IsCurrentThread => System.Threading.Thread.CurrentThread == _thread;

        public Java.Lang.Thread Thread => _javaThread;

        internal void Enqueue(Action action, long delayMilliseconds)
        {
            ArgumentNullException.ThrowIfNull(action);
            lock (_sync)
            {
                long due = Environment.TickCount64 + Math.Max(0, delayMilliseconds);
                _queue.Add((due, _sequence++), action);
                Monitor.PulseAll(_sync);
            }
        }

        private void Loop()
        {
            while (true)
            {
                Action action;
                lock (_sync)
                {
                    while (true)
                    {
                        if (_queue.Count > 0)
                        {
                            using var enumerator = _queue.GetEnumerator();
                            enumerator.MoveNext();
                            var first = enumerator.Current;
                            long wait = first.Key.Due - Environment.TickCount64;
                            if (wait <= 0)
                            {
                                _queue.Remove(first.Key);
                                action = first.Value;
                                break;
                            }
                            Monitor.Wait(_sync, (int)Math.Min(wait, int.MaxValue));
                        }
                        else
                        {
                            Monitor.Wait(_sync);
                        }
                    }
                }
                try
                {
                    action();
                }
                catch (Exception e)
                {
                    // Android would end the app here; the stand-in reports it and keeps the queue running.
                    Console.Error.WriteLine($"[looper] uncaught exception: {e}");
                }
            }
        }

        private sealed class LooperSynchronizationContext : SynchronizationContext
        {
            private readonly Looper _looper;

            public LooperSynchronizationContext(Looper looper)
            {
                _looper = looper;
            }

            public override void Post(SendOrPostCallback d, object state) => _looper.Enqueue(() => d(state), 0);

            public override SynchronizationContext CreateCopy() => this;
        }
    }

    public class Handler : Java.Lang.Object
    {
        private readonly Looper _looper;

        public Handler(Looper looper)
        {
            _looper = looper ?? throw new ArgumentNullException(nameof(looper));
        }

        /// <summary>Runs the action later on the looper's thread, never inline.</summary>
        public bool Post(Action action)
        {
            // Always reports true because this looper never quits; Android's Post returns false
            // once its looper has quit.
            _looper.Enqueue(action, 0);
            return true;
        }

        public bool PostDelayed(Action action, long delayMillis)
        {
            _looper.Enqueue(action, delayMillis);
            return true;
        }
    }
}
