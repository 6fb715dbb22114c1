/*
 * Builds a bitmap font in a single pass over the requested code points. Each code point is taken
 * from the main font, or from the fallback when it is listed there and the main font lacks it. Its
 * glyph box is measured at a scale that fits the font's line into lineHeight. Boxes are packed
 * left to right in rows on square pages, with the cursor state penX, penY and rowHeight shared
 * across the loop. The coverage is copied into the current page, and a Glyph record is kept. After
 * the loop, every page is written and then the font file listing the records.
 */
using System;
using System.Collections.Generic;
using System.IO;
using StbTrueTypeSharp;

namespace ContentGenerator
{
    /// <summary>
    /// Rasterises a TrueType font into white coverage pages (premultiplied: every channel is the
    /// coverage) and writes the engine's bitmap-font XNB (reader NorreTo.GameEngine.BitmapFontReader:
    /// page names, line height, then per glyph code point, page, x, y, width, height, x offset,
    /// y offset, x advance) with one Texture2D XNB per page beside it. A second font draws the
    /// characters the first lacks, of those it is given.
    /// </summary>
    internal static unsafe class FontAtlas
    {
        /// <summary>
        /// Gap kept between glyphs and from each page's top and left edges, so that filtering does
        /// not bleed neighbouring glyphs together.
        /// </summary>
        const int Padding = 2;

        /// <summary>
        /// Placement and metrics of one written code point, in the field order the font file
        /// stores.
        /// </summary>
        struct Glyph
        {
            public int CodePoint, Page, X, Y, Width, Height, XOffset, YOffset, XAdvance;
        }

        /// <param name="fontPath">The .ttf file.</param>
        /// <param name="fallbackPath">The .ttf file that draws those of <paramref name="fallbackCodePoints"/> the first
        /// lacks, scaled to the same line height.</param>
        /// <param name="assetPath">The font's XNB path without extension, e.g. Content/Fonts/basefont.</param>
        /// <param name="lineHeight">Pixels from one baseline to the next.</param>
        /// <param name="pageSize">Width and height of each page.</param>
        public static int Write(string fontPath, string fallbackPath, ICollection<int> fallbackCodePoints, string assetPath, IEnumerable<int> codePoints, int lineHeight, int pageSize)
        {
            // The return value counts the glyphs written; code points drawn by neither font are
            // dropped without a record.
            byte[] ttf = File.ReadAllBytes(fontPath);
            byte[] fallbackTtf = File.ReadAllBytes(fallbackPath);
            var glyphs = new List<Glyph>();
            var pages = new List<Image>();

            // The arrays are pinned because stb keeps pointers into the font data, so every stb
            // call must stay inside this block.
            fixed (byte* data = ttf)
            fixed (byte* fallbackData = fallbackTtf)
            {
                var info = new StbTrueType.stbtt_fontinfo();
                if (StbTrueType.stbtt_InitFont(info, data, 0) == 0)
                    throw new InvalidDataException("Not a TrueType font: " + fontPath);
                var fallback = new StbTrueType.stbtt_fontinfo();
                if (StbTrueType.stbtt_InitFont(fallback, fallbackData, 0) == 0)
                    throw new InvalidDataException("Not a TrueType font: " + fallbackPath);

                int ascent, descent, lineGap;
                StbTrueType.stbtt_GetFontVMetrics(info, &ascent, &descent, &lineGap);
                // Maps the font's full line (ascent − descent + line gap, in font units) onto
                // lineHeight pixels. For example, ascent 800, descent −200, gap 0 and lineHeight
                // 50 give 0.05, and a baseline of round(800 × 0.05) = 40.
                float scale = (float)lineHeight / (ascent - descent + lineGap);
                int baseline = (int)Math.Round(ascent * scale);
                // The locals are reused for the fallback, which gets its own scale but shares the
                // main font's baseline.
                StbTrueType.stbtt_GetFontVMetrics(fallback, &ascent, &descent, &lineGap);
                float fallbackScale = (float)lineHeight / (ascent - descent + lineGap);

                // A null page forces the first glyph to open a new page.
                Image page = null;
                int penX = 0, penY = 0, rowHeight = 0;

                foreach (int codePoint in codePoints)
                {
                    var font = info;
                    float fontScale = scale;
                    // A space is always taken from the main font even without a glyph, so that it
                    // keeps its advance.
                    if (codePoint != ' ' && StbTrueType.stbtt_FindGlyphIndex(info, codePoint) == 0)
                    {
                        if (!fallbackCodePoints.Contains(codePoint) || StbTrueType.stbtt_FindGlyphIndex(fallback, codePoint) == 0)
                            continue;
                        font = fallback;
                        fontScale = fallbackScale;
                    }

                    int advance, leftSideBearing;
                    StbTrueType.stbtt_GetCodepointHMetrics(font, codePoint, &advance, &leftSideBearing);
                    int x0, y0, x1, y1;
                    // The box is in pixels relative to the origin on the baseline, with y0
                    // negative above it.
                    StbTrueType.stbtt_GetCodepointBitmapBox(font, codePoint, fontScale, fontScale, &x0, &y0, &x1, &y1);
                    int width = Math.Max(0, x1 - x0);
                    int height = Math.Max(0, y1 - y0);

                    // Starts a new row when the glyph plus padding would pass the right edge; the
                    // next check may still move it to a new page.
                    if (page == null || penX + width + Padding > pageSize)
                    {
                        penX = Padding;
                        penY += rowHeight + Padding;
                        rowHeight = 0;
                    }
                    // Opens a fresh page when the row would pass the bottom edge, restarting the
                    // cursor at the padded corner.
                    if (page == null || penY + height + Padding > pageSize)
                    {
                        page = new Image(pageSize, pageSize);
                        pages.Add(page);
                        penX = Padding;
                        penY = Padding;
                        rowHeight = 0;
                    }

                    // Empty boxes such as a space get no pixels but still get a record for their
                    // advance.
                    if (width > 0 && height > 0)
                    {
                        var coverage = new byte[width * height];
                        fixed (byte* output = coverage)
                            StbTrueType.stbtt_MakeCodepointBitmap(font, output, width, height, width, fontScale, fontScale, codePoint);
                        for (int y = 0; y < height; y++)
                        {
                            for (int x = 0; x < width; x++)
                            {
                                byte c = coverage[y * width + x];
                                // Pages are RGBA, four bytes per pixel. For example, penX = penY =
                                // 2 on a 256-pixel page puts the glyph's first pixel at (2 × 256 +
                                // 2) × 4 = 2056.
                                int i = ((penY + y) * pageSize + penX + x) * 4;
                                page.Pixels[i] = page.Pixels[i + 1] = page.Pixels[i + 2] = page.Pixels[i + 3] = c;
                            }
                        }
                    }

                    glyphs.Add(new Glyph
                    {
                        CodePoint = codePoint,
                        Page = pages.Count - 1,
                        X = penX,
                        Y = penY,
                        Width = width,
                        Height = height,
                        XOffset = x0,
                        YOffset = baseline + y0,
                        XAdvance = (int)Math.Round(advance * fontScale),
                    });

                    penX += width + Padding;
                    // The tallest glyph of the row sets how far the next row moves down.
                    rowHeight = Math.Max(rowHeight, height);
                }
            }

            string name = Path.GetFileName(assetPath);
            string folder = Path.GetDirectoryName(assetPath);
            for (int i = 0; i < pages.Count; i++)
                Xnb.WriteTexture(Path.Combine(folder, name + "_" + i + ".xnb"), pages[i]);

            Xnb.Write(assetPath + ".xnb", Xnb.BitmapFontReader, w =>
            {
                // The page names are written in page order, so a glyph's Page value indexes this
                // list.
                w.Write(pages.Count);
                for (int i = 0; i < pages.Count; i++)
                    w.Write(name + "_" + i + ".png");
                w.Write(lineHeight);
                // The glyph count comes before the records so that the reader knows how many to
                // read.
                w.Write(glyphs.Count);
                foreach (var g in glyphs)
                {
                    w.Write(g.CodePoint);
                    w.Write(g.Page);
                    w.Write(g.X);
                    w.Write(g.Y);
                    w.Write(g.Width);
                    w.Write(g.Height);
                    w.Write(g.XOffset);
                    w.Write(g.YOffset);
                    w.Write(g.XAdvance);
                }
            });
            return glyphs.Count;
        }
    }
}
