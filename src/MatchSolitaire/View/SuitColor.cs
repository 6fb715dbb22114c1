using Microsoft.Xna.Framework;

namespace MatchSolitaire.View
{
    /// <summary>
    /// The base colour of one suit in a deck style, one shade for each theme mode.
    /// </summary>
    public sealed class SuitColor
    {
        public SuitColor(Color lightBaseColor, Color darkBaseColor)
        {
            LightBaseColor = lightBaseColor;
            DarkBaseColor = darkBaseColor;
        }

        public Color LightBaseColor { get; }

        public Color DarkBaseColor { get; }

        public Color GetBaseColor(ThemeMode mode)
        {
            return mode == ThemeMode.Dark ? DarkBaseColor : LightBaseColor;
        }
    }
}
