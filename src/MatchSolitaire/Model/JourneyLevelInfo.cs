using NorreTo.Serialization;
using System;

namespace MatchSolitaire.Model
{
    /// <summary>Describes a journey level</summary>
    public sealed class JourneyLevelInfo
    {
        /// <summary>
        /// Only for Empty and for reading an object that is absent; GameParameters stays null, so
        /// the derived properties throw.
        /// </summary>
        private JourneyLevelInfo() { }

        /// <summary>Public constructor</summary>
        /// <param name="gameParameters">the parameters of the game.</param>
        /// <param name="seed">the number of the puzzle in the level.</param>
        /// <param name="solution">solution to the level, optional.</param>
        /// <remarks>
        /// The parameters and seed together uniquely identify a given level.
        /// </remarks>
        internal JourneyLevelInfo(CardGameParameters gameParameters, int seed, byte[] solution = null)
        {
            if (null == gameParameters)
            {
                throw new ArgumentNullException("gameParameters");
            }

            this.GameParameters = gameParameters;
            this.Seed = seed;
            this.Solution = solution;
        }

        /// <summary>An empty level info</summary>
        public static readonly JourneyLevelInfo Empty = new JourneyLevelInfo();

        /// <summary>Parameters of the game</summary>
        public CardGameParameters GameParameters;

        /// <summary>Size of the match</summary>
        public int MatchSize { get { return GameParameters.MatchSize; } }

        /// <summary>Number of suits in the  game runnning in parallel</summary>
        public int SuitCount { get { return GameParameters.SuitCount; } }

        /// <summary>Number of decks in the game running in parallel</summary>
        public int DeckCount { get { return GameParameters.DeckCount; } }

        /// <summary>Type of game to run Open or Closed</summary>
        public GameType GameType { get { return GameParameters.GameType; } }

        /// <summary> Seed for the game</summary>
        public int Seed;

        /// <summary>Solver generated solution, if available</summary>
        public byte[] Solution;

        /// <inheritdoc />
        public override string ToString()
        {
            // The level key is the parameter identifier followed by the seed, matching the rule
            // that the two identify a level.
            return FormattableString.Invariant($"{GameParameters.ToString(CardGameParametersFormat.Identifier, 0)}{Seed}");
        }

        /// <summary>Initializes the object from a serialized object</summary>
        /// <param name="reader">the serialized data</param>
        public static JourneyLevelInfo ReadFrom(IObjectReader reader)
        {
            if (reader == null)
            {
                throw new ArgumentNullException(nameof(reader));
            }

            // A missing object yields an instance without parameters rather than null.
            if (reader.ReadStartObject())
            {
                // Members not found keep these defaults, so older data without a field still
                // loads.
                int matchSize = 0;
                int suitCount = 0;
                int deckCount = 0;
                int seed = 0;
                GameType gameType = GameType.Open;
                byte[] solution = null;

                // Unknown keys are passed over, so newer data with extra members still reads.
                while (reader.MoveToNextMember())
                {
                    if (reader.MemberKey == MemberKey.MatchSize)
                    {
                        matchSize = reader.ReadValueAsInt32();
                    }
                    else if (reader.MemberKey == MemberKey.SuitCount)
                    {
                        suitCount = reader.ReadValueAsInt32();
                    }
                    else if (reader.MemberKey == MemberKey.DeckCount)
                    {
                        deckCount = reader.ReadValueAsInt32();
                    }
                    else if (reader.MemberKey == MemberKey.GameType)
                    {
                        // The stored int is cast without range checks, so an unknown value becomes
                        // an undefined GameType.
                        gameType = (GameType)reader.ReadValueAsInt32();
                    }
                    else if (reader.MemberKey == MemberKey.Seed)
                    {
                        seed = reader.ReadValueAsInt32();
                    }
                    else if (reader.MemberKey == MemberKey.Solution)
                    {
                        // The solution is read with a limit of 8192 bytes.
                        solution = reader.ReadValueAsBytes(8192);
                    }
                }

                reader.ReadEndObject();

                return new JourneyLevelInfo(CardGameParameters.Create(matchSize, suitCount, deckCount, gameType), seed, solution);
            }
            else
            {
                return new JourneyLevelInfo();
            }
        }

        /// <summary>Writes the object ot the serialization writer object</summary>
        /// <param name="writer">the writer to write the object to</param>
        public void WriteTo(IObjectWriter writer)
        {
            if (writer == null)
            {
                throw new ArgumentNullException(nameof(writer));
            }

            writer.WriteStartObject();
            writer.WriteMember(MemberKey.MatchSize, this.MatchSize);
            writer.WriteMember(MemberKey.SuitCount, this.SuitCount);
            writer.WriteMember(MemberKey.DeckCount, this.DeckCount);
            writer.WriteMember(MemberKey.GameType, (int)this.GameType);
            writer.WriteMember(MemberKey.Seed, this.Seed);
            writer.WriteMember(MemberKey.Solution, this.Solution);
            writer.WriteEndObject();
        }

        /// <summary>Internal class of serialization member keys</summary>
        private static class MemberKey
        {
            /// <summary>
            /// These numbers are the stored format; changing or reusing one breaks existing saves.
            /// Key 4 is not used.
            /// </summary>
            public const int MatchSize = 1;
            public const int SuitCount = 2;
            public const int DeckCount = 3;
            public const int GameType = 5;
            public const int Seed = 6;
            public const int Solution = 7;
        }
    }
}
