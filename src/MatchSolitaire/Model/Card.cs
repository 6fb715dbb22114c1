using System;

namespace MatchSolitaire.Model
{
    /// <summary>
    /// One playing card. Cards are shared by reference between the stacks, the moves and the
    /// view, so flags set on a card are seen everywhere it is reached from.
    /// </summary>
    public sealed partial class Card
    {
        private static readonly string[] ValueNames = { "", "A", "2", "3", "4", "5", "6", "7", "8", "9", "10", "J", "Q", "K" };

        public Card(CardSuit suit, CardValue value, CollectibleId collectibleId = CollectibleId.None)
        {
            this.Suit = suit;
            this.Value = value;
            this.CollectibleId = collectibleId;
        }

        public CardSuit Suit { get; }

        public CardValue Value { get; }

        /// <summary>
        /// Identifies the suit and value, from 0 to 51; cards of the same suit and value share it,
        /// so the solver treats them as interchangeable. It is never 255.
        /// </summary>
        public byte Id => (byte)(((int)this.Suit * 13) + (int)this.Value - 1);

        public bool IsFaceDown { get; set; }

        /// <summary>
        /// A wild card can be stacked on any card, and any card on it.
        /// </summary>
        public bool IsWild { get; set; }

        /// <summary>
        /// A blocker cannot be moved; it leaves its column only in a match.
        /// </summary>
        public bool IsBlocker { get; set; }

        /// <summary>
        /// A planter can only be moved to an empty stack.
        /// </summary>
        public bool IsPlanter { get; set; }

        public CollectibleId CollectibleId { get; set; }

        /// <summary>
        /// The 1-based position in the dealt deck, or 0 when the card was not dealt from a deck.
        /// </summary>
        public int DeckIndex { get; set; }

        /// <summary>
        /// Whether this card's value comes right after the other card's value, King then Ace.
        /// </summary>
        public bool Follows(Card other)
        {
            return other != null && this.Value == other.GetFollowingValue();
        }

        /// <summary>
        /// Whether this card's value comes right before the other card's value, King then Ace.
        /// </summary>
        public bool Precedes(Card other)
        {
            return other != null && this.Value == other.GetPrecedingValue();
        }

        /// <summary>
        /// The next value up, wrapping from King to Ace.
        /// </summary>
        public CardValue GetFollowingValue()
        {
            return this.Value == CardValue.King ? CardValue.Ace : this.Value + 1;
        }

        /// <summary>
        /// The next value down, wrapping from Ace to King.
        /// </summary>
        public CardValue GetPrecedingValue()
        {
            return this.Value == CardValue.Ace ? CardValue.King : this.Value - 1;
        }

        /// <summary>
        /// The short name of a value: A, 2 to 10, J, Q or K.
        /// </summary>
        public static string GetValueName(CardValue value)
        {
            int index = (int)value;
            if (index < 1 || index >= ValueNames.Length)
            {
                throw new ArgumentOutOfRangeException(nameof(value));
            }
            return ValueNames[index];
        }

        public override string ToString()
        {
            return FormattableString.Invariant($"{GetValueName(this.Value)}{this.Suit.ToString()[0]}{(this.IsFaceDown ? "*" : "")}");
        }
    }
}
