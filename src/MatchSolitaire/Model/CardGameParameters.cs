using System;
using System.Globalization;
using System.Text;
using NorreTo.Library;
using NorreTo.Serialization;

namespace MatchSolitaire.Model
{
    /// <summary>
    /// Represents a set of user-defined card game parameters.
    /// </summary>
    public sealed class CardGameParameters : IEquatable<CardGameParameters>
    {
        #region Constants

        /// <summary>
        /// The path of this URI is both the prefix that TryParse(Uri) requires and the start of
        /// every link built by ToString. Changing it stops existing links from parsing.
        /// </summary>
        internal static readonly Uri GameUriBase = new Uri("https://cardlinks.example/play/");
        /// <summary>
        /// The same name is used to write the moves query and to read it back.
        /// </summary>
        private const string GameUriMovesParameterName = "moves";

        /// <summary>
        /// The default match type.
        /// </summary>
        public const MatchType DefaultMatchType = MatchType.Match3;

        /// <summary>
        /// The default deck type.
        /// </summary>
        public const DeckType DefaultDeckType = DeckType.HalfDeck;

        /// <summary>
        /// The default suit type.
        /// </summary>
        public const SuitType DefaultSuitType = SuitType.OneSuit;

        /// <summary>
        /// The default game type.
        /// </summary>
        public const GameType DefaultGameType = GameType.Open;

        #endregion Constants

        #region Fields

        /// <summary>
        /// The number of cards to match, between 2 and 4 inclusive.
        /// </summary>
        public readonly int MatchSize;

        /// <summary>
        /// The number of decks in the game, at least 1.
        /// When SuitCount is greater than MatchSize, at least 26.
        /// </summary>
        public readonly int DeckCount;

        /// <summary>
        /// The number of suits in the game, between 1 and 4 inclusive.
        /// </summary>
        public readonly int SuitCount;

        /// <summary>
        /// The number of columns of cards, greater than zero.
        /// </summary>
        public readonly int ColumnCount;

        /// <summary>
        /// Flags that determine the game type.
        /// </summary>
        public readonly GameType GameType;

        #endregion Fields

        #region Constructors

        // Note: Declared private because we require all instances to be validated and we refer to them by reference (not value types)
        private CardGameParameters(int matchSize, int suitCount, int deckCount, int columnCount, GameType gameType)
        {
            if (matchSize < 2 || matchSize > 4)
                throw new ArgumentOutOfRangeException(nameof(matchSize));
            // More suits than the match size is allowed only when deckCount is at least 26. For
            // example, 2x4x26 passes but 2x4x13 throws. matchSize is checked first because this
            // test depends on it.
            if (suitCount < 1 || suitCount > 4 || (suitCount > matchSize && deckCount < 26))
                throw new ArgumentOutOfRangeException(nameof(suitCount));
            if (deckCount < 1)
                throw new ArgumentOutOfRangeException(nameof(deckCount));
            if (!IsValidType(gameType))
                throw new ArgumentOutOfRangeException(nameof(gameType));
            if (columnCount <= 0)
                throw new ArgumentOutOfRangeException(nameof(columnCount));

            // Fields are assigned only after every check passes, so no instance exists with an
            // invalid combination.
            MatchSize = matchSize;
            SuitCount = suitCount;
            DeckCount = deckCount;
            ColumnCount = columnCount;
            GameType = gameType;
        }

        #endregion Constructors

        #region Create / Parse

        ///<summary>
        /// Validates and creates a new instance.
        ///</summary>
        static public CardGameParameters Create(int matchSize, int suitCount, int deckCount, int columnCount, GameType gameType)
        {
            // Zero or a negative value means the count was not given, and a default is derived
            // from the other settings. TryParse passes 0 when the column part is omitted.
            if (columnCount <= 0)
                columnCount = GetColumnCount(matchSize, suitCount, deckCount, gameType);
            return new CardGameParameters(matchSize, suitCount, deckCount, columnCount, gameType);
        }

        ///<summary>
        /// Validates and creates a new instance.
        ///</summary>
        static public CardGameParameters Create(int matchSize, int suitCount, int deckCount, GameType gameType = GameType.Open)
        {
            return CardGameParameters.Create(matchSize, suitCount, deckCount, 0, gameType);
        }

        ///<summary>
        /// Validates and creates a new instance.
        ///</summary>
        static public CardGameParameters Create(MatchType matchType, SuitType suitType, DeckType deckType, GameType gameType = GameType.Open)
        {
            if (!IsValidType(matchType))
                throw new ArgumentOutOfRangeException(nameof(matchType));
            if (!IsValidType(suitType))
                throw new ArgumentOutOfRangeException(nameof(suitType));
            if (!IsValidType(deckType))
                throw new ArgumentOutOfRangeException(nameof(deckType));
            if (!IsValidType(gameType))
                throw new ArgumentOutOfRangeException(nameof(gameType));
            int matchSize = GetMatchSize(matchType);
            int suitCount = GetSuitCount(suitType);
            int deckCount = GetDeckCount(deckType);
            int columnCount = GetColumnCount(matchSize, suitCount, deckCount, gameType);
            return new CardGameParameters(matchSize, suitCount, deckCount, columnCount, gameType);
        }

        /// <summary>
        /// Parses the specified string and returns the result in the <paramref name="result"/> parameter.
        /// </summary>
        /// <param name="s">The string to parse.</param>
        /// <param name="result">The parsed <see cref="CardGameParameters"/> object.</param>
        /// <returns>
        /// true if the string was successfully parsed; otherwise, false.
        /// </returns>
        static public bool TryParse(string s, out CardGameParameters result)
        {
            // The seed is parsed but discarded. A code with a seed still parses.
            return CardGameParameters.TryParse(s, out result, out int seed);
        }

        /// <summary>
        /// Parses the specified string and returns the result in the <paramref name="result"/> parameter.
        /// </summary>
        /// <param name="s">The string to parse.</param>
        /// <param name="result">The parsed <see cref="CardGameParameters"/> object.</param>
        /// <param name="seed">The value of the optional seed identifier.</param>
        /// <returns>
        /// true if the string was successfully parsed; otherwise, false.
        /// </returns>
        static public bool TryParse(string s, out CardGameParameters result, out int seed)
        {
            result = null;
            // The out values are assigned before any early return, so a failed parse always yields
            // null and 0.
            seed = 0;
            var stringParser = new StringParser(s);
            if (!stringParser.TryGetInteger(out int matchSize))
                return false;
            if (!stringParser.TryGetSeparator())
                return false;
            if (!stringParser.TryGetInteger(out int suitCount))
                return false;
            if (!stringParser.TryGetSeparator())
                return false;
            if (!stringParser.TryGetInteger(out int deckCount))
                return false;
            int columnCount = 0;
            // The fourth "x<columns>" part is optional. For example, "3x1x10h42" parses as match
            // 3, one suit, 10, HalfDeal and seed 42, with the column count derived.
            if (stringParser.TryGetSeparator())
            {
                if (!stringParser.TryGetInteger(out columnCount))
                    return false;
            }
            if (!stringParser.TryGetGameType(out GameType gameType))
                return false;
            // The seed is optional. TryGetInteger leaves it at 0 when no digits follow, and 0
            // means no seed everywhere in this class.
            stringParser.TryGetInteger(out seed);
            try
            {
                // Range errors from the constructor become a false result, so a malformed code
                // never throws out of TryParse.
                result = Create(matchSize, suitCount, deckCount, columnCount, gameType);
            }
            catch
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Parses the specified URI and returns the results.
        /// </summary>
        /// <param name="gameLink">The URI to parse.</param>
        /// <param name="cardGameParameters">The parsed <see cref="CardGameParameters"/> object.</param>
        /// <param name="seed">The value of the optional seed identifier.</param>
        /// <param name="solutionBytes">The array of bytes representing the solution or moves string in binary.</param>
        /// <returns>
        /// true if the string was successfully parsed; otherwise, false.
        /// </returns>
        static public bool TryParse(Uri gameLink, out CardGameParameters cardGameParameters, out int seed, out byte[] solutionBytes)
        {
            cardGameParameters = null;
            seed = 0;
            solutionBytes = null;
            Uri gameUriBase = GameUriBase;
            if (!UriExtensions.IsPrefixOf(gameUriBase, gameLink, true))
                return false;
            // The fragment is included so an appended "#seed" reaches the string parser along with
            // the path. The query is not included here and is read separately below.
            string gameUriParameters = gameLink.GetComponents(UriComponents.Path | UriComponents.Fragment, UriFormat.Unescaped);
            // The base path is stripped so the parser starts at the first number. A link under the
            // base path followed by "3x1x10" yields "3x1x10".
            if (!gameUriParameters.StartsWith(gameUriBase.AbsolutePath))
                return false;
            if (!CardGameParameters.TryParse(gameUriParameters.Substring(gameUriBase.AbsolutePath.Length), out cardGameParameters, out seed))
                return false;
            string movesString = UriExtensions.ParseQuery(gameLink)[GameUriMovesParameterName];
            if (!string.IsNullOrEmpty(movesString))
            {
                // Moves are returned only when the query holds a non-empty value. Otherwise
                // solutionBytes stays null.
                solutionBytes = UriExtensions.Base64UrlDecode(movesString);
            }
            return true;
        }

        #endregion Create / Parse

        #region Static Methods

        /// <summary>
        /// Determines whether the specified set of parameters is valid.
        /// </summary>
        static public bool TryValidateParameters(MatchType matchType, SuitType suitType, DeckType deckType, GameType gameType)
        {
            bool isValid = IsValidType(matchType);
            if (isValid)
                isValid = IsValidType(suitType);
            if (isValid)
                isValid = GetSuitCount(suitType) <= GetMatchSize(matchType);
            if (isValid)
                isValid = IsValidType(deckType);
            if (isValid)
                isValid = IsValidType(gameType);
            return isValid;
        }

        /// <summary>
        /// Determines whether the specified value is a valid enum value for use in the game rules.
        /// </summary>
        static public bool IsValidType(MatchType matchType)
        {
            return (int)matchType >= (int)MatchType.Match2 && (int)matchType <= (int)MatchType.Match4;
        }

        /// <summary>
        /// Returns the number of items in the <see cref="MatchType"/> enum that corresponds to the specified <see cref="MatchSize"/>.
        /// </summary>
        static int GetMatchSize(MatchType matchType)
        {
            // The enum's numeric value is used directly as the card count. MatchType values must
            // therefore be 2, 3 and 4, or the constructor rejects the result.
            return (int)matchType;
        }

        /// <summary>
        /// Determines whether the specified value is a valid enum value for use in the game rules.
        /// </summary>
        static public bool IsValidType(DeckType deckType)
        {
            return (int)deckType >= (int)DeckType.MicroDeck && (int)deckType <= (int)DeckType.DoubleDeck;
        }

        /// <summary>
        /// Returns the number of items in the <see cref="DeckType"/> enum that corresponds to the specified <see cref="DeckCount"/>.
        /// </summary>
        static int GetDeckCount(DeckType deckType)
        {
            int deckCount;
            // DoubleDeck's 26 is the only value here that meets the constructor's threshold of 26
            // for more suits than the match size.
            if (deckType == DeckType.MicroDeck)
                deckCount = 5;
            else if (deckType == DeckType.MiniDeck)
                deckCount = 8;
            else if (deckType == DeckType.HalfDeck)
                deckCount = 10;
            else if (deckType == DeckType.FullDeck)
                deckCount = 13;
            else if (deckType == DeckType.DoubleDeck)
                deckCount = 26;
            else
                throw new System.Exception("Unexpected suit count.");
            return deckCount;
        }

        /// <summary>
        /// Determines whether the specified value is a valid enum value for use in the game rules.
        /// </summary>
        static public bool IsValidType(SuitType suitType)
        {
            return (int)suitType >= (int)SuitType.OneSuit && (int)suitType <= (int)SuitType.FourSuits;
        }

        /// <summary>
        /// Returns the number of items in the <see cref="SuitType"/> enum that corresponds to the specified <see cref="SuitCount"/>.
        /// </summary>
        static int GetSuitCount(SuitType suitType)
        {
            int suitCount;
            if (suitType == SuitType.OneSuit)
                suitCount = 1;
            else if (suitType == SuitType.TwoSuits)
                suitCount = 2;
            else if (suitType == SuitType.ThreeSuits)
                suitCount = 3;
            else if (suitType == SuitType.FourSuits)
                suitCount = 4;
            else
                throw new System.Exception("Unexpected suit count.");
            return suitCount;
        }

        /// <summary>
        /// Determines whether the specified value is valid for use as a set of <see cref="GameType"/> flags.
        /// </summary>
        static public bool IsValidType(GameType gameType)
        {
            // Any value up to 31 is accepted, so only flag combinations within the lowest five
            // bits pass.
            return (int)gameType >= (int)GameType.Open && (int)gameType <= 31;
        }

        /// <summary>
        /// Derives the default column count. The first matching branch wins: one suit or at most 8
        /// gives 4 columns, or 5 when matchSize is 4, whatever the game type. Examples: 3x1x10
        /// gives 4, 3x2x13 gives 5, 4x3x13 gives 6, 4x4x26 gives 7, and 3x4x26 gives 6.
        /// </summary>
        static int GetColumnCount(int matchSize, int suitCount, int deckCount, GameType gameType)
        {
            int columnCount;
            if (suitCount == 1 || deckCount <= 8)
            {
                if (matchSize == 4)
                    columnCount = 5;
                else
                    columnCount = 4;
            }
            else if (suitCount == 2 || gameType.HasFlag(GameType.Closed))
            {
                if (matchSize == 4)
                    columnCount = 6;
                else if (matchSize == 3)
                    columnCount = 5;
                else
                    columnCount = 4;
            }
            else if (matchSize == 4)
            {
                if (suitCount == 3 && deckCount <= 13)
                    columnCount = 6;
                else
                    columnCount = 7;
            }
            else if (matchSize == 3)
            {
                if (suitCount == 4 && deckCount >= 26)
                    columnCount = 6;
                else
                    columnCount = 5;
            }
            else
            {
                columnCount = 4;
            }
            return columnCount;
        }

        /// <summary>
        /// In identifier form the string always ends with '+' or '-', so seed digits written next
        /// cannot run into the column count. For example, an open 3x1x10 game with four columns and
        /// seed 7 gives "3x1x10x4+7" rather than "3x1x10x47".
        /// </summary>
        static string GetGameTypeString(GameType gameType, bool isIdentifier)
        {
            var stringBuilder = new StringBuilder();
            if (gameType.HasFlag(GameType.HalfDeal))
                stringBuilder.Append('h');
            if (gameType.HasFlag(GameType.Blockers))
                stringBuilder.Append('b');
            if (gameType.HasFlag(GameType.ItemCollect))
                stringBuilder.Append('a');
            if (gameType.HasFlag(GameType.Planters))
                stringBuilder.Append('p');
            if (gameType.HasFlag(GameType.Closed))
            {
                if (isIdentifier)
                    stringBuilder.Append('-');
                else
                    stringBuilder.Append('c');
            }
            else if (isIdentifier)
                stringBuilder.Append('+');
            return stringBuilder.ToString();
        }

        #endregion Static Methods

        #region Parsing

        private sealed class StringParser
        {
            string _stringValue;
            int _charIndex;

            public StringParser(string value)
            {
                _stringValue = value;
                // -1 means nothing has been consumed. TryPeekNext always looks at the character
                // after _charIndex.
                _charIndex = -1;
            }

            public bool TryGetInteger(out int value)
            {
                bool success = false;
                value = 0;
                while (TryPeekNext(out char ch))
                {
                    // Non-digit characters fall outside 0 to 9 here. Such a character stops the
                    // loop and is left unconsumed for the next step.
                    int digit = ch - '0';
                    if (digit < 0 || digit > 9)
                        break;
                    // At least one digit is needed for success. An empty run returns false with
                    // value 0.
                    if (!success)
                        success = true;
                    value = 10 * value + digit;
                    MoveNext();
                }
                return success;
            }

            public bool TryGetSeparator()
            {
                bool success = false;
                if (TryPeekNext(out char ch))
                {
                    // The separator is 'x' in either case. Any other character is left in place,
                    // which is how the optional column part is detected.
                    if (ch == 'x' || ch == 'X')
                    {
                        success = true;
                        MoveNext();
                    }
                }
                return success;
            }

            public bool TryGetGameType(out GameType value)
            {
                // An empty flag section is valid and gives Open.
                bool success = true;
                value = GameType.Open;
                while (TryPeekNext(out char ch))
                {
                    if (ch == '-' || ch == 'c' || ch == 'C')
                    {
                        // Flags are OR'd, so a repeated letter has no further effect.
                        value |= GameType.Closed;
                    }
                    else if (ch == '+' || ch == '#' || ch == ' ' || ch == '\t')
                    {
                        // The open marker of the identifier form and the separators before the
                        // seed add no flag.
                    }
                    else if (ch == 'a' || ch == 'A')
                    {
                        value |= GameType.ItemCollect;
                    }
                    else if (ch == 'h' || ch == 'H')
                    {
                        value |= GameType.HalfDeal;
                    }
                    else if (ch == 'b' || ch == 'B')
                    {
                        value |= GameType.Blockers;
                    }
                    else if (ch == 'p' || ch == 'P')
                    {
                        value |= GameType.Planters;
                    }
                    else
                    {
                        // A digit ends the flag section without being consumed, because it starts
                        // the seed. End of input also succeeds. Any other character makes the
                        // parse fail.
                        int digit = ch - '0';
                        if (digit < 0 || digit > 9)
                        {
                            success = false;
                        }
                        break;
                    }
                    MoveNext();
                }
                return success;
            }

            private bool TryPeekNext(out char c)
            {
                c = '\0';
                // A null or empty input behaves as end of input, so TryParse(null) returns false
                // at the first number.
                if (_stringValue == null || _stringValue.Length == 0)
                    return false;
                int nextCharIndex = _charIndex + 1;
                if (nextCharIndex >= _stringValue.Length)
                    return false;
                c = _stringValue[nextCharIndex];
                return true;
            }

            private bool MoveNext()
            {
                if (_stringValue == null || _stringValue.Length == 0)
                    return false;
                ++_charIndex;
                if (_charIndex >= _stringValue.Length)
                {
                    return false;
                }
                return true;
            }
        }

        #endregion Parsing

        #region ToString

        /// <summary>
        /// Returns the string representation of this instance using the specified format.
        /// </summary>
        /// <param name="format">The format to use.</param>
        /// <param name="seed">
        /// A value that will be displayed when <paramref name="format"/> is <see cref="CardGameParametersFormat.Identifier"/> or <see cref="CardGameParametersFormat.Display"/>.
        /// If the seed is left at the default value, 0, it will not be displayed.
        /// </param>
        /// <param name="solutionBytes">
        /// An array of bytes which will be UrlBase64-encoded
        /// and appended to the URI when <paramref name="format"/> is <see cref="CardGameParametersFormat.Link"/>.
        /// If <paramref name="seed"/> is 0, this value will not be displayed.
        /// If this value is <c>null</c>, nothing will be displayed.
        /// </param>
        public string ToString(CardGameParametersFormat format, int seed = 0, byte[] solutionBytes = null)
        {
            if (format == CardGameParametersFormat.Identifier)
            {
                if (seed == 0)
                {
                    // The seed, when present, follows the '+' or '-' marker directly with no '#'.
                    return FormattableString.Invariant($"{MatchSize}x{SuitCount}x{DeckCount}x{ColumnCount}{GetGameTypeString(GameType, isIdentifier: true)}");
                }
                else
                {
                    return FormattableString.Invariant($"{MatchSize}x{SuitCount}x{DeckCount}x{ColumnCount}{GetGameTypeString(GameType, isIdentifier: true)}{seed}");
                }
            }
            using (var tmpStringBuilder = PooledStringBuilder.Acquire())
            {
                StringBuilder stringBuilder = tmpStringBuilder;
                // The column count is left out when it equals the derived default, because parsing
                // an omitted count derives the same value again. An explicit count is kept, so a
                // round trip still compares equal.
                if (GetColumnCount(MatchSize, SuitCount, DeckCount, GameType) == ColumnCount)
                {
                    stringBuilder.Append(CultureInfo.InvariantCulture, $"{MatchSize}x{SuitCount}x{DeckCount}{GetGameTypeString(GameType, isIdentifier: false)}");
                }
                else
                {
                    stringBuilder.Append(CultureInfo.InvariantCulture, $"{MatchSize}x{SuitCount}x{DeckCount}x{ColumnCount}{GetGameTypeString(GameType, isIdentifier: false)}");
                }
                // The moves query is written before the "#seed" part, so the seed lands in the URI
                // fragment. TryParse(Uri) reads it back from the path and fragment, while the
                // moves are read from the query.
                if (format == CardGameParametersFormat.Link && solutionBytes != null && seed != 0)
                {
                    string solutionString = UriExtensions.Base64UrlEncode(solutionBytes);
                    stringBuilder.Append("?" + GameUriMovesParameterName + "=");
                    stringBuilder.Append(solutionString);
                }
                if (seed != 0)
                {
                    // Only the display form puts a space before "#seed". Link and plain text keep
                    // it attached so it parses back.
                    if (format == CardGameParametersFormat.Display)
                        stringBuilder.Append(' ');
                    stringBuilder.Append(CultureInfo.InvariantCulture, $"#{seed}");
                }
                switch (format)
                {
                    case CardGameParametersFormat.Link:
                        // The parameter text is appended to the base URI's original string, so the
                        // base must end with '/'.
                        return GameUriBase.OriginalString + stringBuilder.ToString();
                    default:
                        return stringBuilder.ToString();
                }
            }
        }

        public override string ToString()
        {
            return ToString(CardGameParametersFormat.Identifier);
        }

        #endregion ToString

        #region Serialization

        /// <summary>
        /// Deserializes the contents of the specified serialized object, and uses the values to create an instance of <see cref="CardGameParameters"/>.
        /// </summary>
        static public CardGameParameters ReadFrom(IObjectReader reader)
        {
            if (reader == null)
                throw new ArgumentNullException(nameof(reader));
            CardGameParameters value = null;
            // Returns null when no object starts at the reader's position.
            if (reader.ReadStartObject())
            {
                int matchSize = 0, suitCount = 0, deckCount = 0, columnCount = 0;
                GameType gameType = GameType.Open;
                while (reader.MoveToNextMember())
                {
                    if (reader.MemberKey == MemberKey.MatchSize)
                        matchSize = reader.ReadValueAsInt32();
                    else if (reader.MemberKey == MemberKey.SuitCount)
                        suitCount = reader.ReadValueAsInt32();
                    else if (reader.MemberKey == MemberKey.DeckCount)
                        deckCount = reader.ReadValueAsInt32();
                    else if (reader.MemberKey == MemberKey.ColumnCount)
                        columnCount = reader.ReadValueAsInt32();
                    else if (reader.MemberKey == MemberKey.GameType)
                        gameType = (GameType)reader.ReadValueAsInt32();
                }
                reader.ReadEndObject();
                // The constructor is called directly, so a stored column count of zero or less
                // throws instead of being derived. A missing member keeps its default of 0 or
                // Open, so a missing match size, suit count or deck count also throws.
                value = new CardGameParameters(matchSize, suitCount, deckCount, columnCount, gameType);
            }
            return value;
        }

        /// <summary>
        /// Serializes the contents of this instance to the specified <see cref="IObjectWriter"/>.
        /// </summary>
        public void WriteTo(IObjectWriter writer)
        {
            if (writer == null)
                throw new ArgumentNullException(nameof(writer));
            // The member keys written here must match those read in ReadFrom. Every field is
            // written, so a save made with a derived column count reloads exactly.
            writer.WriteStartObject();
            writer.WriteMember(MemberKey.MatchSize, MatchSize);
            writer.WriteMember(MemberKey.SuitCount, SuitCount);
            writer.WriteMember(MemberKey.DeckCount, DeckCount);
            writer.WriteMember(MemberKey.ColumnCount, ColumnCount);
            writer.WriteMember(MemberKey.GameType, (int)GameType);
            writer.WriteEndObject();
        }

        /// <summary>
        /// These numbers are stored with saved data. Changing or reusing one makes earlier saves
        /// load into the wrong field.
        /// </summary>
        private static class MemberKey
        {
            public const int MatchSize = 1;
            public const int SuitCount = 2;
            public const int DeckCount = 3;
            public const int ColumnCount = 4;
            public const int GameType = 5;
        }

        #endregion Serialization

        #region Equality

        /// <summary>
        /// unchecked lets the multiply-and-add wrap on overflow instead of throwing. Every field
        /// compared in Equals is mixed in, so equal instances hash alike.
        /// </summary>
        public override int GetHashCode()
        {
            unchecked
            {
                int hashCode = 17;
                hashCode *= 23;
                hashCode += MatchSize;
                hashCode *= 23;
                hashCode += SuitCount;
                hashCode *= 23;
                hashCode += DeckCount;
                hashCode *= 23;
                hashCode += ColumnCount;
                hashCode *= 23;
                hashCode += (int)GameType;
                return hashCode;
            }
        }

        public override bool Equals(object other)
        {
            // Any object that is not a CardGameParameters, or null, becomes null here and compares
            // unequal.
            return Equals(other as CardGameParameters);
        }

        public bool Equals(CardGameParameters other)
        {
            if (other is null)
                return false;
            if (ReferenceEquals(this, other))
                return true;
            if (this.GetType() != other.GetType())
                return false;
            return MatchSize == other.MatchSize && SuitCount == other.SuitCount && DeckCount == other.DeckCount && ColumnCount == other.ColumnCount && GameType == other.GameType;
        }

        public static bool operator ==(CardGameParameters lhs, CardGameParameters rhs)
        {
            if (lhs is null)
            {
                if (rhs is null)
                {
                    // null == null = true.
                    return true;
                }

                // Only the left side is null.
                return false;
            }
            // Equals handles the case of null on right side.
            return lhs.Equals(rhs);
        }

        public static bool operator !=(CardGameParameters lhs, CardGameParameters rhs)
        {
            return !(lhs == rhs);
        }

        #endregion Equality
    }
}
