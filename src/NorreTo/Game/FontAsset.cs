/*
 * Base for font assets. A subclass supplies line spacing, measurement of string or StringBuilder
 * text, and two ways to draw text: with one colour, or with per-glyph TextDrawAttributes and an
 * opacity.
 */
using System.Runtime.CompilerServices;
using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace NorreTo.Game
{
	public abstract class FontAsset : Asset
	{
		internal FontAsset(AssetManager assetManager, string name)
			: base(assetManager, name)
		{
		}

		/// <summary>
		/// Only subclasses set this; BitmapFontAsset sets it in its constructors.
		/// </summary>
		public virtual EffectInstance Effect { get; protected set; }

		internal abstract int LineSpacing { get; }

		internal abstract void DrawString(SpriteBatch spriteBatch, string text, Vector2 position, Color color, float rotation, Vector2 origin, Vector2 scale, SpriteEffects effects, float layerDepth);
		internal abstract void DrawString(SpriteBatch spriteBatch, string text, Vector2 position, TextDrawAttributes attributes, float opacity, float rotation, Vector2 origin, Vector2 scale, SpriteEffects effects, float layerDepth);

		public abstract Vector2 MeasureString(string text);
		public abstract Vector2 MeasureString(StringBuilder text);
	}
}
