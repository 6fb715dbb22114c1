using System;
using Microsoft.Xna.Framework;

namespace NorreTo.Game.Controls
{
    /// <summary>
    /// The row of page dots under a FlipView: one dot per page, centred, the selected page's in
    /// <see cref="PageTexture"/> and the others in <see cref="UnselectedPageTexture"/> (or the
    /// page texture faded), with the previous/next page arrows at the ends of the row while
    /// there is such a page. Tapping a dot or an arrow raises <see cref="PageSelected"/> with
    /// that page; the FlipView then moves there.
    /// </summary>
    public class FlipViewIndicator : Control
    {
        /// <summary>
        /// The opacity of unselected dots drawn with the page texture.
        /// </summary>
        private const float UnselectedOpacity = 0.35f;

        /// <summary>
        /// The space between dots, as a fraction of a dot's width.
        /// </summary>
        private const float DotSpacing = 0.75f;

        private const int NoPointerId = -1;

        private int _pageCount;
        private int _selectedPageIndex;
        private int _pointerId = NoPointerId;
        private int _pressedPageIndex = -1;

        public FlipViewIndicator()
        {
            HitTestVisible = true;
        }

        public TextureAsset PageTexture { get; set; }

        public TextureAsset UnselectedPageTexture { get; set; }

        public TextureAsset NextPageTexture { get; set; }

        public TextureAsset PreviousPageTexture { get; set; }

        public int PageCount
        {
            get { return _pageCount; }
            set
            {
                _pageCount = Math.Max(0, value);
                if (_selectedPageIndex >= _pageCount)
                {
                    _selectedPageIndex = Math.Max(0, _pageCount - 1);
                }
            }
        }

        public int SelectedPageIndex
        {
            get { return _selectedPageIndex; }
            set { _selectedPageIndex = value; }
        }

        /// <summary>
        /// Raised with the page index when the user taps a dot or an arrow.
        /// </summary>
        public event EventHandler<int> PageSelected;

        public override void Draw(DrawContext context, GameTime gameTime)
        {
            base.Draw(context, gameTime);

            for (int page = 0; page < _pageCount; page++)
            {
                Vector2 center = GetDotCenter(page);
                bool isSelected = page == _selectedPageIndex;
                if (isSelected)
                {
                    DrawCentered(context, PageTexture, center, ForegroundColor);
                }
                else if (UnselectedPageTexture != null)
                {
                    DrawCentered(context, UnselectedPageTexture, center, ForegroundColor);
                }
                else
                {
                    DrawCentered(context, PageTexture, center, ForegroundColor * UnselectedOpacity);
                }
            }

            if (_selectedPageIndex > 0)
            {
                DrawCentered(context, PreviousPageTexture, GetPreviousArrowCenter(), ForegroundColor);
            }
            if (_selectedPageIndex < _pageCount - 1)
            {
                DrawCentered(context, NextPageTexture, GetNextArrowCenter(), ForegroundColor);
            }
        }

        public override bool HandlePointerPressed(PointerEventArgs e)
        {
            if (e.IsHovering || _pointerId != NoPointerId)
            {
                return false;
            }
            int page = FindPage(e.GetPosition(this));
            if (page < 0)
            {
                return false;
            }
            _pointerId = e.PointerId;
            _pressedPageIndex = page;
            CapturePointer(e.PointerId);
            return true;
        }

        public override bool HandlePointerMoved(PointerEventArgs e)
        {
            return e.PointerId == _pointerId && !e.IsHovering;
        }

        public override bool HandlePointerReleased(PointerEventArgs e)
        {
            if (e.PointerId != _pointerId)
            {
                return false;
            }
            ReleasePointer(e.PointerId);
            int page = FindPage(e.GetPosition(this));
            int pressedPage = _pressedPageIndex;
            _pointerId = NoPointerId;
            _pressedPageIndex = -1;
            if (page >= 0 && page == pressedPage && page != _selectedPageIndex)
            {
                PageSelected?.Invoke(this, page);
            }
            return true;
        }

        public override void HandlePointerCaptureLost(int pointerId)
        {
            if (pointerId == _pointerId)
            {
                _pointerId = NoPointerId;
                _pressedPageIndex = -1;
            }
        }

        /// <summary>
        /// The page a local point selects: a dot's page, or the page before/after the selected
        /// one for the arrows; -1 for none.
        /// </summary>
        private int FindPage(Vector2 point)
        {
            if (_pageCount == 0)
            {
                return -1;
            }
            Vector2 dotSize = GetDotSize();
            float halfWidth = dotSize.X * (1f + DotSpacing) / 2f;
            float halfHeight = Math.Max(dotSize.Y, RenderBounds.Height) / 2f;
            for (int page = 0; page < _pageCount; page++)
            {
                Vector2 center = GetDotCenter(page);
                if (Math.Abs(point.X - center.X) <= halfWidth && Math.Abs(point.Y - center.Y) <= halfHeight)
                {
                    return page;
                }
            }
            if (_selectedPageIndex > 0 && IsOnArrow(PreviousPageTexture, GetPreviousArrowCenter(), point))
            {
                return _selectedPageIndex - 1;
            }
            if (_selectedPageIndex < _pageCount - 1 && IsOnArrow(NextPageTexture, GetNextArrowCenter(), point))
            {
                return _selectedPageIndex + 1;
            }
            return -1;
        }

        private bool IsOnArrow(TextureAsset texture, Vector2 center, Vector2 point)
        {
            if (texture == null)
            {
                return false;
            }
            float halfWidth = Math.Max(texture.Width, RenderBounds.Height) / 2f;
            float halfHeight = RenderBounds.Height / 2f;
            return Math.Abs(point.X - center.X) <= halfWidth && Math.Abs(point.Y - center.Y) <= halfHeight;
        }

        /// <summary>
        /// The size of a dot: the page texture's, or a square of a third of the height without one.
        /// </summary>
        private Vector2 GetDotSize()
        {
            TextureAsset texture = PageTexture;
            if (texture != null && texture.Width > 0 && texture.Height > 0)
            {
                return new Vector2(texture.Width, texture.Height);
            }
            float side = Math.Max(1f, RenderBounds.Height / 3f);
            return new Vector2(side, side);
        }

        private Vector2 GetDotCenter(int page)
        {
            Vector2 dotSize = GetDotSize();
            float pitch = dotSize.X * (1f + DotSpacing);
            float rowWidth = pitch * (_pageCount - 1);
            Rectangle bounds = RenderBounds;
            float x = bounds.Center.X - rowWidth / 2f + pitch * page;
            return new Vector2(x, bounds.Y + bounds.Height / 2f);
        }

        private Vector2 GetPreviousArrowCenter()
        {
            Rectangle bounds = RenderBounds;
            float halfWidth = PreviousPageTexture != null ? PreviousPageTexture.Width / 2f : 0f;
            return new Vector2(bounds.Left + halfWidth, bounds.Y + bounds.Height / 2f);
        }

        private Vector2 GetNextArrowCenter()
        {
            Rectangle bounds = RenderBounds;
            float halfWidth = NextPageTexture != null ? NextPageTexture.Width / 2f : 0f;
            return new Vector2(bounds.Right - halfWidth, bounds.Y + bounds.Height / 2f);
        }

        private static void DrawCentered(DrawContext context, TextureAsset texture, Vector2 center, Color color)
        {
            if (texture != null)
            {
                context.DrawTexture(texture, center, color, Angle.Zero, Origin.Center, Vector2.One, FlipOptions.None);
            }
        }
    }
}
