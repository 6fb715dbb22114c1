/*
 * Carries the navigation direction for scene navigation notifications; it is set once, in the
 * constructor.
 */
using System;

namespace NorreTo.Game
{
    public sealed class NavigationEventArgs : EventArgs
    {
        internal NavigationEventArgs(NavigationMode navigationMode)
        {
            NavigationMode = navigationMode;
        }

        public NavigationMode NavigationMode
        {
            get;
            private set;
        }
    }
}
