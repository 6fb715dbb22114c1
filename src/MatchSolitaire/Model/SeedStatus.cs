/*
 * Solvability of a seed. NotInitialized is -1, so the default value 0 is Unknown.
 */
namespace MatchSolitaire.Model
{
    public enum SeedStatus
    {
        NotInitialized = -1,
        Unknown,
        KnownSolvable,
        KnownUnsolvable
    }

}
