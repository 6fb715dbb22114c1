// Stand-in for Android.App (Mono.Android): Activity, Application, the activity attributes and Result.
// The Perform* members are what Android's activity thread calls; the host (stubs/AndroidHost) calls them.
using System;
using Android.Content;

namespace Android.App
{
    public enum Result
    {
        Canceled = 0,
        FirstUser = 1,
        Ok = -1,
    }

    public class Application : Context
    {
        private static readonly Application _context = new Application();

        /// <summary>The application context; exists from process start.</summary>
        public static Context Context => _context;

        public override Context ApplicationContext => _context;
    }

    public class Activity : Context
    {
        private readonly Views.Window _window = new Views.Window();
        private Views.View _contentView;

        public Intent Intent { get; set; }

        public Views.Window Window => _window;

        /// <summary>The view set by SetContentView, or null.</summary>
        public Views.View ContentView => _contentView;

        public override Context ApplicationContext => Application.Context;

        public void SetContentView(Views.View view)
        {
            _contentView = view;
            _window.DecorView.AddView(view);
        }

        /// <summary>Runs the action now when on the main thread, else posts it to the main looper.</summary>
        public void RunOnUiThread(Action action)
        {
            if (OS.Looper.MainLooper.IsCurrentThread)
            {
                action();
            }
            else
            {
                new OS.Handler(OS.Looper.MainLooper).Post(action);
            }
        }

        /// <summary>
        /// Prints the intent (what leaves the app); the other app returns at once, so OnActivityResult follows on
        /// the main thread.
        /// </summary>
        public void StartActivityForResult(Intent intent, int requestCode)
        {
            ArgumentNullException.ThrowIfNull(intent);
            Console.WriteLine($"[android] startActivityForResult({requestCode}): {intent}");
            new OS.Handler(OS.Looper.MainLooper).Post(() => OnActivityResult(requestCode, Result.Canceled, null));
        }

        /// <summary>Sends the app to the background; on desktop it is only reported.</summary>
        public bool MoveTaskToBack(bool nonRoot)
        {
            Console.WriteLine("[android] moveTaskToBack: the app goes to the background");
            return true;
        }

        protected virtual void OnCreate(OS.Bundle savedInstanceState)
        {
        }

        protected virtual void OnResume()
        {
        }

        protected virtual void OnPause()
        {
        }

        protected virtual void OnNewIntent(Intent intent)
        {
        }

        protected virtual void OnDestroy()
        {
        }

        protected virtual void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
        }

        public virtual void OnWindowFocusChanged(bool hasFocus)
        {
        }

        public virtual void OnBackPressed()
        {
        }

        public void PerformCreate(OS.Bundle savedInstanceState) => OnCreate(savedInstanceState);

        public void PerformResume() => OnResume();

        public void PerformPause() => OnPause();

        public void PerformNewIntent(Intent intent) => OnNewIntent(intent);

        public void PerformDestroy() => OnDestroy();
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public sealed class ActivityAttribute : Attribute
    {
        public bool Exported { get; set; }
        public string Label { get; set; }
        public string Icon { get; set; }
        public bool MainLauncher { get; set; }
        public string Theme { get; set; }
        public Content.PM.ConfigChanges ConfigurationChanges { get; set; }
        public Content.PM.ScreenOrientation ScreenOrientation { get; set; }
        public Views.SoftInput WindowSoftInputMode { get; set; }
        public Content.PM.LaunchMode LaunchMode { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class IntentFilterAttribute : Attribute
    {
        public IntentFilterAttribute(string[] actions)
        {
            Actions = actions;
        }

        public string[] Actions { get; }
        public string[] Categories { get; set; }
        public string[] DataSchemes { get; set; }
        public string[] DataHosts { get; set; }
        public string[] DataPathPrefixes { get; set; }
        public bool AutoVerify { get; set; }
    }
}
