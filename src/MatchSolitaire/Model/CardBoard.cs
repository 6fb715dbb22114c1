using System.Collections.Generic;
using System.Linq;

namespace MatchSolitaire.Model
{
    /// <summary>
    /// Every stack of one game: the completed pile, the playing columns, the free cells and the
    /// stock.
    /// </summary>
    public sealed class CardBoard
    {
        public CardBoard(IEnumerable<CardStack> stacks)
        {
            var stackList = new List<CardStack>(stacks);
            this.CompletedStack = stackList.FirstOrDefault(s => s.StackType == CardStackType.Completed) ?? new CardStack(CardStackType.Completed, 0);
            this.StockStack = stackList.FirstOrDefault(s => s.StackType == CardStackType.Stock) ?? new CardStack(CardStackType.Stock, 0);
            this.PlayingStacks = stackList.Where(s => s.StackType == CardStackType.Playing).OrderBy(s => s.Index).ToArray();
            this.FreeCells = stackList.Where(s => s.StackType == CardStackType.Freecell).OrderBy(s => s.Index).ToArray();
            this.ActiveStacks = this.PlayingStacks.Concat(this.FreeCells).ToArray();

            var allStacks = new List<CardStack> { this.CompletedStack };
            allStacks.AddRange(this.PlayingStacks);
            allStacks.AddRange(this.FreeCells);
            allStacks.Add(this.StockStack);
            this.AllStacks = allStacks.ToArray();
        }

        public CardStack CompletedStack { get; }

        public CardStack StockStack { get; }

        public CardStack[] PlayingStacks { get; }

        public CardStack[] FreeCells { get; }

        /// <summary>
        /// The stacks a card can be played from: the playing columns, then the free cells.
        /// </summary>
        public CardStack[] ActiveStacks { get; }

        /// <summary>
        /// The completed pile, the playing columns, the free cells and the stock, in that order.
        /// </summary>
        public CardStack[] AllStacks { get; }

        public IEnumerable<Card> AllCards
        {
            get
            {
                foreach (var stack in this.AllStacks)
                {
                    foreach (var card in stack.Cards)
                    {
                        yield return card;
                    }
                }
            }
        }
    }
}
