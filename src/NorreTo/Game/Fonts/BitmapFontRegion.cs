using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;

namespace NorreTo.Game.Fonts
{
    /// <summary>
    /// Represents a region on the texture of a bitmap font.
    /// </summary>
    public sealed class BitmapFontRegion
    {
        /// <summary>
        /// The texture the region is located within.
        /// </summary>
        public readonly Texture2D Texture;

        /// <summary>
        /// The region of the character.
        /// </summary>
        public readonly Rectangle SourceRectangle;

        /// <summary>
        /// The character the region represents.
        /// </summary>
        public readonly int Character;

        /// <summary>
        /// The x offset to use when positioning this character.
        /// </summary>
        public readonly int XOffset;

        /// <summary>
        /// The y offset to use when positioning this character.
        /// </summary>
        public readonly int YOffset;

        /// <summary>
        /// The amount to move the horizontal distance after drawing this character.
        /// </summary>
        public readonly int XAdvance;

        /// <summary>
        /// Constructs an immutable BitmapFontRegion with the supplied values.
        /// </summary>
        /// <param name="texture"> The texture the character is on.</param>
        /// <param name="sourceRectangle"> The bounds of the character on the texture.</param>
        /// <param name="character"> The character the region represents.</param>
        /// <param name="xOffset"> The x offset to use.</param>
        /// <param name="yOffset"> The y offset to use.</param>
        /// <param name="xAdvance"> The amount to move the horizontal distance after drawing this character.</param>
        public BitmapFontRegion(Texture2D texture, Rectangle sourceRectangle, int character, int xOffset, int yOffset, int xAdvance)
        {
            // Values are stored as given; nothing checks that SourceRectangle lies inside Texture
            // or that its sizes are positive.
            Texture = texture;
            SourceRectangle = sourceRectangle;
            Character = character;
            XOffset = xOffset;
            YOffset = yOffset;
            XAdvance = xAdvance;
        }

        /// <summary>
        /// Width is the glyph image width from SourceRectangle, not its spacing; the step to the
        /// next character is XAdvance, which can differ from it.
        /// </summary>
        public int Width => SourceRectangle.Width;

        /// <summary>
        /// Height is the glyph image height only; line spacing is kept on the font, not on the
        /// region.
        /// </summary>
        public int Height => SourceRectangle.Height;
    }
}
