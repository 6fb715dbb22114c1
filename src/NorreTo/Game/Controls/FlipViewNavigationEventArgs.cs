/*
 * Tells FlipView page handlers whether user input caused the change.
 */
using System;

namespace NorreTo.Game.Controls
{
    public class FlipViewNavigationEventArgs : EventArgs
    {
        public bool IsUserNavigation { get; internal set; }
    }
}
