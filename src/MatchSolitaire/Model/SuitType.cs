/*
 * Suit counts numbered 1 to 4. No member is 0, so the default value names none of them.
 */
namespace MatchSolitaire.Model
{
    public enum SuitType
    {
        OneSuit = 1,
        TwoSuits = 2,
        ThreeSuits = 3,
        FourSuits = 4
    }
}
