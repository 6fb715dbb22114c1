/*
 * Holds a Scale9TextureDrawInfo in one of two modes. Built from a cap size, it owns a texture
 * loaded by name and makes its draw info from the whole texture. Built from ready draw info, as
 * TextureAsset.CreateScale9Texture does, its Load and Unload do nothing.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace NorreTo.Game
{
	public class Scale9TextureAsset : Asset
	{
		Texture2D             _texture;
		Size                  _capSize;
		Scale9TextureDrawInfo _drawInfo;
		bool                  _ownsTexture;

		internal Scale9TextureAsset(AssetManager assetManager, string name, Size capSize)
			: base(assetManager, name)
		{
			_capSize = capSize;
			_ownsTexture = true;
		}

		internal Scale9TextureAsset(AssetManager assetManager, string name, Scale9TextureDrawInfo drawInfo)
			: base(assetManager, name)
		{
			_drawInfo = drawInfo;
			_ownsTexture = false;
		}

		/// <summary>
		/// For an owned texture this is null until Load has run.
		/// </summary>
		internal Scale9TextureDrawInfo DrawInfo
		{
			get { return _drawInfo; }
		}

		internal override void Load(CustomContentManager contentManager)
		{
			if (_ownsTexture)
			{
				if (_texture == null)
					_texture = contentManager.Load<Texture2D>(this);

				if (_drawInfo == null)
					_drawInfo = new Scale9TextureDrawInfo(_texture, _texture.Bounds, _capSize);
			}
		}

		public override void Unload()
		{
			if (_ownsTexture)
			{
				if (_texture != null)
				{
					_texture.Dispose();
					_texture = null;
					_drawInfo = null;
					// Also drops the cached content, so the next Load reads the texture again and
					// rebuilds the draw info.
					ContentManager.Unload(Name);
				}
			}
		}
	}
}
