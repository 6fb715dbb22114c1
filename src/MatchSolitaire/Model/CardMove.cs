using System;
using System.Collections.Generic;

namespace MatchSolitaire.Model
{
    /// <summary>
    /// One recorded move: which stacks the cards come from, where they go, and what undo needs to
    /// put the board back.
    /// </summary>
    public sealed class CardMove
    {
        /// <summary>
        /// What undo must restore at a source besides the cards themselves.
        /// </summary>
        [Flags]
        public enum UndoOptions
        {
            None = 0,

            /// <summary>
            /// The move turned up the source's new top card, so undo turns it face down again.
            /// </summary>
            FaceDown = 1
        }

        private CardMove(CardMoveType moveType, List<CardStack> sources, CardStack destination, List<int> sourceIndexes, int cardCount)
        {
            this.MoveType = moveType;
            this.Sources = sources;
            this.Destination = destination;
            this.SourceIndexes = sourceIndexes;
            this.CardCount = cardCount;
        }

        public CardMoveType MoveType { get; }

        /// <summary>
        /// The stacks the cards come from; empty for a deal.
        /// </summary>
        public List<CardStack> Sources { get; }

        /// <summary>
        /// Where the cards go: the completed stack for a match; null for a deal and the power-up
        /// moves.
        /// </summary>
        public CardStack Destination { get; }

        /// <summary>
        /// For CollectCards, the position in each source of the card taken, counted after the cards
        /// taken before it; for ReorderStack, the old position of the card that goes to each
        /// position.
        /// </summary>
        public List<int> SourceIndexes { get; }

        /// <summary>
        /// One flag set per source, recorded when the move turned up a face-down card; null when
        /// it turned up none.
        /// </summary>
        public UndoOptions[] SourceOptions { get; set; }

        /// <summary>
        /// How many cards the move carries: one for a plain move, the match size for a match, the
        /// cards dealt for a deal.
        /// </summary>
        public int CardCount { get; }

        /// <summary>
        /// Moves the top card of one stack onto another.
        /// </summary>
        public static CardMove Move(CardStack source, CardStack destination)
        {
            return new CardMove(CardMoveType.Move, new List<CardStack>(1) { source }, destination, new List<int>(), 1);
        }

        /// <summary>
        /// A match when the destination is the completed stack, otherwise a plain move of the first
        /// source's top card. The sources are copied, so the caller may reuse its list.
        /// </summary>
        public static CardMove Move(IList<CardStack> sources, CardStack destination)
        {
            if (destination != null && destination.StackType == CardStackType.Completed)
            {
                return new CardMove(CardMoveType.Match, new List<CardStack>(sources), destination, new List<int>(), sources.Count);
            }
            return CardMove.Move(sources[0], destination);
        }

        /// <summary>
        /// Deals one card from the stock onto each of the first cardCount columns.
        /// </summary>
        public static CardMove Deal(int cardCount)
        {
            return new CardMove(CardMoveType.Deal, new List<CardStack>(), null, new List<int>(), cardCount);
        }

        /// <summary>
        /// Takes the cards at the given positions to the completed stack; a stack appears once per
        /// card taken from it.
        /// </summary>
        public static CardMove CollectCards(List<CardStack> sources, List<int> sourceIndexes)
        {
            return new CardMove(CardMoveType.CollectCards, new List<CardStack>(sources), null, new List<int>(sourceIndexes), sources.Count);
        }

        /// <summary>
        /// Makes the top card of the stack wild.
        /// </summary>
        public static CardMove MakeCardWild(CardStack stack)
        {
            return new CardMove(CardMoveType.MakeWild, new List<CardStack>(1) { stack }, null, new List<int>(), 1);
        }

        /// <summary>
        /// Reorders a stack: the card at position i comes from old position newOrder[i].
        /// </summary>
        public static CardMove ReorderStack(CardStack stack, List<int> newOrder)
        {
            return new CardMove(CardMoveType.ReorderStack, new List<CardStack>(1) { stack }, null, new List<int>(newOrder), newOrder.Count);
        }

        public override string ToString()
        {
            var text = this.MoveType.ToString() + " " + string.Join(",", this.Sources);
            if (this.Destination != null)
            {
                text += " -> " + this.Destination;
            }
            if (this.MoveType == CardMoveType.Deal)
            {
                text += this.CardCount.ToString(System.Globalization.CultureInfo.InvariantCulture);
            }
            return text;
        }
    }
}
