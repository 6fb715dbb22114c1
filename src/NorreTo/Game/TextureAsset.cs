/*
 * A texture asset in one of three forms: loaded by name through the content manager, wrapping a
 * given texture with the owner passed in, or a sprite cut from a parent spritesheet. A sprite
 * keeps no texture of its own; it reads the sheet's current texture and only records its source
 * and untrimmed rectangles. Unload disposes a texture only when the owner is the content manager
 * or the asset itself. MaskWith redraws the texture through a render target and swaps in the
 * masked result.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace NorreTo.Game
{
	public class TextureAsset : Asset
	{
		Texture2D                  _texture;
		TextureOwner               _owner;
		BlendState                 _maskBlendState;
		TextureAsset               _spritesheet;
		
		/// <summary>
		/// Set only by the sprite constructor; null means this asset is not a sprite.
		/// </summary>
		internal readonly Rectangle? SourceRectangle;
		
		/// <summary>
		/// Untrimmed corner minus trimmed corner; filled in only for sprites.
		/// </summary>
		internal readonly Point SourceCornerOffset;
		internal readonly Rectangle SourceUntrimmedRectangle;
		internal readonly bool      IsSourceRectangleTrimmed;

		/// <summary>
		/// Set by AssetManager.AddTexture: a loaded texture without mip levels gets them built.
		/// </summary>
		internal bool GenerateMipmaps;
		
		internal TextureAsset(AssetManager assetManager, string name)
			: base(assetManager, name)
		{
			_owner = TextureOwner.ContentManager;
		}

		internal TextureAsset(AssetManager assetManager, Texture2D texture, TextureOwner owner, string name = null)
			: base(assetManager, name ?? "[external]")
		{
			if (texture == null)
				throw new ArgumentNullException(nameof(texture));
			
			_owner = owner;
			_texture = texture;
		}

		TextureAsset(AssetManager assetManager, string name, TextureAsset spritesheet, Rectangle sourceRectangle, Rectangle sourceUntrimmedRectangle) 
			: base(assetManager, name)
		{
			if (spritesheet == null)
				throw new ArgumentNullException(nameof(spritesheet));
			
			// A parent-owned sprite never loads or disposes a texture, because Load and Unload
			// skip this owner.
			_owner = TextureOwner.Parent;
			_spritesheet = spritesheet;
			
			SourceRectangle = sourceRectangle;
			SourceUntrimmedRectangle = sourceUntrimmedRectangle;
			
			IsSourceRectangleTrimmed = sourceRectangle != sourceUntrimmedRectangle;
			// Source (10,20,30,40) inside untrimmed (4,12,40,50) counts as trimmed, with corner
			// offset (-6,-8).
			SourceCornerOffset = new Point(sourceUntrimmedRectangle.X - sourceRectangle.X, sourceUntrimmedRectangle.Y - sourceRectangle.Y);
		}

		public TextureAsset CreateSprite(string name, Rectangle sourceRectangle)
		{
			// Passes the same rectangle twice, so the sprite is untrimmed with a zero corner
			// offset.
			return new TextureAsset(AssetManager, name, this, sourceRectangle, sourceRectangle);
		}

		public TextureAsset CreateSprite(string name, Rectangle sourceRectangle, Rectangle sourceUntrimmedRectangle)
		{
			return new TextureAsset(AssetManager, name, this, sourceRectangle, sourceUntrimmedRectangle);
		}

		public Scale9TextureAsset CreateScale9Texture(string name, Rectangle sourceRectangle, Thickness capInsets)
		{
			// The draw info refers to this asset, so the Scale9TextureAsset made from it neither
			// owns nor loads a texture.
			Scale9TextureDrawInfo drawInfo = new Scale9TextureDrawInfo(this, sourceRectangle, sourceRectangle, capInsets);
			return new Scale9TextureAsset(AssetManager, name, drawInfo);
		}

		public Scale9TextureAsset CreateScale9Texture(string name, Rectangle sourceRectangle, Rectangle sourceUntrimmedRectangle, Thickness capInsets)
		{
			Scale9TextureDrawInfo drawInfo = new Scale9TextureDrawInfo(this, sourceRectangle, sourceUntrimmedRectangle, capInsets);
			return new Scale9TextureAsset(AssetManager, name, drawInfo);
		}

		public Scale9TextureDrawInfo CreateScale9TextureDrawInfo(string name, Rectangle sourceRectangle, Thickness capInsets)
		{
			return new Scale9TextureDrawInfo(this, sourceRectangle, sourceRectangle, capInsets);
		}

		public Scale9TextureDrawInfo CreateScale9TextureDrawInfo(string name, Rectangle sourceRectangle, Rectangle sourceUntrimmedRectangle, Thickness capInsets)
		{
			return new Scale9TextureDrawInfo(this, sourceRectangle, sourceUntrimmedRectangle, capInsets);
		}

		public Size Size
		{
			get
			{
				// A sprite reports its untrimmed size even before the sheet loads; any other
				// unloaded asset reports Size.Empty.
				if (SourceRectangle != null)
					return new Size(SourceUntrimmedRectangle.Width, SourceUntrimmedRectangle.Height);

				if (_texture == null)
					return Size.Empty;
					
				return new Size(_texture.Width, _texture.Height);
			}
		}

		public int Width
		{
			get
			{
				if (SourceRectangle != null)
					return SourceUntrimmedRectangle.Width;

				if (_texture == null)
					return 0;
					
				return _texture.Width;
			}
		}

		public int Height
		{
			get
			{
				if (SourceRectangle != null)
					return SourceUntrimmedRectangle.Height;

				if (_texture == null)
					return 0;
					
				return _texture.Height;
			}
		}

		public int AssetWidth
		{
			get
			{
				// Reads only this asset's own texture, ignoring any sprite rectangle and
				// spritesheet.
				if (_texture == null)
					return 0;

				return _texture.Width;
			}
		}

		public int AssetHeight
		{
			get
			{
				if (_texture == null)
					return 0;

				return _texture.Height;
			}
		}

		internal Texture2D Texture2D
		{
			get
			{
				// A sprite reads the sheet's texture on every call, so it picks up the sheet's
				// loads, mipmap copy and masking.
				if (_spritesheet != null)
					return _spritesheet._texture;
					
				return _texture;
			}
			set { _texture = value; }
		}

		internal override void Load(CustomContentManager contentManager)
		{
			// Only a named content-manager asset loads, and only while it holds no texture, so
			// repeated calls load once.
			if (_owner == TextureOwner.ContentManager && _texture == null && Name != null)
			{
				_texture = contentManager.Load<Texture2D>(this);
				if (GenerateMipmaps)
				{
					// The copy with mip levels replaces the loaded one, which leaves the cache so
					// that nothing is handed the disposed texture.
					var withMipmaps = TextureMipmaps.Generate(_texture);
					// When Generate returns null, the loaded texture is kept.
					if (withMipmaps != null)
					{
						_texture.Dispose();
						contentManager.Unload(Name);
						_texture = withMipmaps;
					}
				}
			}
		}

		public override void Unload()
		{
			// Only content-manager and self-owned textures are disposed; a texture with any other
			// owner is left untouched.
			if (_owner == TextureOwner.ContentManager)
			{
				if (_texture != null && Name != null)
				{
					_texture.Dispose();
					_texture = null;
					// Unloads the name as Load does after a mipmap copy, so the disposed texture
					// is not handed out again.
					ContentManager.Unload(Name);
				}
			}
			else if (_owner == TextureOwner.Self)
			{
				if (_texture != null)
				{
					_texture.Dispose();
					_texture = null;
				}
			}
		}

		public void MaskWith(TextureAsset mask)
		{
			// Does nothing unless both this texture and the mask's texture are loaded.
			if (_texture == null)
				return;

			if (mask == null)
				return;

			if (mask._texture == null)
				return;

			MaskWith(_texture, mask._texture);
		}

		void MaskWith(Texture2D originalTexture, Texture2D maskTexture)
		{
			// Stretches the mask over the original: a 256x128 texture with a 64x64 mask scales it
			// by (4, 2).
			Vector2 scale = new Vector2 ((float)originalTexture.Width / (float)maskTexture.Width, (float)originalTexture.Height / (float)maskTexture.Height);

			// Created once and reused. Colour and alpha come out as mask times what is already
			// drawn, with the destination's own weight zero, so each pixel of the original is
			// multiplied by the mask.
			var blendState = _maskBlendState ?? 
				(_maskBlendState = new BlendState
				{
					AlphaDestinationBlend = Blend.Zero, 
					ColorDestinationBlend = Blend.Zero, 
					AlphaSourceBlend = Blend.DestinationAlpha, 
					ColorSourceBlend = Blend.DestinationColor
				});

			GameBase game = AssetManager.Game;

			GraphicsDevice    device = game.GraphicsDevice;
			
			RenderTarget2D    renderTarget = new RenderTarget2D(device, originalTexture.Width, originalTexture.Height);
			
			game.SetRenderTarget(renderTarget);
			{
				using (var spriteBatch = new SpriteBatch(device))
				{
					// Every draw lands in the new target until RestoreRenderTarget: the first pass
					// copies the original with default blending, and the second multiplies the
					// stretched mask into it.
					spriteBatch.Begin(SpriteSortMode.Immediate, null);
					spriteBatch.Draw(originalTexture, Vector2.Zero, null, Color.White, 0f, Vector2.Zero, Vector2.One, SpriteEffects.None, 0f);
					spriteBatch.End();

					spriteBatch.Begin(SpriteSortMode.Immediate, blendState);
					spriteBatch.Draw(maskTexture, Vector2.Zero, null, Color.White, 0f, Vector2.Zero, scale, SpriteEffects.None, 0f);
					spriteBatch.End();
				}
			}
			game.RestoreRenderTarget();
			
			// The render target becomes this asset's texture and the original is disposed, so
			// sprites of this sheet now draw the masked result.
			_texture = renderTarget;
			originalTexture.Dispose();
		}
	}
}
