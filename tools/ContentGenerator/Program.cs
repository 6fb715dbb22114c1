// ContentGenerator: the build-time generator of the game's placeholder content. The repository
// holds no art, sound or font files; this program writes stand-ins for all of them into the
// program's Content folder, from the names the game's own code asks for:
//   - textures as single-colour Texture2D XNBs, of the sizes the code's fixed source rectangles
//     and cell layouts assume;
//   - the two named-region sprite sheets and the animation pages, each a texture XNB plus its
//     region data "<name>.json" (the TexturePacker JSON the engine's SpriteSheetData reads);
//   - every sound effect and voice-over as a silent 16-bit PCM XNB, at least as long as its loop
//     marker;
//   - the bitmap font Fonts/basefont as glyph pages rasterised from Debian's DejaVu Sans
//     (package fonts-dejavu-core), covering every character of the code's string literals
//     and of the language list's names and number separators (the game's TranslationInfo, from
//     .NET's culture data), those DejaVu Sans lacks from Droid Sans Fallback (fonts-droid-fallback),
//     and Effects/msdf as a plain texture-times-colour effect (see Mgfx.cs);
//   - the background images as blank PNGs.
// The level tables under Content/Data are written by tools/LevelDataGenerator with the game's
// own writer.
//
// Usage: dotnet run --project tools/ContentGenerator -- <src folder> <Content folder>
// Nothing it writes is committed.

using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using MatchSolitaire.Localization;

namespace ContentGenerator
{
    internal static class Program
    {
        const string FontFile = "/usr/share/fonts/truetype/dejavu/DejaVuSans.ttf";

        /// <summary>
        /// Draws the characters of the language names that DejaVu Sans lacks (the Chinese name).
        /// </summary>
        const string FallbackFontFile = "/usr/share/fonts/truetype/droid/DroidSansFallbackFull.ttf";

        /// <summary>
        /// The font's distance between baselines: a normal-size line (scale 0.75) is then 27
        /// pixels, the spacing AdventureTileView leaves between its two statistics lines.
        /// </summary>
        const int FontLineHeight = 36;

        /// <summary>
        /// The page size handed to the font effect (MsdfEffect.CreateInstance(5, new Size(256))).
        /// </summary>
        const int FontPageSize = 256;

        /// <summary>
        /// The lowest rate DynamicSoundEffectInstance accepts; silence needs no more.
        /// </summary>
        const int SampleRate = 8000;

        static int Main(string[] args)
        {
            if (args.Length != 2)
            {
                Console.Error.WriteLine("usage: ContentGenerator <src folder> <Content folder>");
                return 2;
            }

            string src = Path.GetFullPath(args[0]);
            string content = Path.GetFullPath(args[1]);
            string themeManager = File.ReadAllText(Path.Combine(src, "MatchSolitaire", "View", "ThemeManager.cs"));

            int count = 0;
            count += WriteEffectAndFont(src, content, themeManager);
            count += WriteTextures(src, content, themeManager);
            count += WriteSpriteSheets(content, themeManager);
            count += WriteAnimations(content, themeManager);
            count += WriteSounds(content, themeManager);
            count += WriteBackgrounds(src, content);

            Console.WriteLine("ContentGenerator: {0} assets in {1}", count, content);
            return 0;
        }

        static string ContentPath(string content, string assetName, string extension)
        {
            return Path.Combine(content, assetName.Replace('/', Path.DirectorySeparatorChar) + extension);
        }

        #region Font and effect

        static int WriteEffectAndFont(string src, string content, string themeManager)
        {
            string effectName = Regex.Match(themeManager, @"AddBitmapFontEffect\(""([^""]+)""").Groups[1].Value;
            Xnb.WriteEffect(ContentPath(content, effectName, ".xnb"), Mgfx.TexturePassThrough(0x4D534446));

            string fontName = Regex.Match(themeManager, @"AddBitmapFont\(""([^""]+)""").Groups[1].Value;
            if (!File.Exists(FontFile))
                throw new FileNotFoundException("The font is rasterised from DejaVu Sans: install the Debian package fonts-dejavu-core.", FontFile);
            if (!File.Exists(FallbackFontFile))
                throw new FileNotFoundException("The Chinese language name is rasterised from Droid Sans Fallback: install the Debian package fonts-droid-fallback.", FallbackFontFile);

            var codePoints = new SortedSet<int>(Enumerable.Range(0x20, 0x7F - 0x20));
            foreach (var file in Directory.EnumerateFiles(src, "*.cs", SearchOption.AllDirectories))
            {
                foreach (int codePoint in StringLiteralCodePoints(File.ReadAllText(file)))
                {
                    if (codePoint >= 0x20)
                        codePoints.Add(codePoint);
                }
            }

            // LanguageView lists each language (AddButton("de")) under its name in itself; numbers
            // are drawn in the language's culture, with its group and decimal separators.
            string languageView = File.ReadAllText(Path.Combine(src, "MatchSolitaire", "View", "LanguageView.cs"));
            var nameCodePoints = new HashSet<int>();
            foreach (Match match in Regex.Matches(languageView, @"AddButton\(""([^""]+)"""))
            {
                var language = TranslationInfo.FromCultureName(match.Groups[1].Value);
                var numberFormat = language.CultureInfo.NumberFormat;
                foreach (Rune rune in (language.NativeName + numberFormat.NumberGroupSeparator + numberFormat.NumberDecimalSeparator).EnumerateRunes())
                    nameCodePoints.Add(rune.Value);
            }
            codePoints.UnionWith(nameCodePoints);

            int glyphCount = FontAtlas.Write(FontFile, FallbackFontFile, nameCodePoints, ContentPath(content, fontName, ""), codePoints, FontLineHeight, FontPageSize);
            Console.WriteLine("ContentGenerator: {0} glyphs of {1} code points in {2}", glyphCount, codePoints.Count, fontName);
            return 2;
        }

        /// <summary>
        /// The characters inside the C# string and character literals of a source file (comments
        /// skipped, escapes decoded); interpolation holes count as text, which only adds glyphs.
        /// </summary>
        static IEnumerable<int> StringLiteralCodePoints(string code)
        {
            int i = 0;
            while (i < code.Length)
            {
                char c = code[i];
                if (c == '/' && i + 1 < code.Length && code[i + 1] == '/')
                {
                    i = code.IndexOf('\n', i);
                    if (i < 0)
                        yield break;
                }
                else if (c == '/' && i + 1 < code.Length && code[i + 1] == '*')
                {
                    i = code.IndexOf("*/", i + 2, StringComparison.Ordinal);
                    if (i < 0)
                        yield break;
                    i += 2;
                }
                else if (c == '"' || c == '\'')
                {
                    bool verbatim = i > 0 && (code[i - 1] == '@' || (i > 1 && code[i - 2] == '@'));
                    char quote = c;
                    i++;
                    var text = new StringBuilder();
                    while (i < code.Length)
                    {
                        char d = code[i];
                        if (verbatim && d == '"' && i + 1 < code.Length && code[i + 1] == '"')
                        {
                            text.Append('"');
                            i += 2;
                        }
                        else if (d == quote)
                        {
                            i++;
                            break;
                        }
                        else if (!verbatim && d == '\\' && i + 1 < code.Length)
                        {
                            char e = code[i + 1];
                            if ((e == 'u' || e == 'x') && i + 5 < code.Length &&
                                int.TryParse(code.Substring(i + 2, 4), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out int value))
                            {
                                text.Append((char)value);
                                i += 6;
                            }
                            else
                            {
                                text.Append(e == 'n' || e == 'r' || e == 't' || e == '0' ? ' ' : e);
                                i += 2;
                            }
                        }
                        else if (d == '\n' && !verbatim)
                        {
                            break;
                        }
                        else
                        {
                            text.Append(d);
                            i++;
                        }
                    }
                    string s = text.ToString();
                    for (int k = 0; k < s.Length; k++)
                    {
                        if (char.IsHighSurrogate(s[k]) && k + 1 < s.Length && char.IsLowSurrogate(s[k + 1]))
                        {
                            yield return char.ConvertToUtf32(s[k], s[k + 1]);
                            k++;
                        }
                        else if (!char.IsSurrogate(s[k]))
                        {
                            yield return s[k];
                        }
                    }
                }
                else
                {
                    i++;
                }
            }
        }

        #endregion

        #region Textures

        /// <summary>
        /// Textures registered with AddTexture. A texture cut into fixed rectangles is as large as
        /// the rectangles reach; a card deck sheet holds CardDeckTheme's four cells side by side;
        /// the others get the sizes below.
        /// </summary>
        static int WriteTextures(string src, string content, string themeManager)
        {
            var cardDeckTheme = File.ReadAllText(Path.Combine(src, "MatchSolitaire", "View", "CardDeckTheme.cs"));
            int cellWidth = int.Parse(Regex.Match(cardDeckTheme, @"CellWidth = (\d+)").Groups[1].Value, CultureInfo.InvariantCulture);
            int cellHeight = int.Parse(Regex.Match(cardDeckTheme, @"CellHeight = (\d+)").Groups[1].Value, CultureInfo.InvariantCulture);

            int count = 0;
            foreach (Match texture in Regex.Matches(themeManager, @"(\w+) = Assets\.AddTexture\(""([^""]+)"""))
            {
                string variable = texture.Groups[1].Value;
                string name = texture.Groups[2].Value;
                string path = ContentPath(content, name, ".xnb");

                int width = 0, height = 0;
                foreach (Match rectangle in Regex.Matches(themeManager, variable + @"\.CreateSprite\(""[^""]*"", new Rectangle\((\d+), (\d+), (\d+), (\d+)\)\)"))
                {
                    var r = rectangle.Groups.Cast<Group>().Skip(1).Select(g => int.Parse(g.Value, CultureInfo.InvariantCulture)).ToArray();
                    width = Math.Max(width, r[0] + r[2]);
                    height = Math.Max(height, r[1] + r[3]);
                }

                Image image;
                if (Regex.IsMatch(themeManager, @"CardDeckTheme\.FromTexture\(" + variable + @"\)"))
                {
                    // Face, selection outline, drop shadow, back.
                    image = new Image(cellWidth * 4, cellHeight);
                    image.Fill(0, 0, cellWidth, cellHeight, 255, 255, 255, 255);
                    image.Fill(cellWidth, 0, cellWidth, cellHeight, 255, 255, 255, 255);
                    image.Fill(cellWidth * 2, 0, cellWidth, cellHeight, 0, 0, 0, 64);
                    image.Fill(cellWidth * 3, 0, cellWidth, cellHeight, 64, 96, 160, 255);
                }
                else if (width > 0)
                {
                    image = Image.Solid(width, height, 200, 200, 210, 255);
                }
                else if (name.EndsWith("/touchpoint", StringComparison.Ordinal))
                {
                    image = Image.Solid(64, 64, 255, 255, 255, 128);
                }
                else if (name.EndsWith("_parallax", StringComparison.Ordinal))
                {
                    // Drawn over the background, so it must let it show through.
                    image = Image.Solid(720, 1280, 0, 0, 0, 0);
                }
                else if (name.EndsWith("_background", StringComparison.Ordinal))
                {
                    image = Image.Solid(720, 1280, 32, 40, 64, 255);
                }
                else
                {
                    // A title tile's size (330x170 at 2x).
                    image = Image.Solid(660, 340, 255, 255, 255, 255);
                }

                Xnb.WriteTexture(path, image);
                count++;
            }
            return count;
        }

        #endregion

        #region Sprite sheets

        struct Cell
        {
            public int Width, Height, X, Y;
        }

        /// <summary>
        /// Sheets made with SpriteSheet.Create. Each scale-9 region gets a cell large enough for its
        /// cap insets; all plain sprites share one cell, character sprites of the collectibles
        /// sheet one of 320x384 (GameOverView draws them about an origin of (160, 384)).
        /// </summary>
        static int WriteSpriteSheets(string content, string themeManager)
        {
            int count = 0;
            foreach (Match sheet in Regex.Matches(themeManager, @"(\w+) = SpriteSheet\.Create\(Assets, ""([^""]+)""\)"))
            {
                string variable = sheet.Groups[1].Value;
                string name = sheet.Groups[2].Value;
                bool collectibles = name.Contains("collectibles", StringComparison.Ordinal);

                var regions = new Dictionary<string, Cell>();
                var cells = new List<Cell>();
                Cell small = new Cell { Width = 64, Height = 64 };
                Cell item = new Cell { Width = 128, Height = 128 };
                Cell character = new Cell { Width = 320, Height = 384 };
                var sharedCells = new List<Cell> { small, item, character };

                var names = new List<(string Name, int[] Caps)>();
                foreach (Match sprite in Regex.Matches(themeManager, @"\b" + variable + @"\.CreateSprite\(""([^""]+)""\)"))
                    names.Add((sprite.Groups[1].Value, null));
                foreach (Match sprite in Regex.Matches(themeManager, @"\b" + variable + @"\.CreateScale9Texture(?:DrawInfo)?\(""([^""]+)"", new Thickness\(([^)]*)\)\)"))
                {
                    var caps = sprite.Groups[2].Value.Split(',').Select(v => int.Parse(v.Trim(), CultureInfo.InvariantCulture)).ToArray();
                    if (caps.Length == 1)
                        caps = new[] { caps[0], caps[0], caps[0], caps[0] };
                    names.Add((sprite.Groups[1].Value, caps));
                }

                // Packed in rows 1024 wide.
                int penX = 0, penY = 0, rowHeight = 0, sheetWidth = 0;
                Func<int, int, Cell> place = (w, h) =>
                {
                    if (penX + w > 1024)
                    {
                        penX = 0;
                        penY += rowHeight;
                        rowHeight = 0;
                    }
                    var cell = new Cell { Width = w, Height = h, X = penX, Y = penY };
                    penX += w;
                    rowHeight = Math.Max(rowHeight, h);
                    sheetWidth = Math.Max(sheetWidth, penX);
                    cells.Add(cell);
                    return cell;
                };
                for (int i = 0; i < sharedCells.Count; i++)
                    sharedCells[i] = place(sharedCells[i].Width, sharedCells[i].Height);

                foreach (var (regionName, caps) in names)
                {
                    if (regions.ContainsKey(regionName) && caps == null)
                        continue;
                    if (caps != null)
                    {
                        int w = Math.Max(64, caps[0] + caps[2] + 2);
                        int h = Math.Max(64, caps[1] + caps[3] + 2);
                        // ThemeManager cuts 130x65 and 65x130 pieces from this region's corner.
                        if (regionName == "button_background")
                        {
                            w = Math.Max(w, 130);
                            h = Math.Max(h, 130);
                        }
                        regions[regionName] = place(w, h);
                    }
                    else if (collectibles && regionName.StartsWith("item_", StringComparison.Ordinal))
                    {
                        regions[regionName] = sharedCells[1];
                    }
                    else if (collectibles)
                    {
                        regions[regionName] = sharedCells[2];
                    }
                    else
                    {
                        regions[regionName] = sharedCells[0];
                    }
                }

                var image = new Image(sheetWidth, penY + rowHeight);
                foreach (var cell in cells)
                    image.Fill(cell.X, cell.Y, cell.Width, cell.Height, 255, 255, 255, 255);
                Xnb.WriteTexture(ContentPath(content, name, ".xnb"), image);
                File.WriteAllText(ContentPath(content, name, ".json"), RegionJson(name, image, regions.Select(r => (r.Key, r.Value)), asArray: false));
                count++;
            }
            return count;
        }

        /// <summary>
        /// TexturePacker's JSON: "frames" as a hash of names or an array with "filename"; nothing
        /// trimmed or rotated.
        /// </summary>
        static string RegionJson(string textureName, Image image, IEnumerable<(string Name, Cell Cell)> regions, bool asArray)
        {
            var json = new StringBuilder();
            json.Append(asArray ? "{\"frames\": [\n" : "{\"frames\": {\n");
            bool first = true;
            foreach (var (name, cell) in regions)
            {
                if (!first)
                    json.Append(",\n");
                first = false;
                string frame = string.Format(CultureInfo.InvariantCulture,
                    "\"frame\": {{\"x\":{0},\"y\":{1},\"w\":{2},\"h\":{3}}}, \"rotated\": false, \"trimmed\": false, " +
                    "\"spriteSourceSize\": {{\"x\":0,\"y\":0,\"w\":{2},\"h\":{3}}}, \"sourceSize\": {{\"w\":{2},\"h\":{3}}}",
                    cell.X, cell.Y, cell.Width, cell.Height);
                if (asArray)
                    json.Append("  {\"filename\": \"").Append(name).Append(".png\", ").Append(frame).Append('}');
                else
                    json.Append("  \"").Append(name).Append(".png\": {").Append(frame).Append('}');
            }
            json.Append(asArray ? "\n],\n" : "\n},\n");
            json.AppendFormat(CultureInfo.InvariantCulture,
                "\"meta\": {{\"image\": \"{0}.png\", \"format\": \"RGBA8888\", \"size\": {{\"w\":{1},\"h\":{2}}}, \"scale\": \"1\"}}\n}}\n",
                Path.GetFileName(textureName), image.Width, image.Height);
            return json.ToString();
        }

        #endregion

        #region Animations

        /// <summary>
        /// Every page named by a SpriteSheetAnimation or SpriteSheetAnimationTexture: one 320x384
        /// frame (the character cell), in the array form.
        /// </summary>
        static int WriteAnimations(string content, string themeManager)
        {
            var pages = new SortedSet<string>(StringComparer.Ordinal);
            foreach (Match animation in Regex.Matches(themeManager, @"new SpriteSheetAnimation(?:Texture)?\((?:new string\[\]\s*\{([^}]*)\}|""([^""]+)"")"))
            {
                if (animation.Groups[2].Success)
                    pages.Add(animation.Groups[2].Value);
                else
                    foreach (Match page in Regex.Matches(animation.Groups[1].Value, @"""([^""]+)"""))
                        pages.Add(page.Groups[1].Value);
            }

            foreach (var page in pages)
            {
                var image = Image.Solid(320, 384, 255, 255, 255, 255);
                Xnb.WriteTexture(ContentPath(content, page, ".xnb"), image);
                var frame = new Cell { Width = 320, Height = 384 };
                File.WriteAllText(ContentPath(content, page, ".json"),
                    RegionJson(page, image, new[] { (Path.GetFileName(page) + "_0000", frame) }, asArray: true));
            }
            return pages.Count;
        }

        #endregion

        #region Sounds

        /// <summary>
        /// Every AddSoundEffect and voice-over name: one second of silence, or, for a sound with a
        /// loop marker, silence up to the marker.
        /// </summary>
        static int WriteSounds(string content, string themeManager)
        {
            var sounds = new SortedDictionary<string, int>(StringComparer.Ordinal);
            foreach (Match sound in Regex.Matches(themeManager, @"AddSoundEffect\(""([^""]+)""((?:[^()]|\([^()]*\))*)\)"))
            {
                int samples = SampleRate;
                var marker = Regex.Match(sound.Groups[2].Value, @"loop: new AudioMarker \{ Sample = (\d+), SampleRate = (\d+) \}");
                if (marker.Success)
                {
                    long sample = long.Parse(marker.Groups[1].Value, CultureInfo.InvariantCulture);
                    long rate = long.Parse(marker.Groups[2].Value, CultureInfo.InvariantCulture);
                    samples = (int)Math.Max(samples, (sample * SampleRate + rate - 1) / rate + 1);
                }
                sounds[sound.Groups[1].Value] = samples;
            }
            foreach (Match voiceOver in Regex.Matches(themeManager, @"_voiceOverManager\.Add\([^,]+, ""([^""]+)""\)"))
                sounds[voiceOver.Groups[1].Value] = SampleRate;

            foreach (var sound in sounds)
                Xnb.WriteSilentSound(ContentPath(content, sound.Key, ".xnb"), SampleRate, sound.Value);
            return sounds.Count;
        }

        #endregion

        #region Backgrounds

        /// <summary>
        /// Every "Backgrounds/….png" the game names, as a small opaque PNG (they are scaled to cover
        /// the window).
        /// </summary>
        static int WriteBackgrounds(string src, string content)
        {
            var names = new SortedSet<string>(StringComparer.Ordinal);
            foreach (var file in Directory.EnumerateFiles(Path.Combine(src, "MatchSolitaire"), "*.cs", SearchOption.AllDirectories))
            {
                foreach (Match background in Regex.Matches(File.ReadAllText(file), @"""(Backgrounds/[^""]+\.png)"""))
                    names.Add(background.Groups[1].Value);
            }
            foreach (var name in names)
                Png.WriteSolid(ContentPath(content, name, ""), 16, 16, 24, 32, 48);
            return names.Count;
        }

        #endregion
    }
}
