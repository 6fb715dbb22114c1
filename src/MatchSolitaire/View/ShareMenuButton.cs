/*
 * Share menu buttons. None is 0, the default, and the others are 1 to 4.
 */
namespace MatchSolitaire.View
{
    internal enum ShareMenuButton
    {
        None = 0,

        ShareLink = 1,
        ShareSolution = 2,
        ShareNotation = 3,
        ChangeDifficulty = 4
    }

}
