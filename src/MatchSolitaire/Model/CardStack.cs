using System.Collections.Generic;

namespace MatchSolitaire.Model
{
    /// <summary>
    /// An ordered pile of cards: index 0 is the bottom card and Count-1 the top card.
    /// </summary>
    public sealed class CardStack
    {
        private readonly List<Card> _cards = new List<Card>();

        public CardStack(CardStackType type, int index)
        {
            this.StackType = type;
            this.Index = index;
        }

        public CardStackType StackType { get; }

        /// <summary>
        /// The position of this stack among the stacks of its type.
        /// </summary>
        public int Index { get; }

        public int Count => _cards.Count;

        /// <summary>
        /// The cards from bottom to top.
        /// </summary>
        public IReadOnlyList<Card> Cards => _cards;

        /// <summary>
        /// The top card, or null when the stack is empty.
        /// </summary>
        public Card TopCard => _cards.Count > 0 ? _cards[_cards.Count - 1] : null;

        /// <summary>
        /// The bottom card, or null when the stack is empty.
        /// </summary>
        public Card BottomCard => _cards.Count > 0 ? _cards[0] : null;

        /// <summary>
        /// How many cards one deal from this stock puts out.
        /// </summary>
        public int DealCardCount { get; set; }

        public void Add(Card card)
        {
            _cards.Add(card);
        }

        /// <summary>
        /// Takes the top card off the stack.
        /// </summary>
        public Card Remove()
        {
            return this.RemoveAt(_cards.Count - 1);
        }

        public Card RemoveAt(int index)
        {
            Card card = _cards[index];
            _cards.RemoveAt(index);
            return card;
        }

        public void InsertAt(int index, Card card)
        {
            _cards.Insert(index, card);
        }

        public void SetAt(int index, Card card)
        {
            _cards[index] = card;
        }

        public Card GetAt(int index)
        {
            return _cards[index];
        }

        /// <summary>
        /// The card the given depth below the top: 0 is the top card.
        /// </summary>
        public Card GetTopCard(int depth)
        {
            int index = _cards.Count - 1 - depth;
            return index >= 0 ? _cards[index] : null;
        }

        /// <summary>
        /// The cards from top to bottom.
        /// </summary>
        public IEnumerable<Card> EnumerateCardsTopDown()
        {
            for (int i = _cards.Count - 1; i >= 0; i--)
            {
                yield return _cards[i];
            }
        }

        public override string ToString()
        {
            return this.StackType.ToString() + this.Index;
        }
    }
}
