/*
 * Wraps a SpriteFont that the content manager loads on first Load and Unload releases, drawing and
 * measuring text with it. While no font is held, both DrawString overloads draw nothing and the
 * measurements return zero. The attribute-driven DrawString draws one glyph at a time so each can
 * take its own colour.
 */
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
                // There is no null guard here, so Load must have run first.
                return _font.LineSpacing;
            }
        }

        internal override void Load(CustomContentManager contentManager)
        {
            // Repeated Load calls keep the font already held.
            if (_font == null)
            {
                _font = contentManager.Load<SpriteFont>(this);
            }
        }

        public override void Unload()
        {
            // Until Load runs again, draws are skipped and measurements return Vector2.Zero.
            _font = null;
        }

        internal override void DrawString(SpriteBatch spriteBatch, string text, Vector2 position, Microsoft.Xna.Framework.Color color, float rotation, Vector2 origin, Vector2 scale, SpriteEffects effects, float layerDepth)
        {
            // Reading the field once means the null check and the draw see the same reference.
            var font = _font;
            if (font != null)
            {
                spriteBatch.DrawString(font, text, position, color, rotation, origin, scale, effects, layerDepth);
            }
        }

        /// <summary>
        /// Each character gets the attributes' next colour, times the opacity.
        /// </summary>
        internal override void DrawString(SpriteBatch spriteBatch, string text, Vector2 position, TextDrawAttributes attributes, float opacity, float rotation, Vector2 origin, Vector2 scale, SpriteEffects effects, float layerDepth)
        {
            var font = _font;
            if (font != null && !string.IsNullOrEmpty(text))
            {
                // Restarting the colour sequence gives the same text the same colours on every
                // call.
                attributes.Reset();
                // Each character is drawn at the width of the text before it, so kerning and
                // spacing come out as in one DrawString.
                for (int index = 0; index < text.Length; index++)
                {
                    // Whitespace, newlines included, draws nothing and does not use up a colour.
                    if (char.IsWhiteSpace(text[index]))
                    {
                        continue;
                    }
                    attributes.MoveNext();
                    var offset = font.MeasureString(text.Substring(0, index));
                    // For "ab\ncd" at index 3, lineStart is 3, so X is 0 and Y is the height of
                    // "ab\n" minus one LineSpacing.
                    if (text.LastIndexOf('\n', index) >= 0)
                    {
                        var lineStart = text.LastIndexOf('\n', index) + 1;
                        offset = new Vector2(font.MeasureString(text.Substring(lineStart, index - lineStart)).X, offset.Y - font.LineSpacing);
                    }
                    else
                    {
                        offset.Y = 0;
                    }
                    // The offset is scaled to keep the gaps in step with the scaled glyphs.
                    spriteBatch.DrawString(font, text[index].ToString(), position + offset * scale, attributes.Color * opacity, rotation, origin, scale, effects, layerDepth);
                }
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
