using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace NorreTo.Game.Controls
{
    /// <summary>
    /// A clipped view onto <see cref="Content"/>, scrolled along one axis by a
    /// ScrollViewController: dragging, flinging, the wheel and the scroll bars move the content,
    /// which comes to rest on the nearest of the <see cref="SnapPoints"/> when there are any.
    /// The scroll position is the content's offset: position p shows content point p at the
    /// view's top-left. The content's size is the scrollable extent.
    /// </summary>
    public class ScrollView : Control, IScrollingRegion, IScrollingEvents
    {
        private readonly Control _content;
        private readonly ScrollViewController _controller;
        private IList<SnapPoint> _snapPoints;
        private int _snapPointIndex;

        public ScrollView(ScrollOrientation orientation)
        {
            Orientation = orientation;
            Clip = true;
            _content = new Control();
            _controller = new ScrollViewController(this, orientation);
            _controller.ScrolledToSnapPoint += Controller_ScrolledToSnapPoint;
            base.AddChild(_content);
            // Added last, so it sees pointer input before the content and draws its bars over it.
            base.AddChild(_controller);
        }

        public ScrollOrientation Orientation { get; }

        /// <summary>
        /// The control scrolled; children go here.
        /// </summary>
        public Control Content
        {
            get { return _content; }
        }

        public Vector2 SmallIncrement
        {
            get { return _controller.SmallIncrement; }
            set { _controller.SmallIncrement = value; }
        }

        public bool ShowScrollbars
        {
            get { return _controller.ShowScrollbars; }
            set { _controller.ShowScrollbars = value; }
        }

        public bool ShowTouchScrollbars
        {
            get { return _controller.ShowTouchScrollbars; }
            set { _controller.ShowTouchScrollbars = value; }
        }

        /// <summary>
        /// Scroll positions to come to rest at, in order along the scroll axis.
        /// </summary>
        public IList<SnapPoint> SnapPoints
        {
            get { return _snapPoints; }
            set { _snapPoints = value; }
        }

        /// <summary>
        /// The snap point scrolled to last. Setting it jumps there and raises ScrolledToSnapPoint.
        /// </summary>
        public int SnapPointIndex
        {
            get { return _snapPointIndex; }
            set { ScrollToSnapPoint(value, TimeSpan.Zero); }
        }

        public event EventHandler<ScrolledToSnapPointEventArgs> ScrolledToSnapPoint;

        /// <summary>
        /// Scrolls to the snap point over the duration (at once for zero) and raises
        /// ScrolledToSnapPoint.
        /// </summary>
        public void ScrollToSnapPoint(int index, TimeSpan duration)
        {
            IList<SnapPoint> snapPoints = _snapPoints;
            if (snapPoints == null || index < 0 || index >= snapPoints.Count)
            {
                throw new ArgumentOutOfRangeException(nameof(index));
            }
            _snapPointIndex = index;
            _controller.PositionAtSnapPoint(ToScrollPosition(snapPoints[index]), duration);
            ScrolledToSnapPoint?.Invoke(this, new ScrolledToSnapPointEventArgs(index));
        }

        /// <summary>
        /// Back to the start (and its nearest snap point), with no animation.
        /// </summary>
        public void Reset()
        {
            _controller.Reset();
        }

        public override void AddChild(Control control)
        {
            _content.AddChild(control);
        }

        public override void Measure()
        {
            base.Measure();
            _controller.Size = Size;
        }

        public override void Arrange()
        {
            base.Arrange();
            _controller.Position = Vector2.Zero;
        }

        /// <summary>
        /// The snap point's coordinate along the scroll axis; the other one is not scrolled.
        /// </summary>
        private Vector2 ToScrollPosition(SnapPoint snapPoint)
        {
            return Orientation == ScrollOrientation.Vertical
                ? new Vector2(0f, snapPoint.Y)
                : new Vector2(snapPoint.X, 0f);
        }

        private void Controller_ScrolledToSnapPoint(object sender, ScrolledToSnapPointEventArgs e)
        {
            ScrolledToSnapPoint?.Invoke(this, e);
        }

        #region IScrollingRegion

        Vector2 IScrollingRegion.Position
        {
            get { return -_content.Position; }
            set { _content.Position = -value; }
        }

        Rectangle IScrollingRegion.VirtualBounds
        {
            get { return new Rectangle(0, 0, _content.Size.Width, _content.Size.Height); }
        }

        bool IScrollingRegion.IsSnapEnabled
        {
            get { return _snapPoints != null && _snapPoints.Count > 0; }
        }

        bool IScrollingRegion.TryFindNearestSnapPoint(Vector2 position, Vector2 velocity, out Vector2 snapPosition, out int snapIndex)
        {
            IList<SnapPoint> snapPoints = _snapPoints;
            if (snapPoints == null || snapPoints.Count == 0)
            {
                snapPosition = position;
                snapIndex = -1;
                return false;
            }
            var positions = new List<Vector2>(snapPoints.Count);
            foreach (SnapPoint snapPoint in snapPoints)
            {
                positions.Add(ToScrollPosition(snapPoint));
            }
            return ScrollViewController.TryFindNearestSnapPoint(Orientation, positions, position, velocity, out snapPosition, out snapIndex);
        }

        #endregion

        #region IScrollingEvents

        void IScrollingEvents.OnScrolledToSnapPoint(ScrolledToSnapPointEventArgs snapPointEventArgs)
        {
            _snapPointIndex = snapPointEventArgs.SnapIndex;
        }

        #endregion
    }
}
