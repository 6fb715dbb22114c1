using Microsoft.Xna.Framework;

namespace NorreTo.Game.Controls
{
    /// <summary>
    /// An image whose scale-9 texture stretches to fill the bounds, corners kept.
    /// </summary>
    public class Scale9Image : Image
    {
        public new Scale9TextureAsset Source { get; set; }

        internal override Size SourceSize
        {
            get { return Size.Empty; }
        }

        public override void Draw(DrawContext context, GameTime gameTime)
        {
            base.Draw(context, gameTime);
            Scale9TextureAsset source = Source;
            if (source != null)
            {
                context.DrawTexture(source, RenderBounds, ForegroundColor);
            }
        }
    }
}
