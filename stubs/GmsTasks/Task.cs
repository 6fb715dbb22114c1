// Stand-in for Android.Gms.Tasks (Xamarin.GooglePlayServices.Tasks): a task that completes once and tells its
// listeners later, on the main thread.
using System;
using System.Collections.Generic;

namespace Android.Gms.Tasks
{
    public interface IOnCompleteListener
    {
        void OnComplete(Task task);
    }

    public class Task : Java.Lang.Object
    {
        private readonly object _sync = new();
        private readonly List<IOnCompleteListener> _listeners = new();
        private bool _isComplete;
        private Java.Lang.Object _result;
        private Java.Lang.Exception _exception;

        public bool IsComplete
        {
            get { lock (_sync) return _isComplete; }
        }

        public bool IsSuccessful
        {
            get { lock (_sync) return _isComplete && _exception == null; }
        }

        public Java.Lang.Object Result
        {
            // Returns null before completion and after a failure, where the Play Services
            // getResult throws IllegalStateException and RuntimeExecutionException respectively.
            get { lock (_sync) return _result; }
        }

        public Java.Lang.Exception Exception
        {
            get { lock (_sync) return _exception; }
        }

        /// <summary>The listener is called on the main thread once the task completes, even if it already has.</summary>
        public Task AddOnCompleteListener(IOnCompleteListener listener)
        {
            ArgumentNullException.ThrowIfNull(listener);
            lock (_sync)
            {
                if (!_isComplete)
                {
                    _listeners.Add(listener);
                    return this;
                }
            }
            Notify(listener);
            return this;
        }

        /// <summary>A task that completes successfully with the result, later, on the main thread.</summary>
        public static Task FromResult(Java.Lang.Object result)
        {
            // Unlike Tasks.forResult in Play Services, which returns a task that is already
            // complete, this task reports IsComplete false until the posted SetResult runs.
            Task task = new Task();
            new OS.Handler(OS.Looper.MainLooper).Post(() => task.SetResult(result));
            return task;
        }

        public void SetResult(Java.Lang.Object result) => Complete(result, null);

        public void SetException(Java.Lang.Exception exception) => Complete(null, exception);

        private void Complete(Java.Lang.Object result, Java.Lang.Exception exception)
        {
            IOnCompleteListener[] listeners;
            lock (_sync)
            {
                if (_isComplete)
                {
                    throw new InvalidOperationException("Task is already complete");
                }
                _isComplete = true;
                _result = result;
                _exception = exception;
                listeners = _listeners.ToArray();
                _listeners.Clear();
            }
            foreach (IOnCompleteListener listener in listeners)
            {
                Notify(listener);
            }
        }

        private void Notify(IOnCompleteListener listener) =>
            new OS.Handler(OS.Looper.MainLooper).Post(() => listener.OnComplete(this));
    }
}
