/*
 * Solver outcomes. None is 0, so a default value holds no result.
 */
namespace MatchSolitaire.Model
{
    public enum GameSolverResultCode
    {
        None,
        Success,
        Unsolvable,
        Timeout,
        OutOfMoves,
        ExceededResourceLimit
    }

}
