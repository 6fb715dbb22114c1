/*
 * Exercises the card game model directly, without the game thread or any view. It covers seeded
 * deals, moves and matches on a hand-built tutorial deal, undo and redo, the solver and the hint
 * generator, identifier and link parsing, and a serialized seed validator. Snapshot turns a whole
 * board into one string, so comparing two boards, or one board before and after, takes a single
 * assert.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MatchSolitaire.Model;
using MatchSolitaire.ViewModel;
using NorreTo.Serialization.PortableBinary;
using Xunit;

namespace MatchSolitaire.Tests
{
    /// <summary>
    /// The card game model as the play view drives it: deals, moves, matches, undo, winning,
    /// solving, hints and game links.
    /// </summary>
    public class ModelTests
    {
        /// <summary>
        /// Stacks are joined by | and cards by commas; each card is written as its suit, value,
        /// flag letters d, b, p and w, collectible id and deck index, so any change in order,
        /// facing or card data changes the string.
        /// </summary>
        private static string Snapshot(CardGame game)
        {
            return string.Join("|", game.Board.AllStacks.Select(stack => string.Join(",", stack.Cards.Select(card =>
                $"{card.Suit}{card.Value}{(card.IsFaceDown ? "d" : "")}{(card.IsBlocker ? "b" : "")}{(card.IsPlanter ? "p" : "")}{(card.IsWild ? "w" : "")}{card.CollectibleId}{card.DeckIndex}"))));
        }

        [Fact]
        public void SameSeedDealsTheSameGame()
        {
            var parameters = CardGameParameters.Create(3, 2, 13, GameType.HalfDeal | GameType.Blockers | GameType.Planters);
            var collectibles = new[] { CollectibleId.MagicBear, CollectibleId.Coin };
            var first = CardGame.Create(parameters);
            first.Generate(4242, collectibles);
            var second = CardGame.Create(parameters);
            // The same parameters, seed and collectibles are given to both games, so any
            // difference in the snapshots means generation is not deterministic.
            second.Generate(4242, collectibles);

            Assert.Equal(Snapshot(first), Snapshot(second));
            Assert.Equal(39, first.Board.AllCards.Count());
            Assert.Equal(first.StartingStockCount, first.Board.StockStack.Count);
            // With Planters among the game types, the deal must contain at least one planter card.
            Assert.Contains(first.Board.AllCards, card => card.IsPlanter);
        }

        [Fact]
        public void TutorialGamePlaysThroughToAWinAndUndoesBackToTheDeal()
        {
            // Columns after the deal, bottom to top: [3,2,A] [2,A,3] [A,2] [3], all diamonds.
            var game = TutorialGame.CreateGameLevel2();
            var board = game.Board;
            var dealt = Snapshot(game);
            CardStack col0 = board.PlayingStacks[0], col1 = board.PlayingStacks[1], col2 = board.PlayingStacks[2], col3 = board.PlayingStacks[3];

            // 3 is not next to A, and a match needs three cards of one value.
            Assert.False(game.Move(CardMove.Move(col1, col0)));
            Assert.False(game.Move(CardMove.Move(new[] { col0, col2, col3 }, board.CompletedStack)));
            // Refused moves leave the board exactly as it was dealt.
            Assert.Equal(dealt, Snapshot(game));

            // The tops are A, 3, 2 and 3. Col2's 2 goes to free cell 0, a card cannot join it
            // there, and col1's 3 goes to free cell 1.
            Assert.True(game.Move(CardMove.Move(col2, board.FreeCells[0])));
            Assert.False(game.Move(CardMove.Move(col1, board.FreeCells[0])));
            Assert.True(game.Move(CardMove.Move(col1, board.FreeCells[1])));

            // This leaves aces on top of col0, col1 and col2, a match of three.
            Assert.True(game.Move(CardMove.Move(new[] { col0, col1, col2 }, board.CompletedStack)));
            Assert.Equal(3, board.CompletedStack.Count);
            Assert.Equal(1, game.MatchesCompleteCount);
            Assert.False(game.IsComplete);

            // The twos follow: col0's, col1's and the one in free cell 0; the threes after them
            // are col0's, col3's and the one in free cell 1.
            Assert.True(game.Move(CardMove.Move(new[] { col0, col1, board.FreeCells[0] }, board.CompletedStack)));
            Assert.True(game.Move(CardMove.Move(new[] { col0, col3, board.FreeCells[1] }, board.CompletedStack)));
            Assert.True(game.IsComplete);
            Assert.Equal(0, game.MatchesRemainingCount);
            // Five moves in total, two to free cells and three matches; the two refused moves are
            // not counted.
            Assert.Equal(5, game.MoveCount);

            while (game.CanUndo)
            {
                game.Undo();
            }
            Assert.Equal(dealt, Snapshot(game));
            Assert.False(game.IsComplete);
            Assert.False(game.IsPerfect);

            // One redo replays the first free-cell move, which leaves the other four of the five
            // moves to redo.
            Assert.Equal(CardMoveType.Move, game.Redo().MoveType);
            Assert.Equal(1, game.MoveCount);
            Assert.Equal(4, game.RedoCount);
        }

        [Fact]
        public void UndoInAClosedGameTurnsTheRevealedCardBackDown()
        {
            // In a closed deal the card under a column's top starts face down; moving the top away
            // turns it up, and Undo must turn it down again, which Snapshot's d flag checks.
            var game = CardGame.Create(CardGameParameters.Create(3, 1, 10, GameType.Closed));
            game.Generate(99);
            var column = game.Board.PlayingStacks[0];
            var dealt = Snapshot(game);
            Assert.True(column.GetTopCard(1).IsFaceDown);

            Assert.True(game.Move(CardMove.Move(column, game.Board.FreeCells[0])));
            Assert.False(column.TopCard.IsFaceDown);

            game.Undo();
            Assert.Equal(dealt, Snapshot(game));
        }

        [Fact]
        public void SolverSolvesASmallDealAndTheHintReplaysItsFirstMatch()
        {
            var parameters = CardGameParameters.Create(3, 1, 5);
            var game = CardGame.Create(parameters);
            game.Generate(7);
            var solver = new GameSolver { Timeout = TimeSpan.FromSeconds(30) };
            solver.SetSolverParameters(parameters);

            // Solve plays its solution onto the game itself, so the game ends complete.
            Assert.True(solver.Solve(game));
            Assert.True(game.IsComplete);
            // The moves played are encoded, and decoding them against the same game must yield one
            // move per counted move.
            byte[] solution = SolutionEncoding.Default.ToBytes(game, null);
            Assert.Equal(game.MoveCount, SolutionEncoding.Default.FromBytes(game, solution).Count());

            // Allowed a second solution, the search goes on for a shorter one and plays that.
            var shorter = CardGame.Create(parameters);
            shorter.Generate(7);
            solver.MaxSolutionCount = 2;
            Assert.True(solver.Solve(shorter));
            Assert.True(shorter.IsComplete);
            // The message shows both counts if the second search fails to play a shorter solution.
            Assert.True(shorter.MoveCount < game.MoveCount, $"{shorter.MoveCount} < {game.MoveCount}");

            var fresh = CardGame.Create(parameters);
            fresh.Generate(7);
            var hints = new HintGenerator();
            // The hint level is checked before any match and again after the first match: 2, then
            // 3.
            Assert.Equal(2, hints.GetNextHintLevel(fresh, solution));
            var hintMoves = hints.GetMovesToNextMatch(fresh, solution, () => fresh.Undo()).ToList();

            // The hint leads up to the solution's first match, which is then the player's to make.
            Assert.NotEmpty(hintMoves);
            Assert.DoesNotContain(hintMoves, move => move.MoveType == CardMoveType.Match);
            foreach (var move in hintMoves)
            {
                Assert.True(fresh.Move(move));
            }
            // The match the hint led up to is made here by hand, as the player would make it.
            var match = fresh.EnumerateUniqueMoves().First(move => move.MoveType == CardMoveType.Match);
            Assert.True(fresh.Move(match));
            Assert.Equal(3, hints.GetNextHintLevel(fresh, solution));
        }

        [Fact]
        public void IdentifierAndLinkParseBackToTheSameGame()
        {
            var solution = new byte[] { 0x12, 0x34 };
            // Plain and combined game type flags must all round-trip through both formats with
            // seed 42.
            foreach (var gameType in new[] { GameType.Open, GameType.Closed, GameType.HalfDeal | GameType.ItemCollect, GameType.Closed | GameType.Blockers | GameType.Planters })
            {
                var parameters = CardGameParameters.Create(3, 1, 10, gameType);

                Assert.True(CardGameParameters.TryParse(parameters.ToString(CardGameParametersFormat.Identifier, 42), out var parsed, out int seed));
                Assert.Equal(parameters, parsed);
                Assert.Equal(42, seed);

                // A link also carries the solution bytes, which must come back equal.
                var link = new Uri(parameters.ToString(CardGameParametersFormat.Link, 42, solution));
                Assert.True(CardGameParameters.TryParse(link, out parsed, out seed, out var parsedSolution));
                Assert.Equal(parameters, parsed);
                Assert.Equal(42, seed);
                Assert.Equal(solution, parsedSolution);
            }
        }

        [Fact]
        public void SeedValidatorReadBackFindsTheListedUnsolvableSeeds()
        {
            var parameters = CardGameParameters.Create(3, 1, 10);
            var unsolved = new ByteArrayList(new[] { new byte[] { 0, 0, 5 } });
            // The validator is written to a memory stream and read back, so every status checked
            // below comes from the copy that was read.
            var written = new SeedValidator(new Dictionary<CardGameParameters, SeedList> { { parameters, new SeedList(16, unsolved) } });
            var stream = new MemoryStream();
            var writer = new PortableBinaryObjectWriter(stream);
            written.WriteTo(writer);
            writer.Flush();
            // Flush pushes any buffered data into the stream, and rewinding lets the reader start
            // at the first byte written.
            stream.Position = 0;
            var validator = SeedValidator.ReadFrom(new PortableBinaryObjectReader(stream));

            Assert.Equal(SeedStatus.KnownUnsolvable, validator.GetSeedStatus(parameters, 5));
            Assert.Equal(SeedStatus.KnownSolvable, validator.GetSeedStatus(CardGameParameters.Create(3, 1, 10, GameType.Closed), 6));
            Assert.Equal(SeedStatus.Unknown, validator.GetSeedStatus(parameters, 16));
        }
    }
}
