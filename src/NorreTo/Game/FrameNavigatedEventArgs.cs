using System;

namespace NorreTo.Game
{
    /// <summary>
    /// Event data raised when a <see cref="NavigationFrame"/> navigates between its content.
    /// </summary>
    public sealed class FrameNavigatedEventArgs : EventArgs
    {
        /// <summary>
        /// toContent is required; fromContent is null when the frame was empty before a forward
        /// navigation, and on back navigation it is the content that was popped.
        /// </summary>
        internal FrameNavigatedEventArgs(Control fromContent, Control toContent, NavigationMode navigationMode)
        {
            if (null == toContent)
            {
                throw new ArgumentNullException("toContent");
            }

            NavigateFromContent = fromContent;
            NavigateToContent = toContent;
            NavigationMode = navigationMode;
        }

        /// <summary>
        /// Content navigated away from. Null if no content was visible before.
        /// </summary>
        public Control NavigateFromContent { get; }

        /// <summary>
        /// Content navigated to.
        /// </summary>
        public Control NavigateToContent { get; }

        /// <summary>
        /// Direction of the navigation.
        /// </summary>
        public NavigationMode NavigationMode { get; }
    }
}
