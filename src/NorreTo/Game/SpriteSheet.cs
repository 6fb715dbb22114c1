using System;
using System.Collections.Generic;

namespace NorreTo.Game
{
    /// <summary>
    /// A texture of many named regions (see SpriteSheetData for the region file); each region is
    /// cut as its own sprite, scale-9 texture or scale-9 draw info that draws from the sheet.
    /// </summary>
    public sealed class SpriteSheet
    {
        readonly Dictionary<string, SpriteSheetData.Region> _regions;

        SpriteSheet(TextureAsset texture, Dictionary<string, SpriteSheetData.Region> regions)
        {
            Texture = texture;
            _regions = regions;
        }

        /// <summary>
        /// Registers the sheet's texture with the manager (it loads with the other textures) and
        /// reads the region file at once, so sprites can be cut before anything is loaded.
        /// </summary>
        public static SpriteSheet Create(AssetManager assetManager, string name)
        {
            if (assetManager == null)
                throw new ArgumentNullException(nameof(assetManager));
            if (name == null)
                throw new ArgumentNullException(nameof(name));

            var regions = new Dictionary<string, SpriteSheetData.Region>();
            foreach (var region in SpriteSheetData.Read(assetManager, name))
                regions[region.Name] = region;

            return new SpriteSheet(assetManager.AddTexture(name), regions);
        }

        public TextureAsset Texture { get; private set; }

        public TextureAsset CreateSprite(string name)
        {
            var region = GetRegion(name);
            return Texture.CreateSprite(name, region.SourceRectangle, region.UntrimmedRectangle);
        }

        /// <summary>
        /// The cap insets are measured on the untrimmed image.
        /// </summary>
        public Scale9TextureAsset CreateScale9Texture(string name, Thickness capInsets)
        {
            var region = GetRegion(name);
            return Texture.CreateScale9Texture(name, region.SourceRectangle, region.UntrimmedRectangle, capInsets);
        }

        public Scale9TextureDrawInfo CreateScale9TextureDrawInfo(string name, Thickness capInsets)
        {
            var region = GetRegion(name);
            return Texture.CreateScale9TextureDrawInfo(name, region.SourceRectangle, region.UntrimmedRectangle, capInsets);
        }

        SpriteSheetData.Region GetRegion(string name)
        {
            SpriteSheetData.Region region;
            if (name == null || !_regions.TryGetValue(name, out region))
                throw new KeyNotFoundException(string.Format("Sprite sheet '{0}' has no region '{1}'.", Texture.Name, name));
            return region;
        }
    }
}
