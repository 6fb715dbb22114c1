namespace NorreTo.Game.Controls
{
    /// <summary>
    /// Base class for pages. Override the hooks to react when the FlipView shows or leaves this
    /// page.
    /// </summary>
    public class FlipViewItem : Control
    {
        public FlipViewItem()
        {
            HitTestVisible = true;
        }

        /// <summary>
        /// Called when the item becomes visible after a navigation transition.
        /// </summary>
        /// <param name="navigationEventArgs">The event data.</param>
        public virtual void OnNavigatedTo(FlipViewNavigationEventArgs navigationEventArgs)
        {
        }

        /// <summary>
        /// Called when the item is no longer visible after a navigation transition.
        /// </summary>
        public virtual void OnNavigatedFrom()
        {
        }
    }
}
