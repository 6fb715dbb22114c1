/*
 * Strategies a game solver can use. Default is 0.
 */
namespace MatchSolitaire.Model
{
    public enum GameSolverAlgorithm
    {
        Default,
        BreadthFirst,
        MatchFirst,
    }
}
