/*
 * Per-font settings for a bitmap font effect, written into the shared effect's parameters each
 * time Begin runs.
 */
using System;
using Microsoft.Xna.Framework;

namespace NorreTo.Game
{
	public sealed class BitmapFontEffectInstance : EffectInstance
	{
		BitmapFontEffectAsset _effect;
		
		public BitmapFontEffectInstance(BitmapFontEffectAsset effectAsset, int pixelRange, Size textureSize, float thickness)
			: base(effectAsset)
		{
			if (effectAsset == null)
				throw new ArgumentNullException("effectAsset");
		
			 _effect = effectAsset;
			 PixelRange = pixelRange;
			 TextureSize = new Vector2(textureSize.Width, textureSize.Height);
			 Thickness = thickness;
		}

		internal float PixelRange { get; }
		internal Vector2 TextureSize { get; }
		public float Thickness;

		public override void Begin()
		{
			_effect._pxRangeParameter?.SetValue(PixelRange);
			_effect._textureSizeParameter?.SetValue(TextureSize);
			// With DilateFontPercent set, Thickness is a percentage of PixelRange: thickness 50
			// with range 4 sends 2. Otherwise it is sent unchanged.
			_effect._thicknessParameter?.SetValue(_effect.DilateFontPercent ? Thickness * PixelRange / 100f : Thickness);
		}
	}
}
