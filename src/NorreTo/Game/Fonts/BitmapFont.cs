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
        /// The page textures belong to the content manager that loaded them and are released with
        /// it; the font only drops its references.
        /// </summary>
        public void Dispose()
        {
            _regions.Clear();
            _textures.Clear();
        }
    }
}
