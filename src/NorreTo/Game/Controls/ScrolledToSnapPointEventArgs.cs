using System;

namespace NorreTo.Game.Controls
{
    /// <summary>
    /// Raised when scrolling settles on a snap point.
    /// </summary>
    public class ScrolledToSnapPointEventArgs : EventArgs
    {
        public ScrolledToSnapPointEventArgs(int snapIndex)
        {
            SnapIndex = snapIndex;
        }

        /// <summary>
        /// The index of the snap point in the scroll view's SnapPoints.
        /// </summary>
        public int SnapIndex { get; }
    }
}
