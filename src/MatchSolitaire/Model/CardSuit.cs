/*
 * Four card suits, numbered 0 to 3 in the order Diamonds, Spades, Hearts, Clubs.
 */
namespace MatchSolitaire.Model
{
    public enum CardSuit
    {
        Diamonds,
        Spades,                
        Hearts,
        Clubs
    }
}
