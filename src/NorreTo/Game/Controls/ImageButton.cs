using System;
using Microsoft.Xna.Framework;

namespace NorreTo.Game.Controls
{
    /// <summary>
    /// A button showing a texture, tinted with ForegroundColor and fitted into its bounds. A
    /// press released on the button is a tap; a press held for 500 ms is a long press, which
    /// replaces the tap. It shrinks a little while pressed. A press that moves more than PressJitter
    /// pixels lets go of the pointer, so a scroll view or flip view beneath carries on with the drag.
    /// </summary>
    public class ImageButton : Control
    {
        /// <summary>
        /// A press held this long becomes a long press.
        /// </summary>
        private static readonly TimeSpan LongPressDelay = TimeSpan.FromMilliseconds(500);

        private const int NoPointerId = -1;

        /// <summary>
        /// A press that moves further than this on either axis is no tap.
        /// </summary>
        private const int PressJitter = 5;

        private int _pointerId = NoPointerId;
        private TimeSpan _pressedTime;
        private Vector2 _pressOrigin;
        private bool _isPressedInside;
        private bool _isLongPress;

        public ImageButton()
        {
            HitTestVisible = true;
        }

        public TextureAsset Image { get; set; }

        public Action TappedAction { get; set; }

        public Action LongPressedAction { get; set; }

        /// <summary>
        /// True while a pointer pressed on the button is down on it.
        /// </summary>
        internal bool IsPressed
        {
            get { return _pointerId != NoPointerId && _isPressedInside; }
        }

        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);

            if (_pointerId == NoPointerId || _isLongPress)
            {
                return;
            }
            _pressedTime += gameTime.ElapsedGameTime;
            if (_isPressedInside && _pressedTime >= LongPressDelay && LongPressedAction != null)
            {
                _isLongPress = true;
                LongPressedAction();
            }
        }

        public override void Draw(DrawContext context, GameTime gameTime)
        {
            base.Draw(context, gameTime);

            TextureAsset image = Image;
            if (image == null || image.Width <= 0 || image.Height <= 0)
            {
                return;
            }
            Rectangle bounds = RenderBounds;
            float scale = Math.Min((float)bounds.Width / image.Width, (float)bounds.Height / image.Height);
            if (IsPressed)
            {
                scale *= 0.9f;
            }
            var center = new Vector2(bounds.X + bounds.Width / 2f, bounds.Y + bounds.Height / 2f);
            context.DrawTexture(image, center, ForegroundColor, Angle.Zero, Origin.Center, new Vector2(scale), FlipOptions.None);
        }

        public override bool HandlePointerPressed(PointerEventArgs e)
        {
            if (e.IsHovering || _pointerId != NoPointerId)
            {
                return false;
            }
            _pointerId = e.PointerId;
            _pressedTime = TimeSpan.Zero;
            _isPressedInside = true;
            _isLongPress = false;
            _pressOrigin = e.GetPosition(this);
            CapturePointer(e.PointerId);
            return true;
        }

        public override bool HandlePointerMoved(PointerEventArgs e)
        {
            if (e.PointerId != _pointerId || e.IsHovering)
            {
                return false;
            }
            var point = e.GetPosition(this);
            if (Math.Abs(point.X - _pressOrigin.X) > PressJitter || Math.Abs(point.Y - _pressOrigin.Y) > PressJitter)
            {
                EndPress();
                ReleasePointer(e.PointerId);
                return false;
            }
            _isPressedInside = HitTest(e);
            return true;
        }

        public override bool HandlePointerReleased(PointerEventArgs e)
        {
            if (e.PointerId != _pointerId)
            {
                return false;
            }
            bool isTap = !_isLongPress && HitTest(e);
            EndPress();
            ReleasePointer(e.PointerId);
            if (isTap)
            {
                TappedAction?.Invoke();
            }
            return true;
        }

        public override void HandlePointerCaptureLost(int pointerId)
        {
            if (pointerId == _pointerId)
            {
                EndPress();
            }
        }

        public override void HandlePointerLost()
        {
            EndPress();
        }

        private void EndPress()
        {
            _pointerId = NoPointerId;
            _isPressedInside = false;
        }
    }
}
