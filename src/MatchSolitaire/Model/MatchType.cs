/*
 * Match sizes numbered 2, 3 and 4 to fit their names, so casting to int gives the size.
 */
namespace MatchSolitaire.Model
{
    public enum MatchType
    {
        Match2 = 2,
        Match3 = 3,
        Match4 = 4
    }
}
