using System;
using Android.Content;
using NorreTo.Diagnostics;

namespace NorreTo.Game
{
    /// <summary>
    /// Opens links outside the game, in the system's browser.
    /// </summary>
    public static class UriNavigator
    {
        /// <summary>
        /// Starts a view intent for the address; the system picks the browser.
        /// </summary>
        public static void NavigateToUrl(string url)
        {
            if (url == null)
            {
                throw new ArgumentNullException(nameof(url));
            }

            Trace.Write(0x2A6F19D4u, "NavigateToUrl {0}", url);
            var intent = new Intent(Intent.ActionView, global::Android.Net.Uri.Parse(url));
            Microsoft.Xna.Framework.Game.Activity.StartActivity(intent);
        }
    }
}
