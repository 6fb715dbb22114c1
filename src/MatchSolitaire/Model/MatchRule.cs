using System.Collections.Generic;

namespace MatchSolitaire.Model
{
    /// <summary>
    /// Decides whether cards match and whether a set of stacks makes a match.
    /// </summary>
    public class MatchRule
    {
        private readonly int _matchSize;

        public MatchRule(int matchSize)
        {
            _matchSize = matchSize;
        }

        /// <summary>
        /// Cards match when they have the same value.
        /// </summary>
        public bool Matches(Card card1, Card card2)
        {
            return card1 != null && card2 != null && card1.Value == card2.Value;
        }

        /// <summary>
        /// A match takes the face-up top cards of exactly match-size different columns or free
        /// cells, all of the same value, to the completed stack.
        /// </summary>
        public bool IsMoveValid(IList<CardStack> sources, CardStack destination)
        {
            if (sources == null || destination == null || destination.StackType != CardStackType.Completed)
            {
                return false;
            }

            if (sources.Count != _matchSize)
            {
                return false;
            }

            Card firstCard = null;
            for (int i = 0; i < sources.Count; i++)
            {
                CardStack stack = sources[i];
                if (stack == null || (stack.StackType != CardStackType.Playing && stack.StackType != CardStackType.Freecell))
                {
                    return false;
                }

                for (int j = 0; j < i; j++)
                {
                    if (sources[j] == stack)
                    {
                        return false;
                    }
                }

                Card card = stack.TopCard;
                if (card == null || card.IsFaceDown)
                {
                    return false;
                }

                if (firstCard == null)
                {
                    firstCard = card;
                }
                else if (!this.Matches(firstCard, card))
                {
                    return false;
                }
            }

            return true;
        }
    }
}
