/*
 * Draws and measures text glyph by glyph with a bitmap font held as an asset. A base instance
 * loads the font through the content manager. CreateScale copies only point at that base and apply
 * their own uniform scale, so every copy shares one font and its load state. Drawing and measuring
 * walk the text as Unicode code points, advancing by each glyph's XAdvance and starting a new line
 * at each newline. While the font is not loaded, nothing is drawn and measuring gives zero.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using NorreTo.Game.Fonts;

namespace NorreTo.Game
{
	public class BitmapFontAsset : FontAsset
	{
		BitmapFont        _font;
		Vector2           _scale;
		/// <summary>
		/// Base font for a scaled copy; null on a base instance, which holds the font in _font
		/// instead.
		/// </summary>
		BitmapFontAsset   _other;
		
		
		static BitmapFontAsset()
		{
			// Lets the content system build a BitmapFontReader for content that names this reader
			// type; runs once, before the type is first used.
			ContentTypeReaderManager.AddTypeCreator("NorreTo.GameEngine.BitmapFontReader", CreateContentReader);
		}
		
		static ContentTypeReader CreateContentReader()
		{
			return new BitmapFontReader();
		}

		internal BitmapFontAsset(AssetManager assetManager, string name, BitmapFontEffectInstance effectInstance)
			: base(assetManager, name)
		{
			Effect = effectInstance;
			_scale = Vector2.One;
		}
		
		/// <summary>
		/// The other?. keeps the base call from throwing NullReferenceException, so the check below
		/// can throw ArgumentNullException instead.
		/// </summary>
		BitmapFontAsset(BitmapFontAsset other, string name, float scale, EffectInstance effect)
			: base(other?.AssetManager, name)
		{
			if (other == null)
				throw new ArgumentNullException(nameof(other));
			
			_other = other;
			Effect = effect;
			_scale = new Vector2(scale);
		}
		
		public BitmapFontAsset CreateScale(string name, float scale, EffectInstance effect = null)
		{
			return new BitmapFontAsset(this, name, scale, effect ?? Effect);
		}

		BitmapFont Font
		{
			get { return _other == null ? _font : _other._font; }
		}

		internal override int LineSpacing
		{
			// Truncates: LineHeight 30 gives 15 at scale 0.5 and 22 at scale 0.75.
			get { return (int)(Font.LineHeight * _scale.Y); }
		}

		internal override bool IsLoaded
		{
			// A scaled copy never loads anything itself, so it reports its base's state.
			get { return _other == null ? base.IsLoaded : _other.IsLoaded; }
		}

		/// <summary>
		/// Set by AssetManager.AddBitmapFont: pages without mip levels get them built on load.
		/// </summary>
		internal bool GenerateMipmaps;

		internal override void Load(CustomContentManager contentManager)
		{
			// Only a base instance loads, and only while it holds no font, so repeated calls load
			// once.
			if (_other == null && _font == null)
			{
				_font = contentManager.Load<BitmapFont>(this);
				if (GenerateMipmaps)
					_font.GenerateMipmaps();
			}
		}

		public override void Unload()
		{
			// On a scaled copy _font stays null, so unloading the copy leaves the shared font
			// alone.
			_font?.Dispose();
			_font = null;
		}

		internal override void DrawString(SpriteBatch spriteBatch, string text, Vector2 position, Color color, float rotation, Vector2 origin, Vector2 scale, SpriteEffects effects, float layerDepth)
		{
			// Draws nothing while the font isn't loaded; the caller's scale is multiplied by this
			// asset's own scale.
			var font = Font;
			if (font != null)
				DrawString(spriteBatch, font, text, position, color, rotation, origin, scale * _scale, effects, layerDepth);
		}

		internal override void DrawString(SpriteBatch spriteBatch, string text, Vector2 position, TextDrawAttributes attributes, float opacity, float rotation, Vector2 origin, Vector2 scale, SpriteEffects effects, float layerDepth)
		{
			var font = Font;
			if (font != null)
				DrawString(spriteBatch, font, text, position, attributes, opacity, rotation, origin, scale * _scale, effects, layerDepth);
		}
		
		static void DrawString(SpriteBatch spriteBatch, BitmapFont bitmapFont, string text, Vector2 position, Color color, float rotation, Vector2 origin, Vector2 scale, SpriteEffects effects, float layerDepth)
		{
			var stringX = position.X;
			var stringY = position.Y;

			// Stays a zero matrix unless there is a rotation, and is only used in that case.
			var rotationMatrix = new Matrix();
			if (rotation != 0)
				rotationMatrix = Matrix.CreateRotationZ(rotation);

			foreach (var codePoint in GetUnicodeCodePoints(text))
			{
				var region = bitmapFont.GetCharacterRegion(codePoint);
				if (region != null)
				{
					var glyphPosition = new Vector2(stringX + region.XOffset * scale.X, stringY + region.YOffset * scale.Y);
					if (rotation != 0)
					{ 
						// Turns the glyph's position about the string's start, so the whole text
						// rotates as one block rather than each glyph in place.
						glyphPosition = Vector2.Transform(glyphPosition - position, rotationMatrix) + position; 
					}
					spriteBatch.Draw(region.Texture, glyphPosition, region.SourceRectangle, color, rotation, Vector2.Zero, scale, effects, layerDepth);
					// Code points with no glyph add no advance.
					stringX += region.XAdvance * scale.X;
				}

				// The pen moves down one scaled line and back to the start X; a glyph the newline
				// itself has is drawn before this.
				if (codePoint == '\n')
				{
					stringY += bitmapFont.LineHeight * scale.Y;
					stringX = position.X;
				}
			}
		}

		static void DrawString(SpriteBatch spriteBatch, BitmapFont bitmapFont, string text, Vector2 position, TextDrawAttributes attributes, float opacity, float rotation, Vector2 origin, Vector2 scale, SpriteEffects effects, float layerDepth)
		{
			var stringX = position.X;
			var stringY = position.Y;
			
			// Restarts the attribute sequence; MoveNext then steps once per drawn glyph, so code
			// points without a glyph take no attribute.
			attributes.Reset();
			
			foreach (var codePoint in GetUnicodeCodePoints(text))
			{
				var region = bitmapFont.GetCharacterRegion(codePoint);
				if (region != null)
				{
					// Positions are not rotated here; rotation and origin go to each glyph's own
					// Draw.
					var glyphPosition = new Vector2(stringX + region.XOffset * scale.X, stringY + region.YOffset * scale.Y);
					
					attributes.MoveNext();
					spriteBatch.Draw(region.Texture, glyphPosition, region.SourceRectangle, attributes.Color * opacity, rotation, origin, scale, effects, layerDepth);
					stringX += region.XAdvance * scale.X;
				}

				if (codePoint == '\n')
				{
					stringY += bitmapFont.LineHeight * scale.Y;
					stringX = position.X;
				}
			}
		}
		
		static IEnumerable<int> GetUnicodeCodePoints(string text)
		{
			if (!string.IsNullOrEmpty(text))
			{
				for (int index = 0; index < text.Length; index++)
				{
					// A surrogate pair yields one code point from its high half, and the low half
					// is skipped; null or empty text yields nothing.
					if (!Char.IsLowSurrogate(text, index))
						yield return Char.ConvertToUtf32(text, index);
				}
			}
		}

		/// <summary>
		/// Width is the widest line's summed unscaled XAdvance, height is LineHeight per line:
		/// "ab\nc" with advances 10, 12, 8, no newline glyph and LineHeight 20 gives 22 by 40
		/// before _scale. Empty text is still one line high.
		/// </summary>
		public override Vector2 MeasureString(string text)
		{
			Vector2 result;
			
			var font = Font;
			if (font != null)
			{
				float stringWidth = 0;
				float stringHeight = font.LineHeight;
				float largestWidth = 0;

				foreach (var codePoint in GetUnicodeCodePoints(text))
				{
					var region = font.GetCharacterRegion(codePoint);
					if (region != null)
					{
						stringWidth += region.XAdvance;
					}

					if (codePoint == '\n')
					{
						stringHeight += font.LineHeight;
						if (stringWidth > largestWidth)
							largestWidth = stringWidth;
						stringWidth = 0;
					}
				}

				if (stringWidth > largestWidth)
					largestWidth = stringWidth;

				result = new Vector2(largestWidth, stringHeight) * _scale;
			}
			else
			{
				result = Vector2.Zero;
			}

			return result;
		}

		public override Vector2 MeasureString(StringBuilder text)
		{
			Vector2 result;
			
			var font = Font;
			if (font != null)
			{
				// Leaves measuring to the font itself, then applies only this asset's scale.
				result = font.MeasureString(text) * _scale;
			}
			else
			{
				result = Vector2.Zero;
			}
			
			return result;
		}
	}
}
