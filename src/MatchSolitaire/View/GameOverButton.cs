/*
 * Game over buttons. None is 0, the default, and the others are 1 to 4.
 */
namespace MatchSolitaire.View
{
    public enum GameOverButton
    {
        None = 0,

        Next = 1,
        Quit = 2,
        Replay = 3,
        Reward = 4
    }
}
