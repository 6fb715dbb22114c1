/*
 * Pairs a font with a string and caches the string's measured size, recomputing it lazily after
 * the text changes once the font is loaded. The Draw overloads place the text by an Origin
 * fraction of its size, either around a point with optional rotation or inside a rectangle, and
 * the rectangle forms shrink it to fit the width; GetTextBounds returns the rectangle those forms
 * would fill.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace NorreTo.Game
{
	public sealed class TextDrawInfo
	{
		public TextDrawInfo(FontAsset font)
		{
			if (font == null)
				throw new ArgumentNullException("font");
		
			_font = font;
		}
		
		public FontAsset Font
		{
			get { return _font; }
		}
		
		public String Text
		{
			get { return _text; }
			set
			{
				// Assigning an equal string keeps the cached measure.
				if (value != _text)
				{
					_text = value;
					Invalidate();
				}
			}
		}
		
		public Vector2 Measure
		{
			get
			{
				// Until the font loads this reports zero rather than a stale size.
				if (!CanDraw())
					return Vector2.Zero;

				return _measure;
			}
		}

		internal static TextDrawInfo CreateEmptyLine(FontAsset font, int lineHeight)
		{
			// Marked drawable up front so CanDraw never measures it: zero width and the given
			// height, until Text is set.
			return new TextDrawInfo(font)
					{
						_measure = new Vector2(0, lineHeight),
						_canDraw = true
					};
		}

		private void Invalidate()
		{
			_canDraw = false;
		}

		private Boolean CanDraw()
		{
			// While the font is not loaded nothing is measured and drawing is skipped; null or
			// empty text measures as zero.
			if (!_canDraw && _font.IsLoaded)
			{
				if (_text == null || _text.Length == 0)
				{
					_measure = Vector2.Zero;
				}
				else
				{
					_measure = _font.MeasureString(_text);
				}

				_canDraw = true;
			}
			
			return _canDraw;
		}

		internal void Draw(SpriteBatch spriteBatch, Vector2 position, Microsoft.Xna.Framework.Color color, Origin textOrigin, Vector2 scale, Single rotationInRadians = 0)
		{
			if (spriteBatch != null && CanDraw())
			{
				Vector2 drawPosition;
				if (rotationInRadians == 0)
				{
					// Origin is a fraction of the scaled size: origin (0.5, 0.5), size 100x20,
					// scale 1 at (200, 100) draws from (150, 90).
					drawPosition = new Vector2(position.X - textOrigin.X * (scale.X * _measure.X), position.Y - textOrigin.Y * (scale.Y * _measure.Y));
				}
				else
				{
					Vector2 originOffset = new Vector2(-textOrigin.X * (scale.X * _measure.X), -textOrigin.Y * (scale.Y * _measure.Y));
					Matrix rotationMatrix = Matrix.CreateRotationZ(rotationInRadians);
					// The origin offset is rotated with the text and then added to the position.
					drawPosition = position + Vector2.Transform(originOffset, rotationMatrix);
				}

				_font.DrawString(spriteBatch, _text, drawPosition, color, rotationInRadians, Vector2.Zero, scale, SpriteEffects.None, 0.0f);
			}
		}

		internal void Draw(SpriteBatch spriteBatch, Rectangle bounds, Microsoft.Xna.Framework.Color color, Origin textOrigin, Vector2 scale)
		{
			if (spriteBatch != null && CanDraw())
			{
				if ((_measure.X * scale.X) > bounds.Width) {
					// Both axes get one factor: text 300 wide at scale 1 in a 150-wide box gets
					// scale 0.5.
					scale = new Vector2 (bounds.Width / (_measure.X * scale.X));
				}
				// Origin spreads the leftover space: 100-wide text in a 150-wide box at x 0 with
				// origin 0.5 starts at 25.
				Vector2 drawPosition = new Vector2(bounds.X + textOrigin.X * (bounds.Width - scale.X * _measure.X), bounds.Y + textOrigin.Y * (bounds.Height - scale.Y * _measure.Y));
				_font.DrawString(spriteBatch, _text, drawPosition, color, 0f, Vector2.Zero, scale, SpriteEffects.None, 0.0f);
			}
		}

		internal void Draw(SpriteBatch spriteBatch, Rectangle bounds, TextDrawAttributes attributes, Single opacity, Origin textOrigin, Vector2 scale)
		{
			if (spriteBatch != null && CanDraw())
			{
				if ((_measure.X * scale.X) > bounds.Width) {
					scale = new Vector2 (bounds.Width / (_measure.X * scale.X));
				}
				Vector2 drawPosition = new Vector2(bounds.X + textOrigin.X * (bounds.Width - scale.X * _measure.X), bounds.Y + textOrigin.Y * (bounds.Height - scale.Y * _measure.Y));
				_font.DrawString(spriteBatch, _text, drawPosition, attributes, opacity, 0.0f, Vector2.Zero, scale, SpriteEffects.None, 0.0f);
			}
		}

		internal Rectangle GetTextBounds(Rectangle bounds, Origin textOrigin, Vector2 scale)
		{
			if (CanDraw()) {
				if ((_measure.X * scale.X) > bounds.Width) {
					scale = new Vector2 (bounds.Width / (_measure.X * scale.X));
				}

				Vector2 textBounds = new Vector2 (scale.X*_measure.X, scale.Y*_measure.Y);
				Vector2 drawPosition = new Vector2 (bounds.X + textOrigin.X * (bounds.Width - textBounds.X),
					bounds.Y + textOrigin.Y * (bounds.Height- textBounds.Y));

				// Fractions are dropped by the int casts.
				return new Rectangle ((int)drawPosition.X, (int)drawPosition.Y, (int)textBounds.X, (int)textBounds.Y);
			}
			return Rectangle.Empty;
		}

		private FontAsset _font;
		private String _text;
		private Vector2 _measure;
		private Boolean _canDraw;
	}
}
