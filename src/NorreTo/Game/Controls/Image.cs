using System;
using Microsoft.Xna.Framework;

namespace NorreTo.Game.Controls
{
    /// <summary>
    /// Draws a texture inside its bounds, tinted with ForegroundColor, stretched as
    /// <see cref="ImageStretch"/> says and placed at <see cref="ImageOrigin"/>. Without a size of
    /// its own it takes the texture's size.
    /// </summary>
    public class Image : Control
    {
        public TextureAsset Source { get; set; }

        /// <summary>
        /// Where the texture sits inside the bounds when it does not fill them.
        /// </summary>
        public Origin ImageOrigin { get; set; }

        public ImageStretch ImageStretch { get; set; }

        public override void Measure()
        {
            base.Measure();
            Size sourceSize = SourceSize;
            if (Size == Size.Empty && sourceSize != Size.Empty)
            {
                Size = sourceSize;
            }
        }

        /// <summary>
        /// The natural size of what is drawn.
        /// </summary>
        internal virtual Size SourceSize
        {
            get
            {
                TextureAsset source = Source;
                return source != null ? source.Size : Size.Empty;
            }
        }

        public override void Draw(DrawContext context, GameTime gameTime)
        {
            base.Draw(context, gameTime);
            TextureAsset source = Source;
            if (source != null)
            {
                context.DrawTexture(source, GetImageBounds(source.Size), ForegroundColor);
            }
        }

        /// <summary>
        /// The rectangle, in local space, a source of the given size is drawn into.
        /// </summary>
        internal Rectangle GetImageBounds(Size sourceSize)
        {
            Rectangle bounds = RenderBounds;
            float width;
            float height;
            switch (ImageStretch)
            {
                case ImageStretch.Fill:
                    return bounds;
                case ImageStretch.UniformFit:
                case ImageStretch.UniformFill:
                    if (sourceSize.Width <= 0 || sourceSize.Height <= 0)
                    {
                        return bounds;
                    }
                    float scaleX = (float)bounds.Width / sourceSize.Width;
                    float scaleY = (float)bounds.Height / sourceSize.Height;
                    float scale = ImageStretch == ImageStretch.UniformFit ? Math.Min(scaleX, scaleY) : Math.Max(scaleX, scaleY);
                    width = sourceSize.Width * scale;
                    height = sourceSize.Height * scale;
                    break;
                default:
                    width = sourceSize.Width;
                    height = sourceSize.Height;
                    break;
            }
            float x = bounds.X + (bounds.Width - width) * ImageOrigin.X;
            float y = bounds.Y + (bounds.Height - height) * ImageOrigin.Y;
            return new Rectangle((int)Math.Round(x), (int)Math.Round(y), (int)Math.Round(width), (int)Math.Round(height));
        }
    }
}
