/*
 * A bitmap font effect that, once loaded, keeps handles to its PxRange, TextureSize and Thickness
 * parameters for BitmapFontEffectInstance objects to set, and drops them on unload.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace NorreTo.Game
{
	public sealed class BitmapFontEffectAsset : EffectAsset
	{
		internal EffectParameter _pxRangeParameter;
		internal EffectParameter _textureSizeParameter;
		internal EffectParameter _thicknessParameter;

		/// <summary>
		/// Set by AssetManager.AddBitmapFontEffect: an instance's thickness is then a percentage of
		/// its pixel range.
		/// </summary>
		internal bool DilateFontPercent;

		internal BitmapFontEffectAsset(AssetManager assetManager, string name)
			: base(assetManager, name, false)
		{
		}
		
		public BitmapFontEffectInstance CreateInstance(int pixelRange, Size textureSize, float thickness = 0f)
		{
			return new BitmapFontEffectInstance(this, pixelRange, textureSize, thickness);
		}

		public override void Load()
		{
			base.Load();
		
			Effect effect = InternalEffect;
			
			// Looked up after base.Load so that InternalEffect exists; an instance's Begin skips
			// any handle that is null.
			_pxRangeParameter       = effect.Parameters["PxRange"];
			_textureSizeParameter   = effect.Parameters["TextureSize"];
			_thicknessParameter     = effect.Parameters["Thickness"];
		}

		public override void Unload()
		{
			base.Unload();
			
			// After unloading, Begin sets nothing until Load runs again.
			_pxRangeParameter     = null;
			_textureSizeParameter = null;
			_thicknessParameter   = null;
		}
	}
}
