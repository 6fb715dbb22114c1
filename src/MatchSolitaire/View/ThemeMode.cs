/*
 * Light or dark theme. Light is 0, the default.
 */
namespace MatchSolitaire.View
{
    public enum ThemeMode
    {
        Light,
        Dark
    }
}
