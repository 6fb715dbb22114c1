namespace MatchSolitaire.Model
{
    /// <summary>
    /// Decides whether the top card of one stack may be moved onto another.
    /// </summary>
    public class MoveRule
    {
        public MoveRule()
        {
        }

        /// <summary>
        /// Only the face-up top card of a column or free cell moves, and never a blocker. A free
        /// cell takes a card only when empty. An empty column takes any card; otherwise the card
        /// must build on the column's face-up top card, and a planter goes only to an empty stack.
        /// </summary>
        public bool IsMoveValid(CardStack from, CardStack to)
        {
            if (from == null || to == null || from == to)
            {
                return false;
            }

            if (!IsActiveStack(from) || !IsActiveStack(to))
            {
                return false;
            }

            Card card = from.TopCard;
            if (card == null || card.IsFaceDown || card.IsBlocker)
            {
                return false;
            }

            if (to.StackType == CardStackType.Freecell)
            {
                return to.Count == 0;
            }

            Card toCard = to.TopCard;
            if (toCard == null)
            {
                return true;
            }

            if (card.IsPlanter || toCard.IsFaceDown)
            {
                return false;
            }

            return CanBuild(card, toCard);
        }

        /// <summary>
        /// Whether either card can be placed on the other: the same suit and neighbouring values,
        /// King and Ace included, or either card wild.
        /// </summary>
        public static bool CanBuild(Card card1, Card card2)
        {
            if (card1 == null || card2 == null)
            {
                return false;
            }

            if (card1.IsWild || card2.IsWild)
            {
                return true;
            }

            return card1.Suit == card2.Suit && (card1.Follows(card2) || card1.Precedes(card2));
        }

        private static bool IsActiveStack(CardStack stack)
        {
            return stack.StackType == CardStackType.Playing || stack.StackType == CardStackType.Freecell;
        }
    }
}
