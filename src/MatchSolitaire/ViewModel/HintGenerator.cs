/*
 * Turns an encoded solution for a card game into hints. It finds the first solution match whose
 * cards are not all on the completed stack, and from that match derives a hint level, card
 * highlights, or the moves that lead to it. TryFindNextMatch is the shared step: it replays the
 * decoded solution on a freshly generated copy of the game to list every match in order, then
 * compares that list with the live completed stack. Decoded moves and match lists are cached per
 * game reference, so repeated calls on the same game skip decoding and replaying.
 */
namespace MatchSolitaire.ViewModel
{
    using System;
    using System.Collections.Generic;
    using NorreTo.Diagnostics;
    using MatchSolitaire.Model;

    public sealed class HintGenerator
    {
        /// <summary>
        /// Game whose decoded solution moves are held in _cachedSolutionMoves. It is compared by
        /// reference, so a new CardGame instance forces a fresh decode.
        /// </summary>
        private CardGame _cachedSolutionMovesGame;
        private List<CardMove> _cachedSolutionMoves;
        /// <summary>
        /// Game whose match list is held in _cachedSolutionMatches. The key is the game reference
        /// alone, so a given game must always be paired with the same solution bytes.
        /// </summary>
        private CardGame _cachedSolutionMatchesGame;
        private List<SolutionMatch> _cachedSolutionMatches;

        /// <summary>
        /// Value name of the match last highlighted by HighlightNextMatch; ClearHighlights leaves
        /// it unchanged.
        /// </summary>
        public string HighlightedValueName { get; private set; }
        public HintMode HintMode { get; set; }

        public int GetNextHintLevel(CardGame game, byte[] solutionBytes)
        {
            // Stays 0 when no next match can be found. Otherwise the result is at least 2: a next
            // match at index 0 gives 2, and one at index 4 gives 6.
            int result = 0;
            if (TryFindNextMatch(game, solutionBytes, out SolutionMatch nextMatch))
            {
                // put attention on card for which the next match is made, and show it after were done with the card, thus nextMatchIndex + 2
                result = nextMatch.MatchIndex + 2;
            }
            return result;
        }

        public IEnumerable<CardMove> GetMovesToNextMatch(CardGame game, byte[] solutionBytes, Action undoAction)
        {
            var hintMoves = new List<CardMove>();
            if (TryFindNextMatch(game, solutionBytes, out SolutionMatch nextMatch))
            {
                // Rewinds the live game to its start so the solution can be replayed from the
                // state it is decoded against. Each call to undoAction must shrink the undo
                // history, or this loop never ends.
                while (game.CanUndo)
                {
                    undoAction();
                }

                // SolutionMove types match turns, not matches, so have to play each match more carefully
                List<CardMove> solutionMoves;
                if (game == _cachedSolutionMovesGame && _cachedSolutionMoves != null)
                {
                    solutionMoves = _cachedSolutionMoves;
                }
                else
                {
                    // Decoded against the live game now that it is rewound; the list is cached
                    // together with that game for later calls.
                    solutionMoves = new List<CardMove>(SolutionEncoding.Default.FromBytes(game, solutionBytes));
                    _cachedSolutionMovesGame = game;
                    _cachedSolutionMoves = solutionMoves;
                }
                // matchIndex counts match moves seen so far from 1, while nextMatch.MatchIndex is
                // the zero-based position of the wanted match. So when the two are equal, the
                // moves for every match already made have been replayed. Trace for MatchIndex 2:
                // moves through the second match are applied silently, later moves are collected,
                // and the loop stops on the third match move without collecting it. For MatchIndex
                // 0, collection starts at once and stops at the first match move.
                var matchIndex = 0;
                var passedMatch = (nextMatch.MatchIndex == 0);
                foreach (var solutionMove in solutionMoves)
                {
                    if (solutionMove.MoveType == CardMoveType.Match)
                    {
                        matchIndex++;

                        if (matchIndex > nextMatch.MatchIndex)
                        {
                            break;
                        }
                    }

                    if (passedMatch)
                    {
                        hintMoves.Add(solutionMove);
                    }
                    else
                    {
                        // Replays the move on the live game with the flag false. When the loop
                        // ends, the game is left at the state right after the last match the
                        // player already made.
                        game.Move(solutionMove, false);
                    }

                    // Set after the collect-or-apply step above, so the match move that reaches
                    // the count is itself replayed, not collected.
                    if (matchIndex == nextMatch.MatchIndex)
                    {
                        passedMatch = true;
                    }
                }

                // After the replay, cards on the completed stack are hidden and all others are
                // shown; cards without a view are skipped.
                foreach (var stack in game.Board.AllStacks)
                {
                    var isStackVisible = (stack != game.Board.CompletedStack);
                    foreach (var card in stack.Cards)
                    {
                        if (card.View != null)
                        {
                            card.View.IsVisible = isStackVisible;
                        }
                    }
                }
            }
            return hintMoves;
        }

        public void HighlightNextMatch(CardGame game, byte[] solutionBytes)
        {
            // When no next match is found, existing highlights and HighlightedValueName are left
            // as they were.
            if (TryFindNextMatch(game, solutionBytes, out SolutionMatch nextMatch))
            {
                HighlightedValueName = nextMatch.CardValueName;
                // Every card is set explicitly, so highlights from an earlier call are cleared in
                // the same pass.
                foreach (var card in game.Board.AllCards)
                {
                    if (nextMatch.Contains(card.DeckIndex))
                    {
                        card.View.IsHint = true;
                    }
                    else
                    {
                        card.View.IsHint = false;
                    }
                }
            }
        }

        public void ClearHighlights(CardGame game)
        {
            foreach (var card in game.Board.AllCards)
            {
                card.View.IsHint = false;
            }
        }

        /// <summary>
        /// One match from the solution, in solution order. MatchIndex is its zero-based position,
        /// DeckIndexes holds the deck indexes of the cards it takes, and CardValueName is the
        /// display name of the first source card's value.
        /// </summary>
        private sealed class SolutionMatch
        {
            public int MatchIndex;
            public string CardValueName;
            public int[] DeckIndexes;

            /// <summary>
            /// Linear scan; returns false when DeckIndexes is null or has no equal entry.
            /// </summary>
            public bool Contains(int deckIndex)
            {
                bool result = false;
                if (this.DeckIndexes != null)
                {
                    foreach (var matchDeckIndex in DeckIndexes)
                    {
                        if (matchDeckIndex == deckIndex)
                        {
                            result = true;
                            break;
                        }
                    }
                }
                return result;
            }
        }

        /// <summary>
        /// Searches tracking solution moves (visiting states), for next match that player has yet to make
        /// Looked for using actual game state, rather than the size of the moves list, because of sink and such
        /// </summary>
        private bool TryFindNextMatch(CardGame game, byte[] solutionBytes, out SolutionMatch nextMatch)
        {
            nextMatch = null;
            if (solutionBytes == null)
            {
                Trace.Write(1891661407u, FormattableString.Invariant($"Missing solution for {game}"));
                return false;
            }

            List<SolutionMatch> solutionMatches;
            if (game == _cachedSolutionMatchesGame && _cachedSolutionMatches != null)
            {
                // solutionsMatches found during a previous call on which we have already discovered that all matches up to that point have been made
                // no need to recalc, just carry on looking for the next incomplete match
                solutionMatches = _cachedSolutionMatches;
            }
            else
            {
                // hasn't been cached or solutionMatches are out of date, regenerate
                var demoGame = CardGame.Create(game.Parameters);
                // A fresh game from the same parameters and seed, generated without collectibles,
                // gives the initial layout the solution bytes are decoded against. Replaying on it
                // leaves the live game untouched.
                demoGame.Generate(game.Seed, null, null);
                var parser = SolutionEncoding.Default;
                var solutionMoves = parser.FromBytes(demoGame, solutionBytes);
                if (!TryGetSolutionMatches(demoGame, solutionMoves, out solutionMatches))
                {
                    return false;
                }
                _cachedSolutionMatchesGame = game;
                _cachedSolutionMatches = solutionMatches;
            }

            // Deck indexes of the cards already on the completed stack, that is, the cards the
            // player has matched away.
            var boardDeckIndexes = new List<int>();
            foreach (var card in game.Board.CompletedStack.Cards)
            {
                if (card.DeckIndex == 0)
                {
                    // source card may have been defaulted, if so, then the deck match can't be determined, so can't find the next match
                    // player may have made a manual move, which can't be recorded
                    return false;
                }
                else
                {
                    boardDeckIndexes.Add(card.DeckIndex);
                }
            }

            // Picks the first match, in solution order, that has any card not yet on the completed
            // stack. E.g. with matches {5,9} then {3,7} and cards 5 and 9 completed, the first
            // match is skipped; 3 is missing from the second, so the second is returned. If every
            // card of every match is completed, false is returned.
            foreach (var solutionMatch in solutionMatches)
            {
                foreach (var solutionCardDeckIndex in solutionMatch.DeckIndexes)
                {
                    if (!boardDeckIndexes.Contains(solutionCardDeckIndex))
                    {
                        nextMatch = solutionMatch;
                        break;
                    }
                }

                if (nextMatch != null)
                {
                    break;
                }
            }

            return (nextMatch != null);
        }

        /// <summary>
        /// Tracks matches seen so far with an ordered enumeration of moves in solution
        /// </summary>
        private bool TryGetSolutionMatches(CardGame game, IEnumerable<CardMove> moves, out List<SolutionMatch> matches)
        {
            matches = new List<SolutionMatch>(game.DeckCount);
            foreach (var move in moves)
            {
                // Deck indexes are read from the source stacks' top cards before the move is
                // applied at the end of the loop, since that move changes those stacks.
                if (move.MoveType == CardMoveType.Match)
                {
                    var deckIndexes = new int[move.Sources.Count];
                    for (int i = 0; i < move.Sources.Count; i++)
                    {
                        int deckIndex = move.Sources[i].TopCard.DeckIndex;
                        if (deckIndex == 0)
                        {
                            // A source card with deck index 0 could not be matched against the
                            // live board later, so the whole list is rejected.
                            return false;
                        }
                        deckIndexes[i] = deckIndex;
                    }
                    var solutionMatch = new SolutionMatch
                    {
                        MatchIndex = matches.Count,
                        CardValueName = Card.GetValueName(move.Sources[0].TopCard.Value),
                        DeckIndexes = deckIndexes
                    };
                    matches.Add(solutionMatch);
                }

                // Every move, match or not, is applied so that the top cards seen by later match
                // moves are the ones the solution expects.
                game.Move(move, false);
            }
            return true;
        }
    }
}
