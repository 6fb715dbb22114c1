using Android.Widget;
using System;

namespace NorreTo.Game;

// Encapsulates Android platform specific classes so that the games API can 
// be implemented using cross platform classes: like just NativeView.
public static class Platform
{
    /// <summary>
    /// Null until Initialize runs; TextBox.Load and Unload use it, so Initialize must come before
    /// any TextBox is loaded.
    /// </summary>
    internal static FrameLayout RootLayout { get; private set; }

    // Call in Activity.OnCreate.
    public static void Initialize(FrameLayout rootLayout)
    {
        if (rootLayout == null) {
            throw new ArgumentNullException(nameof(rootLayout));
        }
        RootLayout = rootLayout;
    }
}
