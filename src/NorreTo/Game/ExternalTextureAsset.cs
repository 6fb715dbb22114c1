/*
 * A texture asset named "External" whose Load and Unload do nothing.
 */
using System.IO;

namespace NorreTo.Game
{
	public class ExternalTextureAsset : TextureAsset
	{
		internal ExternalTextureAsset(AssetManager assetManager, Stream stream)
			: base(assetManager, "External")
		{

		}

		public override void Load() { }
		public override void Unload() { }
	}
}
