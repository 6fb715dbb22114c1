/*
 * Writes minimal XNB content files (textures, a bitmap font, sound effects) into a content folder
 * and loads them through the game's asset manager on the host's game thread. WriteXnb frames any
 * payload with the XNB header and a single type reader; WriteTexture and WriteSound build on it,
 * and the font and sprite sheet tests add their own data. Render draws with a fresh DrawContext
 * into an offscreen target and returns its pixels, so the drawing tests check exact pixels
 * computed from the glyph and frame layout. The sound tests check duration and play state through
 * the sound service and the player queue.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using NorreTo.Game;
using Xunit;

namespace MatchSolitaire.Tests
{
    /// <summary>
    /// Fonts, sprite sheets and sounds loaded from content files through the game's asset manager.
    /// Each test writes its small content under Content/DrawingTests.
    /// </summary>
    public sealed class DrawingTests
    {
        /// <summary>
        /// Every test does its game work inside Host.Invoke.
        /// </summary>
        private static GameTestHost Host => GameTestHost.Instance;

        /// <summary>
        /// Lies under the test binaries' Content folder, so asset names start with DrawingTests/.
        /// </summary>
        private static readonly string ContentFolder = Path.Combine(AppContext.BaseDirectory, "Content", "DrawingTests");

        [Fact]
        public void BitmapFontFromXnbMeasuresAndDraws()
        {
            // One white 16x16 page; 'A' is the page's left half, 'B' has no pixels but advances.
            WriteTexture("font_0", 16, 16, (x, y) => x < 8 ? Color.White : Color.Transparent);
            // Font payload: one page file name, line height 20, a glyph count of 2, then nine ints
            // per glyph; A takes the page's left 8x16 with offset (1, 2) and advance 10, and B
            // takes the right half with advance 12.
            WriteXnb("font", "NorreTo.GameEngine.BitmapFontReader", w =>
            {
                w.Write(1);
                w.Write("font_0.png");
                w.Write(20);                                            // line height
                w.Write(2);
                // An array mixing chars and ints is an int[], so each character is written as a
                // four-byte int.
                foreach (var glyph in new[] { new[] { 'A', 0, 0, 0, 8, 16, 1, 2, 10 }, new[] { 'B', 0, 8, 0, 8, 16, 0, 0, 12 } })
                {
                    foreach (int value in glyph)
                        w.Write(value);
                }
            });

            Host.Invoke(game =>
            {
                var font = game.Assets.AddBitmapFont("DrawingTests/font", preload: false);
                font.Load();
                var half = font.CreateScale("half", 0.5f);

                // Width is the widest line's advances, 10 + 12 = 22, and height is two lines of 20
                // = 40; the half scale gives 11 by 20.
                Assert.Equal(new Vector2(22, 40), font.MeasureString("AB\nA"));
                Assert.Equal(new Vector2(11, 20), half.MeasureString(new StringBuilder("AB\nA")));

                var pixels = Render(game, 32, 32, context =>
                    context.DrawText(new TextDrawInfo(font) { Text = "BA" }, new Vector2(4, 4), Color.White, Origin.TopLeft, Vector2.One));

                // 'A' lands after B's advance of 12 plus its own offset (1, 2).
                Assert.Equal(Color.White, pixels[(4 + 2 + 5) * 32 + 4 + 12 + 1 + 3]);
                // Column 16 lies just left of A's 1 px offset and column 25 just past its 8 px
                // width, so both stay clear; B's region of the page is transparent, so B draws
                // nothing.
                Assert.Equal(Color.Transparent.A, pixels[(4 + 2 + 5) * 32 + 4 + 12].A);
                Assert.Equal(Color.Transparent.A, pixels[(4 + 2 + 5) * 32 + 4 + 12 + 1 + 8].A);
            });
        }

        [Fact]
        public void NamedRegionOfSpriteSheetDraws()
        {
            // Left half red, right half blue; "blue" was trimmed out of an 8x6 image at (2, 1).
            WriteTexture("sheet", 8, 4, (x, y) => x < 4 ? Color.Red : Color.Blue);
            // blue's frame is the sheet's right 4x4, trimmed and placed at (2, 1) within an 8x6
            // source.
            File.WriteAllText(Path.Combine(ContentFolder, "sheet.json"),
                "{\"frames\": {" +
                "\"red.png\": {\"frame\": {\"x\":0,\"y\":0,\"w\":4,\"h\":4}, \"rotated\": false, \"trimmed\": false}," +
                "\"blue.png\": {\"frame\": {\"x\":4,\"y\":0,\"w\":4,\"h\":4}, \"rotated\": false, \"trimmed\": true," +
                "\"spriteSourceSize\": {\"x\":2,\"y\":1,\"w\":4,\"h\":4}, \"sourceSize\": {\"w\":8,\"h\":6}}}}");

            Host.Invoke(game =>
            {
                var sheet = SpriteSheet.Create(game.Assets, "DrawingTests/sheet");
                var blue = sheet.CreateSprite("blue");
                // The texture is loaded after the sprite is created and before it is drawn.
                sheet.Texture.Load();

                // A trimmed sprite reports its untrimmed source size, 8x6, and an unknown name
                // throws.
                Assert.Equal(new Size(8, 6), blue.Size);
                Assert.Throws<System.Collections.Generic.KeyNotFoundException>(() => sheet.CreateSprite("green"));

                var pixels = Render(game, 16, 16, context =>
                    context.DrawTexture(blue, new Vector2(0, 0), Color.White, Angle.Zero, Origin.TopLeft, Vector2.One));

                // Drawn at (0, 0), the blue 4x4 covers (2, 1) to (5, 4): both corners are blue,
                // while (0, 0) and (6, 1) lie outside it and stay transparent.
                Assert.Equal(Color.Blue, pixels[1 * 16 + 2]);
                Assert.Equal(Color.Blue, pixels[4 * 16 + 5]);
                Assert.Equal(0, pixels[0].A);
                Assert.Equal(0, pixels[1 * 16 + 6].A);
            });
        }

        [Fact]
        public void SoundLoadsAndPlays()
        {
            // 2205 samples at 22050 Hz last 100 ms, which Duration must report.
            WriteSound("click", 22050, 2205);

            Host.Invoke(game =>
            {
                var sound = game.Assets.AddSoundEffect("DrawingTests/click", isBackground: false, isRealTime: true);
                sound.Load();

                Assert.Equal(TimeSpan.FromMilliseconds(100), sound.Duration);
                SoundService.Instance.Play(sound);
                Assert.True(sound.IsPlaying);
                SoundService.Instance.Stop(sound, TimeSpan.Zero);
                Assert.False(sound.IsPlaying);
            });
        }

        [Fact]
        public void LoopingSoundWithLoopMarkerPastItsDataPlays()
        {
            // A tenth of a second of sound whose loop is marked to end at ten seconds.
            WriteSound("loop", 22050, 2205);

            Host.Invoke(game =>
            {
                var sound = game.Assets.AddSoundEffect("DrawingTests/loop",
                    intro: new AudioMarker { Sample = 2205, SampleRate = 44100 },
                    loop: new AudioMarker { Sample = 441000, SampleRate = 44100 }, isRealTime: true);
                sound.Load();

                SoundPlayerQueue.Default.Play(sound, true);
                // Each update asks the instance for more buffers, past the data's end and round the loop.
                for (int i = 0; i < 40; i++)
                    FrameworkDispatcher.Update();

                Assert.True(sound.IsPlaying);
                SoundPlayerQueue.Default.Stop();
                Assert.False(sound.IsPlaying);
            });
        }

        [Fact]
        public void LevelTileDrawsItsRatingStars()
        {
            Host.Invoke(game =>
            {
                // The levels page (Home's third), where each tile shows its rating in a row of stars.
                JobsHomeTests.ShowHomePage(game, 2);
                // Last picks the page's last adventure tile, which is drawn through its own Draw
                // into a 330x170 target.
                var tile = GameTestHost.Descendants(MatchSolitaire.View.SceneManager.JourneyStartScene).OfType<MatchSolitaire.View.AdventureTileView>().Last();

                var pixels = Render(game, 330, 170, context => tile.Draw(context, new GameTime()));

                // The fifth star's middle, and the same row past the stars.
                Assert.NotEqual(pixels[30 * 330 + 300], pixels[30 * 330 + 162]);
            });
        }

        /// <summary>
        /// Draws into a transparent render target with a fresh draw context and returns its pixels.
        /// </summary>
        private static Color[] Render(GameBase game, int width, int height, Action<DrawContext> draw)
        {
            var device = game.GraphicsDevice;
            using var target = new RenderTarget2D(device, width, height);
            var context = new DrawContext(device);
            // The context's content is loaded and unloaded around this one draw.
            context.LoadContent();

            device.SetRenderTarget(target);
            // Clearing to transparent leaves undrawn pixels at alpha 0, which the tests check.
            device.Clear(Color.Transparent);
            context.BeginDraw(Matrix.Identity, 1f);
            draw(context);
            context.EndDraw();
            // The render target is unset before GetData reads it back.
            device.SetRenderTarget(null);
            context.UnloadContent();

            // GetData fills rows top to bottom, so pixel (x, y) is at y * width + x.
            var pixels = new Color[width * height];
            target.GetData(pixels);
            return pixels;
        }

        private static void WriteTexture(string name, int width, int height, Func<int, int, Color> pixel)
        {
            WriteXnb(name, "Microsoft.Xna.Framework.Content.Texture2DReader", w =>
            {
                // Texture payload: surface format, width, height, one mip level, byte count width
                // × height × 4, then RGBA bytes row by row.
                w.Write((int)SurfaceFormat.Color);
                w.Write(width);
                w.Write(height);
                w.Write(1);
                w.Write(width * height * 4);
                for (int y = 0; y < height; y++)
                {
                    for (int x = 0; x < width; x++)
                    {
                        var c = pixel(x, y);
                        w.Write(new[] { c.R, c.G, c.B, c.A });
                    }
                }
            });
        }

        /// <summary>
        /// Silent 16-bit mono PCM.
        /// </summary>
        private static void WriteSound(string name, int sampleRate, int samples)
        {
            WriteXnb(name, "Microsoft.Xna.Framework.Content.SoundEffectReader", w =>
            {
                // An 18-byte WAVEFORMATEX: format tag 1 for PCM, one channel, the sample rate,
                // rate × 2 bytes per second, block align 2, 16 bits and no extra bytes.
                w.Write(18);
                w.Write((short)1);
                w.Write((short)1);
                w.Write(sampleRate);
                w.Write(sampleRate * 2);
                w.Write((short)2);
                w.Write((short)16);
                w.Write((short)0);
                // Data size in bytes, zeroed samples, loop start 0, loop length of all samples and
                // duration in ms, e.g. 2205 × 1000 / 22050 = 100.
                w.Write(samples * 2);
                w.Write(new byte[samples * 2]);
                w.Write(0);
                w.Write(samples);
                w.Write(samples * 1000 / sampleRate);
            });
        }

        private static void WriteXnb(string name, string readerName, Action<BinaryWriter> writePayload)
        {
            Directory.CreateDirectory(ContentFolder);
            using var body = new MemoryStream();
            using (var w = new BinaryWriter(body, Encoding.UTF8, leaveOpen: true))
            {
                w.Write((byte)1);                                       // one reader
                w.Write(readerName);
                // Reader version 0.
                w.Write(0);
                w.Write((byte)0);                                       // no shared resources
                w.Write((byte)1);                                       // the object, read by reader 1
                writePayload(w);
            }

            using var file = new BinaryWriter(File.Create(Path.Combine(ContentFolder, name + ".xnb")));
            // XNB magic, platform byte, format version 5 and flags 0 (uncompressed), followed by
            // the total file size.
            file.Write(new[] { (byte)'X', (byte)'N', (byte)'B', (byte)'d', (byte)5, (byte)0 });
            // The size counts the 10 header bytes, the 6 above plus this int, and then the body.
            file.Write((int)(10 + body.Length));
            file.Write(body.ToArray());
        }
    }
}
