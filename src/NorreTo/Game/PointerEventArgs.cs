using Microsoft.Xna.Framework;
using System;

namespace NorreTo.Game
{
    /// <summary>
    /// Event triggered when the pointer (aka mouse or touch moves).
    /// </summary>
    public sealed class PointerEventArgs : EventArgs
    {
        /// <summary>
        /// Create a new event.
        /// </summary>
        /// <param name="state">State of the pointer.</param>
        /// <param name="pointerId">Id of the pointer.</param>
        /// <param name="position">Position of the pointer.</param>
        /// <param name="isHovering">true if the mouse is hovering, false otherwise.</param>
        /// <param name="scrollWheelDelta">Mouse scroll value per frame</param>
        /// <param name="touchCount">The number of touch this event is tagged as</param>
        /// <param name="touchIndex">Current Index of the tagged multitouch event. This will be 0 if touchCount is only 1</param>
        /// <param name="horizontalScrollWheelDelta">Horizontal mouse scroll value per frame</param>
        /// <param name="pointerButton">Button of the pointer.</param>
        public PointerEventArgs(PointerEventState state, int pointerId, Vector2 position, bool isHovering = false, float scrollWheelDelta = 0.0f, int touchCount = 1, int touchIndex = 0, float horizontalScrollWheelDelta = 0.0f, PointerButton pointerButton = PointerButton.None)
        {
            // The position is stored in screen space and converted on demand by GetPosition.
            // IsPointerCaptured is not set here and stays false until the input code sets it.
            State = state;
            PointerId = pointerId;
            ScreenPosition = position;
            IsHovering = isHovering;
            ScrollWheelDelta = scrollWheelDelta;
            // Derived from touchCount alone: the default of 1, and also 0, give false.
            IsMultitouch = (touchCount > 1);
            TouchCount = touchCount;
            // Stored as given, without a check against touchCount.
            TouchIndex = touchIndex;
            HorizontalScrollWheelDelta = horizontalScrollWheelDelta;
            PointerButton = pointerButton;
        }

        /// <summary>
        /// State of the pointer.
        /// </summary>
        public PointerEventState State { get; private set; }

        /// <summary>
        /// Id of the pointer.
        /// </summary>
        public int PointerId { get; private set; }

        /// <summary>
        /// None unless the caller passes a button.
        /// </summary>
        public PointerButton PointerButton { get; private set; }

        /// <summary>
        /// Absolute position of the pointer on the screen.
        /// </summary>
        internal Vector2 ScreenPosition { get; private set; }

        /// <summary>
        /// Obtains the pointer position relative to any Scene on screen.
        /// </summary>
        /// <param name="relativeTo">Scene to position relative to.</param>
        /// <returns>The position relative to the requested Scene.</returns>
        public Vector2 GetPosition(Scene relativeTo)
        {
            if (null == relativeTo)
            {
                throw new ArgumentNullException("relativeTo");
            }

            // The same screen point gives a different result for each scene or control, since each
            // target unprojects it into its own coordinates.
            return relativeTo.UnprojectFromScreen(ScreenPosition);
        }

        /// <summary>
        /// Obtains the pointer position relative to any Control on screen.
        /// </summary>
        /// <param name="relativeTo">Control to position relative to.</param>
        /// <returns>The position relative to the requested Control.</returns>
        /// <remarks>Positive downwards, Right, from 0,0 at top-left.</remarks>
        public Vector2 GetPosition(Control relativeTo)
        {
            if (null == relativeTo)
            {
                throw new ArgumentNullException("relativeTo");
            }

            return relativeTo.UnprojectFromScreen(ScreenPosition);
        }

        /// <summary>
        /// Determines whether the pointer is a mouse.
        /// </summary>
        /// <returns>true if the pointer is a mouse, false otherwise.</returns>
        public bool IsMouse
        {
            // The mouse is recognized only by PointerId 1, so whatever raises these events has to
            // keep that id for the mouse.
            get { return (PointerId == 1); }
        }

        /// <summary>
        /// Determines whether the mouse event represents the mouse currently hovering over an area.
        /// </summary>
        /// <returns>true if the pointer is hovering, false otherwise.</returns>
        public bool IsHovering { get; private set; }

        /// <summary>
        /// The change in the mouse wheel value for this frame (greater than 0 scrolling up, less than 0 scrolling down) adjusted per when running at 60 fps.
        /// </summary>
        public float ScrollWheelDelta { get; private set; }

        /// <summary>
        /// Horizontal counterpart of ScrollWheelDelta; 0 when not given.
        /// </summary>
        public float HorizontalScrollWheelDelta { get; private set; }

        /// <summary>
        /// Determines whether more than one touch is currently being received.
        /// </summary>
        public bool IsMultitouch { get; private set; }

        /// <summary>
        /// The number of touch this event is flagged on
        /// </summary>
        public int TouchCount { get; private set; }

        /// <summary>
        /// The current index of the multitouch event that is being accessed. This will be 0 when TouchCount is 1.
        /// </summary>
        public int TouchIndex { get; private set; }

        /// <summary>
        /// Determines whether the pointer has been captured by a control and only that control will receive move/up/down events until released when up.
        /// </summary>
        public bool IsPointerCaptured { get; internal set; }

        /// <summary>
        /// Returns a string that represents the current object.
        /// </summary>
        /// <returns>A string that represents the current object.</returns>
        public override string ToString()
        {
            // Uses the invariant culture so decimals always print with a '.'; state, position,
            // button and TouchCount are left out.
            return FormattableString.Invariant($"PointerId: {this.PointerId} IsHovering: {this.IsHovering} TouchIndex: {this.TouchIndex} IsMouse: {this.IsMouse} ScrollWheelDelta: {this.ScrollWheelDelta} HorizontalScrollWheelDelta: {this.HorizontalScrollWheelDelta}");
        }
    }
}
