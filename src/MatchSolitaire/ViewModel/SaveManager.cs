/*
 * Stores games in progress as portable-binary files named after the save name, and rebuilds them
 * on read. TryReadGame, SaveGame and RemoveGame each open the settings store inside one shared
 * lock, and catch and trace every exception, so apart from a null game passed to SaveGame,
 * failures reach callers only as a false result or an unchanged file. Writing walks the game into
 * one keyed object: the parameters, the seed, the stacks with their cards, the collectibles, the
 * flags, every move including the redoable ones, and then the redo count. Reading gathers members
 * by key in whatever order they come and rebuilds the board through CardGame.Restore. It then maps
 * each move's stack type and index pairs onto that board's stacks, replays the moves through
 * RestoreMove, and sets the redo count last.
 */
using System;
using System.Collections.Generic;
using System.IO;

using MatchSolitaire.Model;
using NorreTo.Diagnostics;
using NorreTo.PlatformServices;
using NorreTo.Serialization;
using NorreTo.Serialization.PortableBinary;

namespace MatchSolitaire.ViewModel
{
    /// <summary>
    /// Keeps games in progress, one file per save name in the settings store, so a game can be
    /// resumed after a restart. A save holds what CardGame.Restore needs (parameters, seed, every
    /// stack with its cards, collectibles, perfect flag, hint level) plus the moves made and the
    /// moves that can be redone, so undo and redo carry on.
    /// </summary>
    internal sealed class SaveManager
    {
        /// <summary>
        /// The only instance, because the constructor is private.
        /// </summary>
        public static readonly SaveManager Instance = new SaveManager();

        private const string FileExtension = ".pbon";

        /// <summary>
        /// One lock shared by all three public methods, so a read, a save and a removal made
        /// through this instance never run at the same time.
        /// </summary>
        private readonly object _syncObject = new object();

        private SaveManager()
        {
        }

        /// <summary>
        /// Returns false when there is no save under the name or it cannot be read.
        /// </summary>
        public bool TryReadGame(string saveName, out CardGame game)
        {
            // Set first so the out value is defined on every path; when no file exists it stays
            // null and the method returns false.
            game = null;
            try
            {
                lock (_syncObject)
                {
                    using (var storage = FileStorage.GetLegacySettingsStore())
                    {
                        var fileName = GetFileName(saveName);
                        // A missing save is not an error. The game simply stays null.
                        if (storage.FileExists(fileName))
                        {
                            using (var stream = storage.OpenFile(fileName, FileMode.Open))
                            {
                                // ReadGame returns null when the data is not an object or lacks
                                // parameters or stacks. It throws InvalidDataException for a
                                // malformed stack, card or move, and the catch below turns that
                                // into a false result.
                                game = ReadGame(new PortableBinaryObjectReader(stream));
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.Write(1795013611u, ex);
                // Reset because the exception may come after game was assigned, for example while
                // the stream or store is disposed, and the result must then still be false with
                // null.
                game = null;
            }

            // True only when a game was actually built.
            return game != null;
        }

        /// <summary>
        /// Replaces any save under the name. Write errors are only traced.
        /// </summary>
        public void SaveGame(string saveName, CardGame game)
        {
            // Checked before the try so that this argument error reaches the caller instead of
            // only being traced like store errors.
            if (game == null)
            {
                throw new ArgumentNullException(nameof(game));
            }

            try
            {
                lock (_syncObject)
                {
                    // FileMode.Create replaces any existing file under the name.
                    using (var storage = FileStorage.GetLegacySettingsStore())
                    using (var stream = storage.OpenFile(GetFileName(saveName), FileMode.Create))
                    {
                        WriteGame(new PortableBinaryObjectWriter(stream), game);
                    }
                }
            }
            catch (Exception ex)
            {
                // Not rethrown, so the caller cannot tell that the save failed.
                Trace.Write(2478103365u, ex);
            }
        }

        /// <summary>
        /// Removing a save that does not exist does nothing.
        /// </summary>
        public void RemoveGame(string saveName)
        {
            try
            {
                lock (_syncObject)
                {
                    using (var storage = FileStorage.GetLegacySettingsStore())
                    {
                        var fileName = GetFileName(saveName);
                        // Checked so that removing an absent save never reaches DeleteFile.
                        if (storage.FileExists(fileName))
                        {
                            storage.DeleteFile(fileName);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.Write(3590146221u, ex);
            }
        }

        /// <summary>
        /// Maps a save name to its file name, for example "slot1" to "slot1.pbon".
        /// </summary>
        private static string GetFileName(string saveName)
        {
            // An empty name also throws ArgumentNullException. The public callers catch it inside
            // their try blocks, so it ends up as a trace, a false result or no action.
            if (string.IsNullOrEmpty(saveName))
            {
                throw new ArgumentNullException(nameof(saveName));
            }

            return saveName + FileExtension;
        }

        #region Writing

        /// <summary>
        /// Serializes the game as one object whose members are keyed by MemberKey. ReadGame
        /// rebuilds the game from exactly these members.
        /// </summary>
        private static void WriteGame(IObjectWriter writer, CardGame game)
        {
            // The moves made, oldest first, then the moves undone that redo would make again.
            var moves = new List<CardMove>(game.GetMovesEnumerator());
            int redoCount = 0;
            // GetMovesEnumerator is called again here. Only a CardMoveStack exposes redo, so with
            // any other enumerator redoCount stays 0 and only the moves made are saved.
            if (game.GetMovesEnumerator() is CardMoveStack moveStack)
            {
                // Read once before the loop, so the count written and later restored is the one
                // the game had on entry.
                redoCount = moveStack.RedoCount;
                // Each redone move is appended after the moves made. For example, 5 moves made and
                // 2 undone give 7 saved moves and a RedoCount of 2.
                for (int i = 0; i < redoCount; i++)
                {
                    moves.Add(moveStack.Redo());
                }
                // Only the undo position moved; the board was not touched.
                moveStack.RedoCount = redoCount;
            }

            writer.WriteStartObject();

            // The parameters write and read themselves through WriteTo and ReadFrom, so their
            // layout is defined there.
            writer.WriteStartMember(MemberKey.Parameters);
            game.Parameters.WriteTo(writer);
            writer.WriteEndMember();

            writer.WriteMember(MemberKey.Seed, game.Seed);

            // Stacks are written in AllStacks order, and ReadGame passes them to CardGame.Restore
            // in the same order.
            writer.WriteStartMember(MemberKey.Stacks);
            writer.WriteStartArray();
            foreach (var stack in game.Board.AllStacks)
            {
                WriteStack(writer, stack);
            }
            writer.WriteEndArray();
            writer.WriteEndMember();

            writer.WriteStartMember(MemberKey.CollectibleIds);
            // A null list is written as a null value rather than an empty array. ReadGame creates
            // its list only when an array starts.
            if (game.CollectibleIds == null)
            {
                writer.WriteNullValue();
            }
            else
            {
                writer.WriteStartArray();
                foreach (var collectibleId in game.CollectibleIds)
                {
                    // Enums are stored as their int values and cast back on reading.
                    writer.WriteValue((int)collectibleId);
                }
                writer.WriteEndArray();
            }
            writer.WriteEndMember();

            writer.WriteMember(MemberKey.IsPerfect, game.IsPerfect);
            writer.WriteMember(MemberKey.HintLevel, game.HintLevel);

            // Moves are written oldest first, and ReadGame replays them in that order.
            writer.WriteStartMember(MemberKey.Moves);
            writer.WriteStartArray();
            foreach (var move in moves)
            {
                WriteMove(writer, move);
            }
            writer.WriteEndArray();
            writer.WriteEndMember();

            // Written after the moves. ReadGame applies it only once every move has been restored,
            // wherever the member appears.
            writer.WriteMember(MemberKey.RedoCount, redoCount);

            writer.WriteEndObject();
        }

        /// <summary>
        /// Writes one stack as its type, its index and its cards in stack order. Each card becomes
        /// an object of CardKey members.
        /// </summary>
        private static void WriteStack(IObjectWriter writer, CardStack stack)
        {
            writer.WriteStartObject();
            // The type and index together identify the stack. Saved moves refer to stacks by this
            // pair.
            writer.WriteMember(StackKey.StackType, (int)stack.StackType);
            writer.WriteMember(StackKey.Index, stack.Index);
            writer.WriteStartMember(StackKey.Cards);
            writer.WriteStartArray();
            foreach (var card in stack.Cards)
            {
                writer.WriteStartObject();
                writer.WriteMember(CardKey.Suit, (int)card.Suit);
                writer.WriteMember(CardKey.Value, (int)card.Value);
                writer.WriteMember(CardKey.IsFaceDown, card.IsFaceDown);
                writer.WriteMember(CardKey.IsWild, card.IsWild);
                writer.WriteMember(CardKey.IsBlocker, card.IsBlocker);
                writer.WriteMember(CardKey.IsPlanter, card.IsPlanter);
                // Written for every card, even when the card carries no collectible.
                writer.WriteMember(CardKey.CollectibleId, (int)card.CollectibleId);
                writer.WriteMember(CardKey.DeckIndex, card.DeckIndex);
                writer.WriteEndObject();
            }
            writer.WriteEndArray();
            writer.WriteEndMember();
            writer.WriteEndObject();
        }

        /// <summary>
        /// Stacks are written as their type and index, which name the same stacks on the restored
        /// board.
        /// </summary>
        private static void WriteMove(IObjectWriter writer, CardMove move)
        {
            writer.WriteStartObject();
            writer.WriteMember(MoveKey.MoveType, (int)move.MoveType);
            writer.WriteMember(MoveKey.CardCount, move.CardCount);

            writer.WriteStartMember(MoveKey.Sources);
            writer.WriteStartArray();
            // Each source is written as two flat values, its type and then its index, so two
            // sources give four values. SavedMove.ToCardMove reads them back in pairs.
            foreach (var source in move.Sources)
            {
                writer.WriteValue((int)source.StackType);
                writer.WriteValue(source.Index);
            }
            writer.WriteEndArray();
            writer.WriteEndMember();

            // Left out when there is no destination. SavedMove then keeps its default
            // DestinationType of -1, which marks the move as having none.
            if (move.Destination != null)
            {
                writer.WriteMember(MoveKey.DestinationType, (int)move.Destination.StackType);
                writer.WriteMember(MoveKey.DestinationIndex, move.Destination.Index);
            }

            writer.WriteStartMember(MoveKey.SourceIndexes);
            writer.WriteStartArray();
            foreach (var sourceIndex in move.SourceIndexes)
            {
                writer.WriteValue(sourceIndex);
            }
            writer.WriteEndArray();
            writer.WriteEndMember();

            // Left out when null, so the reader leaves SavedMove.SourceOptions null and the
            // rebuilt move's options are not set.
            if (move.SourceOptions != null)
            {
                writer.WriteStartMember(MoveKey.SourceOptions);
                writer.WriteStartArray();
                foreach (var options in move.SourceOptions)
                {
                    writer.WriteValue((int)options);
                }
                writer.WriteEndArray();
                writer.WriteEndMember();
            }

            writer.WriteEndObject();
        }

        #endregion

        #region Reading

        /// <summary>
        /// Reads the object WriteGame produced. Members that are missing keep the defaults below.
        /// </summary>
        private static CardGame ReadGame(IObjectReader reader)
        {
            CardGameParameters parameters = null;
            int seed = 0;
            var stacks = new List<CardStack>();
            List<CollectibleId> collectibleIds = null;
            bool isPerfect = false;
            int hintLevel = 0;
            var moves = new List<SavedMove>();
            int redoCount = 0;

            // A stream that does not start with an object yields null, which TryReadGame reports
            // as false.
            if (!reader.ReadStartObject())
            {
                return null;
            }
            while (reader.MoveToNextMember())
            {
                // Keys with no case here are not read by this switch.
                switch (reader.MemberKey)
                {
                    case MemberKey.Parameters:
                        parameters = CardGameParameters.ReadFrom(reader);
                        break;
                    case MemberKey.Seed:
                        seed = reader.ReadValueAsInt32();
                        break;
                    case MemberKey.Stacks:
                        if (reader.ReadStartArray())
                        {
                            while (reader.MoveToNextArrayValue())
                            {
                                stacks.Add(ReadStack(reader));
                            }
                            reader.ReadEndArray();
                        }
                        break;
                    case MemberKey.CollectibleIds:
                        // The list is created only when an array starts, so a null value leaves
                        // collectibleIds null.
                        if (reader.ReadStartArray())
                        {
                            collectibleIds = new List<CollectibleId>();
                            while (reader.MoveToNextArrayValue())
                            {
                                collectibleIds.Add((CollectibleId)reader.ReadValueAsInt32());
                            }
                            reader.ReadEndArray();
                        }
                        break;
                    case MemberKey.IsPerfect:
                        isPerfect = reader.ReadValueAsBoolean();
                        break;
                    case MemberKey.HintLevel:
                        hintLevel = reader.ReadValueAsInt32();
                        break;
                    case MemberKey.Moves:
                        if (reader.ReadStartArray())
                        {
                            while (reader.MoveToNextArrayValue())
                            {
                                moves.Add(ReadMove(reader));
                            }
                            reader.ReadEndArray();
                        }
                        break;
                    case MemberKey.RedoCount:
                        redoCount = reader.ReadValueAsInt32();
                        break;
                }
            }
            reader.ReadEndObject();

            // Parameters and at least one stack are required. Without them the result is null
            // rather than an exception.
            if (parameters == null || stacks.Count == 0)
            {
                return null;
            }

            // The board must exist before the moves are converted, because ToCardMove looks up
            // their stacks on game.Board.
            var game = CardGame.Restore(parameters, seed, stacks, collectibleIds, isPerfect, hintLevel);
            foreach (var savedMove in moves)
            {
                game.RestoreMove(savedMove.ToCardMove(game.Board));
            }
            // Applied after all moves, including the redoable ones, have been restored. With 7
            // moves and a count of 2, the last 2 become redoable.
            game.RestoreRedoCount(redoCount);

            return game;
        }

        /// <summary>
        /// Builds a stack from its saved type, index and cards. When no object starts, the stack
        /// defaults to an empty Playing stack with index 0.
        /// </summary>
        private static CardStack ReadStack(IObjectReader reader)
        {
            var stackType = CardStackType.Playing;
            int index = 0;
            var cards = new List<Card>();

            if (reader.ReadStartObject())
            {
                while (reader.MoveToNextMember())
                {
                    if (reader.MemberKey == StackKey.StackType)
                    {
                        stackType = (CardStackType)reader.ReadValueAsInt32();
                    }
                    else if (reader.MemberKey == StackKey.Index)
                    {
                        index = reader.ReadValueAsInt32();
                    }
                    else if (reader.MemberKey == StackKey.Cards && reader.ReadStartArray())
                    {
                        while (reader.MoveToNextArrayValue())
                        {
                            cards.Add(ReadCard(reader));
                        }
                        reader.ReadEndArray();
                    }
                }
                reader.ReadEndObject();
            }
            // Checked after reading, so an int outside the enum throws InvalidDataException
            // instead of creating a stack of unknown type.
            if (!Enum.IsDefined(typeof(CardStackType), stackType))
            {
                throw new InvalidDataException("Unknown stack type.");
            }

            // Cards are added in saved order, keeping each stack's order from WriteStack.
            var stack = new CardStack(stackType, index);
            foreach (var card in cards)
            {
                stack.Add(card);
            }

            return stack;
        }

        private static Card ReadCard(IObjectReader reader)
        {
            // Members that are missing leave these at 0 or false.
            int suit = 0, value = 0, collectibleId = 0, deckIndex = 0;
            bool isFaceDown = false, isWild = false, isBlocker = false, isPlanter = false;

            // A non-object here throws, unlike ReadStack, which falls back to a default stack.
            if (!reader.ReadStartObject())
            {
                throw new InvalidDataException("A card was expected.");
            }
            while (reader.MoveToNextMember())
            {
                switch (reader.MemberKey)
                {
                    case CardKey.Suit: suit = reader.ReadValueAsInt32(); break;
                    case CardKey.Value: value = reader.ReadValueAsInt32(); break;
                    case CardKey.IsFaceDown: isFaceDown = reader.ReadValueAsBoolean(); break;
                    case CardKey.IsWild: isWild = reader.ReadValueAsBoolean(); break;
                    case CardKey.IsBlocker: isBlocker = reader.ReadValueAsBoolean(); break;
                    case CardKey.IsPlanter: isPlanter = reader.ReadValueAsBoolean(); break;
                    case CardKey.CollectibleId: collectibleId = reader.ReadValueAsInt32(); break;
                    case CardKey.DeckIndex: deckIndex = reader.ReadValueAsInt32(); break;
                }
            }
            reader.ReadEndObject();

            // The suit, value and collectible are cast without any range check, unlike the stack
            // type.
            return new Card((CardSuit)suit, (CardValue)value, (CollectibleId)collectibleId)
            {
                IsFaceDown = isFaceDown,
                IsWild = isWild,
                IsBlocker = isBlocker,
                IsPlanter = isPlanter,
                DeckIndex = deckIndex
            };
        }

        private static SavedMove ReadMove(IObjectReader reader)
        {
            // A new SavedMove starts with empty source lists, no destination and null options.
            var move = new SavedMove();

            if (!reader.ReadStartObject())
            {
                throw new InvalidDataException("A move was expected.");
            }
            while (reader.MoveToNextMember())
            {
                switch (reader.MemberKey)
                {
                    case MoveKey.MoveType:
                        move.MoveType = (CardMoveType)reader.ReadValueAsInt32();
                        break;
                    case MoveKey.CardCount:
                        move.CardCount = reader.ReadValueAsInt32();
                        break;
                    case MoveKey.Sources:
                        move.Sources = ReadInt32Array(reader);
                        break;
                    case MoveKey.DestinationType:
                        move.DestinationType = reader.ReadValueAsInt32();
                        break;
                    case MoveKey.DestinationIndex:
                        move.DestinationIndex = reader.ReadValueAsInt32();
                        break;
                    case MoveKey.SourceIndexes:
                        move.SourceIndexes = ReadInt32Array(reader);
                        break;
                    case MoveKey.SourceOptions:
                        move.SourceOptions = ReadInt32Array(reader);
                        break;
                }
            }
            reader.ReadEndObject();

            return move;
        }

        /// <summary>
        /// Returns an empty list when no array starts, so a missing or null array never yields
        /// null.
        /// </summary>
        private static List<int> ReadInt32Array(IObjectReader reader)
        {
            var values = new List<int>();
            if (reader.ReadStartArray())
            {
                while (reader.MoveToNextArrayValue())
                {
                    values.Add(reader.ReadValueAsInt32());
                }
                reader.ReadEndArray();
            }

            return values;
        }

        /// <summary>
        /// A move as read, before its stacks are looked up on the restored board.
        /// </summary>
        private sealed class SavedMove
        {
            public CardMoveType MoveType;
            public int CardCount;
            public List<int> Sources = new List<int>();
            /// <summary>
            /// -1 means no destination, matching WriteMove leaving the destination out.
            /// </summary>
            public int DestinationType = -1;
            public int DestinationIndex;
            public List<int> SourceIndexes = new List<int>();
            /// <summary>
            /// Stays null when the save had no options, and ToCardMove then leaves the move's
            /// options alone.
            /// </summary>
            public List<int> SourceOptions;

            /// <summary>
            /// Turns the stored ints back into a CardMove on the given board. It looks up every
            /// stack by type and index, then picks the factory that matches the move type.
            /// </summary>
            public CardMove ToCardMove(CardBoard board)
            {
                // Sources hold two ints per stack, so half the count is the number of stacks.
                var sources = new List<CardStack>(Sources.Count / 2);
                // The i + 1 bound stops at complete pairs. With 5 values, pairs start at 0 and 2,
                // and the last value is ignored.
                for (int i = 0; i + 1 < Sources.Count; i += 2)
                {
                    sources.Add(FindStack(board, Sources[i], Sources[i + 1]));
                }
                var destination = DestinationType >= 0 ? FindStack(board, DestinationType, DestinationIndex) : null;

                CardMove move;
                switch (MoveType)
                {
                    case CardMoveType.Move:
                    // Move and Match are both rebuilt through CardMove.Move, from the sources and
                    // the destination.
                    case CardMoveType.Match:
                        move = CardMove.Move(sources, destination);
                        break;
                    case CardMoveType.Deal:
                        move = CardMove.Deal(CardCount);
                        break;
                    case CardMoveType.CollectCards:
                        move = CardMove.CollectCards(sources, SourceIndexes);
                        break;
                    case CardMoveType.MakeWild:
                        // MakeWild and ReorderStack use only the first source.
                        move = CardMove.MakeCardWild(sources[0]);
                        break;
                    case CardMoveType.ReorderStack:
                        move = CardMove.ReorderStack(sources[0], SourceIndexes);
                        break;
                    default:
                        throw new InvalidDataException("Unknown move type.");
                }

                if (SourceOptions != null)
                {
                    // The stored ints are cast back to UndoOptions in their saved order.
                    move.SourceOptions = SourceOptions.ConvertAll(options => (CardMove.UndoOptions)options).ToArray();
                }

                return move;
            }

            /// <summary>
            /// Searches AllStacks linearly for the type and index pair. It throws when no stack
            /// matches, so a move cannot attach to some other stack.
            /// </summary>
            private static CardStack FindStack(CardBoard board, int stackType, int index)
            {
                foreach (var stack in board.AllStacks)
                {
                    if ((int)stack.StackType == stackType && stack.Index == index)
                    {
                        return stack;
                    }
                }

                throw new InvalidDataException("A move names a stack the board does not have.");
            }
        }

        #endregion

        /// <summary>
        /// These keys are stored in save files; never renumber or reuse them.
        /// </summary>
        private static class MemberKey
        {
            public const int Parameters = 1;
            public const int Seed = 2;
            public const int Stacks = 3;
            public const int CollectibleIds = 4;
            public const int IsPerfect = 5;
            public const int HintLevel = 6;
            public const int Moves = 7;
            public const int RedoCount = 8;
        }

        /// <summary>
        /// Key numbers only need to be unique within one object, so StackKey, CardKey and MoveKey
        /// can each start again at 1.
        /// </summary>
        private static class StackKey
        {
            public const int StackType = 1;
            public const int Index = 2;
            public const int Cards = 3;
        }

        private static class CardKey
        {
            public const int Suit = 1;
            public const int Value = 2;
            public const int IsFaceDown = 3;
            public const int IsWild = 4;
            public const int IsBlocker = 5;
            public const int IsPlanter = 6;
            public const int CollectibleId = 7;
            public const int DeckIndex = 8;
        }

        private static class MoveKey
        {
            public const int MoveType = 1;
            public const int CardCount = 2;
            public const int Sources = 3;
            public const int DestinationType = 4;
            public const int DestinationIndex = 5;
            public const int SourceIndexes = 6;
            public const int SourceOptions = 7;
        }
    }
}
