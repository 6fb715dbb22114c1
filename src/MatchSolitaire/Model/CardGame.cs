/*
 * Runs one game of a solitaire where cards are removed in matching groups. It builds a board of
 * playing columns, freecells, a completed pile and a stock, fills it from a seeded shuffle, and
 * then checks, applies, undoes and redoes moves against that board. Create builds empty stacks,
 * and Generate then builds the deck, marks blockers, planters and collectibles, and passes the
 * deck to Deal. Restore instead takes saved stacks and rebuilds the counters through
 * UpdateInternalState. Move, Undo and Redo share one move history and keep the match counters and
 * completion flag in step with the cards they move. EnumerateUniqueMoves and GetMatchCombinations
 * reuse instance buffers, so their results must be used before either is called again.
 */
using System;
using System.Collections.Generic;
using NorreTo.Diagnostics;
using NorreTo.PlatformServices;

namespace MatchSolitaire.Model
{
    /// <summary>
    /// Instances come only from Create or Restore, because the constructor is private; both set
    /// Board before anything reads it.
    /// </summary>
    public sealed class CardGame
    {
        #region Private Fields

        /// <summary>
        /// Decides whether the top card of one stack may go onto another; used by both CanMove
        /// overloads, Move and EnumerateUniqueMoves.
        /// </summary>
        private MoveRule _moveRule;
        /// <summary>
        /// Built with the match size; checks single card pairs in EnumerateUniqueMoves and whole
        /// Match moves in CanMove and Move.
        /// </summary>
        private MatchRule _matchRule;
        /// <summary>
        /// Undo/redo history shared by Move, Undo, Redo and the restore methods; MoveCount,
        /// RedoCount and the statistics all read from it.
        /// </summary>
        private CardMoveStack _moves;
        /// <summary>
        /// In ItemCollect games these two counters count collectible cards; otherwise they count
        /// finished groups of MatchSize cards, e.g. 26 groups of 4 give 26 remaining at the start.
        /// </summary>
        private int _matchesCompleteCount;
        private int _matchesRemainingCount;
        /// <summary>
        /// Total cards dealt; IsComplete in restored non-ItemCollect games compares the completed
        /// pile against it.
        /// </summary>
        private int _cardCount;
        private bool _isComplete;
        public readonly CardGameParameters Parameters;
        /// <summary>
        /// Backing value for HintLevel, whose setter also clears IsPerfect.
        /// </summary>
        private int _hintLevel;
        /// <summary>
        /// Reused by EnumerateUniqueMoves to gather stacks whose top card matches the current card,
        /// so enumeration allocates no new list.
        /// </summary>
        private List<CardStack> _tempMatchStacks = new List<CardStack>(32);
        /// <summary>
        /// Fixed-length buffer of MatchSize slots that GetMatchCombinations fills in place; created
        /// lazily on first enumeration.
        /// </summary>
        private List<CardStack> _matchCombinations;
        /// <summary>
        /// Explicit index stack for GetMatchCombinations, kept as a field so the combination walk
        /// does not allocate.
        /// </summary>
        private readonly Stack<int> _CombinationsStack = new Stack<int>(64);

        #endregion

        #region Constructor/Reset

        private CardGame(CardGameParameters parameters)
        {
            // A null parameter set is rejected before any property is copied from it.
            if (parameters == null)
            {
                throw new ArgumentNullException("parameters");
            }

            this.Parameters = parameters;
            this.MatchSize = parameters.MatchSize;
            this.SuitCount = parameters.SuitCount;
            this.ColumnCount = parameters.ColumnCount;
            this.DeckCount = parameters.DeckCount;
            this.GameType = parameters.GameType;

            // Fresh rule objects and an empty history; the match rule needs the match size to
            // judge whole groups.
            _moveRule = new MoveRule();
            _matchRule = new MatchRule(parameters.MatchSize);
            _moves = new CardMoveStack();
            _matchesCompleteCount = 0;
            _matchesRemainingCount = 0;
            _cardCount = 0;
            this._isComplete = false;
            // A game starts perfect; undo, a positive hint level and the powerup move types
            // (CollectCards, MakeWild, ReorderStack) clear this, and nothing sets it back.
            this.IsPerfect = true;
        }

        public static CardGame Create(CardGameParameters parameters)
        {
            CardGame game = new CardGame(parameters);
            // Leaves every stack empty; cards appear only once Generate or Deal is called.
            game.CreateBoard();
            return game;
        }

        public static CardGame Restore(CardGameParameters parameters, int seed, List<CardStack> stacks, List<CollectibleId> collectibleIds, bool isPerfect, int hintLevel)
        {
            CardGame game = new CardGame(parameters);
            // Seed, Board and CollectibleIds must be set before UpdateInternalState, which reads
            // all three.
            game.Seed = seed;
            game.Board = new CardBoard(stacks);
            game.CollectibleIds = collectibleIds;
            game.IsPerfect = isPerfect;
            // Setting a hint level above zero clears IsPerfect again, so isPerfect true with
            // hintLevel 1 still ends up not perfect.
            game.HintLevel = hintLevel;
            game.UpdateInternalState();
            return game;
        }

        public void RestoreMove(CardMove move)
        {
            // Puts a saved move on the history without moving any cards; the restored stacks are
            // taken as they are.
            _moves.Push(move);

            if (!HasMadeMoves)
            {
                HasMadeMoves = true;
            }
        }

        public void RestoreRedoCount(int count)
        {
            // A positive redo count marks the game as played, even when no undoable move was
            // pushed.
            _moves.RedoCount = count;
            if (count > 0 && !HasMadeMoves)
            {
                this.HasMadeMoves = true;
            }
        }

        /// <summary>
        /// Rebuilds every derived value from the restored board: stock deal size, starting stock
        /// count, match counters, completion, HasMadeMoves and the single suit.
        /// </summary>
        private void UpdateInternalState()
        {
            CardGame game = this;

            // update stock deal count
            game.Board.StockStack.DealCardCount = this.Board.PlayingStacks.Length;

            // update starting stock count
            int startingStockCount = 0;
            // Same formula as CreateBoard. Example: DeckCount 26, MatchSize 4, ColumnCount 10
            // gives 104 cards and a half deal of ceil(5.2) = 6 rows, so 44 cards start in the
            // stock; a Closed game deals one row fewer, leaving 54.
            if (this.GameType.HasFlag(GameType.HalfDeal))
            {
                int dealRemainder = this.DeckCount * this.MatchSize;
                int halfDealCount = CardGame.GetHalfDealCount(dealRemainder, this.ColumnCount);
                if (this.IsClosed)
                {
                    halfDealCount--;
                }
                startingStockCount = dealRemainder - halfDealCount * this.ColumnCount;
            }
            this.StartingStockCount = startingStockCount;

            // item collect counts
            if (this.GameType.HasFlag(GameType.ItemCollect))
            {
                // Without a collectible list the collectible total is zero.
                int collectibleCount = game.CollectibleIds?.Count ?? 0;
                int movesRemainingCount = 0;
                int cardCount = 0;
                // Counts the cards on the board that still carry a collectible; each one is a
                // match still to be made.
                foreach (var card in this.Board.AllCards)
                {
                    if (card.CollectibleId != CollectibleId.None)
                    {
                        movesRemainingCount++;
                    }
                    cardCount++;
                }
                game._matchesRemainingCount = movesRemainingCount;
                // Collected so far is the list size minus what still sits on cards, e.g. 5
                // collectibles with 2 still on cards gives 3 complete and 2 remaining.
                game._matchesCompleteCount = collectibleCount - movesRemainingCount;
                game._cardCount = cardCount;
                game._isComplete = movesRemainingCount == 0;
            } // regular match counts
            else
            {
                // Integer division, so a completed pile of 9 cards with MatchSize 4 counts 2
                // matches.
                game._matchesCompleteCount = game.Board.CompletedStack.Count / this.MatchSize;
                game._matchesRemainingCount = game.DeckCount - game._matchesCompleteCount;
                game._cardCount = game.DeckCount * this.MatchSize;
                // Complete only when every card of the DeckCount × MatchSize total is on the
                // completed pile.
                game._isComplete = game.Board.CompletedStack.Count == game._cardCount;
            }

            // state
            game.HasMadeMoves = _moves.Count != 0;
            // Single-suit games take their suit from the seed, the same way Generate does when no
            // suit override is given.
            if (game.SuitCount <= 1)
            {
                game.SingleSuit = (CardSuit) this.GetSingleCardSuit();
            }
        }

        private int GetSingleCardSuit()
        {
            // Keeps the low two bits of the seed, giving a suit number from 0 to 3; seed 13 gives
            // 1.
            return this.Seed & 3;
        }

        #endregion

        #region Player Accessible Properties

        /// <summary>
        /// Random number generator seed.
        /// </summary>
        public int Seed { get; private set; }

        /// <summary>
        /// Collectibles associated with this game.
        /// </summary>
        public List<CollectibleId> CollectibleIds { get; private set; }

        /// <summary>
        /// Whole Game Board.
        /// </summary>
        public CardBoard Board { get; private set; }

        /// <summary>
        /// How many cards match to make a complete.
        /// </summary>
        public int MatchSize { get; private set; }

        /// <summary>
        /// How many different suits or colors are in play.
        /// </summary>
        public int SuitCount { get; private set; }

        /// <summary>
        /// For single suit games, this is the suit that the game is played in
        /// </summary>
        public CardSuit SingleSuit { get; set; }

        /// <summary>
        /// How many decks to include.
        /// </summary>
        public int DeckCount { get; private set; }

        /// <summary>
        /// Number of moves that have been made.
        /// </summary>
        public int MoveCount => _moves.UndoCount;

        /// <summary>
        /// Number of moves that have been made this session
        /// </summary>
        public int SessionMoveCount { get; private set; }

        /// <summary>
        /// How many redoable moves have been stored.
        /// </summary>
        public int RedoCount => _moves.RedoCount;

        /// <summary>
        /// Whether any moves besides Deal have been successfully made.
        /// </summary>
        public bool HasMadeMoves { get; private set; }

        /// <summary>
        /// Whether this game has been played perfectly.
        /// Undos, hints and powerups make the game no longer perfect.
        /// </summary>
        public bool IsPerfect { get; private set; }

        /// <summary>
        /// The number of columns that this puzzle generates
        /// </summary>
        public int ColumnCount { get; private set; }

        /// <summary>
        /// The GameType for the puzzle
        /// </summary>
        public GameType GameType { get; private set; }

        /// <summary>
        /// The number of cards in the StockStack at the start game.
        /// This is used for computing score.
        /// </summary>
        public int StartingStockCount { get; private set; }

        /// <summary>
        /// If this game uses a Stock for extra free play.
        /// </summary>
        public bool HasStock
        {
            get
            {
                // When true, Deal sends every card to the stock first and then deals half of them
                // back out in rows.
                return this.GameType.HasFlag(GameType.HalfDeal);
            }
        }

        /// <summary>
        /// If this game has any Blockers.
        /// </summary>
        public bool HasBlockers
        {
            get
            {
                return this.GameType.HasFlag(GameType.Blockers);
            }
        }

        /// <summary>
        /// If this game has any Planters.
        /// </summary>
        public bool HasPlanters
        {
            get
            {
                return this.GameType.HasFlag(GameType.Planters);
            }
        }

        /// <summary>
        /// If this game deals its cards face down.
        /// </summary>
        public bool IsClosed
        {
            get
            {
                // Closed games deal face down and deal one row fewer at the start.
                return this.GameType.HasFlag(GameType.Closed);
            }
        }

        #endregion

        #region Properties
        /// <summary>
        /// Whether the game has been completed.
        /// </summary>
        public bool IsComplete
        {
            get { return _isComplete; }
        }

        /// <summary>
        /// Returns the number of times a match has occurred
        /// </summary>
        public int MatchesCompleteCount => _matchesCompleteCount;

        /// <summary>
        /// Returns the number of matchs remaining in a game (how much work is left to do to complete)
        /// </summary>
        public int MatchesRemainingCount => _matchesRemainingCount;

        /// <summary>
        /// The hint level used for the hints to this game.
        /// </summary>
        public int HintLevel
        {
            get
            {
                return _hintLevel;
            }
            // Any positive value clears IsPerfect for good; setting the level back to 0 does not
            // restore it.
            set
            {
                _hintLevel = value;
                if (value > 0)
                {
                    this.IsPerfect = false;
                }
            }
        }

        #endregion

        #region Move Rules
        /// <summary>
        /// Pair test between two single cards, used when gathering match candidates.
        /// </summary>
        public bool Matches(Card card1, Card card2)
        {
            return _matchRule.Matches(card1, card2);
        }

        public bool CanMove(CardStack from, CardStack to)
        {
            return _moveRule.IsMoveValid(from, to);
        }
        #endregion

        #region Validating Moves
        /// <summary>
        /// Runs the same checks as Move without changing anything. A Deal needs at least CardCount
        /// cards in the stock, a Move checks only its first source, and the three powerup types are
        /// always accepted here, although Move can still refuse MakeWild when the top card is
        /// missing or already wild.
        /// </summary>
        public bool CanMove(CardMove move)
        {
            bool valid = false;
            CardMoveType moveType = move.MoveType;
            if (moveType == CardMoveType.Deal)
            {
                if (Board.StockStack.Count >= move.CardCount)
                {
                    valid = true;
                }
            }
            else if (moveType == CardMoveType.Move)
            {
                if (_moveRule.IsMoveValid(move.Sources[0], move.Destination))
                {
                    valid = true;
                }
            }
            else if (moveType == CardMoveType.Match)
            {
                if (_matchRule.IsMoveValid(move.Sources, move.Destination))
                {
                    valid = true;
                }
            }
            else if (moveType == CardMoveType.CollectCards)
            {
                valid = true;
            }
            else if (moveType == CardMoveType.MakeWild)
            {
                valid = true;
            }
            else if (moveType == CardMoveType.ReorderStack)
            {
                valid = true;
            }
            return valid;
        }
        #endregion

        #region Move Cards
        /// <summary>
        /// Works in two phases: checking the move and adjusting match counters, then moving the
        /// cards. With isRedo the cards move but the move is not pushed again, because Redo has
        /// already moved it within the history.
        /// </summary>
        public bool Move(CardMove move, bool isRedo = false)
        {
            bool valid = false;

            CardMoveType moveType = move.MoveType;

            // validation
            if (moveType == CardMoveType.Deal)
            {
                // Dealing needs at least as many stock cards as the move's CardCount.
                if (Board.StockStack.Count >= move.CardCount)
                {
                    valid = true;
                }
            }
            else if (moveType == CardMoveType.Move)
            {
                if (_moveRule.IsMoveValid(move.Sources[0], move.Destination))
                {
                    valid = true;
                }
            }
            else if (moveType == CardMoveType.Match)
            {
                if (_matchRule.IsMoveValid(move.Sources, move.Destination))
                {
                    // Counters change before the cards move, because in ItemCollect games
                    // CountMatches reads the top cards still on the source stacks.
                    int removedCardCount = CountMatches(move);
                    _matchesCompleteCount += removedCardCount;
                    _matchesRemainingCount -= removedCardCount;
                    valid = true;
                }
            }
            else if (moveType == CardMoveType.CollectCards)
            {
                // Powerup moves clear IsPerfect and are always accepted at this stage.
                this.IsPerfect = false;
                // Counted before removal for the same reason as a Match: CountMatches reads the
                // cards at their source indexes.
                int removedCardCount = CountMatches(move);
                _matchesCompleteCount += removedCardCount;
                _matchesRemainingCount -= removedCardCount;
                valid = true;
            }
            else if (moveType == CardMoveType.MakeWild)
            {
                this.IsPerfect = false;
                valid = true;
            }
            else if (moveType == CardMoveType.ReorderStack)
            {
                this.IsPerfect = false;
                valid = true;
            }

            if (valid)
            {
                // apply
                if (moveType == CardMoveType.Deal)
                {
                    // The deal builds and pushes its own Deal move using the number of cards it
                    // really moved, rather than pushing the move passed in.
                    this.DealNextRow(isRedo: isRedo);
                }
                else if (moveType == CardMoveType.Move || moveType == CardMoveType.Match)
                {
                    bool hasFlippedCard = false;
                    // One flag slot per source; the array is stored on the move only when at least
                    // one card was turned up, so SourceOptions otherwise stays as it was.
                    CardMove.UndoOptions[] undoOptions = new CardMove.UndoOptions[move.Sources.Count];

                    // Each source gives up its top card and the destination receives them in
                    // source order; Undo walks the sources in reverse to take them back off.
                    for (int h = 0; h < move.Sources.Count; h++)
                    {
                        CardStack sourceStack = move.Sources[h];
                        Card card = sourceStack.Remove();
                        move.Destination.Add(card);

                        // if moved onto the completed stack, then remove collectible id if the game doesn't support it
                        if (move.Destination.StackType == CardStackType.Completed &&
                            card.CollectibleId != CollectibleId.None &&
                            !this.GameType.HasFlag(GameType.ItemCollect))
                        {
                            card.CollectibleId = CollectibleId.None;
                        }

                        // Removing a card can expose a face-down card in a playing column; it is
                        // turned up and flagged so Undo can turn it back down.
                        if (sourceStack.StackType == CardStackType.Playing)
                        {
                            Card topCard = sourceStack.TopCard;
                            if (topCard != null && topCard.IsFaceDown)
                            {
                                hasFlippedCard = true;
                                undoOptions[h] |= CardMove.UndoOptions.FaceDown; // find which source has flipped
                                topCard.IsFaceDown = false;
                            }
                        }
                    }

                    if (hasFlippedCard)
                    {
                        move.SourceOptions = undoOptions;
                    }

                    PushMoveOntoStack(move, isRedo);
                    // A plain Move leaves the counters unchanged, so only a Match or collection
                    // can bring the remaining count to zero.
                    _isComplete = _matchesRemainingCount <= 0;
                }
                else if (moveType == CardMoveType.CollectCards)
                {
                    bool hasFlippedCard = false;
                    CardMove.UndoOptions[] undoOptions = new CardMove.UndoOptions[move.Sources.Count];

                    for (int h = 0; h < move.Sources.Count; h++)
                    {
                        CardStack sourceStack = move.Sources[h];
                        // Takes each card from its recorded index rather than the top, and always
                        // sends it to the completed pile whatever Destination the move names.
                        Card card = sourceStack.RemoveAt(move.SourceIndexes[h]);
                        Board.CompletedStack.Add(card);

                        // if getting out of the Freecell or StockStack, then remove collectible id if the game doesn't support it
                        if (card.CollectibleId != CollectibleId.None &&
                            !this.GameType.HasFlag(GameType.ItemCollect))
                        {
                            card.CollectibleId = CollectibleId.None;
                        }

                        if (sourceStack.StackType == CardStackType.Playing)
                        {
                            Card topCard = sourceStack.TopCard;
                            if (topCard != null && topCard.IsFaceDown)
                            {
                                hasFlippedCard = true;
                                undoOptions[h] |= CardMove.UndoOptions.FaceDown; // find which source has flipped
                                topCard.IsFaceDown = false;
                            }
                        }
                    }

                    if (hasFlippedCard)
                    {
                        move.SourceOptions = undoOptions;
                    }

                    PushMoveOntoStack(move, isRedo);
                    _isComplete = _matchesRemainingCount <= 0;
                }
                else if (moveType == CardMoveType.MakeWild)
                {
                    // MakeWild acts on the top card of the first source; a missing or already wild
                    // card makes the move invalid and nothing is pushed.
                    Card card = move.Sources?[0]?.TopCard;
                    if (card != null && !card.IsWild)
                    {
                        card.IsWild = true;
                        PushMoveOntoStack(move, isRedo);
                    }
                    else
                    {
                        valid = false;
                    }
                }
                else if (moveType == CardMoveType.ReorderStack)
                {
                    bool hasFlippedCard = false;
                    CardMove.UndoOptions[] undoOptions = new CardMove.UndoOptions[move.Sources.Count];

                    // SourceIndexes[i] names the old position whose card goes to slot i; the copy
                    // is needed because SetAt overwrites slots that later steps still read.
                    // Example: cards A,B,C with indexes 2,0,1 become C,A,B.
                    CardStack stack = move.Sources[0];
                    var cards = new List<Card>(stack.Cards);

                    for (int i = 0; i < move.SourceIndexes.Count; i++)
                    {
                        stack.SetAt(i, cards[move.SourceIndexes[i]]);
                    }

                    // The new top card after reordering is turned up if face down and flagged for
                    // Undo.
                    if (stack.StackType == CardStackType.Playing) // since moves to empty will simply be valid up tree
                    {
                        Card topCard = stack.TopCard;
                        if (topCard != null && topCard.IsFaceDown)
                        {
                            hasFlippedCard = true;
                            undoOptions[0] |= CardMove.UndoOptions.FaceDown; // find which source has flipped
                            topCard.IsFaceDown = false;
                        }
                    }

                    if (hasFlippedCard)
                    {
                        move.SourceOptions = undoOptions;
                    }

                    PushMoveOntoStack(move, isRedo);
                }
                else
                    throw new NotSupportedException("Unsupported move type.");

                if (valid && !HasMadeMoves)
                {
                    HasMadeMoves = true;
                }

                // Counts every applied move, redos included; Restore does not set it.
                this.SessionMoveCount++;
            }

            return valid;
        }

        /// <summary>
        /// Add move onto stack
        /// </summary>
        /// <param name="move"></param>
        private void PushMoveOntoStack(CardMove move, bool isRedo)
        {
            // A redone move already sits in the history, so pushing it again would duplicate it.
            if (isRedo)
                return;
            _moves.Push(move);
        }

        /// <summary>
        /// Applies a move with no rule checks and always pushes it. It records no face-down flags,
        /// and it leaves HasMadeMoves and SessionMoveCount unchanged.
        /// </summary>
        internal void UnvalidatedMove(CardMove move)
        {
            if (move.MoveType == CardMoveType.Deal)
            {
                // DealNextRow pushes its own Deal move, so returning here keeps the deal from
                // being pushed twice.
                this.DealNextRow(false); // will not set HasMadeMoves
                return;
            }
            else if (move.MoveType == CardMoveType.Match)
            {
                // Counted before the cards leave their sources, because ItemCollect counting reads
                // source top cards.
                int removedCardCount = CountMatches(move);
                _matchesCompleteCount += removedCardCount;
                _matchesRemainingCount -= removedCardCount;
            }

            foreach (CardStack sourceStack in move.Sources)
            {
                Card card = sourceStack.Remove();
                move.Destination.Add(card);

                if (sourceStack.StackType == CardStackType.Playing)
                {
                    Card topCard = sourceStack.TopCard;
                    if (topCard != null && topCard.IsFaceDown)
                    {
                        topCard.IsFaceDown = false;
                    }
                }
            }

            _moves.Push(move);
            _isComplete = _matchesRemainingCount <= 0;
        }

        #endregion

        #region Undo Move
        public bool CanUndo => _moves.CanUndo;

        /// <summary>
        /// Pops the last move and reverses it card by card; it returns null when there is nothing
        /// to undo.
        /// </summary>
        public CardMove Undo()
        {
            CardMove move = null;
            if (_moves.CanUndo)
            {
                move = _moves.Undo();
                CardMoveType moveType = move.MoveType;
                if (moveType == CardMoveType.Deal)
                {
                    // DealNextRow gave column 0 the stock's top card first, so columns are emptied
                    // from CardCount-1 down to 0, which leaves column 0's card back on top of the
                    // stock. Example: Deal(4) takes from columns 3, 2, 1, 0.
                    for (int i = move.CardCount - 1; i >= 0; i--)
                    {
                        Card card = Board.PlayingStacks[i].Remove();
                        card.IsFaceDown = true;
                        Board.StockStack.Add(card);
                    }
                }
                else if (moveType == CardMoveType.Move || moveType == CardMoveType.Match)
                {
                    // Reverse source order matches the order cards were stacked on the
                    // destination, so each Remove returns the card that came from source i.
                    for (int i = move.Sources.Count - 1; i >= 0; i--)
                    {
                        var options = move.SourceOptions;
                        // The flip is restored before the card comes back, while TopCard is still
                        // the card that Move turned up.
                        if (options != null && options[i].HasFlag(CardMove.UndoOptions.FaceDown))
                        {
                            move.Sources[i].TopCard.IsFaceDown = true;
                        }

                        Card card = move.Destination.Remove();
                        move.Sources[i].Add(card);

                        // stock stack will be face down automatically
                        if (move.Sources[i].StackType == CardStackType.Stock)
                        {
                            card.IsFaceDown = true;
                        }
                    }

                    // The counters are reversed after the cards are back on their sources, so
                    // CountMatches sees the same cards it counted in Move.
                    if (move.MoveType == CardMoveType.Match)
                    {
                        int cardsCurrentlyInMove = CountMatches(move);
                        _matchesCompleteCount -= cardsCurrentlyInMove;
                        _matchesRemainingCount += cardsCurrentlyInMove;
                    }
                }
                else if (moveType == CardMoveType.CollectCards)
                {
                    for (int i = move.Sources.Count - 1; i >= 0; i--)
                    {
                        var options = move.SourceOptions;
                        if (options != null && options[i].HasFlag(CardMove.UndoOptions.FaceDown))
                        {
                            move.Sources[i].TopCard.IsFaceDown = true;
                        }

                        // The completed pile is popped in reverse and each card goes back to its
                        // recorded index; reinserting from the last source keeps earlier indexes
                        // in place.
                        Card card = Board.CompletedStack.Remove();
                        move.Sources[i].InsertAt(move.SourceIndexes[i], card);

                        if (move.Sources[i].StackType == CardStackType.Stock)
                        {
                            card.IsFaceDown = true; // stock stack is face down
                        }
                    }

                    int cardsCurrentlyInMove = CountMatches(move);
                    _matchesCompleteCount -= cardsCurrentlyInMove;
                    _matchesRemainingCount += cardsCurrentlyInMove;
                }
                else if (moveType == CardMoveType.MakeWild)
                {
                    Card card = move.Sources?[0]?.TopCard;
                    // Only the wild flag is reversed; MakeWild changed nothing else.
                    card.IsWild = false;
                }
                else if (moveType == CardMoveType.ReorderStack)
                {
                    // Reverses the permutation: the card now in slot i goes back to
                    // SourceIndexes[i]. Example: C,A,B with indexes 2,0,1 returns to A,B,C. The
                    // flip is undone first, on the card Move turned up.
                    var stack = move.Sources[0];
                    var cards = new List<Card>(stack.Cards);
                    if (move.SourceOptions != null && move.SourceOptions[0].HasFlag(CardMove.UndoOptions.FaceDown))
                    {
                        move.Sources[0].TopCard.IsFaceDown = true;
                    }

                    for (int i = 0; i < move.SourceIndexes.Count; i++)
                    {
                        stack.SetAt(move.SourceIndexes[i], cards[i]);
                    }
                }
                else
                    throw new NotSupportedException("Unsupported move type");

                // Any undone move leaves the game unfinished.
                _isComplete = false;
            }

            // Calling Undo clears IsPerfect even when the history is empty and null is returned.
            if (this.IsPerfect)
            {
                this.IsPerfect = false;
            }

            return move;
        }
        #endregion

        #region Redo Move
        public bool CanRedo => _moves.CanRedo;

        public CardMove PeekRedo()
        {
            CardMove next = null;
            if (_moves.CanRedo)
            {
                next = _moves.PeekRedo();
            }
            return next;
        }

        public CardMove Redo()
        {
            CardMove next = null;
            if (_moves.CanRedo)
            {
                next = _moves.Redo();
                // Replays the move through Move with isRedo so it is not pushed twice; the move is
                // returned whatever Move reports.
                Move(next, isRedo: true);
            }
            return next;
        }
        #endregion

        public void ClearMoves()
        {
            // Undoing every move first puts the cards back in their starting layout; Clear then
            // drops the redo entries too. IsPerfect becomes false when at least one move is
            // undone.
            while (this.CanUndo)
            {
                this.Undo();
            }
            _moves.Clear();
        }

        #region Create Board Configuration
        private void CreateBoard()
        {
            // Freecells are created in the same number as playing columns.
            int freecellColumnCount = this.ColumnCount;

            CardStack[] playColumns = new CardStack[freecellColumnCount];
            for (int i = 0; i < playColumns.Length; i++)
            {
                playColumns[i] = new CardStack(CardStackType.Playing, i);
            }

            CardStack[] freecells = new CardStack[freecellColumnCount];
            for (int i = 0; i < freecells.Length; i++)
            {
                freecells[i] = new CardStack(CardStackType.Freecell, i);
            }

            CardStack completeColumn = new CardStack(CardStackType.Completed, 0);
            CardStack stockStack = new CardStack(CardStackType.Stock, 0);

            // Stacks go to CardBoard in this order: completed pile, playing columns, freecells,
            // stock.
            var stackList = new List<CardStack>() { completeColumn };
            stackList.AddRange(playColumns);
            stackList.AddRange(freecells);
            stackList.Add(stockStack);

            CardBoard board = new CardBoard(stackList);
            Seed = 0;
            _matchesCompleteCount = 0;
            _matchesRemainingCount = 0;
            _cardCount = 0;
            this.Board = board;
            _moves.Clear();

            _isComplete = false;

            // starting stock count
            int startingStockCount = 0;
            // Same starting stock formula as UpdateInternalState; see the worked example there.
            if (this.GameType.HasFlag(GameType.HalfDeal))
            {
                int dealRemainder = this.DeckCount * this.MatchSize;
                int halfDealCount = CardGame.GetHalfDealCount(dealRemainder, freecellColumnCount);
                if (this.IsClosed)
                {
                    halfDealCount--;
                }
                startingStockCount = dealRemainder - halfDealCount * freecellColumnCount;
            }
            this.StartingStockCount = startingStockCount;
        }
        #endregion

        #region Generate/Deal Cards
        public void Generate(int seed, CollectibleId[] collectibleIds = null, CardSuit? overrideSuit = null)
        {
            // An explicit suit replaces the seed-derived one; the overload called here still
            // stores the seed.
            if (overrideSuit != null)
            {
                this.Generate(seed, collectibleIds, (int) overrideSuit);
                return;
            }

            this.Seed = seed;
            int startSuit = 0;
            // Multi-suit games start from suit 0; single-suit games take the suit from the seed.
            if (this.SuitCount <= 1)
            {
                startSuit = GetSingleCardSuit();
            }
            this.Generate(seed, collectibleIds, startSuit);
        }

        // Regular 52 card deck include Ace through King
        private void Generate(int seed, CollectibleId[] collectibleIds, int startSuit)
        {
            // Logs the seed so a generated layout can be traced back to it.
            Trace.Write(0x162622d1, FormattableString.Invariant($"Generate: Seed: {seed}"));

            this.Seed = seed;

            // Every random choice comes from this one generator in a fixed order: shuffle,
            // blockers, planters, collectibles. Reordering these steps changes the layout produced
            // for the same seed.
            var random = new RandomSequenceGenerator(seed, allowBias: false);

            this.SingleSuit = (CardSuit) startSuit;

            // fill out cards in order
            List<Card> orderedDeck = new List<Card>();
            CardValue currValue = CardValue.Ace;
            // Each pass adds one group of MatchSize cards of a single value, and values cycle Ace
            // to King. Suits cycle through SuitCount, offset by startSuit and kept in 0..3:
            // MatchSize 4, SuitCount 2, startSuit 3 gives suits 3, 0, 3, 0.
            for (int d = 1; d <= this.DeckCount; d++)
            {
                int n = 0;
                for (int i = 0; i < this.MatchSize; i++)
                {
                    orderedDeck.Add(new Card((CardSuit)((n + startSuit) & 3), currValue, CollectibleId.None));

                    // With one suit n stays 0, so every card takes startSuit.
                    if (this.SuitCount > 1)
                    {
                        n = n + 1;
                        if (n >= this.SuitCount)
                        {
                            n = 0;
                        }
                    }
                }

                currValue++;
                if (currValue > CardValue.King)
                {
                    currValue = CardValue.Ace;

                    // After each run of 13 values in large games the start suit moves on by
                    // SuitCount − MatchSize, e.g. SuitCount 4, MatchSize 2 moves from 0 to 2 and
                    // then back to 0.
                    if (this.DeckCount >= 26 && this.SuitCount > this.MatchSize)
                    {
                        // set the app suit, so sequence of Stack does NOT repeat for another 52 cards
                        startSuit = (startSuit + this.SuitCount - this.MatchSize) & 3;
                    }
                }
            }

            // Shuffle
            random.Shuffle(orderedDeck);

            // blockers
            if (this.HasBlockers)
            {
                // The upper bound passed grows by one when there are more than 13 groups.
                int blockerCount = random.Next(0, (this.DeckCount > 13 ? 3 : 2) + 1);
                int stackCount = this.Board.PlayingStacks.Length;
                int blockerRange;
                if (this.GameType.HasFlag(GameType.HalfDeal))
                {
                    // Deck position k is dealt to column k % stackCount in row k / stackCount. In
                    // half-deal games this limits blockers to positions inside the starting rows,
                    // e.g. 104 cards in 10 columns gives 6 rows and a last position of 59.
                    blockerRange = (CardGame.GetHalfDealCount(orderedDeck.Count, stackCount) * stackCount) - 1;
                }
                else
                {
                    blockerRange = orderedDeck.Count - 1;
                }
                var allStackIndexes = new List<int>();
                for (int i = 0; i < stackCount; i++)
                {
                    allStackIndexes.Add(i);
                }
                random.Shuffle(allStackIndexes);

                var blockerCardValues = new List<CardValue>();
                var candidates = new List<Card>();
                var candidateValues = new HashSet<CardValue>();
                // Columns are visited in shuffled order. Stepping by stackCount walks one column
                // from its first dealt card upward and keeps the first card of each value as a
                // candidate; the walk stops at a value already used for a blocker.
                foreach (var addInStackIndex in allStackIndexes)
                {
                    candidates.Clear();
                    candidateValues.Clear();
                    int eachIndex = addInStackIndex;
                    while (eachIndex <= blockerRange)
                    {
                        Card card = orderedDeck[eachIndex];
                        if (!candidateValues.Contains(card.Value))
                        {
                            candidateValues.Add(card.Value);
                            if (card.CollectibleId == CollectibleId.None)
                            {
                                candidates.Add(card);
                            }
                        }
                        if (blockerCardValues.Contains(card.Value))
                        {
                            break; // continue to the next column!
                        }
                        eachIndex += stackCount;
                    }
                    if (candidates.Count > 0)
                    {
                        // One candidate per column becomes a blocker and its value is recorded, so
                        // no two blockers share a value; the search ends once the drawn count is
                        // reached.
                        Card winner = candidates[random.Next(0, candidates.Count)];
                        if (winner.CollectibleId == CollectibleId.None)
                        {
                            blockerCardValues.Add(winner.Value);
                            winner.IsBlocker = true;
                        }
                        if (blockerCardValues.Count >= blockerCount)
                        {
                            break;
                        }
                    }
                }
            }

            // planters
            if (this.HasPlanters)
            {
                // Planters are drawn only from non-blocker cards, after their own shuffle.
                int planterCount = random.Next(1, (this.DeckCount > 13 ? 3 : 2) + 1);
                var row3Cards = new List<Card>();
                foreach (var card in orderedDeck)
                {
                    if (!card.IsBlocker)
                    {
                        row3Cards.Add(card);
                    }
                }
                random.Shuffle(row3Cards);
                for (int i = 0; i < planterCount; ++i)
                {
                    row3Cards[i].IsPlanter = true;
                }
            }

            // Distribute Collectibles
            if (collectibleIds != null)
            {
                // second half of deck is where they'll go
                int maxIndex;
                // Closed and ItemCollect games allow collectibles across the whole deck; otherwise
                // only positions up to half the deck are eligible.
                if (this.GameType.HasFlag(GameType.Closed) || this.GameType.HasFlag(GameType.ItemCollect))
                {
                    maxIndex = orderedDeck.Count;
                }
                else
                {
                    maxIndex = orderedDeck.Count / 2;
                }
                var firstHalf = new List<Card>();
                var allCollectibles = new List<Card>();
                int n = 0;
                // n is the deck position including blockers and planters, which are skipped but
                // still counted; e.g. 104 cards gives positions 0 to 52 in the main pool.
                foreach (var card in orderedDeck)
                {
                    if (!card.IsBlocker && !card.IsPlanter)
                    {
                        if (n <= maxIndex)
                        {
                            firstHalf.Add(card);
                        }
                        else
                        {
                            allCollectibles.Add(card);
                        }
                    }
                    n++;
                }
                random.Shuffle(firstHalf);

                // we need more collectibles than are in the second half, add in ALL of the collectibles
                if (collectibleIds.Length >= maxIndex && allCollectibles.Count > 0)
                {
                    random.Shuffle(allCollectibles);
                    foreach (var card in allCollectibles)
                    {
                        firstHalf.Add(card);
                    }
                }

                // Collectibles are assigned in order to the shuffled pool and stop when either
                // runs out, so extra collectible ids are left unplaced.
                for (int i = 0; i < collectibleIds.Length && i < firstHalf.Count; i++)
                {
                    firstHalf[i].CollectibleId = collectibleIds[i];
                }
            }

            Deal(orderedDeck, collectibleIds);
        }

        /// <summary>
        /// Lays out a prepared deck. Without a stock, cards go round robin so position k lands in
        /// column k % columns; with a stock, every card goes to the stock and half-deal rows are
        /// then dealt out.
        /// </summary>
        public void Deal(List<Card> deck, CollectibleId[] collectibleIds)
        {
            // Keeps a separate copy of the ids, so later changes to the caller's array do not
            // reach the game.
            if (collectibleIds == null)
            {
                this.CollectibleIds = null;
            }
            else
            {
                this.CollectibleIds = new List<CollectibleId>(collectibleIds);
            }

            CardStack[] playStack = this.Board.PlayingStacks;

            var stockStackCards = new List<Card>();

            int cardsAdded = 0;
            int playStackIndex = 0;

            foreach (var card in deck)
            {
                // A null entry still advances the column index, leaving a gap in the round robin,
                // and receives no DeckIndex.
                if (card != null)
                {
                    if (this.HasStock)
                    {
                        stockStackCards.Add(card);
                    }
                    else
                    {
                        playStack[playStackIndex].Add(card);
                        if (this.GameType.HasFlag(GameType.Closed))
                        {
                            card.IsFaceDown = true;
                        }
                    }

                    // this is the original deck index, which is used for precomputed moves later
                    // this needs to be here, since cards are removed from the deck into the play stack, which would change indexes
                    cardsAdded++; // 0 is skipped since it indicates a non-card (empty space, etc)
                    card.DeckIndex = cardsAdded;
                }

                // wrap
                playStackIndex++;
                if (playStackIndex >= playStack.Length)
                {
                    playStackIndex = 0;
                }
            }

            // place the face down stock stack cards onto the stock stack
            stockStackCards.Reverse();
            foreach (var card in stockStackCards)
            {
                card.IsFaceDown = true;
                this.Board.StockStack.Add(card);
            }

            _matchesCompleteCount = 0;
            if (this.GameType.HasFlag(GameType.ItemCollect))
            {
                // ItemCollect games finish when every collectible is taken, so the remaining count
                // is the number of ids.
                _matchesRemainingCount = collectibleIds?.Length ?? 0;
            }
            else
            {
                // A MatchSize of 0 gives 0 instead of dividing by zero; otherwise 104 cards with
                // MatchSize 4 leave 26 matches.
                _matchesRemainingCount = (this.MatchSize == 0) ? 0 : (cardsAdded / this.MatchSize);
            }
            _cardCount = cardsAdded;

            // stock stack is empty until the first deal
            this.Board.StockStack.DealCardCount = playStack.Length;

            // Closed games turn up only each column's top card; in stock games the columns are
            // still empty at this point, so nothing changes here.
            if (this.GameType.HasFlag(GameType.Closed))
            {
                foreach (var stack in playStack)
                {
                    Card topCard = stack.TopCard;
                    if (topCard != null)
                    {
                        topCard.IsFaceDown = false;
                    }
                }
            }

            if (this.GameType.HasFlag(GameType.HalfDeal))
            {
                // The row count comes from the full stock. Example: 104 cards in 10 columns gives
                // 6 rows, or 5 in a Closed game, where these rows stay face down.
                int halfDealCount = CardGame.GetHalfDealCount(this.Board.StockStack.Count, this.Board.PlayingStacks.Length);
                if (this.IsClosed)
                {
                    halfDealCount--;
                }
                for (int i = 0; i < halfDealCount; i++)
                {
                    // Starting rows push no Deal move, so the history stays empty after dealing.
                    this.DealNextRow(startingDeal: true);
                }
            }

            // Logs the layout sizes after dealing.
            Trace.Write(0xe86d35b4, FormattableString.Invariant($"Deal: MatchSize: {this.MatchSize} Cards: {_cardCount} PlayStacks: {this.Board.PlayingStacks.Length} Stock: {this.Board.StockStack.Count}"));
        }

        /// <summary>
        /// Gives the stock's top card to each column from left to right and stops early when the
        /// stock runs out. Example: 4 stock cards and 10 columns fill columns 0 to 3 and record
        /// Deal(4).
        /// </summary>
        public void DealNextRow(bool startingDeal = false, bool isRedo = false)
        {
            var playStack = this.Board.PlayingStacks;
            var stockStack = this.Board.StockStack;

            int cardsAdded = 0;
            for (int i = 0; i < playStack.Length; i++)
            {
                if (stockStack.Count == 0)
                {
                    break; // end of cards in stock stack
                }
                Card card;
                card = stockStack.Remove();
                // Starting rows follow the game's Closed setting; later deals always land face up.
                if (startingDeal)
                {
                    if (this.IsClosed)
                    {
                        card.IsFaceDown = true; // face down before hand
                    }
                    else
                    {
                        card.IsFaceDown = false;
                    }
                }
                else
                {
                    card.IsFaceDown = false;
                }
                playStack[i].Add(card);
                cardsAdded++;
            }
            // Only player deals that moved at least one card are recorded, and they leave the game
            // unfinished.
            if (!startingDeal && cardsAdded > 0)
            {
                CardMove deal = CardMove.Deal(cardsAdded);
                this.PushMoveOntoStack(deal, isRedo);
                this._isComplete = false;
            }
        }

        private static int GetHalfDealCount(int cardCount, int columns)
        {
            // Half of the rows needed to deal every card, rounded up: 104 cards over 10 columns is
            // 10.4 rows, half is 5.2, giving 6.
            return (int) Math.Ceiling(cardCount / (double) columns / 2.0);
        }
        #endregion

        #region Find Moves
        /// <summary>
        /// Works out how many counter units a move is worth. Callers must run it while the cards
        /// sit at their source positions: before Move changes them, or after Undo has put them
        /// back.
        /// </summary>
        private int CountMatches(CardMove move)
        {
            if (this.GameType.HasFlag(GameType.ItemCollect))
            {
                // Counts the collectible cards at the move's recorded indexes.
                if (move.MoveType == CardMoveType.CollectCards)
                {
                    int sum = 0;
                    for (int i = 0; i < move.SourceIndexes.Count; i++)
                    {
                        Card card = move.Sources[i].GetAt(move.SourceIndexes[i]);
                        if (card != null && card.CollectibleId != CollectibleId.None)
                        {
                            sum++;
                        }
                    }
                    return sum;
                }
                else
                {
                    // For other moves, counts collectibles among the sources' current top cards.
                    int sum = 0;
                    foreach (var stack in move.Sources)
                    {
                        var card = stack.TopCard;
                        if (card != null && card.CollectibleId != CollectibleId.None)
                        {
                            sum++;
                        }
                    }
                    return sum;

                }
            }
            if (move.MoveType == CardMoveType.CollectCards)
            {
                // Full groups among the collected cards: 8 cards with MatchSize 4 make 2, while 3
                // cards make 0.
                int count = move.SourceIndexes.Count;
                if (count == this.MatchSize)
                {
                    return 1;
                }
                return count / this.MatchSize;
            }
            // Match moves count by CardCount with the same integer division.
            if (move.CardCount == this.MatchSize)
            {
                return 1;
            }
            return move.CardCount / this.MatchSize;
        }

        /// <summary>
        /// The same counting rule applied to a list of cards: collectibles in ItemCollect games,
        /// otherwise full groups of MatchSize.
        /// </summary>
        private int CountMatches(List<Card> cards)
        {
            if (this.GameType.HasFlag(GameType.ItemCollect))
            {
                int sum = 0;
                foreach (var card in cards)
                {
                    if (card.CollectibleId != CollectibleId.None)
                    {
                        sum++;
                    }
                }
                return sum;
            }
            if (cards.Count == this.MatchSize)
            {
                return 1;
            }
            return cards.Count / this.MatchSize;
        }

        /// <summary>
        /// Enumerates unique moves.
        /// Allocates no garbage between calls, so do not cache.
        /// </summary>
        /// <returns></returns>
        public IEnumerable<CardMove> EnumerateUniqueMoves()
        {
            CardStack[] activeStacks = this.Board.ActiveStacks;
            var matchStacks = _tempMatchStacks;
            // MatchSize is set only in the constructor, so in practice the buffer is created on
            // the first call and reused after that.
            if (_matchCombinations == null || _matchCombinations.Count != this.MatchSize)
            {
                _matchCombinations = new List<CardStack>(new CardStack[this.MatchSize]);
            }
            var matchCombinations = _matchCombinations;

            int fromIndex = 0;
            foreach (var fromStack in activeStacks)
            {
                // Stack positions are counted from 1; only the comparison between fromIndex and
                // toIndex matters.
                fromIndex++;
                if (fromStack.Count > 0)
                {
                    Card fromCard = fromStack.TopCard;
                    if (!fromCard.IsFaceDown)
                    {
                        matchStacks.Clear();

                        bool hasMovedToEmptyPlayStack = false;
                        bool hasMovedToEmptyFreecell = false;

                        int toIndex = 0;
                        foreach (var toStack in activeStacks)
                        {
                            toIndex++;

                            // don't move to empty stacks unless it's the first
                            if (toStack.Count == 0)
                            {
                                // same - don't move within the same stack
                                if (fromStack.Count == 1 && fromStack.StackType == toStack.StackType)
                                {
                                    continue;
                                }
                                else if (toStack.StackType == CardStackType.Playing)
                                {
                                    // Only the first empty playing column and the first empty
                                    // freecell are tried, because moves to any empty one are
                                    // equivalent.
                                    if (hasMovedToEmptyPlayStack)
                                        continue;
                                    hasMovedToEmptyPlayStack = true;
                                }
                                else if (toStack.StackType == CardStackType.Freecell)
                                {
                                    if (hasMovedToEmptyFreecell)
                                        continue;
                                    hasMovedToEmptyFreecell = true;
                                }
                            }

                            if (toStack != fromStack)
                            {
                                // Only stacks after the source are gathered as partners, so each
                                // match group is produced once, from its earliest stack.
                                if (toStack.Count > 0 && toIndex > fromIndex)
                                {
                                    Card toCard = toStack.TopCard;
                                    if (_matchRule.Matches(toCard, fromCard) && !toCard.IsFaceDown)
                                    {
                                        matchStacks.Add(toStack);
                                    }
                                }

                                if (_moveRule.IsMoveValid(fromStack, toStack))
                                {
                                    yield return CardMove.Move(fromStack, toStack);
                                }
                            }
                        }

                        // A match needs MatchSize − 1 partners plus the source. With exactly that
                        // many the group is yielded directly; with more, every subset of MatchSize
                        // stacks is yielded.
                        if (matchStacks.Count + 1 >= this.MatchSize)
                        {
                            matchStacks.Add(fromStack);

                            if (matchStacks.Count == this.MatchSize)
                            {
                                yield return CardMove.Move(matchStacks, Board.CompletedStack);
                            }
                            else
                            {
                                foreach (var eachCombination in this.GetMatchCombinations(matchStacks, matchCombinations))
                                {
                                    yield return CardMove.Move(eachCombination, Board.CompletedStack);
                                }
                            }
                        }
                    }
                }
            }

            if (Board.StockStack.Count > 0)
            {
                // A deal is offered when the stock has cards and covers at most one card per
                // column, e.g. 4 stock cards with 10 columns gives Deal(4).
                int dealCount = Math.Min(Board.PlayingStacks.Length, Board.StockStack.Count);
                yield return CardMove.Deal(dealCount);
            }
        }

        #endregion

        #region Special Get Moves - Last Move, InOrderCollection for Solutions
        public CardMove[] GetMoves() {
            // Copies the history into an array, in the order in which the move stack enumerates.
            var list = new CardMove[this._moves.Count];
            int i = 0;
            foreach (var move in this._moves) {
                list[i] = move;
                i++;
            }
            return list;
        }
        #endregion

        #region Completion Statistics
        /// <summary>
        /// Returns a summary of this game for completion stats.
        /// </summary>
        public void GetCompletionStatistics(out string gameId, out int moveCount, out int powerupCount, out bool didUseHints, out int autoplayCount)
        {
            // The id is the parameters' identifier string followed directly by the seed digits.
            gameId = FormattableString.Invariant($"{Parameters.ToString(CardGameParametersFormat.Identifier)}{Seed}");
            moveCount = _moves.Count;

            powerupCount = 0;
            // Every move type other than Move, Match and Deal counts as a powerup; in the shown
            // code those are CollectCards, MakeWild and ReorderStack.
            foreach (var move in _moves)
            {
                // only count powerups, not regular packing, match or deal moves
                if (move.MoveType != CardMoveType.Move &&
                    move.MoveType != CardMoveType.Match &&
                    move.MoveType != CardMoveType.Deal)
                {
                    powerupCount++;
                }
            }

            didUseHints = this.HintLevel > 0;

            // Levels above 1 count as autoplays: level 4 gives 3, while level 1 counts as hints
            // used with 0 autoplays.
            autoplayCount = HintLevel > 1 ? HintLevel - 1 : 0;
        }
        #endregion

        #region Special Get Moves - Last Move, InOrderCollection for Solutions
        internal IEnumerable<CardMove> GetMovesEnumerator()
        {
            // Returns the history object itself, so later moves and undos show up through it.
            return _moves;
        }
        #endregion

        #region GetMatchCombinations
        /// <summary>
        /// Returns combinations from list of 
        ///    1,2
        ///    1,3
        ///    1,4
        ///    2,3
        ///    2,4
        ///    3,4
        /// in same order always.  Reuses list, so don't cache.
        /// </summary>
        public IEnumerable<List<CardStack>> GetMatchCombinations(List<CardStack> stacks, List<CardStack> resultBuffer)
        {
            // Builds combinations of resultBuffer.Count stacks without recursion; each stack entry
            // is the next start index for one slot. Example: stacks A,B,C with two slots yield A,B
            // then A,C then B,C. The same buffer is filled every time, so each combination must be
            // used before the next is requested.
            var iterationStack = _CombinationsStack;
            iterationStack.Clear();
            iterationStack.Push(0);

            while (iterationStack.Count > 0)
            {
                // The slot being resumed is the depth of the entry about to be popped.
                int n = iterationStack.Count - 1; // next index to fill

                int outerIndex = iterationStack.Pop();

                while (outerIndex < stacks.Count)
                {
                    resultBuffer[n++] = stacks[outerIndex];
                    outerIndex++;

                    // Pushing the next index for this slot lets the walk resume from there when it
                    // backtracks.
                    iterationStack.Push(outerIndex);

                    // Once the last slot is filled the combination is yielded, and the walk then
                    // backtracks to try the next index in that slot.
                    if (n == resultBuffer.Count) // filled!
                    {
                        yield return resultBuffer;
                        break;
                    }
                }
            }
        }
        #endregion

        #region Encoding Game
        public override string ToString()
        {
            // The default text is the identifier form without moves.
            return this.ToString(CardGameParametersFormat.Identifier);
        }

        public string ToString(CardGameParametersFormat format, bool includeMoves = false)
        {
            byte[] solutionBytes = null;
            // The move history is encoded only when requested; otherwise null is passed and only
            // parameters and seed are written.
            if (includeMoves)
            {
                solutionBytes = SolutionEncoding.Default.ToBytes(this, null);
            }
            return this.Parameters.ToString(format, this.Seed, solutionBytes);
        }
        #endregion
    }
}
