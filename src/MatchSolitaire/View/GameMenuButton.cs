/*
 * Game menu buttons. None is 0, the default, and the others are 1 to 6.
 */
namespace MatchSolitaire.View
{
    public enum GameMenuButton
    {
        None = 0,

        SkipGame = 1,
        Restart = 2,
        Quit = 3,
        Solve = 4,
        Hint = 5,
        Difficulty = 6
    }
}
