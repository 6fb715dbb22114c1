/*
 * A sprite that draws a string in one fixed font, resizing itself to the measured string each time
 * Text is set.
 */
using System;
using Microsoft.Xna.Framework;

namespace NorreTo.Game
{
    public class TextSprite : Sprite
    {
        FontAsset _font;

        public TextSprite(FontAsset font)
        {
            if (font == null) {
                throw new ArgumentNullException(nameof(font));
            }
            _font = font;
        }

        string _text;

        public string Text {
            get { return _text; }
            set {
                _text = value;
                // The measured float size is truncated to whole pixels.
                Vector2 measure = _font.MeasureString(_text);
                Size = new Size((int)measure.X, (int)measure.Y);
            }
        }

        protected override void Draw(DrawContext context, GameTime gameTime)
        {
            if (Text != null) {
                // Origin factors become pixels on Size; for example, 100 by 20 with factors 0.5
                // gives (50, 10).
                var origin = new Vector2(Size.Width * Origin.X, Size.Height * Origin.Y);
                context.DrawText(_font, Text, Position, origin, Color, Scale, Angle.Zero);
            }
        }
    }
}
