// Stand-in for MonoGame's Android-only Microsoft.Xna.Framework.AndroidGameActivity and the static
// Game.Activity (MonoGame.Framework.Android), which MonoGame.Framework.DesktopGL lacks.
using System;

namespace Microsoft.Xna.Framework
{
    public class AndroidGameActivity : Android.App.Activity
    {
        /// <summary>Raised when the activity pauses; MonoGame's Android platform pauses the game on it.</summary>
        public static event EventHandler Paused;

        /// <summary>Raised when the activity resumes; MonoGame's Android platform resumes the game on it.</summary>
        public static event EventHandler Resumed;

        internal static AndroidGameActivity Current;

        protected override void OnCreate(Android.OS.Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            Current = this;
        }

        protected override void OnResume()
        {
            base.OnResume();
            Resumed?.Invoke(this, EventArgs.Empty);
        }

        protected override void OnPause()
        {
            base.OnPause();
            Paused?.Invoke(this, EventArgs.Empty);
        }
    }
}

/// <summary>
/// MonoGame Android's static <c>Game.Activity</c>, as a C# 14 static extension property on MonoGame's Game (in
/// the global namespace so every file sees it): the activity from its <c>base.OnCreate</c> on. Settable so a
/// test can stand an activity in without starting a game.
/// </summary>
public static class MonoGameAndroidGameExtensions
{
    extension(Microsoft.Xna.Framework.Game)
    {
        public static Microsoft.Xna.Framework.AndroidGameActivity Activity
        {
            get => Microsoft.Xna.Framework.AndroidGameActivity.Current;
            set => Microsoft.Xna.Framework.AndroidGameActivity.Current = value;
        }
    }
}
