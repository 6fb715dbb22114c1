/*
 * Converts a solitaire solution between three forms: a sequence of CardMove objects, a byte array
 * packed with 4-bit values, and a readable string. Moves can only be converted with the CardGame,
 * because stacks are named by their position in board.PlayingStacks and board.FreeCells.
 * ToBytes(int, string) and ToString(int, byte[]) translate between the two encodings directly and
 * assume 7 playing stacks and 7 free cells. Encoders collapse repeated identical plain moves into
 * a run marker and decoders expand it again. Deals store no count: decoders recompute it from
 * StartingStockCount, so a solution must be decoded from the start of the game.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace MatchSolitaire.Model
{
    public sealed class SolutionEncoding
    {
        /// <summary>
        /// The class holds no state, so this one shared instance serves every call.
        /// </summary>
        public static readonly SolutionEncoding Default = new SolutionEncoding();

        private SolutionEncoding()
        {
        }

        /// <summary>
        /// Decodes nibbles in order: 0xE starts a match followed by MatchSize stack indices, and
        /// 0xF starts an extended code. Any other value is the source of a plain move, and the next
        /// nibble is its destination. A null array gives an empty list.
        /// </summary>
        public IEnumerable<CardMove> FromBytes(CardGame game, byte[] bytes)
        {
            if (game == null)
            {
                throw new ArgumentNullException("game");
            }

            var moves = new List<CardMove>();
            if (bytes == null)
            {
                return moves;
            }

            var board = game.Board;
            // Every stack index must fit in one nibble below the two marker values: playing stacks
            // take 0–6 and free cells 7–13, leaving 14 for Match and 15 for Extended.
            if ((board.PlayingStacks.Length > 7) || (board.FreeCells.Length > 7))
            {
                throw new NotSupportedException();
            }

            var stackDictionary = new Dictionary<int, CardStack>();
            for (int i = 0; i < board.PlayingStacks.Length; i++)
            {
                stackDictionary[i] = board.PlayingStacks[i];
            }
            for (int i = 0; i < board.FreeCells.Length; i++)
            {
                stackDictionary[ByteEncodedMoveType.FirstFreecell + i] = board.FreeCells[i];
            }

            var nibbleList = new NibbleList(bytes);
            var nibbleEnumerator = nibbleList.GetEnumerator();
            var moveStacks = new List<CardStack>(16);
            // Each decoded deal gets min(ColumnCount, stocksRemaining), and that amount is then
            // subtracted; e.g. ColumnCount 7 and StartingStockCount 10 give deals of 7 and then 3.
            int stocksRemaining = game.StartingStockCount;
            // Only plain moves set this, so a run marker repeats the most recent plain move even
            // if a match or a deal was decoded after it.
            CardMove previousMove = null;
            while (nibbleEnumerator.MoveNext())
            {
                int moveType = nibbleEnumerator.Current;
                if (moveType == ByteEncodedMoveType.Match)
                {
                    moveStacks.Clear();
                    for (int i = 0; i < game.MatchSize; i++)
                    {
                        nibbleEnumerator.MoveNext();
                        moveStacks.Add(stackDictionary[nibbleEnumerator.Current]);
                    }
                    // A match moves from each listed stack to the board's CompletedStack.
                    moves.Add(CardMove.Move(moveStacks, game.Board.CompletedStack));
                }
                else if (moveType == ByteEncodedMoveType.Extended)
                {
                    nibbleEnumerator.MoveNext();
                    int extendedType = nibbleEnumerator.Current;
                    if (extendedType == ExtendedByteEncodedMoveType.Deal)
                    {
                        int dealCount = Math.Min(game.ColumnCount, stocksRemaining);
                        moves.Add(CardMove.Deal(dealCount));
                        stocksRemaining -= dealCount;
                    }
                    else if (extendedType == ExtendedByteEncodedMoveType.RunLength1 || extendedType == ExtendedByteEncodedMoveType.RunLength2)
                    {
                        nibbleEnumerator.MoveNext();
                        int runCount = nibbleEnumerator.Current;
                        if (extendedType == ExtendedByteEncodedMoveType.RunLength2)
                        {
                            nibbleEnumerator.MoveNext();
                            // A two-nibble count is stored high nibble first, e.g. nibbles 2 and 8
                            // give (2 << 4) + 8 = 40.
                            runCount = (runCount << 4) + nibbleEnumerator.Current;
                        }
                        // The run count includes the move already emitted before the run marker,
                        // so only runCount-1 copies are added. Each copy is its own move, since a
                        // move records its own undo options when played.
                        for (int i = 1; i < runCount; i++)
                        {
                            moves.Add(CardMove.Move(previousMove.Sources[0], previousMove.Destination));
                        }
                    }
                    else
                    {
                        throw new NotSupportedException();
                    }
                }
                else
                {
                    // Any nibble from 0 to 13 starts a plain move; the nibble after it is the
                    // destination.
                    var source = stackDictionary[nibbleEnumerator.Current];
                    nibbleEnumerator.MoveNext();
                    var destination = stackDictionary[nibbleEnumerator.Current];
                    previousMove = CardMove.Move(source, destination);
                    moves.Add(previousMove);
                }
            }

            return moves;
        }

        /// <summary>
        /// When moves is null, it encodes the moves from game.GetMovesEnumerator(). A plain move
        /// takes two nibbles, source then destination; a match is 0xE followed by each source; a
        /// deal is 0xF, 0.
        /// </summary>
        public byte[] ToBytes(CardGame game, IEnumerable<CardMove> moves = null)
        {
            if (game == null)
            {
                throw new ArgumentNullException("game");
            }

            var board = game.Board;
            if ((board.PlayingStacks.Length > 7) || (board.FreeCells.Length > 7))
            {
                throw new NotSupportedException();
            }

            if (moves == null)
            {
                moves = game.GetMovesEnumerator();
            }

            var stackDictionary = new Dictionary<CardStack, int>();
            for (int i = 0; i < board.PlayingStacks.Length; i++)
            {
                stackDictionary[board.PlayingStacks[i]] = i;
            }
            for (int i = 0; i < board.FreeCells.Length; i++)
            {
                // 7 + i is the same offset as ByteEncodedMoveType.FirstFreecell, which FromBytes
                // uses.
                stackDictionary[board.FreeCells[i] ] = 7 + i;
            }

            var encodedMoves = new NibbleList();
            CardMove previousMove = null;
            // Counts the repeats after the first move of a run. While it is above zero, repeated
            // moves write nothing; the total, runCount + 1, is written when a different move
            // arrives or the list ends.
            int runCount = 0;
            foreach (CardMove move in moves)
            {
                if (previousMove != null)
                {
                    // A repeat is a plain move with the same first source and the same destination
                    // as the move before it. E.g. A, A, A, B writes A, then at B flushes a run of
                    // 3 as 0xF, 1, 3, then writes B; decoding emits A once and the run adds two
                    // copies.
                    if (move.MoveType == CardMoveType.Move &&
                            move.MoveType == previousMove.MoveType &&
                            move.Sources[0] == previousMove.Sources[0] &&
                            move.Destination == previousMove.Destination)
                    {
                        runCount++;
                    }
                    else if (runCount > 0)
                    {
                        runCount++;
                        EncodeRunCountBytes(encodedMoves, stackDictionary, previousMove, runCount);
                        runCount = 0;
                    }
                }
                if (move.MoveType == CardMoveType.Move)
                {
                    if (runCount == 0)
                    {
                        encodedMoves.Add(stackDictionary[move.Sources[0]]);
                        encodedMoves.Add(stackDictionary[move.Destination]);
                    }
                }
                else if (move.MoveType == CardMoveType.Match)
                {
                    encodedMoves.Add(ByteEncodedMoveType.Match);
                    foreach (var moveStack in move.Sources)
                    {
                        encodedMoves.Add(stackDictionary[moveStack]);
                    }
                }
                else if (move.MoveType == CardMoveType.Deal)
                {
                    encodedMoves.Add(ByteEncodedMoveType.Extended);
                    encodedMoves.Add(ExtendedByteEncodedMoveType.Deal);
                }
                else
                {
                    throw new NotSupportedException();
                }
                previousMove = move;
            }
            // Flushes a run that lasts to the final move, since no following move arrives inside
            // the loop to end it.
            if (runCount > 0)
            {
                runCount++;
                EncodeRunCountBytes(encodedMoves, stackDictionary, previousMove, runCount);
                runCount = 0;
            }

            return encodedMoves.ToBytes();
        }

        private void EncodeRunCountBytes(
            NibbleList encodedMoves, 
            Dictionary<CardStack, int> stackDictionary,
            CardMove previousMove,
            int runCount)
        {
            // A run of 2 is written as the move again, which takes two nibbles, because the marker
            // form needs at least three (0xF, type, count); the first move of the run is already
            // written.
            if (runCount <= 2)
            {
                encodedMoves.Add(stackDictionary[previousMove.Sources[0]]);
                encodedMoves.Add(stackDictionary[previousMove.Destination]);
            }
            else
            {
                EncodeRunCountBytes(encodedMoves, runCount);
            }
        }

        /// <summary>
        /// Counts up to 15 use RunLength1 with one count nibble. Counts up to 255 use RunLength2,
        /// with the count split high nibble then low, e.g. 40 = 0x28 as 2, 8. Larger counts throw
        /// NotSupportedException.
        /// </summary>
        private void EncodeRunCountBytes(NibbleList encodedMoves, int runCount)
        {
            encodedMoves.Add(ByteEncodedMoveType.Extended);
            if (runCount <= 0xf)
            {
                encodedMoves.Add(ExtendedByteEncodedMoveType.RunLength1);
                encodedMoves.Add(runCount);
            }
            else if (runCount <= 0xff)
            {
                encodedMoves.Add(ExtendedByteEncodedMoveType.RunLength2);
                encodedMoves.Add(runCount >> 4);
                encodedMoves.Add(runCount & 0xf);
            }
            else
            {
                throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Translates the string form to bytes without a game, mapping '1'–'7' to 0–6 and 'a'–'g'
        /// to 7–13. Any other stack character is absent from the map, so the indexer throws
        /// KeyNotFoundException. Returns null for a null string and skips whitespace between moves.
        /// </summary>
        public byte[] ToBytes(int matchSize, string solution)
        {
            if (solution == null)
            {
                return null;
            }

            var stackDictionary = new Dictionary<char, int>();
            for (int i = 0; i < 7; i++)
            {
                stackDictionary[(char)(CharEncodedMoveType.FirstStack + i)] = i;
            }
            for (int i = 0; i < 7; i++)
            {
                stackDictionary[(char)(CharEncodedMoveType.FirstFreecell + i)] = 7 + i;
            }

            var tokenList = new StringTokenEnumerator(solution);
            var list = new NibbleList();
            var runString = new StringBuilder();
            bool haveNext;
            do
            {
                haveNext = tokenList.MoveNext();
                if (!haveNext)
                {
                    break;
                }
                else if (!char.IsWhiteSpace(tokenList.Current))
                {
                    if (tokenList.Current == CharEncodedMoveType.Match)
                    {
                        list.Add(ByteEncodedMoveType.Match);
                        // matchSize tells how many stack characters follow the match token,
                        // because the string itself does not record that number.
                        for (int i = 0; i < matchSize; i++)
                        {
                            haveNext = tokenList.MoveNext();
                            list.Add(stackDictionary[tokenList.Current]);
                        }
                    }
                    else if (tokenList.Current == CharEncodedMoveType.Deal)
                    {
                        list.Add(ByteEncodedMoveType.Extended);
                        list.Add(ExtendedByteEncodedMoveType.Deal);
                    }
                    else if (tokenList.Current == CharEncodedMoveType.RunStart)
                    {
                        runString.Clear();
                        do
                        {
                            haveNext = tokenList.MoveNext();
                            if (tokenList.Current == CharEncodedMoveType.RunEnd)
                            {
                                int runCount = int.Parse(runString.ToString());
                                // The parsed count is always written as a run marker, even for 1
                                // or 2; strings from ToString never carry runs that short.
                                EncodeRunCountBytes(list, runCount);
                                break;
                            }
                            runString.Append(tokenList.Current);
                        }
                        while (haveNext);
                    }
                    else
                    {
                        list.Add(stackDictionary[tokenList.Current]);
                        haveNext = tokenList.MoveNext();
                        list.Add(stackDictionary[tokenList.Current]);
                    }
                }
            }
            while (haveNext);
            
            return list.ToBytes();
        }

        /// <summary>
        /// Rebuilds moves from the string form. Digits from '1' name playing stacks and letters
        /// from 'a' name free cells, up to 9 of each; '*' starts a match, '+' a deal and ':Nx' a
        /// run. Whitespace is skipped only where a token would start.
        /// </summary>
        public IEnumerable<CardMove> FromString(CardGame game, string solutionString)
        {
            if (game == null)
            {
                throw new ArgumentNullException("game");
            }

            var moves = new List<CardMove>();
            if (solutionString == null)
            {
                return moves;
            }

            var board = game.Board;
            // '1' + 8 is '9', the last digit, so at most 9 playing stacks fit; free cells use 'a'
            // to 'i', which stays clear of the run end 'x'.
            if ((board.PlayingStacks.Length > 9) || (board.FreeCells.Length > 9))
            {
                throw new NotSupportedException();
            }

            var stackDictionary = new Dictionary<char, CardStack>();
            for (int i = 0; i < board.PlayingStacks.Length; i++)
            {
                stackDictionary[(char)(CharEncodedMoveType.FirstStack + i)] = board.PlayingStacks[i];
            }
            for (int i = 0; i < board.FreeCells.Length; i++)
            {
                stackDictionary[(char)(CharEncodedMoveType.FirstFreecell + i)] = board.FreeCells[i];
            }

            var tokenList = new StringTokenEnumerator(solutionString);
            var moveStacks = new List<CardStack>(16);
            int stocksRemaining = game.StartingStockCount;
            var runString = new StringBuilder();
            bool haveNext;
            do
            {
                haveNext = tokenList.MoveNext();
                if (!haveNext)
                {
                    break;
                }
                else if (!char.IsWhiteSpace(tokenList.Current))
                {
                    char moveTypeToken = tokenList.Current;
                    if (moveTypeToken == CharEncodedMoveType.Match)
                    {
                        moveStacks.Clear();
                        for (int i = 0; i < game.MatchSize; i++)
                        {
                            haveNext = tokenList.MoveNext();
                            moveStacks.Add(stackDictionary[tokenList.Current]);
                        }
                        moves.Add(CardMove.Move(moveStacks, game.Board.CompletedStack));
                    }
                    else if (moveTypeToken == CharEncodedMoveType.Deal)
                    {
                        int dealCount = Math.Min(game.ColumnCount, stocksRemaining);
                        moves.Add(CardMove.Deal(dealCount));
                        stocksRemaining -= dealCount;
                    }
                    else if (moveTypeToken == CharEncodedMoveType.RunStart)
                    {
                        runString.Clear();
                        do
                        {
                            haveNext = tokenList.MoveNext();
                            if (tokenList.Current == CharEncodedMoveType.RunEnd)
                            {
                                // The run repeats whatever move is last in the list, and its count
                                // includes that move, so N - 1 copies are added; e.g. '1a:3x'
                                // yields three moves from stack 1 to free cell a.
                                var lastMove = moves[moves.Count - 1];
                                int runCount = int.Parse(runString.ToString());
                                for (int i = 1; i < runCount; i++)
                                {
                                    moves.Add(CardMove.Move(lastMove.Sources[0], lastMove.Destination));
                                }
                                break;
                            }
                            runString.Append(tokenList.Current);
                        }
                        while (haveNext);
                    }
                    else
                    {
                        var source = stackDictionary[tokenList.Current];
                        haveNext = tokenList.MoveNext();
                        var destination = stackDictionary[tokenList.Current];
                        moves.Add(CardMove.Move(source, destination));
                    }
                }
            }
            while (haveNext);

            return moves;
        }

        /// <summary>
        /// Builds the string form with a new StringBuilder; the internal overload lets a caller
        /// reuse one.
        /// </summary>
        public string ToString(CardGame game, IEnumerable<CardMove> moves = null, bool includeWhitespace = false)
        {
            var encodedMoves = new StringBuilder();
            return ToString(encodedMoves, game, moves, includeWhitespace);
        }

        internal string ToString(StringBuilder encodedMoves, CardGame game, IEnumerable<CardMove> moves = null, bool includeWhitespace = false)
        {
            if (encodedMoves == null)
            {
                throw new ArgumentNullException("encodedMoves");
            }
            if (game == null)
            {
                throw new ArgumentNullException("game");
            }

            // Clearing first discards anything already in the caller's builder.
            encodedMoves.Clear();
            var board = game.Board;
            if ((board.PlayingStacks.Length > 9) || (board.FreeCells.Length > 9))
            {
                throw new NotSupportedException();
            }

            if (moves == null)
            {
                moves = game.GetMovesEnumerator();
            }

            var stackDictionary = new Dictionary<CardStack, char>();
            for (int i = 0; i < board.PlayingStacks.Length; i++)
            {
                stackDictionary[board.PlayingStacks[i]] = (char)(CharEncodedMoveType.FirstStack + i);
            }
            for (int i = 0; i < board.FreeCells.Length; i++)
            {
                stackDictionary[board.FreeCells[i]] = (char)(CharEncodedMoveType.FirstFreecell + i);
            }

            CardMove previousMove = null;
            // Run handling matches ToBytes(CardGame, ...): runCount counts the repeats after the
            // first move, and runCount + 1 is written when the run ends.
            int runCount = 0;
            foreach (CardMove move in moves)
            {
                if (previousMove != null)
                {
                    if (move.MoveType == CardMoveType.Move &&
                        move.MoveType == previousMove.MoveType &&
                        move.Sources[0] == previousMove.Sources[0] &&
                        move.Destination == previousMove.Destination)
                    {
                        runCount++;
                    }
                    else if (runCount > 0)
                    {
                        runCount++;
                        EncodeRunCountString(encodedMoves, stackDictionary, previousMove, runCount, includeWhitespace);
                        runCount = 0;
                    }
                }
                // With includeWhitespace, a space goes before each token except the first and
                // except run markers, so a run sticks to its move. E.g. with A = stack 1 to free
                // cell a, moves A, A, A and then a deal give '1a:3x +', or '1a:3x+' without
                // spaces.
                if ((runCount == 0) && includeWhitespace && (encodedMoves.Length != 0))
                {
                    encodedMoves.Append(" ");
                }
                if (move.MoveType == CardMoveType.Move)
                {
                    if (runCount == 0)
                    {
                        encodedMoves.Append(stackDictionary[move.Sources[0]]);
                        encodedMoves.Append(stackDictionary[move.Destination]);
                    }
                }
                else if (move.MoveType == CardMoveType.Match)
                {
                    encodedMoves.Append(CharEncodedMoveType.Match);
                    foreach (var moveStack in move.Sources)
                    {
                        encodedMoves.Append(stackDictionary[moveStack]);
                    }
                }
                else if (move.MoveType == CardMoveType.Deal)
                {
                    encodedMoves.Append(CharEncodedMoveType.Deal);
                }
                else
                {
                    throw new NotSupportedException();
                }
                previousMove = move;
            }
            if (runCount > 0)
            {
                runCount++;
                EncodeRunCountString(encodedMoves, stackDictionary, previousMove, runCount, includeWhitespace);
                runCount = 0;
            }

            return encodedMoves.ToString();
        }

        private static void EncodeRunCountString(
            StringBuilder encodedMoves,
            Dictionary<CardStack, char> stackDictionary,
            CardMove previousMove,
            int runCount,
            bool includeWhitespace)
        {
            // A run of 2 repeats the move as a separate token, with its own leading space when
            // requested, because ':2x' takes three characters and the move takes two; A, A, B thus
            // gives '1a 1a' followed by B.
            if (runCount <= 2)
            {
                if (includeWhitespace)
                {
                    encodedMoves.Append(" ");
                }
                encodedMoves.Append(stackDictionary[previousMove.Sources[0]]);
                encodedMoves.Append(stackDictionary[previousMove.Destination]);
            }
            else
            {
                encodedMoves.Append(CharEncodedMoveType.RunStart);
                encodedMoves.Append(runCount.ToString(CultureInfo.InvariantCulture));
                encodedMoves.Append(CharEncodedMoveType.RunEnd);
            }
        }

        /// <summary>
        /// Translates bytes to the string form without a game, using 7 playing stacks and 7 free
        /// cells. Every run becomes ':Nx' whatever N is, and an extended type other than Deal or a
        /// run length appends nothing. Returns null for a null array.
        /// </summary>
        public string ToString(int matchSize, byte[] solution)
        {
            if (solution == null)
            {
                return null;
            }

            var stackDictionary = new Dictionary<int, char>();
            for (int i = 0; i < 7; i++)
            {
                stackDictionary[i] = (char)(CharEncodedMoveType.FirstStack + i);
            }
            for (int i = 0; i < 7; i++)
            {
                stackDictionary[ByteEncodedMoveType.FirstFreecell + i] = (char)(CharEncodedMoveType.FirstFreecell + i);
            }

            var list = new NibbleList(solution);
            var nibbleEnumerator = list.GetEnumerator();
            var encodedMoves = new StringBuilder();
            bool haveNext;
            do
            {
                haveNext = nibbleEnumerator.MoveNext();
                if (!haveNext)
                {
                    break;
                }
                else if (nibbleEnumerator.Current == ByteEncodedMoveType.Match)
                {
                    encodedMoves.Append(CharEncodedMoveType.Match);
                    for (int i = 0; i < matchSize; i++)
                    {
                        haveNext = nibbleEnumerator.MoveNext();
                        encodedMoves.Append(stackDictionary[nibbleEnumerator.Current]);
                    }
                }
                else if (nibbleEnumerator.Current == ByteEncodedMoveType.Extended)
                {
                    haveNext = nibbleEnumerator.MoveNext();
                    int extendedType = nibbleEnumerator.Current;
                    if (extendedType == ExtendedByteEncodedMoveType.Deal)
                    {
                        encodedMoves.Append(CharEncodedMoveType.Deal);
                    }
                    else if (extendedType == ExtendedByteEncodedMoveType.RunLength1 || extendedType == ExtendedByteEncodedMoveType.RunLength2)
                    {
                        haveNext = nibbleEnumerator.MoveNext();
                        int runCount = nibbleEnumerator.Current;
                        if (extendedType == ExtendedByteEncodedMoveType.RunLength2)
                        {
                            haveNext = nibbleEnumerator.MoveNext();
                            runCount = (runCount << 4) + nibbleEnumerator.Current;
                        }
                        encodedMoves.Append(CharEncodedMoveType.RunStart);
                        encodedMoves.Append(runCount.ToString(CultureInfo.InvariantCulture));
                        encodedMoves.Append(CharEncodedMoveType.RunEnd);
                    }
                }
                else
                {
                    encodedMoves.Append(stackDictionary[nibbleEnumerator.Current]);
                    haveNext = nibbleEnumerator.MoveNext();
                    encodedMoves.Append(stackDictionary[nibbleEnumerator.Current]);
                }
            }
            while (haveNext);

            return encodedMoves.ToString();
        }

        /// <summary>
        /// Tokens of the string form; stack characters count up from FirstStack and from
        /// FirstFreecell.
        /// </summary>
        private static class CharEncodedMoveType
        {
            public const char FirstStack = '1';
            public const char FirstFreecell = 'a';
            public const int MaxStackCount = 9;
            public const char Match = '*';
            public const char Deal = '+';
            public const char RunStart = ':';
            public const char RunEnd = 'x';
        }

        /// <summary>
        /// Nibble values of the byte form: 0–6 for playing stacks, 7–13 for free cells, then the
        /// two markers 0xE and 0xF.
        /// </summary>
        private static class ByteEncodedMoveType
        {
            public const int FirstStack = 0;
            public const int FirstFreecell = 7;
            public const int MaxColumnCount = 7;
            public const int Match = 0xe;
            public const int Extended = 0xf;
        }

        /// <summary>
        /// Second nibble after Extended: Deal stands alone, while RunLength1 and RunLength2 are
        /// followed by one or two count nibbles.
        /// </summary>
        private static class ExtendedByteEncodedMoveType
        {
            public const int Deal = 0;
            public const int RunLength1 = 1;
            public const int RunLength2 = 2;
        }

        /// <summary>
        /// Walks the string one character at a time; reading Current before the first MoveNext or
        /// after the last one throws IndexOutOfRangeException from the string indexer.
        /// </summary>
        private sealed class StringTokenEnumerator : IEnumerator<char>
        {
            private string _value;
            private int _index;

            public StringTokenEnumerator(string value)
            {
                if (value == null)
                {
                    throw new ArgumentNullException("value");
                }
                _value = value;
                _index = -1;
            }

            public char Current
            {
                get { return _value[_index]; }
            }

            object System.Collections.IEnumerator.Current
            {
                get { return _value[_index]; }
            }

            public void Dispose()
            {
            }

            public bool MoveNext()
            {
                _index++;
                return _index < _value.Length;
            }

            public void Reset()
            {
                _index = -1;
            }
        }

        /// <summary>
        /// Packs 4-bit values two per byte, high nibble first, with the high nibble of byte 0
        /// reserved, so value k sits at nibble position k + 1. On output, that reserved nibble is 1
        /// when the count is odd, meaning the last byte is full. It is 0 when the last byte's low
        /// nibble is padding.
        /// </summary>
        private sealed class NibbleList : IEnumerable<byte>
        {
            private const int ReservedNibbleCount = 1;

            private List<byte> _bytes;
            /// <summary>
            /// Number of stored values, not counting the reserved nibble.
            /// </summary>
            private int _count;

            public NibbleList()
            {
                _bytes = new List<byte>();
                _count = 0;
            }

            public NibbleList(IEnumerable<byte> bytes)
            {
                if (bytes == null)
                {
                    throw new ArgumentNullException("bytes");
                }
                _bytes = new List<byte>(bytes);

                // Reverses ToBytes: the count is two nibbles per byte minus the reserved one,
                // minus one more when the flag is 0. E.g. 2 bytes with flag 1 hold 3 values, and
                // with flag 0 they hold 2.
                if (_bytes.Count > 0)
                {
                    _count = (_bytes.Count * 2) - ReservedNibbleCount;
                    if ((_bytes[0] >> 4) == 0)
                    {
                        _count--;
                    }
                }
            }

            public int Count
            {
                get { return _count; }
            }

            public void Add(int value)
            {
                if (value > 0xf)
                {
                    throw new ArgumentOutOfRangeException("value");
                }

                // newCount is the nibble position of the value being added. An even position
                // starts a new byte in its high nibble, and an odd one fills the low nibble of the
                // byte already there. The first value goes into the low nibble of byte 0, position
                // 1.
                int newCount = _count + ReservedNibbleCount;
                if (_bytes.Count == 0)
                {
                    _bytes.Add((byte)value);
                }
                else if ((newCount & 1) == 0)
                {
                    _bytes.Add((byte)(value << 4));
                }
                else
                {
                    _bytes[newCount / 2] |= (byte)value;
                }

                _count++;
            }

            public byte GetAt(int index)
            {
                if (index < 0 || index >= _count)
                {
                    throw new ArgumentOutOfRangeException("index");
                }

                // Skips the reserved nibble; odd positions are low nibbles and even ones are high,
                // e.g. index 2 is position 3, the low nibble of byte 1.
                index += ReservedNibbleCount;
                var value = _bytes[index / 2];
                byte encodedMove;
                if ((index & 1) == 1)
                {
                    encodedMove = (byte)(value & 0xf);
                }
                else
                {
                    encodedMove = (byte)(value >> 4);
                }

                return encodedMove;
            }

            public void Clear()
            {
                _bytes.Clear();
                _count = 0;
            }

            /// <summary>
            /// Both enumerators yield the stored values in order and never the reserved nibble.
            /// </summary>
            System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
            {
                for (int i = 0; i < _count; i++)
                {
                    yield return GetAt(i);
                }
            }
            public IEnumerator<byte> GetEnumerator()
            {
                for (int i = 0; i < _count; i++)
                {
                    yield return GetAt(i);
                }
            }

            public byte[] ToBytes()
            {
                var bytes = _bytes.ToArray();
                if (bytes.Length != 0)
                {
                    // Position _count is the last one used. When it is odd it is a low nibble and
                    // the last byte is full, so the flag is 1; e.g. 3 values fill positions 1–3 in
                    // 2 bytes with flag 1.
                    var leadingFreeNibbleCount = ((_count & 1) != 0) ? 1 : 0;
                    bytes[0] = (byte)((bytes[0] & 0xf) | (leadingFreeNibbleCount << 4));
                }

                return bytes;
            }
        }
    }
}
