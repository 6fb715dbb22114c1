/*
 * Searches for a sequence of moves that completes a CardGame by a priority-ordered search over
 * chains of SolutionNode objects held in a queue. Solve dequeues a node and replays its move path
 * onto the game through RestoreState. It skips the state if the GetStateIdentifier key was already
 * reached in no more moves; otherwise it enqueues one child per unique move, with a priority from
 * the next-state function that Algorithm selects. SetSolverParameters supplies the weights and
 * must run before Solve. Each solution found tightens the ply limits, and the shortest one is
 * replayed onto the game at the end.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace MatchSolitaire.Model
{
    /// <summary>Solves solitaire match games</summary>
    /// <remarks>
    /// The solver explores the states reachable from the initial state of the game, using a priority queue
    /// of pending states. States already visited with an equal or shorter move count are skipped.
    /// The search stops at the first solution, when resources are exhausted or when the timeout elapses.
    /// </remarks>
    public sealed class GameSolver
    {
        /// <summary>Default constructor</summary>
        public GameSolver()
        {
            // One tick is 100 nanoseconds, so the checkpoint interval of 10,000,000 ticks is 1
            // second and the status interval of 100,000,000 ticks is 10 seconds.
            _checkpointTicks = 10000000L;
            _statusUpdateTicks = 100000000L;
            // 3221225472 bytes is 3 × 1073741824, or 3 GiB, compared against the
            // AllocatedResources estimate in Solve. The ply limits and weights stay zero until
            // SetSolverParameters runs; with MaxPly at 0, Solve never expands the root.
            ResourceLimit = 3221225472L;
        }

        /// <summary>Sets the solver parameters for the game type </summary>
        public void SetSolverParameters(CardGameParameters parameters)
        {
            // These baseline values apply to every game type. The blocks below overwrite them for
            // match size 4 and then apply the DeckCount and GameType overrides on top, so those
            // last overrides win over the suit-count branches.
            MaxPly = 500;
            MaxMatchPly = 100;
            MaxPriority = 10000;
            MatchPriorityBoost = 10;
            MaxMatchPriorityBoost = 200;
            StackCardPriorityBoost = 0.0f;
            IncreaseOrderPriorityBoost = 0.25f;
            EmptyStackPriorityBoost = 0;
            EmptyFreeCellPriorityBoost = 0;
            InOrderStackPriorityBoost = 0.0f;
            IncreaseOrderedStackPriorityBoost = 0.25f;
            IncreaseSortedStackPriorityBoost = 1.0f;
            SortedStackPriorityBoost = 0.25f;
            TallStackPriorityBoost = 0.0f;
            FoundationStackPriorityBoost = 10f;

            // For MatchSize 4, each SuitCount branch rewrites every weight from MatchPriorityBoost
            // through FoundationStackPriorityBoost; other match sizes keep the baseline. MaxPly,
            // MaxMatchPly and MaxPriority are not touched by the branches.
            if (parameters.MatchSize == 4)
            {
                if (parameters.SuitCount == 1)
                {
                    MatchPriorityBoost = 10;
                    MaxMatchPriorityBoost = 200;
                    StackCardPriorityBoost = 0.25f;
                    IncreaseOrderPriorityBoost = 1.0f;
                    EmptyStackPriorityBoost = 0.25f;
                    EmptyFreeCellPriorityBoost = 0f;
                    InOrderStackPriorityBoost = 0.25f;
                    IncreaseOrderedStackPriorityBoost = 0.25f;
                    IncreaseSortedStackPriorityBoost = 1.0f;
                    SortedStackPriorityBoost = 0.25f;
                    TallStackPriorityBoost = 0.0f;
                    FoundationStackPriorityBoost = 10f;
                }
                else if (parameters.SuitCount == 2)
                {
                    MatchPriorityBoost = 10;
                    MaxMatchPriorityBoost = 200;
                    StackCardPriorityBoost = 0f;
                    // With two suits, the order bonus and the sorted-growth bonus are both zero,
                    // leaving the empty-stack, in-order and sorted bonuses to steer the search.
                    IncreaseOrderPriorityBoost = 0f;
                    EmptyStackPriorityBoost = 0.25f;
                    EmptyFreeCellPriorityBoost = 0f;
                    InOrderStackPriorityBoost = 0.25f;
                    IncreaseOrderedStackPriorityBoost = 0.25f;
                    IncreaseSortedStackPriorityBoost = 0f;
                    SortedStackPriorityBoost = 0.25f;
                    TallStackPriorityBoost = 0.0f;
                    FoundationStackPriorityBoost = 10f;
                }
                else
                {
                    MatchPriorityBoost = 10;
                    MaxMatchPriorityBoost = 200;
                    StackCardPriorityBoost = 0f;
                    IncreaseOrderPriorityBoost = 0.0f;
                    EmptyStackPriorityBoost = 0f;
                    EmptyFreeCellPriorityBoost = 0f;
                    InOrderStackPriorityBoost = 0f;
                    IncreaseOrderedStackPriorityBoost = 0.25f;
                    IncreaseSortedStackPriorityBoost = 1.0f;
                    SortedStackPriorityBoost = 0.25f;
                    TallStackPriorityBoost = 0.0f;
                    FoundationStackPriorityBoost = 10f;
                }
            }

            // Above 13 decks, the cap on the match bonus doubles to 400. With MatchPriorityBoost
            // at 10, the bonus then keeps growing until move 40 instead of stopping at move 20.
            if (parameters.DeckCount > 13)
            {
                MaxMatchPriorityBoost = 400;
            }
            // Closed games reward placing a card onto a non-empty playing stack whatever branch
            // ran above.
            if (parameters.GameType == GameType.Closed)
            {
                StackCardPriorityBoost = 0.25f;
            }
        }

        /// <summary>Solver parameters</summary>
        public int MaxPly;              // Maximum number of moves in a solution
        /// <summary>
        /// Solve works on a local copy of this limit. It skips nodes whose MatchPly exceeds the
        /// copy, expands only nodes below it, and tightens the copy after each solution.
        /// </summary>
        public int MaxMatchPly;         // Maximum number of moves between matches
        /// <summary>
        /// Upper clamp on a node's priority in CalculateNextState_Default.
        /// </summary>
        private int MaxPriority;
        /// <summary>
        /// Multiplied by game.MoveCount when a match is played, then capped by
        /// MaxMatchPriorityBoost.
        /// </summary>
        private float MatchPriorityBoost;
        public int MaxMatchPriorityBoost;

        /// <summary>
        /// Added when a card is moved onto a non-empty playing stack.
        /// </summary>
        private float StackCardPriorityBoost;
        /// <summary>
        /// Added when a move or match takes the last card from a playing stack;
        /// EmptyFreeCellPriorityBoost does the same for a free cell.
        /// </summary>
        private float EmptyStackPriorityBoost;
        private float EmptyFreeCellPriorityBoost;

        /// <summary>
        /// Added when MoveRule.CanBuild rejects the moved top card together with the card beneath
        /// it.
        /// </summary>
        private float IncreaseOrderPriorityBoost;

        /// <summary>
        /// Added when the whole destination plus the moved card forms one buildable run.
        /// </summary>
        private float InOrderStackPriorityBoost;

        /// <summary>
        /// Added when a card leaves a playing stack whose buildable top run has two or more cards
        /// and the run it joins at the destination is longer.
        /// </summary>
        private float IncreaseOrderedStackPriorityBoost;

        /// <summary>
        /// Added when the destination's sorted top run, counting the moved card, has two or more
        /// cards.
        /// </summary>
        private float IncreaseSortedStackPriorityBoost;

        /// <summary>
        /// Added on top of the previous bonus when that sorted run covers the whole destination.
        /// </summary>
        private float SortedStackPriorityBoost;

        /// <summary>
        /// Multiplied by the source stack's card count for moves onto a playing stack; ignored
        /// while zero.
        /// </summary>
        private float TallStackPriorityBoost;

        /// <summary>
        /// Solve picks CalculateNextState_BreadthFirst, CalculateNextState_MatchFirst, or the
        /// weighted default for any other value.
        /// </summary>
        public GameSolverAlgorithm Algorithm;

        /// <summary>
        /// Rewards building the tracked foundation stack; a zero value disables all foundation
        /// tracking.
        /// </summary>
        private float FoundationStackPriorityBoost;

        /// <summary>
        /// Solve stops after this many complete states. Each later solution must be strictly
        /// shorter than the one before it, because maxPly drops below every length found.
        /// </summary>
        public int MaxSolutionCount = 1;

        /// <summary>Maximum time a solve can take</summary>
        public TimeSpan Timeout = TimeSpan.MaxValue;
        /// <summary>
        /// Prefixes the LastStatusUpdate text.
        /// </summary>
        public string Name = "GameSolver";

        /// <summary>
        /// Kept between calls so Solve can reuse the container; Clear drops it.
        /// </summary>
        private SimplePriorityQueue<SolutionNode> _queue;
        /// <summary>
        /// Maps a state identifier to the fewest moves in which that state has been reached; Solve
        /// creates it with a ByteArrayEqualityComparer.
        /// </summary>
        private Dictionary<byte[], int> _visited;

        #region Arguments
        /// <summary>Gets a string describeing the game solver's parameters</summary>
        public string GetDescription()
        {
			// Formats with the invariant culture so numbers read the same in every locale; Timeout
			// prints as days:hours:minutes:seconds.
			return FormattableString.Invariant($"Parameters: {nameof(Algorithm)}: {Algorithm} {nameof(MaxPly)}: {MaxPly} {nameof(MaxMatchPly)}: {MaxMatchPly} {
				nameof(MaxPriority)}: {MaxPriority:n0} {nameof(MatchPriorityBoost)}: {MatchPriorityBoost} {nameof(MaxMatchPriorityBoost)}: {MaxMatchPriorityBoost}") + FormattableString.Invariant($" {
				nameof(StackCardPriorityBoost)}: {StackCardPriorityBoost} {nameof(IncreaseOrderPriorityBoost)}: {IncreaseOrderPriorityBoost} {nameof(EmptyStackPriorityBoost)}: { EmptyStackPriorityBoost} {
				nameof(EmptyFreeCellPriorityBoost)}: {EmptyFreeCellPriorityBoost}") + FormattableString.Invariant($" {
				nameof(InOrderStackPriorityBoost)}: {InOrderStackPriorityBoost} {nameof(IncreaseOrderedStackPriorityBoost)}: {IncreaseOrderedStackPriorityBoost} {nameof(IncreaseSortedStackPriorityBoost)}: {IncreaseSortedStackPriorityBoost} { 
				nameof(SortedStackPriorityBoost)}: {SortedStackPriorityBoost}") + FormattableString.Invariant($" {
				nameof(TallStackPriorityBoost)}: {TallStackPriorityBoost} {nameof(FoundationStackPriorityBoost)}: {FoundationStackPriorityBoost}") + FormattableString.Invariant($" {
				nameof(ResourceLimit)}: {ResourceLimit:n0} {nameof(Timeout)}: {Timeout.ToString(@"d\:hh\:mm\:ss")}");
		}
        #endregion

        #region Resources
        /// <summary>Clears the solve buffer</summary>
        public void Clear()
        {
            // Dropping _visited and _queue releases the containers that Solve otherwise keeps and
            // reuses, so the next Solve allocates new ones.
            LastStatusUpdate = null;
            LastResult = null;
            BestSolution = null;
            _visited = null;
            _queue = null;
        }
        #endregion Resources

        #region Main Solver
        /// <summary>Solves a game</summary>
        /// <returns>true if a solution was found and applied to the game</returns>
        public bool Solve(CardGame game)
        {
            LastStatusUpdate = null;
            LastResult = null;
            BestSolution = null;

            // Any Algorithm value other than BreadthFirst or MatchFirst falls through to the
            // weighted default.
            var calculateNextState = null as CalculateNextStateDelegate;
            if (Algorithm == GameSolverAlgorithm.BreadthFirst)
            {
                calculateNextState = CalculateNextState_BreadthFirst;
            }
            else if (Algorithm == GameSolverAlgorithm.MatchFirst)
            {
                calculateNextState = CalculateNextState_MatchFirst;
            }
            else
            {
                calculateNextState = CalculateNextState_Default;
            }

            var solutionCount = 0;
            var bestSolution = null as CardMove[];
            // The hint and solution builders are instance fields, so text from a previous Solve
            // must be cleared first.
            _bestHint.Clear();
            _solutionStringBuilder.Clear();
            var bestSolutionString = null as string;

            var visited = _visited;
            if (visited == null)
            {
                visited = new Dictionary<byte[], int>(new ByteArrayEqualityComparer());
                _visited = visited;
            }
            // Clearing is needed because a reused dictionary can still hold keys if a previous
            // Solve threw before its cleanup.
            visited.Clear();

            var pendingStates = _queue;
            if (pendingStates == null)
            {
                pendingStates = new SimplePriorityQueue<SolutionNode>();
                _queue = pendingStates;
            }
            pendingStates.Clear();

            AllocatedResources = 0;
            var bytesUsedForSolve = 0L;
            // Root has no move, so restoring it just undoes the game back to its start.
            pendingStates.Enqueue(SolutionNode.Root, 0);

            var moveCount = 0;
            var iterations = 0;
            // Local limits that a found solution tightens while MaxPly keeps its value; the result
            // code later compares the two to tell OutOfMoves from Unsolvable.
            int maxPly = MaxPly;
            var maxScore = 0;
            var maxMatches = 0;
            int maxMatchPly = MaxMatchPly;
            var startTicks = DateTime.UtcNow;
            // The clock is read on every iteration, but status text and the timeout are handled
            // only once a checkpoint passes.
            var checkPoint = startTicks.Ticks + _checkpointTicks;
            var statusUpdate = startTicks.AddTicks(_statusUpdateTicks);
#pragma warning disable IDE0059 // Unnecessary assignment of a value
            var result = GameSolverResultCode.None;
#pragma warning restore IDE0059 // Unnecessary assignment of a value
            var moveScore = 0f;
            while (pendingStates.Count > 0)
            {
                iterations++;

                var state = pendingStates.Dequeue();

                // Limits shrink after a solution, so nodes queued earlier under looser limits are
                // dropped here when dequeued.
                if (state.MatchPly > maxMatchPly || state.Ply > maxPly)
                {
                    continue;
                }

                // After RestoreState, game.MoveCount equals the length of the node's path from
                // Root.
                moveScore = RestoreState(game, state);

                var stateKey = GetStateIdentifier(game);
                // For example, a state first reached in 12 moves records 12. Reaching it again in
                // 14 moves is skipped, while reaching it in 10 re-explores it and lowers the
                // record to 10.
                if (visited.TryGetValue(stateKey, out var stateVisitLimit))
                {
                    if (game.MoveCount >= stateVisitLimit) continue;
                }
                else
                {
                    // Key bytes are counted once per distinct state, feeding the memory estimate
                    // below.
                    bytesUsedForSolve += stateKey.Length;
                }
                visited[stateKey] = game.MoveCount;

                // maxScore and maxMatches only feed the status and result texts.
                if (moveScore > maxScore)
                {
                    maxScore = (int)moveScore;
                }
                if (game.MatchesCompleteCount > maxMatches)
                {
                    maxMatches = game.MatchesCompleteCount;
                }

                if (game.IsComplete)
                {
                    solutionCount++;

                    //  Remember this solution as the best and update
                    //  the remaining number of turns to try to 1 less
                    //  than the number of moves to solve the best
                    //  (we don't care about equal length solutions
                    //  just shorter ones)
                    var elapsed = DateTime.UtcNow - startTicks;
                    // A 40-move solution sets maxPly to 39. Nodes at 38 moves can still be
                    // expanded, so a 39-move solution can still be found.
                    maxPly = game.MoveCount - 1;
                    // The match-ply limit becomes the longest stretch of moves up to a match in
                    // this solution.
                    maxMatchPly = GetMaxMatchPly(game);

                    // The moves are copied here because the game is overwritten by the next
                    // RestoreState.
                    if (bestSolution == null || game.MoveCount < bestSolution.Length)
                    {
                        bestSolution = game.GetMoves();
                        bestSolutionString = SolutionEncoding.Default.ToString(_solutionStringBuilder, game, null, false);
                        BestSolution = FormattableString.Invariant($"Best: {bestSolutionString} Moves: {bestSolution.Length} MatchPly: {maxMatchPly}");
                        BuildHint(game, _bestHint);
                    }

                    LastResult = FormattableString.Invariant($"Solution: {game} Steps: {game.MoveCount} Elapsed: {elapsed:d\\:hh\\:mm\\:ss} Visited: {visited.Count:n0} Queue: {pendingStates.Count:n0} Iterations: {iterations:n0} Score: {moveScore:n0}/{maxScore} Allocated: {AllocatedResources / 1048576:n0}MB Hint: {_bestHint} Solution: {bestSolutionString}");

                    // With the default MaxSolutionCount of 1, the first complete state ends the
                    // search.
                    if (solutionCount >= MaxSolutionCount)
                    {
                        //  Short circuit return
                        break;
                    }
                }
                else
                {
                    //  Check for exceeding memory limit
                    AllocatedResources = bytesUsedForSolve + (pendingStates.Count * (QueueItemSizeInBytes));
                    if (AllocatedResources > ResourceLimit)
                    {
                        result = GameSolverResultCode.ExceededResourceLimit;
                        ErrorCount++;
                        break;
                    }

                    //  Periodically publish the status and give up once the time limit is exceeded.
                    if (DateTime.UtcNow.Ticks >= checkPoint)
                    {
                        // moveCount only feeds the status text.
                        moveCount = game.MoveCount;
                        var now = DateTime.UtcNow;
                        if (now >= statusUpdate)
                        {
                            LastStatusUpdate = FormattableString.Invariant($"{Name}: {game} Matches: {game.MatchesCompleteCount}/{maxMatches} Ply: {moveCount}/{maxPly} MatchPly: {state.MatchPly}/{maxMatchPly} Priority: {moveScore:n0}/{maxScore} Elapsed: {(DateTime.UtcNow - startTicks).ToString(@"d\:hh\:mm\:ss")} Visited: {visited.Count:n0} Queue: {pendingStates.Count:n0} Iterations: {iterations:n0} Allocated: {AllocatedResources / 1048576:n0}MB Solutions: {solutionCount} Best: {(bestSolution != null ? bestSolution.Length : 0)}");

                            statusUpdate = now.AddTicks(_statusUpdateTicks);
                        }
                        // The next checkpoint is measured from now, so a slow iteration does not
                        // trigger back-to-back checkpoints.
                        checkPoint = now.Ticks + _checkpointTicks;

                        // Timeout is checked only at checkpoints, about once a second; with the
                        // default TimeSpan.MaxValue it never fires.
                        if (DateTime.UtcNow - startTicks > Timeout)
                        {
                            result = GameSolverResultCode.Timeout;
                            ErrorCount++;
                            break;
                        }
                    }

                    // Nodes at the ply or match-ply limit are still checked for completion but get
                    // no children.
                    if (game.MoveCount < maxPly && state.MatchPly < maxMatchPly)
                    {
                        foreach (var move in game.EnumerateUniqueMoves())
                        {
                            var nextState = calculateNextState(state, game, move);
                            // The float priority is truncated for the queue, so 3.75 is enqueued
                            // as 3; the node keeps the exact value for its children.
                            pendingStates.Enqueue(nextState, (int)nextState.Priority);
                        }
                    }
                }
            }

            if (bestSolution != null)
            {
                // The game holds whatever state was dequeued last, so it is rewound and the stored
                // solution is replayed with checked moves.
                while (game.MoveCount > 0)
                {
                    game.Undo();
                }
                //  Had a win, retry the sequence and report the best win.
                foreach (var move in bestSolution)
                {
                    if (game.Move(move, false) == false)
                    {
                        // A replayed move that the game rejects means the stored path does not
                        // match the game, so Solve throws instead of leaving a partial solution.
                        throw new InvalidOperationException("Invalid solution");
                    }
                }
            }

            if (game.IsComplete)
            {
                result = GameSolverResultCode.Success;
                LastResult = FormattableString.Invariant($"Solution: {game} Steps: {game.MoveCount} Elapsed: {(DateTime.UtcNow - startTicks).ToString(@"d\:hh\:mm\:ss")} Visited: {visited.Count:n0} Queue: {pendingStates.Count:n0} Iterations: {iterations:n0} Score: {moveScore:n0}/{maxScore} Allocated: {(AllocatedResources / 1048576):n0}MB");
            }
            else
            {
                if (result == GameSolverResultCode.None)
                {
                    // maxPly only moves away from MaxPly when a solution was found, so an
                    // unchanged value gives OutOfMoves and a changed one gives Unsolvable.
                    if (maxPly == MaxPly)
                    {
                        result = GameSolverResultCode.OutOfMoves;
                    }
                    else
                    {
                        result = GameSolverResultCode.Unsolvable;
                    }
                }

                var resultMessage = (result == GameSolverResultCode.Unsolvable ? "Unsolvable" :
                    (result == GameSolverResultCode.OutOfMoves ? "OutOfMoves" :
                    (result == GameSolverResultCode.ExceededResourceLimit ? "OutOfResources" :
                    (result == GameSolverResultCode.Timeout ? "TimeOut" : "Error"))));
                LastResult = FormattableString.Invariant($"{resultMessage}: {game.ToString()} MaxMatches: {maxMatches} MaxPly: {maxPly} Elapsed: {(DateTime.UtcNow - startTicks).ToString(@"d\:hh\:mm\:ss")} Visited: {visited.Count:n0} Queue: {pendingStates.Count:n0} Iterations: {iterations:n0} Score: {moveScore:n0}/{maxScore} Allocated: {(AllocatedResources / 1048576):n0}MB");
            }

            // The containers are emptied but kept, releasing their contents while Solve can still
            // reuse them.
            visited.Clear();
            pendingStates.Clear();
            AllocatedResources = 0;
            LastStatusUpdate = null;

            LastResultCode = result;
            // Every outcome except Success returns false; LastResultCode and LastResult say why.
            return result == GameSolverResultCode.Success;
        }

        /// <summary>
        /// These buffers are instance-wide and are shared by every call, so one instance must run
        /// only one Solve at a time.
        /// </summary>
        private readonly Stack<CardMove> _pathBuilder = new Stack<CardMove>();
        private readonly List<byte> _stateBuilder = new List<byte>();
        private readonly List<byte> _freeCellBuilder = new List<byte>(10);
        private readonly List<CardStack> _stackSorter = new List<CardStack>(10);
        private StringBuilder _bestHint = new StringBuilder();
        private StringBuilder _solutionStringBuilder = new StringBuilder();

        /// <summary>
        /// Rebuilds a node's state from scratch by undoing every move and then replaying the path.
        /// The walk up through Parent collects the moves newest-first, and the stack reverses them
        /// into play order; the cost of each call grows with path length.
        /// </summary>
        private float RestoreState(CardGame game, SolutionNode state)
        {
            var priority = state.Priority;
            while (game.CanUndo)
            {
                game.Undo();
            }

            _pathBuilder.Clear();
            for (var level = state; level != SolutionNode.Root; level = level.Parent)
            {
                _pathBuilder.Push(level.Move);
            }

            while (_pathBuilder.Count > 0)
            {
                var move = _pathBuilder.Pop();
                // The moves were valid when the node was created from this same state, so they are
                // replayed without validation.
                game.UnvalidatedMove(move);
            }

            return priority;
        }

        /// <summary>
        /// Moves are equal by type, same destination object and same source objects; Deal ignores
        /// sources, and a plain Move only compares its first source.
        /// </summary>
        private bool EqualsMove(CardMove move, CardMove other) {
            // Destinations are compared by reference, so two moves onto equal but distinct stacks
            // differ.
            if (move.MoveType != other.MoveType || !ReferenceEquals(move.Destination, other.Destination)) {
                return false;
            }
            if (move.MoveType == CardMoveType.Deal) {
                return true;
            }
            if (move.MoveType == CardMoveType.Move) {
                return ReferenceEquals(move.Sources[0], other.Sources[0]);
            }
            if (move.MoveType == CardMoveType.Match) {
                // The loop runs over move's sources by index, so other must have at least as many
                // sources.
                for (int i = 0; i < move.Sources.Count; i++) {
                    if (!ReferenceEquals(move.Sources[i], other.Sources[i])) {
                        return false;
                    }
                }
                return true;
            }
            throw new NotSupportedException("Unsupported move");
        }

        /// <summary>
        /// Gets an identifier to identify the different general states of the game
        /// </summary>
        /// <param name="game">the game</param>
        /// <remarks>
        /// The identifier holds the sorted cards in the free cells, the cards of the non empty
        /// playing stacks ordered by their top card, and the number of cards in the stock.
        /// </remarks>
        private byte[] GetStateIdentifier(CardGame game)
        {
            // The free cells come first, then the playing stacks, each section ended by NoCardId,
            // and last the stock count when the stock is non-empty.
            _stateBuilder.Clear();

            _freeCellBuilder.Clear();
            foreach (var stack in game.Board.FreeCells)
            {
                // Free cells are sorted by card id, so the same cards in different cells give one
                // key; for example, ids 7 and 3 become 3, 7, 255.
                if (stack.Count == 1)
                {
                    _freeCellBuilder.Add(stack.TopCard.Id);
                }
            }

            if (_freeCellBuilder.Count > 0)
            {
                _freeCellBuilder.Sort();
                _stateBuilder.AddRange(_freeCellBuilder);
            }
            // The separator is written even with empty free cells, so the playing-stack section
            // always starts after the first NoCardId.
            _stateBuilder.Add(NoCardId);

            _stackSorter.Clear();
            foreach (var stack in game.Board.PlayingStacks)
            {
                // Empty playing stacks are left out, and the rest are sorted by top card, so two
                // layouts that differ only by stack position share a key.
                if (stack.Count > 0)
                {
                    _stackSorter.Add(stack);
                }
            }

            _stackSorter.Sort(CompareStacks);
            foreach (var stack in _stackSorter)
            {
                foreach (var card in stack.Cards)
                {
                    _stateBuilder.Add(card.Id);
                }
                _stateBuilder.Add(NoCardId);
            }

            // Only the stock size is recorded, not its cards.
            if (game.Board.StockStack.Count > 0)
            {
                _stateBuilder.Add((byte)game.Board.StockStack.Count);
            }

            return _stateBuilder.ToArray();
        }

        /// <summary>
        /// Only called on non-empty stacks, since GetStateIdentifier filters out empty ones first.
        /// </summary>
        private static int CompareStacks(CardStack stack1, CardStack stack2)
        {
            return stack1.TopCard.Id.CompareTo(stack2.TopCard.Id);
        }

        /// <summary>
        /// Copies the parent priority unchanged, so every node keeps Root's priority of 0 and the
        /// queue alone decides the order.
        /// </summary>
        private SolutionNode CalculateNextState_BreadthFirst(SolutionNode currentState, CardGame game, CardMove move)
        {
            var priority = currentState.Priority;
            // MatchPly counts the moves since the last match: 0 for a match, otherwise the
            // parent's count plus one.
            var matchPly = (move.MoveType == CardMoveType.Match ? 0 : currentState.MatchPly + 1);

            return new SolutionNode(currentState, move, priority, 0, NoSortDirection, matchPly, game.MoveCount);
        }

        /// <summary>
        /// The priority grows by one per match, so it equals the number of matches along the path.
        /// </summary>
        private SolutionNode CalculateNextState_MatchFirst(SolutionNode currentState, CardGame game, CardMove move)
        {
            float priority;
            var matchPly = 0;
            if (move.MoveType == CardMoveType.Match)
            {
                matchPly = 0;
                priority = currentState.Priority + 1;
            }
            else
            {
                matchPly = currentState.MatchPly + 1;
				priority = currentState.Priority;
            }
            return new SolutionNode(currentState, move, priority, 0, NoSortDirection, matchPly, game.MoveCount);
        }

        /// <summary>Calculates the priority for a move from the current state</summary>
        private SolutionNode CalculateNextState_Default(SolutionNode currentState, CardGame game, CardMove move)
        {
            // The foundation stack tracking is inherited from the parent and only changed by the
            // cases below.
            var priority = currentState.Priority;
            var foundationStackCardId = currentState.FoundationStackBottomCardId;
            var foundationStackSortDirection = currentState.FoundationStackSortDirection;

            // Each move costs 1 point, floored at 0: a parent at 10.5 gives 9.5, and one at 0.75
            // gives 0.
            if (priority > 1.0f)
            {
                priority -= 1.0f;
            }
            else
            {
                priority = 0.0f;
            }

            var matchPly = (move.MoveType == CardMoveType.Match ? 0 : currentState.MatchPly + 1);

            switch (move.MoveType)
            {
                case CardMoveType.Match:
                    {
                        // With MatchPriorityBoost at 10, a match at move 12 adds 120, while a
                        // match at move 30 would add 300 but is capped at 200.
                        priority += Math.Min(game.MoveCount * MatchPriorityBoost, MaxMatchPriorityBoost);

                        // A source holding one card is emptied by the match, so the matching
                        // empty-cell or empty-stack bonus applies.
                        foreach (var stack in move.Sources)
                        {
                            if (stack.Count == 1)
                            {
                                if (stack.StackType == CardStackType.Freecell)
                                {
                                    priority += EmptyFreeCellPriorityBoost;
                                }
                                else if (stack.StackType == CardStackType.Playing)
                                {
                                    priority += EmptyStackPriorityBoost;
                                }
                            }
                        }

                        // A match that takes the foundation bottom card from the first source
                        // clears the tracking, so a new foundation can be chosen.
                        if (FoundationStackPriorityBoost > 0 &&
                            move.Sources[0].TopCard.Id == foundationStackCardId)
                        {
                            foundationStackCardId = NoCardId;
                            foundationStackSortDirection = NoSortDirection;
                        }
                        break;
                    }
                case CardMoveType.Deal:
                    {
                        // Deals get a small fixed bonus, whatever the weights.
                        priority += 0.25f;
                        break;
                    }
                case CardMoveType.Move:
                    {
                        // A Move is judged by its first source only.
                        var moveSource = move.Sources[0];

                        if (move.Destination.Count > 0)
                        {
                            if (move.Destination.StackType == CardStackType.Playing)
                            {
                                priority += StackCardPriorityBoost;
                            }
                        }
                        else if (FoundationStackPriorityBoost > 0 &&
                            move.Destination.StackType == CardStackType.Playing &&
                            foundationStackCardId != NoCardId &&
                            moveSource.TopCard.Id == foundationStackCardId)
                        {
                            // Moving the tracked foundation bottom card into an empty playing
                            // stack earns the foundation bonus.
                            priority += FoundationStackPriorityBoost;
                        }

                        if (moveSource.Count > 1 && !MoveRule.CanBuild(moveSource.TopCard, moveSource.GetTopCard(1)))
                        {
                            priority += IncreaseOrderPriorityBoost;
                        }

                        if (moveSource.Count == 1)
                        {
                            if (moveSource.StackType == CardStackType.Freecell)
                            {
                                priority += EmptyFreeCellPriorityBoost;
                            }
                            else if (moveSource.StackType == CardStackType.Playing)
                            {
                                priority += EmptyStackPriorityBoost;
                            }
                        }

                        // The source is measured without a previous card, so its lengths start
                        // with its own top card.
                        GetOrderedSequenceLength(
                            moveSource, game.DeckCount,
                            out int moveSourceOrderedLength, out int moveSourceSortedLength, out int moveSourceSortDirection);
                        

                        // All of the build, order and sort bonuses apply only when the destination
                        // is a playing stack.
                        if (move.Destination.StackType == CardStackType.Playing)
                        {
                            if (TallStackPriorityBoost > 0)
                            {
                                priority += TallStackPriorityBoost * moveSource.Count;
                            }

                            // Passing the moved card as previousCard measures the destination as
                            // it will be after the move, with the lengths starting at 1.
                            GetOrderedSequenceLength(
                                move.Destination, game.DeckCount,
                                out int destOrderedLength, out int destSortedLength, out int destSortedDirection, moveSource.TopCard);

							if (IncreaseOrderedStackPriorityBoost > 0 && 
								moveSource.StackType == CardStackType.Playing && moveSourceOrderedLength > 1 && destOrderedLength > moveSourceOrderedLength)
							{
								priority += IncreaseOrderedStackPriorityBoost;
							}

							// destOrderedLength equal to Count + 1 means every destination card
							// plus the moved card builds in one run.
							if (move.Destination.Count > 1 && destOrderedLength == (move.Destination.Count + 1))
                            {
                                priority += InOrderStackPriorityBoost;
                            }

                            if (destSortedLength > 1)
                            {
                                priority += IncreaseSortedStackPriorityBoost;
                            }

                            // The sorted run spans the whole destination, so the destination
                            // becomes a candidate foundation.
                            if (destSortedLength > 1 && destSortedLength == (move.Destination.Count + 1))
                            {
                                priority += SortedStackPriorityBoost;

                                if (FoundationStackPriorityBoost > 0)
                                {
                                    // With no foundation tracked yet, this destination becomes the
                                    // foundation, identified by its bottom card and sort
                                    // direction.
                                    if (foundationStackSortDirection == NoSortDirection)
                                    {
                                        foundationStackCardId = move.Destination.BottomCard.Id;
                                        foundationStackSortDirection = destSortedDirection;
                                        priority += FoundationStackPriorityBoost;
                                    }
                                    else if (move.Destination.BottomCard.Id == foundationStackCardId &&
                                        destSortedDirection == foundationStackSortDirection &&
                                        !IsFoundationSortedStack(moveSource, moveSourceSortDirection, moveSourceSortedLength, foundationStackCardId, foundationStackSortDirection))
                                    {
                                        // Growing the tracked foundation earns the bonus unless
                                        // the card came off that same foundation stack.
                                        priority += FoundationStackPriorityBoost;
                                    }
                                }
                            }
                        }

                        // Taking a card off the tracked foundation stack wipes out the whole
                        // priority.
                        if (FoundationStackPriorityBoost > 0 &&
                            IsFoundationSortedStack(moveSource, moveSourceSortDirection, moveSourceSortedLength, foundationStackCardId, foundationStackSortDirection))
                        {
                            priority = 0;
                        }

                        break;
                    }
            }

            // The clamp keeps match bonuses from piling up without limit along long paths.
            if (priority > MaxPriority) priority = MaxPriority;
            // The child stores game.MoveCount before the move as its Ply.
            return new SolutionNode(currentState, move, priority, foundationStackCardId, foundationStackSortDirection, matchPly, game.MoveCount);
        }

        private static bool IsFoundationSortedStack(CardStack stack,
                                                    int sortDirection, int sortedLength,
                                                    byte foundationStackCardId, int foundationStackSortDirection)
        {
            // True only for a playing stack that is sorted from bottom to top, with the tracked
            // bottom card and the tracked direction.
            return stack.StackType == CardStackType.Playing && 
                    stack.BottomCard.Id == foundationStackCardId && 
                    stack.Count == sortedLength && 
                    sortDirection == foundationStackSortDirection;
        }

        /// <summary>Measures the buildable and sorted sequences at the top of a stack</summary>
        /// <param name="stack">the stack to measure</param>
        /// <param name="deckCount">the maximum length of a sorted sequence</param>
        /// <param name="orderedLength">length of the buildable sequence</param>
        /// <param name="sortedLength">length of the sorted sequence</param>
        /// <param name="sortDirection">
        /// 0 no direction yet, 1 ascending, -1 descending, 2 mixed
        /// </param>
        /// <param name="previousCard">optional card placed on top of the stack</param>
        private static void GetOrderedSequenceLength(CardStack stack, int deckCount, out int orderedLength, out int sortedLength, out int sortDirection, Card previousCard = null)
        {
            // Without a previous card, the first card seen sets sortedLength to 1; with one, that
            // card already counts in both lengths.
            if (previousCard is null)
            {
                orderedLength = 0;
                sortedLength = 0;
            }
            else
            {
                orderedLength = 1;
                sortedLength = 1;
            }

            // An empty stack returns lengths 0, or 1 with previousCard, and no direction.
            sortDirection = NoSortDirection;

            if (stack.Count > 0)
            {
                foreach (var card in stack.EnumerateCardsTopDown())
                {
                    if (previousCard != null)
                    {
                        // The ordered run ends at the first pair that cannot build; the sorted run
                        // can stop earlier.
                        if (!MoveRule.CanBuild(card, previousCard))
                        {
                            break;
                        }

                        // The first buildable pair fixes the direction. Once the direction is
                        // MixedSortDirection, no branch matches, so sortedLength stays frozen
                        // while orderedLength keeps counting.
                        if (sortDirection == NoSortDirection)
                        {
                            if (card.Follows(previousCard))
                            {
                                sortDirection = 1;
                                sortedLength += 1;
                            }
                            else if (card.Precedes(previousCard))
                            {
                                sortDirection = -1;
                                sortedLength += 1;
                            }
                            else
                            {
                                sortDirection = MixedSortDirection;
                            }
                        }
                        else if (sortDirection == 1)
                        {
                            // The sorted run is capped at deckCount cards even if more cards keep
                            // following.
                            if (card.Follows(previousCard) && sortedLength < deckCount)
                            {
                                sortedLength += 1;
                            }
                            else
                            {
                                sortDirection = MixedSortDirection;
                            }
                        }
                        else if (sortDirection == -1)
                        {
                            if (card.Precedes(previousCard) && sortedLength < deckCount)
                            {
                                sortedLength += 1;
                            }
                            else
                            {
                                sortDirection = MixedSortDirection;
                            }
                        }
                    }
                    else
                    {
                        // Reached only for the top card when no previousCard was given.
                        sortedLength = 1;
                    }

                    // For example, if the top-down cards a, b and c all build and b follows a and
                    // c follows b, the result is ordered 3, sorted 3 and direction 1.
                    orderedLength += 1;
                    previousCard = card;
                }
            }
        }

        /// <summary>
        /// True only when every playing stack holds exactly DeckCount cards and each is sorted
        /// along its full height.
        /// </summary>
        private bool IsCompletelySorted(CardGame game)
        {
            var sorted = true;

            //  If any stacks are not completely full automatically return false
            foreach (var stack in game.Board.PlayingStacks)
            {
                // The full-size check comes first, so the measuring loop runs only when every
                // stack already has the right height.
                if (stack.Count != game.DeckCount)
                {
                    sorted = false;
                    break;
                }
            }

            if (sorted)
            {
                foreach (var stack in game.Board.PlayingStacks)
                {
                    GetOrderedSequenceLength(stack, game.DeckCount, out _, out var sortedLength, out _);
                    if (sortedLength != game.DeckCount)
                    {
                        sorted = false;
                        break;
                    }
                }
            }
            return sorted;
        }
        #endregion Core Solver

        #region Hint
        /// <summary>Generates a hint string for the completed stacks</summary>
        /// <param name="game">the game to evaluate</param>
        /// <param name="hintBuilder">the destination string to build</param>
        /// <returns>bool indicating whether the game is complete or not</returns>
        public static bool BuildHint(CardGame game, StringBuilder hintBuilder)
        {
            // Each group of MatchSize completed cards is named by the value of its first card,
            // with the names joined by '-'; for example, 8 cards with MatchSize 4 give two names.
            hintBuilder.Clear();
            for (int i = 0; i < game.Board.CompletedStack.Count; i += game.MatchSize)
            {
                if (hintBuilder.Length != 0)
                {
                    hintBuilder.Append('-');
                }

                CardValue cardValue = game.Board.CompletedStack.GetAt(i).Value;
                hintBuilder.Append(Card.GetValueName(cardValue));
            }

            return game.IsComplete;
        }
        #endregion Hint

        /// <summary>Gets the maximum number of moves up to and including a match</summary>
        public static int GetMaxMatchPly(CardGame game)
        {
            // Finds the longest stretch of moves ending in a match, counting the match itself. For
            // example, Move, Move, Match, Move, Match gives 3. Moves after the last match are
            // ignored, and a game with no matches gives 0.
            var maxMatchPly = 0;
            var currentMatchPly = 0;
            foreach (var move in game.GetMovesEnumerator())
            {
                if (move.MoveType == CardMoveType.Match)
                {
                    if (currentMatchPly + 1 > maxMatchPly)
                    {
                        maxMatchPly = currentMatchPly + 1;
                    }
                    currentMatchPly = 0;
                }
                else
                {
                    currentMatchPly++;
                }
            }
            return maxMatchPly;
        }

        /// <summary>
        /// NoCardId separates sections in the state identifier and means that no foundation is
        /// tracked.
        /// </summary>
        private const byte NoCardId = 255; //marks the absence of a card
        /// <summary>
        /// Sort directions are 0 for none yet, 1 ascending, -1 descending, and 2 for
        /// MixedSortDirection.
        /// </summary>
        private const int NoSortDirection = 0;
        private const int MixedSortDirection = 2;

        /// <summary>
        /// A node stores only its last move and a link to its parent, so a full path is rebuilt by
        /// walking back to Root. The priority, foundation tracking and ply counters travel with
        /// each node so that children can derive theirs.
        /// </summary>
        private sealed class SolutionNode
        {
            public readonly SolutionNode Parent;
            public readonly CardMove Move;
            public readonly float Priority;
            public readonly byte FoundationStackBottomCardId;
            public readonly int FoundationStackSortDirection;
            public readonly int MatchPly;
            public readonly int Ply;

            /// <summary>
            /// Only Root uses this constructor; the public one rejects a null parent or move, so
            /// Root is the only node without a parent.
            /// </summary>
            private SolutionNode()
            {
                this.Parent = null;
                this.Move = null;
                this.Priority = 0;
                this.FoundationStackBottomCardId = NoCardId;
                this.FoundationStackSortDirection = NoSortDirection;
                this.MatchPly = 0;
                this.Ply = 0;
            }

            public SolutionNode(SolutionNode parentState, CardMove move, float priority,
                                byte foundationStackCardId, int foundationStackSortDirection,
                                int matchPly, int ply)
            {
                if (parentState == null)
                {
                    throw new ArgumentNullException("parentState");
                }

                if (move == null)
                {
                    throw new ArgumentNullException("move");
                }


                this.Parent = parentState;
                this.Move = move;
                this.Priority = priority;
                this.FoundationStackBottomCardId = foundationStackCardId;
                this.FoundationStackSortDirection = foundationStackSortDirection;
                this.MatchPly = matchPly;
                this.Ply = ply;
            }

            /// <summary>
            /// RestoreState stops its walk by comparing with this instance by reference.
            /// </summary>
            public static readonly SolutionNode Root = new SolutionNode();
        }

        /// <summary>
        /// Shared signature of the three next-state functions that Solve chooses between.
        /// </summary>
        private delegate SolutionNode CalculateNextStateDelegate(SolutionNode currentState, CardGame game, CardMove move);

        /// <summary>
        /// AllocatedResources is an estimate in bytes, and Solve resets it to 0 when it finishes.
        /// </summary>
        public long ResourceLimit;
        public long AllocatedResources;

        /// <summary>
        /// ErrorCount grows by one on each timeout or resource stop and is never reset by Solve or
        /// Clear.
        /// </summary>
        public int ErrorCount;
        public string LastStatusUpdate;
        public string LastResult;
        public string BestSolution;
        public GameSolverResultCode LastResultCode;

        private readonly long _checkpointTicks;
        private readonly long _statusUpdateTicks;

        /// <summary>
        /// 32 pointer sizes: 256 bytes on a 64-bit process and 128 on a 32-bit one.
        /// </summary>
        private static readonly long QueueItemSizeInBytes = 32 * IntPtr.Size; //estimated memory used per queued item
    }
}
