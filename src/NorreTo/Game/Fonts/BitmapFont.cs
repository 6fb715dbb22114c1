using System;
using System.Collections.Generic;
using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace NorreTo.Game.Fonts
{
    /// <summary>
    /// A font read by BitmapFontReader: glyph regions on one or more page textures and the
    /// distance between baselines.
    /// </summary>
    public sealed class BitmapFont : IDisposable
    {
        List<Texture2D> _textures;
        Dictionary<int, BitmapFontRegion> _regions;
        List<Texture2D> _originalTextures;

        public BitmapFont(List<Texture2D> textures, Dictionary<int, BitmapFontRegion> regions, int lineHeight)
        {
            if (textures == null)
                throw new ArgumentNullException(nameof(textures));
            if (regions == null)
                throw new ArgumentNullException(nameof(regions));

            _textures = textures;
            _regions = regions;
            LineHeight = lineHeight;
        }

        public int LineHeight { get; private set; }

        /// <summary>
        /// Null for a code point the font has no glyph for.
        /// </summary>
        public BitmapFontRegion GetCharacterRegion(int codePoint)
        {
            BitmapFontRegion region;
            _regions.TryGetValue(codePoint, out region);
            return region;
        }

        /// <summary>
        /// Width of the widest line by glyph advances, and one line height per line; a code point
        /// without a glyph adds nothing.
        /// </summary>
        public Vector2 MeasureString(StringBuilder text)
        {
            float width = 0;
            float largestWidth = 0;
            float height = LineHeight;

            if (text != null)
            {
                for (int index = 0; index < text.Length; index++)
                {
                    char c = text[index];
                    if (char.IsLowSurrogate(c))
                        continue;

                    int codePoint = c;
                    if (char.IsHighSurrogate(c) && index + 1 < text.Length && char.IsLowSurrogate(text[index + 1]))
                        codePoint = char.ConvertToUtf32(c, text[index + 1]);

                    if (codePoint == '\n')
                    {
                        height += LineHeight;
                        largestWidth = Math.Max(largestWidth, width);
                        width = 0;
                        continue;
                    }

                    var region = GetCharacterRegion(codePoint);
                    if (region != null)
                        width += region.XAdvance;
                }
            }

            return new Vector2(Math.Max(largestWidth, width), height);
        }

        /// <summary>
        /// Replaces each page without mip levels by a copy with them (the font owns the copies);
        /// a second call changes nothing.
        /// </summary>
        internal void GenerateMipmaps()
        {
            if (_originalTextures != null)
                return;

            var originals = new List<Texture2D>(_textures);
            var replacements = new Dictionary<Texture2D, Texture2D>();
            for (int i = 0; i < _textures.Count; i++)
            {
                var withMipmaps = TextureMipmaps.Generate(_textures[i]);
                if (withMipmaps != null)
                {
                    replacements[_textures[i]] = withMipmaps;
                    _textures[i] = withMipmaps;
                }
            }

            if (replacements.Count == 0)
                return;

            _originalTextures = originals;
            ReplaceRegionTextures(replacements);
        }

        void ReplaceRegionTextures(Dictionary<Texture2D, Texture2D> replacements)
        {
            foreach (var codePoint in new List<int>(_regions.Keys))
            {
                var region = _regions[codePoint];
                Texture2D texture;
                if (region.Texture != null && replacements.TryGetValue(region.Texture, out texture))
                    _regions[codePoint] = new BitmapFontRegion(texture, region.SourceRectangle, region.Character, region.XOffset, region.YOffset, region.XAdvance);
            }
        }

        /// <summary>
        /// The page textures belong to the content manager that loaded them and are released with
        /// it; only the copies made by GenerateMipmaps are disposed here, and the font goes back to
        /// the loaded pages, as the content manager may hand it out again.
        /// </summary>
        public void Dispose()
        {
            if (_originalTextures == null)
                return;

            var replacements = new Dictionary<Texture2D, Texture2D>();
            for (int i = 0; i < _textures.Count; i++)
            {
                if (_textures[i] != _originalTextures[i])
                {
                    replacements[_textures[i]] = _originalTextures[i];
                    _textures[i].Dispose();
                }
            }
            ReplaceRegionTextures(replacements);
            _textures.Clear();
            _textures.AddRange(_originalTextures);
            _originalTextures = null;
        }
    }
}
