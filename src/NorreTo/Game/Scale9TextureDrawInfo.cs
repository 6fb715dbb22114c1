/*
 * Draws a rectangular region of a texture as a nine-slice image, so that corners keep their pixel
 * size, edges stretch along one axis and the center stretches both ways. Each constructor works
 * out a center rectangle inside the source region and passes it to Initialize, which splits the
 * region into a three-by-three grid of source rectangles. The TextureAsset constructor also turns
 * the trimmed-away margin of a packed sprite into border padding, which Draw takes off the target
 * bounds. Draw looks up the texture at draw time, shrinks the borders evenly when they do not fit,
 * and issues nine SpriteBatch.Draw calls, so the SpriteBatch must already be between Begin and
 * End.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;

namespace NorreTo.Game
{
    public sealed class Scale9TextureDrawInfo
    {
        /// <summary>
        /// Set only by the raw-texture constructor; the asset constructor leaves it null, so only
        /// one texture source is in use.
        /// </summary>
        Texture2D _texture;

        /// <summary>
        /// When set, this wins over _texture, and its texture is read again on each Draw rather
        /// than stored.
        /// </summary>
        TextureAsset _textureAsset;

        /// <summary>
        /// Margin between the trimmed sprite and its untrimmed frame. Draw takes it off the target
        /// bounds so the visible pixels land where they would sit in the full frame.
        /// </summary>
        Thickness _borderPadding;

        Microsoft.Xna.Framework.Rectangle _topLeftSourceRectangle;
        Microsoft.Xna.Framework.Rectangle _topSourceRectangle;
        Microsoft.Xna.Framework.Rectangle _topRightSourceRectangle;

        Microsoft.Xna.Framework.Rectangle _leftSourceRectangle;
        Microsoft.Xna.Framework.Rectangle _centerSourceRectangle;
        Microsoft.Xna.Framework.Rectangle _rightSourceRectangle;

        Microsoft.Xna.Framework.Rectangle _bottomLeftSourceRectangle;
        Microsoft.Xna.Framework.Rectangle _bottomSourceRectangle;
        Microsoft.Xna.Framework.Rectangle _bottomRightSourceRectangle;

        /// <summary>
        /// Uses a single cap size on all four sides of sourceRectangle, with no padding.
        /// </summary>
        internal Scale9TextureDrawInfo(Texture2D source, Microsoft.Xna.Framework.Rectangle sourceRectangle, Size capSize)
        {
            if (source == null)
            {
                throw new ArgumentNullException("source");
            }

            _texture = source;
            _textureAsset = null;
            _borderPadding = Thickness.None;
            // Insets the region by the cap size on each side. For example, region (0,0,32,32) with
            // caps 8x8 gives center (8,8,16,16).
            Microsoft.Xna.Framework.Rectangle centerSourceRectangle = new Microsoft.Xna.Framework.Rectangle(
                sourceRectangle.Left + capSize.Width,
                sourceRectangle.Top + capSize.Height,
                sourceRectangle.Width - 2 * capSize.Width,
                sourceRectangle.Height - 2 * capSize.Height);
            Initialize(sourceRectangle, centerSourceRectangle);
        }

        /// <summary>
        /// sourceRectangle is the trimmed area that is really stored in the texture, and
        /// sourceUntrimmedRectangle is the full frame it was cut from. capInsets are measured
        /// against the untrimmed frame.
        /// </summary>
        internal Scale9TextureDrawInfo(TextureAsset source, Microsoft.Xna.Framework.Rectangle sourceRectangle, Microsoft.Xna.Framework.Rectangle sourceUntrimmedRectangle,
            Thickness capInsets)
        {
            if (source == null)
            {
                throw new ArgumentNullException("source");
            }

            _texture = null;
            _textureAsset = source;
            // How far the trimmed area sits inside the untrimmed frame on each side. For example,
            // untrimmed (0,0,40,40) and trimmed (3,2,34,36) give Left 3, Top 2, Right 40-37=3 and
            // Bottom 40-38=2.
            _borderPadding = new Thickness(
                sourceRectangle.X - sourceUntrimmedRectangle.X,
                sourceRectangle.Y - sourceUntrimmedRectangle.Y,
                sourceUntrimmedRectangle.Right - sourceRectangle.Right,
                sourceUntrimmedRectangle.Bottom - sourceRectangle.Bottom);

            // Cap insets are given against the untrimmed frame, so the stripped padding is
            // subtracted to measure them from the trimmed edges. With insets of 10 on every side
            // and the padding above, the result is 7, 8, 7, 8.
            Thickness adjustedCapInsets = new Thickness(
                capInsets.Left - _borderPadding.Left,
                capInsets.Top - _borderPadding.Top,
                capInsets.Right - _borderPadding.Right,
                capInsets.Bottom - _borderPadding.Bottom);
            // With the numbers above, the center starts at 3+7=10 across and 2+8=10 down inside
            // the trimmed region.
            Microsoft.Xna.Framework.Rectangle centerSourceRectangle = new Microsoft.Xna.Framework.Rectangle(
                sourceRectangle.Left + (int)adjustedCapInsets.Left,
                sourceRectangle.Top + (int)adjustedCapInsets.Top,
                sourceRectangle.Width - (int)adjustedCapInsets.Horizontal,
                sourceRectangle.Height - (int)adjustedCapInsets.Vertical);

            Initialize(sourceRectangle, centerSourceRectangle);
        }

        private Texture2D Texture2D
        {
            get
            {
                if (_textureAsset != null)
                {
                    return _textureAsset?.Texture2D;
                }

                return _texture;
            }
        }

        /// <summary>
        /// borderRectangle is the outer region and centerRectangle lies inside it. Each of the
        /// eight other slices covers the gap between an outer edge and the matching center edge.
        /// For outer (0,0,32,32) and center (8,8,16,16): top-left is (0,0,8,8), top is (8,0,16,8),
        /// top-right is (24,0,8,8), left is (0,8,8,16), right is (24,8,8,16), and the bottom row
        /// repeats the top row at y 24.
        /// </summary>
        private void Initialize(Microsoft.Xna.Framework.Rectangle borderRectangle, Microsoft.Xna.Framework.Rectangle centerRectangle)
        {
            _centerSourceRectangle = centerRectangle;

            _topLeftSourceRectangle = new Microsoft.Xna.Framework.Rectangle(borderRectangle.Left, borderRectangle.Top, centerRectangle.Left - borderRectangle.Left, centerRectangle.Top - borderRectangle.Top);
            _topSourceRectangle = new Microsoft.Xna.Framework.Rectangle(centerRectangle.Left, borderRectangle.Top, centerRectangle.Width, centerRectangle.Top - borderRectangle.Top);
            _topRightSourceRectangle = new Microsoft.Xna.Framework.Rectangle(centerRectangle.Right, borderRectangle.Top, borderRectangle.Right - centerRectangle.Right, centerRectangle.Top - borderRectangle.Top);

            _leftSourceRectangle = new Microsoft.Xna.Framework.Rectangle(borderRectangle.Left, centerRectangle.Top, centerRectangle.Left - borderRectangle.Left, centerRectangle.Height);
            _rightSourceRectangle = new Microsoft.Xna.Framework.Rectangle(centerRectangle.Right, centerRectangle.Top, borderRectangle.Right - centerRectangle.Right, centerRectangle.Height);

            _bottomLeftSourceRectangle = new Microsoft.Xna.Framework.Rectangle(borderRectangle.Left, centerRectangle.Bottom, centerRectangle.Left - borderRectangle.Left, borderRectangle.Bottom - centerRectangle.Bottom);
            _bottomSourceRectangle = new Microsoft.Xna.Framework.Rectangle(centerRectangle.Left, centerRectangle.Bottom, centerRectangle.Width, borderRectangle.Bottom - centerRectangle.Bottom);
            _bottomRightSourceRectangle = new Microsoft.Xna.Framework.Rectangle(centerRectangle.Right, centerRectangle.Bottom, borderRectangle.Right - centerRectangle.Right, borderRectangle.Bottom - centerRectangle.Bottom);
        }
        /// <summary>
        /// Draws nothing when there is no batch, no texture yet, or the bounds have no area.
        /// </summary>
        internal void Draw(SpriteBatch spriteBatch, Microsoft.Xna.Framework.Rectangle bounds, Microsoft.Xna.Framework.Color color)
        {
            Texture2D texture = this.Texture2D;

            if (spriteBatch == null || texture == null || bounds.Width <= 0 || bounds.Height <= 0)
            {
                return;
            }

            // Moves the target inward by the trimmed padding, so bounds now mark where the stored
            // pixels go.
            bounds = new Microsoft.Xna.Framework.Rectangle(bounds.Left + (int)_borderPadding.Left,
                bounds.Top + (int)_borderPadding.Top,
                bounds.Width - (int)_borderPadding.Horizontal,
                bounds.Height - (int)_borderPadding.Vertical);

            // Set default scales.
            Microsoft.Xna.Framework.Vector2 scale = Microsoft.Xna.Framework.Vector2.One;

            // Calculate the center rectangle size.
            Microsoft.Xna.Framework.Rectangle centerRectangle;

            // The borders fit only if left+right fits the width and top+bottom fits the height.
            // Otherwise one shared factor shrinks them so that both axes fit.
            if (_leftSourceRectangle.Width + _rightSourceRectangle.Width > bounds.Width || _topSourceRectangle.Height + _bottomSourceRectangle.Height > bounds.Height)
            {
                // The borders do not fit; shrink them uniformly.
                scale = new Microsoft.Xna.Framework.Vector2(Math.Min(
                    (float)bounds.Width / (_leftSourceRectangle.Width + _rightSourceRectangle.Width),
                    (float)bounds.Height / (_topSourceRectangle.Height + _bottomSourceRectangle.Height)));
                // Truncated to whole pixels. With left 7, right 9 and width 10, the factor is
                // 10/16=0.625, so the slices become 4 and 5 and the center gets 1 pixel.
                Int32 leftSourceWidth = (Int32)(_leftSourceRectangle.Width * scale.X);
                Int32 topSourceWidth = (Int32)(_topSourceRectangle.Height * scale.Y);
                Int32 rightSourceWidth = (Int32)(_rightSourceRectangle.Width * scale.X);
                Int32 bottomSourceWidth = (Int32)(_bottomSourceRectangle.Height * scale.Y);
                // Offsets here are relative to the top-left of bounds, not absolute positions.
                centerRectangle = new Microsoft.Xna.Framework.Rectangle(leftSourceWidth, topSourceWidth, bounds.Width - leftSourceWidth - rightSourceWidth, bounds.Height - topSourceWidth - bottomSourceWidth);
                // The scale is worked out again from the truncated widths so that the drawn
                // corners match the integer offsets. In the example, (4+5)/16 = 0.5625.
                scale = new Microsoft.Xna.Framework.Vector2(
                    (float)(leftSourceWidth + rightSourceWidth) / (_leftSourceRectangle.Width + _rightSourceRectangle.Width),
                    (float)(topSourceWidth + bottomSourceWidth) / (_topSourceRectangle.Height + _bottomSourceRectangle.Height));
            }
            else
            {
                // The borders fit, so they are drawn at their own size and the center takes
                // whatever space is left.
                Int32 leftSourceWidth = _leftSourceRectangle.Width;
                Int32 topSourceWidth = _topSourceRectangle.Height;
                Int32 rightSourceWidth = _rightSourceRectangle.Width;
                Int32 bottomSourceWidth = _bottomSourceRectangle.Height;
                centerRectangle = new Microsoft.Xna.Framework.Rectangle(leftSourceWidth, topSourceWidth, bounds.Width - leftSourceWidth - rightSourceWidth, bounds.Height - topSourceWidth - bottomSourceWidth);
            }

            // Calculate center scale.
            Microsoft.Xna.Framework.Vector2 centerScale = new Microsoft.Xna.Framework.Vector2((float)centerRectangle.Width / _centerSourceRectangle.Width, (float)centerRectangle.Height / _centerSourceRectangle.Height);


            // Positions are bounds' top-left plus centerRectangle offsets. Corners use scale on
            // both axes. Top and bottom edges stretch across by centerScale.X, and left and right
            // edges stretch down by centerScale.Y. For example, a 100-wide target with 8-pixel
            // sides and a 16-wide center source gives centerScale.X = 84/16 = 5.25.
            spriteBatch.Draw(texture, new Microsoft.Xna.Framework.Vector2(bounds.Left, bounds.Top),
                _topLeftSourceRectangle, color, 0, Microsoft.Xna.Framework.Vector2.Zero, scale, SpriteEffects.None, 0f);

            spriteBatch.Draw(texture, new Microsoft.Xna.Framework.Vector2(bounds.Left + centerRectangle.Left, bounds.Top),
                _topSourceRectangle, color, 0, Microsoft.Xna.Framework.Vector2.Zero, new Microsoft.Xna.Framework.Vector2(centerScale.X, scale.Y), SpriteEffects.None, 0f);

            spriteBatch.Draw(texture, new Microsoft.Xna.Framework.Vector2(bounds.Left + centerRectangle.Right, bounds.Top),
                _topRightSourceRectangle, color, 0, Microsoft.Xna.Framework.Vector2.Zero, scale, SpriteEffects.None, 0f);

            spriteBatch.Draw(texture, new Microsoft.Xna.Framework.Vector2(bounds.Left, bounds.Top + centerRectangle.Top),
                _leftSourceRectangle, color, 0, Microsoft.Xna.Framework.Vector2.Zero, new Microsoft.Xna.Framework.Vector2(scale.X, centerScale.Y), SpriteEffects.None, 0f);

            // The center slice is the only one scaled by centerScale on both axes.
            spriteBatch.Draw(texture, new Microsoft.Xna.Framework.Vector2(bounds.Left + centerRectangle.Left, bounds.Top + centerRectangle.Top),
                _centerSourceRectangle, color, 0, Microsoft.Xna.Framework.Vector2.Zero, centerScale, SpriteEffects.None, 0f);

            spriteBatch.Draw(texture, new Microsoft.Xna.Framework.Vector2(bounds.Left + centerRectangle.Right, bounds.Top + centerRectangle.Top),
                _rightSourceRectangle, color, 0, Microsoft.Xna.Framework.Vector2.Zero, new Microsoft.Xna.Framework.Vector2(scale.X, centerScale.Y), SpriteEffects.None, 0f);

            spriteBatch.Draw(texture, new Microsoft.Xna.Framework.Vector2(bounds.Left, bounds.Top + centerRectangle.Bottom),
                _bottomLeftSourceRectangle, color, 0, Microsoft.Xna.Framework.Vector2.Zero, scale, SpriteEffects.None, 0f);

            spriteBatch.Draw(texture, new Microsoft.Xna.Framework.Vector2(bounds.Left + centerRectangle.Left, bounds.Top + centerRectangle.Bottom),
                _bottomSourceRectangle, color, 0, Microsoft.Xna.Framework.Vector2.Zero, new Microsoft.Xna.Framework.Vector2(centerScale.X, scale.Y), SpriteEffects.None, 0f);

            spriteBatch.Draw(texture, new Microsoft.Xna.Framework.Vector2(bounds.Left + centerRectangle.Right, bounds.Top + centerRectangle.Bottom),
                _bottomRightSourceRectangle, color, 0, Microsoft.Xna.Framework.Vector2.Zero, scale, SpriteEffects.None, 0f);
        }
    }
}
