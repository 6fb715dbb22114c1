using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using XnaSpriteBatch = Microsoft.Xna.Framework.Graphics.SpriteBatch;

namespace NorreTo.Game
{
	/// <summary>
	/// One scene's drawing surface: a sprite batch begun with the scene's transform, whose colours
	/// are all multiplied by the opacity given to BeginDraw. Text is drawn with its font's effect,
	/// and a texture asset that is a sprite draws its region of the sheet.
	/// </summary>
	public sealed class DrawContext
	{
		readonly GraphicsDevice _graphicsDevice;
		XnaSpriteBatch          _spriteBatch;
		Matrix                  _transform = Matrix.Identity;
		float                   _opacity = 1f;
		bool                    _isDrawing;
		EffectInstance          _effect;

		public DrawContext(GraphicsDevice graphicsDevice)
		{
			if (graphicsDevice == null)
				throw new ArgumentNullException(nameof(graphicsDevice));

			_graphicsDevice = graphicsDevice;
			BlendState = BlendState.AlphaBlend;
			SamplerState = SamplerState.LinearClamp;
		}

		public GraphicsDevice GraphicsDevice
		{
			get { return _graphicsDevice; }
		}

		public BlendState BlendState { get; set; }

		public RasterizerState RasterizerState { get; set; }

		public SamplerState SamplerState { get; set; }

		/// <summary>
		/// The opacity given to BeginDraw; every colour drawn is multiplied by it.
		/// </summary>
		public float Opacity
		{
			get { return _opacity; }
		}

		public Matrix Transform
		{
			get { return _transform; }
		}

		public void LoadContent()
		{
			if (_spriteBatch == null || _spriteBatch.IsDisposed)
				_spriteBatch = new XnaSpriteBatch(_graphicsDevice);

			DrawResources.Shared.LoadContent(_graphicsDevice);
		}

		/// <summary>
		/// Frees the batch only; the shared white pixel stays for the other scenes' contexts.
		/// </summary>
		public void UnloadContent()
		{
			if (_isDrawing)
				EndDraw();

			_spriteBatch?.Dispose();
			_spriteBatch = null;
		}

		public void BeginDraw(Matrix transform, float opacity)
		{
			if (_isDrawing)
				EndDraw();

			if (_spriteBatch == null)
				LoadContent();
			// Another context may have unloaded the shared pixel; it is rebuilt when missing.
			DrawResources.Shared.LoadContent(_graphicsDevice);

			_transform = transform;
			_opacity = opacity;
			_effect = null;
			BeginBatch();
			_isDrawing = true;
		}

		public void EndDraw()
		{
			if (!_isDrawing)
				return;

			_spriteBatch.End();
			_effect = null;
			_isDrawing = false;
		}

		/// <summary>
		/// Flushes what was drawn so far and draws on through the effect until EndEffect.
		/// </summary>
		public void BeginEffect(EffectInstance effect)
		{
			if (!_isDrawing || effect == _effect)
				return;

			_spriteBatch.End();
			_effect = effect;
			BeginBatch();
		}

		public void EndEffect()
		{
			if (!_isDrawing || _effect == null)
				return;

			_spriteBatch.End();
			_effect = null;
			BeginBatch();
		}

		void BeginBatch()
		{
			Effect effect = null;
			if (_effect != null)
			{
				// The instance writes its parameters into the shared effect first.
				_effect.Begin();
				effect = _effect.InternalEffect;
			}
			_spriteBatch.Begin(SpriteSortMode.Deferred, BlendState, SamplerState, null, RasterizerState, effect, _transform);
		}

		#region Rectangles and lines

		public void DrawRectangle(Rectangle rectangle, Color color)
		{
			var pixel = DrawResources.Shared.SingleWhitePixel;
			if (!_isDrawing || pixel == null)
				return;

			_spriteBatch.Draw(pixel, rectangle, color * _opacity);
		}

		public void DrawLine(Vector2 start, Vector2 end, Color color, float thickness = 1f)
		{
			var delta = end - start;
			DrawLine(start, Angle.FromRadians((float)Math.Atan2(delta.Y, delta.X)), delta.Length(), color, thickness);
		}

		/// <summary>
		/// The line is centred on the path from start along the angle, so its thickness spreads to
		/// both sides.
		/// </summary>
		public void DrawLine(Vector2 start, Angle angle, float length, Color color, float thickness = 1f)
		{
			var pixel = DrawResources.Shared.SingleWhitePixel;
			if (!_isDrawing || pixel == null)
				return;

			_spriteBatch.Draw(pixel, start, null, color * _opacity, angle.Radians, new Vector2(0f, 0.5f), new Vector2(length, thickness), SpriteEffects.None, 0f);
		}

		#endregion

		#region Text

		public void DrawText(TextDrawInfo textDrawInfo, Rectangle bounds, Color color, Origin origin)
		{
			if (!_isDrawing || textDrawInfo == null)
				return;

			var previous = BeginFontEffect(textDrawInfo.Font);
			textDrawInfo.Draw(_spriteBatch, bounds, color * _opacity, origin, Vector2.One);
			EndFontEffect(previous);
		}

		public void DrawText(TextDrawInfo textDrawInfo, Rectangle bounds, TextDrawAttributes attributes, Origin origin)
		{
			if (!_isDrawing || textDrawInfo == null)
				return;

			var previous = BeginFontEffect(textDrawInfo.Font);
			textDrawInfo.Draw(_spriteBatch, bounds, attributes, _opacity, origin, Vector2.One);
			EndFontEffect(previous);
		}

		public void DrawText(TextDrawInfo textDrawInfo, Vector2 position, Color color, Origin origin)
		{
			DrawText(textDrawInfo, position, color, origin, Vector2.One);
		}

		/// <summary>
		/// The origin is a fraction of the measured text, so Origin.Center centres the text on the
		/// position.
		/// </summary>
		public void DrawText(TextDrawInfo textDrawInfo, Vector2 position, Color color, Origin origin, Vector2 scale)
		{
			if (!_isDrawing || textDrawInfo == null)
				return;

			var previous = BeginFontEffect(textDrawInfo.Font);
			textDrawInfo.Draw(_spriteBatch, position, color * _opacity, origin, scale);
			EndFontEffect(previous);
		}

		/// <summary>
		/// The origin is in pixels of the unscaled text.
		/// </summary>
		public void DrawText(FontAsset font, string text, Vector2 position, Vector2 origin, Color color, Vector2 scale, Angle rotation)
		{
			if (!_isDrawing || font == null || string.IsNullOrEmpty(text) || !font.IsLoaded)
				return;

			var previous = BeginFontEffect(font);
			font.DrawString(_spriteBatch, text, position - origin * scale, color * _opacity, rotation.Radians, Vector2.Zero, scale, SpriteEffects.None, 0f);
			EndFontEffect(previous);
		}

		EffectInstance BeginFontEffect(FontAsset font)
		{
			var previous = _effect;
			var effect = font?.Effect;
			if (effect != null && effect != previous && effect.InternalEffect != null)
				BeginEffect(effect);
			return previous;
		}

		void EndFontEffect(EffectInstance previous)
		{
			if (_effect == previous)
				return;

			if (previous == null)
				EndEffect();
			else
				BeginEffect(previous);
		}

		#endregion

		#region Textures

		public void DrawTexture(TextureAsset texture, Vector2 position)
		{
			DrawTexture(texture, position, Color.White);
		}

		/// <summary>
		/// Draws the texture unscaled and centred on the position.
		/// </summary>
		public void DrawTexture(TextureAsset texture, Vector2 position, Color color)
		{
			DrawTexture(texture, position, color, Angle.Zero, Origin.Center, Vector2.One);
		}

		/// <summary>
		/// The origin is a fraction of the texture's (untrimmed) size; sourceBounds, when given, is
		/// the part of the texture to draw, in the texture's own pixels, and the origin then refers
		/// to that part.
		/// </summary>
		public void DrawTexture(TextureAsset texture, Vector2 position, Color color, Angle rotation, Origin origin, Vector2 scale, FlipOptions flipOptions = FlipOptions.None, Rectangle? sourceBounds = null)
		{
			if (texture == null)
				return;

			var size = sourceBounds.HasValue
				? new Vector2(sourceBounds.Value.Width, sourceBounds.Value.Height)
				: new Vector2(texture.Width, texture.Height);
			DrawTexture(texture, position, color, rotation, origin.Vector2 * size, scale, flipOptions, sourceBounds);
		}

		/// <summary>
		/// The origin is in pixels of the texture's (untrimmed) area, or of sourceBounds when given.
		/// </summary>
		public void DrawTexture(TextureAsset texture, Vector2 position, Color color, Angle rotation, Vector2 origin, Vector2 scale, FlipOptions flipOptions = FlipOptions.None, Rectangle? sourceBounds = null)
		{
			if (!_isDrawing || texture == null)
				return;

			var texture2D = texture.Texture2D;
			if (texture2D == null || texture2D.IsDisposed)
				return;

			Rectangle source;
			if (!TryGetSourceRectangle(texture, sourceBounds, out source, ref origin))
				return;

			_spriteBatch.Draw(texture2D, position, source, color * _opacity, rotation.Radians, origin, scale, ToSpriteEffects(flipOptions), 0f);
		}

		/// <summary>
		/// Stretches the texture over the rectangle.
		/// </summary>
		public void DrawTexture(TextureAsset texture, Rectangle destination, Color color)
		{
			if (!_isDrawing || texture == null || destination.Width <= 0 || destination.Height <= 0)
				return;

			var texture2D = texture.Texture2D;
			if (texture2D == null || texture2D.IsDisposed)
				return;

			var origin = Vector2.Zero;
			Rectangle source;
			if (!TryGetSourceRectangle(texture, null, out source, ref origin))
				return;

			// A trimmed sprite keeps its place inside the untrimmed area it is stretched over.
			var scale = new Vector2((float)destination.Width / texture.Width, (float)destination.Height / texture.Height);
			var position = new Vector2(destination.X, destination.Y) - origin * scale;
			_spriteBatch.Draw(texture2D, position, source, color * _opacity, 0f, Vector2.Zero, scale, SpriteEffects.None, 0f);
		}

		/// <summary>
		/// Fits the texture inside the rectangle keeping its aspect ratio, placed by the origin:
		/// Origin.Center centres it, Origin.TopLeft puts it in the top-left corner.
		/// </summary>
		public void DrawTexture(TextureAsset texture, Rectangle destination, Color color, Origin origin)
		{
			if (texture == null || texture.Width <= 0 || texture.Height <= 0)
				return;

			float scale = Math.Min((float)destination.Width / texture.Width, (float)destination.Height / texture.Height);
			var size = new Vector2(texture.Width, texture.Height) * scale;
			var position = new Vector2(
				destination.X + origin.X * (destination.Width - size.X),
				destination.Y + origin.Y * (destination.Height - size.Y));
			DrawTexture(texture, position, color, Angle.Zero, Vector2.Zero, new Vector2(scale), FlipOptions.None, null);
		}

		public void DrawTexture(Scale9TextureAsset texture, Rectangle destination, Color color)
		{
			if (texture == null)
				return;

			DrawTexture(texture.DrawInfo, destination, color);
		}

		public void DrawTexture(Scale9TextureDrawInfo drawInfo, Rectangle destination, Color color)
		{
			if (!_isDrawing || drawInfo == null)
				return;

			drawInfo.Draw(_spriteBatch, destination, color * _opacity);
		}

		/// <summary>
		/// Turns the asset's area (and the optional part of it) into a rectangle of the underlying
		/// texture, and the origin into one relative to that rectangle; false when nothing of the
		/// area is left to draw.
		/// </summary>
		static bool TryGetSourceRectangle(TextureAsset texture, Rectangle? sourceBounds, out Rectangle source, ref Vector2 origin)
		{
			Rectangle area;      // the asset's untrimmed area, in texture pixels
			Rectangle content;   // the pixels the texture really holds for it
			if (texture.SourceRectangle.HasValue)
			{
				area = texture.SourceUntrimmedRectangle;
				content = texture.SourceRectangle.Value;
			}
			else
			{
				area = new Rectangle(0, 0, texture.AssetWidth, texture.AssetHeight);
				content = area;
			}

			var wanted = area;
			if (sourceBounds.HasValue)
			{
				var part = sourceBounds.Value;
				wanted = new Rectangle(area.X + part.X, area.Y + part.Y, part.Width, part.Height);
			}

			source = Rectangle.Intersect(wanted, content);
			if (source.Width <= 0 || source.Height <= 0)
				return false;

			// Whatever was cut off on the top or left moves the origin by the same amount.
			origin -= new Vector2(source.X - wanted.X, source.Y - wanted.Y);
			return true;
		}

		static SpriteEffects ToSpriteEffects(FlipOptions flipOptions)
		{
			var effects = SpriteEffects.None;
			if ((flipOptions & FlipOptions.FlipHorizontally) != 0)
				effects |= SpriteEffects.FlipHorizontally;
			if ((flipOptions & FlipOptions.FlipVertically) != 0)
				effects |= SpriteEffects.FlipVertically;
			return effects;
		}

		#endregion
	}
}
