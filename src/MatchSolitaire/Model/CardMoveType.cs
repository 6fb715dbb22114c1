/*
 * Kinds of card move, from a plain Move through Deal to ReorderStack.
 */
namespace MatchSolitaire.Model
{
	public enum CardMoveType
	{
		Move,
		
		Match,
		Deal,

        CollectCards,
        MakeWild,

        ReorderStack
    }
}
