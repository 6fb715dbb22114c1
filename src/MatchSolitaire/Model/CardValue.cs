/*
 * Card ranks whose numbers equal their face values, Ace as 1 through King as 13, so casting to int
 * gives the rank.
 */
namespace MatchSolitaire.Model
{
    public enum CardValue
    {
        Ace = 1,
        Two = 2,
        Three = 3,
        Four = 4,
        Five = 5,
        Six = 6,
        Seven = 7,
        Eight = 8,
        Nine = 9,
        Ten = 10,
        Jack = 11,
        Queen = 12,
        King = 13
    }
}
