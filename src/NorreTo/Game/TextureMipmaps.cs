using Microsoft.Xna.Framework.Graphics;

namespace NorreTo.Game
{
    /// <summary>
    /// Builds the mip chain for a texture loaded without one, each level the 2×2 average of the
    /// one above, so a texture drawn much smaller than its size does not shimmer.
    /// </summary>
    internal static class TextureMipmaps
    {
        /// <summary>
        /// Returns a new texture with every mip level, or null when the texture already has
        /// levels, is a single pixel, or is not in Color format (compressed data cannot be
        /// averaged).
        /// </summary>
        internal static Texture2D Generate(Texture2D texture)
        {
            if (texture == null || texture.LevelCount > 1 || texture.Format != SurfaceFormat.Color ||
                (texture.Width == 1 && texture.Height == 1))
                return null;

            int width = texture.Width;
            int height = texture.Height;
            var pixels = new byte[width * height * 4];
            texture.GetData(pixels);

            var result = new Texture2D(texture.GraphicsDevice, width, height, true, SurfaceFormat.Color);
            result.SetData(0, null, pixels, 0, pixels.Length);

            for (int level = 1; level < result.LevelCount; level++)
            {
                int levelWidth = System.Math.Max(1, width / 2);
                int levelHeight = System.Math.Max(1, height / 2);
                var levelPixels = new byte[levelWidth * levelHeight * 4];

                for (int y = 0; y < levelHeight; y++)
                {
                    int y0 = System.Math.Min(y * 2, height - 1);
                    int y1 = System.Math.Min(y * 2 + 1, height - 1);
                    for (int x = 0; x < levelWidth; x++)
                    {
                        int x0 = System.Math.Min(x * 2, width - 1);
                        int x1 = System.Math.Min(x * 2 + 1, width - 1);
                        for (int c = 0; c < 4; c++)
                        {
                            int sum = pixels[(y0 * width + x0) * 4 + c] + pixels[(y0 * width + x1) * 4 + c] +
                                      pixels[(y1 * width + x0) * 4 + c] + pixels[(y1 * width + x1) * 4 + c];
                            levelPixels[(y * levelWidth + x) * 4 + c] = (byte)((sum + 2) / 4);
                        }
                    }
                }

                result.SetData(level, null, levelPixels, 0, levelPixels.Length);
                pixels = levelPixels;
                width = levelWidth;
                height = levelHeight;
            }

            return result;
        }
    }
}
