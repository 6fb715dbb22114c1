using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;

using Microsoft.Xna.Framework;

namespace NorreTo.Game
{
    /// <summary>
    /// A wrapper control used to create modal pop-ups and/or simple page navigation 
    /// within a scene (rather than across scenes at the game level).
    /// </summary>
    public class NavigationFrame : Control
    {
        /// <summary>
        /// The top entry is the visible content; entries below it are hidden and shown again by
        /// NavigateBack.
        /// </summary>
        private Stack<Control> _backStack;
        private string _animationStoryboardName;

        /// <summary>
        /// Event triggered each time a navigation occurs within the NavigationFrame.
        /// </summary>
        public event EventHandler<FrameNavigatedEventArgs> Navigated;

        private static int InstanceCount = 0;

        private static readonly TimeSpan AnimateInDuration = TimeSpan.FromMilliseconds(250);
        private static readonly TimeSpan AnimateOutDuration = TimeSpan.FromMilliseconds(250);

        /// <summary>
        /// Creates a new NavigationFrame.
        /// </summary>
        public NavigationFrame()
        {
            // Each frame gets its own storyboard name, for example "NavigationFrame3.Animation"
            // for the third frame created; Interlocked keeps the ids unique even if frames are
            // created on several threads.
            var id = Interlocked.Increment(ref InstanceCount);
            _animationStoryboardName = "NavigationFrame" + id.ToString(CultureInfo.InvariantCulture) + ".Animation";

            _backStack = new Stack<Control>();
            HitTestVisible = true;
        }

        /* Override to make all child controls invisible by default until first navigated to. */
        public override void AddChild(Control control)
        {
            // Children stay hidden until navigated to, so adding several pages shows none of them.
            control.Visible = false;

            base.AddChild(control);
        }

        /// <summary>
        /// Current NavigationFrame content that is currently visible within the frame. Null if no content is visible.
        /// </summary>
        public Control Current
        {
            get
            {
                Control current = null;

                // Null when nothing has been navigated to yet or the history was emptied.
                if (_backStack.Count > 0)
                {
                    current = _backStack.Peek();
                }
                return current;
            }
        }

        /// <summary>
        /// Navigate forwards to the specified NavigationFrame content (swiping from right to left).
        /// </summary>
        /// <param name="contentType">Type of the content to navigate to.</param>
        /// <param name="clearBackStack">true if the backstack should be cleared before the navigation, false otherwise.</param>
        /// <returns>The requested frame content.</returns>
        /// <exception cref="ArgumentNullException"><c>contentType</c> is null.</exception>
        /// <exception cref="InvalidOperationException">The frame content was not found (forget to add it as a child?).</exception>
        public Control NavigateTo(Type contentType, bool clearBackStack = false)
        {
            if (null == contentType)
            {
                throw new ArgumentNullException("contentType");
            }

            // Content is looked up among the children by type, so it has to be added with AddChild
            // first.
            var content = FindChildByType(contentType);
            if (null == content)
            {
                throw new InvalidOperationException("The specified content type was not found.");
            }

            Control previousControl = null;
            if (_backStack.Count > 0)
            {
                // With content already showing, the new content starts one scene width to the
                // right and slides in; the very first content is placed at the origin, so its
                // slide covers no distance.
                content.Position = new Vector2(Scene.Width, 0);

                previousControl = _backStack.Peek();
                previousControl.Visible = false;

                // previousControl is captured before clearing so the Navigated event still reports
                // it; after the clear the new content becomes the only entry.
                if (clearBackStack)
                {
                    ClearBackStack();
                }
            }
            else
            {
                content.Position = Vector2.Zero;
            }

            // Stack allows duplicates, so navigating to content already in the history pushes it a
            // second time.
            _backStack.Push(content);

            // The new content stays hidden during the slide; the completion callback makes it
            // visible.
            content.Invalidate();

            /* Play an animation using the storyboard. Note that invisible content will animate visible when the animation ends. */
            StoryboardManager.Play(_animationStoryboardName,
                                   (newValue, ignore) => { content.Position = newValue; },
                                   null,
                                   null,
                                   TimeSpan.Zero,
                                   (argIgnored) => { content.Visible = true; },
                                   new VectorAnimations(content.Position, Vector2.Zero, AnimateInDuration, new CubicEase(EasingMode.EaseOut)));

            if (Navigated != null)
            {
                Navigated(this, new FrameNavigatedEventArgs(previousControl, content, NavigationMode.Forward));
            }

            return content;
        }

        /// <summary>
        /// Navigate in place to the specified NavigationFrame content (pushes out the current content to the right without altering the back stack).
        /// </summary>
        /// <param name="contentType">Type of the content to navigate to.</param>
        /// <returns>The requested frame content.</returns>
        /// <exception cref="ArgumentNullException"><c>contentType</c> is null.</exception>
        /// <exception cref="InvalidOperationException">The frame content was not found (forget to add it as a child?).</exception>
        public Control NavigateInPlace(Type contentType)
        {
            if (null == contentType)
            {
                throw new ArgumentNullException("contentType");
            }

            var content = FindChildByType(contentType);
            if (null == content)
            {
                throw new InvalidOperationException("The specified content type was not found.");
            }

            /*
             * Hold a reference to the previous Control in case needed for Navigated() event.
             */
            Control previousControl = null;

            /*
             * To save memory, this implementation will remove the currently visible front control from the back stack.
             * This will free it up for GC (memory reclamation) so all back navigation should occur normally.
             */
            if (_backStack.Count > 0)
            {
                content.Position = new Vector2(Scene.Width, 0);
                // Replaces the top entry instead of adding one, so the depth and CanNavigateBack
                // are unchanged.
                previousControl = _backStack.Pop();
                previousControl.Visible = false;
            }
            else
            {
                content.Position = Vector2.Zero;
            }

            _backStack.Push(content);

            content.Invalidate();

            /* Play an animation using the storyboard. Note that invisible content will animate visible when the animation ends. */
            StoryboardManager.Play(_animationStoryboardName,
                                   (newValue, ignore) => { content.Position = newValue; },
                                   null,
                                   null,
                                   TimeSpan.Zero,
                                   (argIgnored) => { content.Visible = true; },
                                   new VectorAnimations(content.Position, Vector2.Zero, AnimateInDuration, new CubicEase(EasingMode.EaseOut)));

            if (Navigated != null)
            {
                // Reported as Forward even though the history did not grow.
                Navigated(this, new FrameNavigatedEventArgs(previousControl, content, NavigationMode.Forward));
            }

            return content;
        }

        /// <summary>
        /// Navigate backwards within the NavigationFrame (swiping from left to right).
        /// </summary>
        /// <returns>true if navigation occurred, false otherwise.</returns>
        public bool NavigateBack()
        {
            /* If nothing on the back stack, nothing to do. */
            if (_backStack.Count == 0)
            {
                // An empty history returns false without raising Navigated.
                return false;
            }

            /* Toss current content is navigating backwards; will replace with next backstack content in a second. */
            var currentFrame = _backStack.Pop();
            
            /* Play an animation using the storyboard. Note that invisible content will animate visible when the animation ends. */
            StoryboardManager.Play(_animationStoryboardName,
                                   (newValue, ignore) => { currentFrame.Position = newValue; },
                                   (argIgnored) => { currentFrame.Visible = false; },
                                   null,
                                   TimeSpan.Zero,
                                   null,
                                   new VectorAnimations(currentFrame.Position, new Vector2(Scene.Width, 0), AnimateOutDuration, new CubicEase(EasingMode.EaseOut)));

            /* If already at root, skip navigating to the next page) */
            if (_backStack.Count == 0)
            {
                // Reaching here means the last entry was popped: it still slides out and is
                // hidden, the history is now empty and Current is null, yet no Navigated event is
                // raised.
                return false;
            }

            /* Show the content that was visible just before we moved forwards last time. Assumes no animation, can add one if desired. */
            var content = _backStack.Peek();
            // The previous content is shown at once at its current position, with no slide.
            content.Invalidate();
            content.Visible = true;

            if (Navigated != null)
            {
                Navigated(this, new FrameNavigatedEventArgs(currentFrame, content, NavigationMode.Back));
            }

            return true;
        }

        /// <summary>
        /// Determines if sufficient backstack content exists to allow performing back navigation.
        /// </summary>
        /// <returns>true to indicate back navigation is possible, false otherwise.</returns>
        public bool CanNavigateBack
        {
            // A lone root entry counts as nothing to go back to, matching NavigateBack returning
            // false when it pops the last entry.
            get
            {
                /* Check backstack for more than only the root current content item, bail otherwise. */
                return _backStack.Count > 1;
            }
        }

        /// <summary>
        /// Clears the NavigationFrame back stack.
        /// </summary>
        public void ClearBackStack()
        {
            // Hides every entry, including the one currently visible.
            while (_backStack.Count > 0)
            {
                _backStack.Pop().Visible = false;
            }
        }
    }
}
