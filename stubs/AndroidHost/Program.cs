// Stand-in for the Android system's part in starting the app (the activity thread and the launcher): creates the
// launcher activity, calls its lifecycle methods, and passes links and the Back key typed on standard input.
using System;
using System.Linq;
using System.Reflection;
using System.Threading;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;

namespace AndroidHost
{
    internal static class Program
    {
        private static readonly Handler _mainHandler = new Handler(Looper.MainLooper);
        private static Activity _activity;

        /// <summary>
        /// Runs the launcher activity's OnCreate on this thread, which runs the game loop until the window closes;
        /// the rest of the lifecycle comes through the main looper. A link given as the first argument becomes the
        /// launch intent's data, as when a link opens the app.
        /// </summary>
        private static int Main(string[] args)
        {
            Type launcher = Assembly.Load("MatchSolitaire").GetTypes()
                .Single(type => type.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);
            _activity = (Activity)Activator.CreateInstance(launcher);
            Intent launchIntent = new Intent("android.intent.action.MAIN");
            if (args.Length > 0)
            {
                launchIntent = new Intent(Intent.ActionView, Android.Net.Uri.Parse(args[0]));
            }
            _activity.Intent = launchIntent;

            _mainHandler.Post(WaitForContentView);
            new Thread(ReadStandardInput) { IsBackground = true, Name = "stdin" }.Start();

            _activity.PerformCreate(null);

            // The game loop has ended (the window closed): the activity is paused and destroyed, which ends the process.
            using ManualResetEventSlim destroyed = new();
            _mainHandler.Post(() =>
            {
                try
                {
                    _activity.PerformPause();
                    _activity.PerformDestroy();
                }
                finally
                {
                    destroyed.Set();
                }
            });
            destroyed.Wait(TimeSpan.FromSeconds(10));
            return 0;
        }

        /// <summary>Once the activity has set its content view it is resumed and gets the window focus.</summary>
        private static void WaitForContentView()
        {
            if (_activity.ContentView == null)
            {
                _mainHandler.PostDelayed(WaitForContentView, 50);
                return;
            }
            _activity.PerformResume();
            _activity.OnWindowFocusChanged(true);
            NorreTo.Game.GameBase.Instance.Window.TextInput += Window_TextInput;
        }

        /// <summary>Keys typed in the game window go to the focused text field, as the soft keyboard's would.</summary>
        private static void Window_TextInput(object sender, Microsoft.Xna.Framework.TextInputEventArgs e)
        {
            char character = e.Character;
            _mainHandler.Post(() =>
            {
                if (View.FocusedView is TextView textView)
                {
                    int length = textView.Text.Length;
                    if (character == '\b')
                    {
                        if (length > 0)
                        {
                            textView.Replace(length - 1, length, string.Empty);
                        }
                    }
                    else if (character == '\r' || character == '\n')
                    {
                        textView.OnEditorAction(ImeAction.Done);
                    }
                    else if (!char.IsControl(character))
                    {
                        textView.Replace(length, length, character.ToString());
                    }
                }
            });
        }

        /// <summary>
        /// "back" presses the Back key; a link opens the app on it (OnNewIntent, the activity being single-instance).
        /// </summary>
        private static void ReadStandardInput()
        {
            Console.WriteLine("[host] type 'back' for the Back key, or a link to open it in the game");
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                line = line.Trim();
                if (line.Length == 0)
                {
                    continue;
                }
                if (string.Equals(line, "back", StringComparison.OrdinalIgnoreCase))
                {
                    _mainHandler.Post(() =>
                    {
                        // With a text field focused the key goes to it first, as it does with the keyboard shown.
                        if (View.FocusedView is View focused)
                        {
                            focused.OnKeyPreIme(Keycode.Back, new KeyEvent(Keycode.Back));
                        }
                        else
                        {
                            _activity.OnBackPressed();
                        }
                    });
                }
                else if (System.Uri.TryCreate(line, UriKind.Absolute, out _))
                {
                    Intent intent = new Intent(Intent.ActionView, Android.Net.Uri.Parse(line));
                    _mainHandler.Post(() => _activity.PerformNewIntent(intent));
                }
                else
                {
                    Console.WriteLine($"[host] not a link: {line}");
                }
            }
        }
    }
}
