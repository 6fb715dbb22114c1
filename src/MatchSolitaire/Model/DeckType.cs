/*
 * Five deck types, numbered 0 to 4 in declaration order.
 */
namespace MatchSolitaire.Model
{
    public enum DeckType
    {
        MicroDeck,
        MiniDeck,
        HalfDeck,
        FullDeck,
        DoubleDeck
    }
}
