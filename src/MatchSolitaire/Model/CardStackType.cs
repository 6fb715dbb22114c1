/*
 * Kinds of card stack, numbered 0 to 3: Completed, Playing, Freecell, Stock.
 */
namespace MatchSolitaire.Model
{
    public enum CardStackType
    {
        Completed,
        Playing,
        Freecell,
        Stock
    }
}
