using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace NorreTo.Game
{
    public class SpriteFontAsset : FontAsset
    {
        SpriteFont _font;

        internal SpriteFontAsset(AssetManager assetManager, string name)
            : base(assetManager, name)
        {
        }

        internal override int LineSpacing
        {
            get
            {
                // Needs Load to have run first.
                return _font.LineSpacing;
            }
        }

        internal override void Load(CustomContentManager contentManager)
        {
            // Repeated calls keep the font already loaded.
            if (_font == null)
            {
                _font = contentManager.Load<SpriteFont>(this);
            }
        }

        public override void Unload()
        {
            // Until the next Load, drawing does nothing and measuring returns zero.
            _font = null;
        }

        internal override void DrawString(SpriteBatch spriteBatch, string text, Vector2 position, Microsoft.Xna.Framework.Color color, float rotation, Vector2 origin, Vector2 scale, SpriteEffects effects, float layerDepth)
        {
            // Reads the field once so the null check and the draw use the same reference, even if
            // Unload clears it in between.
            var font = _font;
            if (font != null)
            {
                spriteBatch.DrawString(font, text, position, color, rotation, origin, scale, effects, layerDepth);
            }
        }

        public override Vector2 MeasureString(string text)
        {
            return _font != null ? _font.MeasureString(text) : Vector2.Zero;
        }

        public override Vector2 MeasureString(StringBuilder text)
        {
            return _font != null ? _font.MeasureString(text) : Vector2.Zero;
        }
    }
}
