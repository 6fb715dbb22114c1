/*
 * Describes one level of the journey (its index, seed, game parameters, optional difficulty and
 * collectibles) and builds the CardGame to play. The constructor copies the seed and game
 * parameters from a JourneyLevelInfo, whose solution bytes are exposed for hints. Whether the
 * level counts as a first play, decided from Journey.Main's furthest level, controls both the
 * jackpot flag and which collectibles GenerateGame seeds into the deck. Completing the level is
 * handed to Journey.Main.
 */
namespace MatchSolitaire.ViewModel
{
    using System;
    using System.Runtime.CompilerServices;
    using MatchSolitaire.Model;

    public sealed class JourneyLevel
    {
        private readonly JourneyLevelInfo _levelInfo;
        private readonly int? _difficultyLevel;

        /// <summary>
        /// Collectible of the player's current character; it is the only one used when a level is
        /// replayed.
        /// </summary>
        internal CollectibleId CharacterCollectibleId;

        internal JourneyLevel(int levelIndex, int? difficultyLevel, JourneyLevelInfo levelInfo)
        {
            this.LevelIndex = levelIndex;

            _difficultyLevel = difficultyLevel;
            _levelInfo = levelInfo;

            this.Seed = levelInfo.Seed;
            this.GameParameters = CardGameParameters.Create(levelInfo.MatchSize, levelInfo.SuitCount, levelInfo.DeckCount, levelInfo.GameType);
        }

        public int LevelIndex { get; }
        public int Seed { get; }

        public bool IsJackpot
        {
            get
            {
                // True every 50th level from 50 on (50, 100, 150, ...), and only on a first play
                // outside demo mode. E.g. level 75 fails the modulo test and level 0 fails the
                // lower bound.
                return (
                    (LevelIndex >= 50)
                    && ((LevelIndex % 50) == 0)
                    && this.IsFirstPlay
                    && !Settings.Instance.IsDemoModeEnabled
                );
            }
        }

        public int? DifficultyLevel { get { return _difficultyLevel; } }
        public bool CanChangeDifficulty { get { return Journey.Main.CanChangeDifficultyLevel(this.LevelIndex); } }
        /// <summary>
        /// A level is a first play when it is the furthest level reached; an index of 0 or below
        /// always counts as one.
        /// </summary>
        private bool IsFirstPlay { get { return ((this.LevelIndex == Journey.Main.FurthestLevelIndex) || (this.LevelIndex <= 0)); } }

        public CardGameParameters GameParameters { get; }
        /// <summary>
        /// Null until the first AddCollectibles call adds to it.
        /// </summary>
        private CollectibleId[] CollectibleIds { get; set; }
        internal byte[] SolutionBytes { get { return _levelInfo.Solution; } }

        public string Description
        {
            get
            {
                // Difficulty 2 or 3 shows its localized name followed by the index; any other
                // value, including null, gives the LEVEL text.
                var description = _difficultyLevel switch
                {
                    2 => $"{LocalizableString.DidLocalize(View.DifficultyMenu.Difficulty2Name)} {this.LevelIndex}",
                    3 => $"{LocalizableString.DidLocalize(View.DifficultyMenu.Difficulty3Name)} {this.LevelIndex}",
                    _ => LocalizableString.Formattable($"LEVEL {this.LevelIndex}"),
                };
                return description;
            }
        }

        public void AddCollectible(CollectibleId collectibleId)
        {
            this.AddCollectibles(collectibleId, 1);
        }

        /// <summary>
        /// Throws on a negative count and does nothing for 0. Otherwise a new array is built with
        /// count copies appended, so an array read earlier is not changed. E.g. [A] plus B twice
        /// gives [A, B, B].
        /// </summary>
        public void AddCollectibles(CollectibleId collectibleId, int count)
        {
            if (count < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(count));
            }
            else if (count == 0)
            {
                return;
            }

            CollectibleId[] currentCollectibles = this.CollectibleIds;
            CollectibleId[] updatedCollectibles;
            int index;
            if (currentCollectibles == null)
            {
                updatedCollectibles = new CollectibleId[count];
                index = 0;
            }
            else
            {
                updatedCollectibles = new CollectibleId[currentCollectibles.Length + count];
                currentCollectibles.CopyTo(updatedCollectibles, 0);
                index = currentCollectibles.Length;
            }

            for (int i = 0; i < count; i++)
            {
                updatedCollectibles[index + i] = collectibleId;
            }

            this.CollectibleIds = updatedCollectibles;
        }

        public CardGame GenerateGame()
        {
            CardGame game;
            // Levels 1 to 3 are fixed tutorial games and are checked first, so seed, collectibles
            // and demo mode have no effect on them.
            if (this.LevelIndex == 1)
            {
                game = TutorialGame.CreateGameLevel1();
            }
            else if (this.LevelIndex == 2)
            {
                game = TutorialGame.CreateGameLevel2();
            }
            else if (this.LevelIndex == 3)
            {
                game = TutorialGame.CreateGameLevel3();
            }
            else if (Settings.Instance.IsDemoModeEnabled)
            {
                // demo games are created to fit into main menu screenshot
                game = CardGame.Create(this.GameParameters);
                CardSuit? onlySuit = null;
                // Single-suit demo games are forced to spades; every other demo game passes null
                // for the suit.
                if (this.GameParameters.SuitCount == 1)
                {
                    onlySuit = CardSuit.Spades;
                }
                game.Generate(this.Seed, this.CollectibleIds, onlySuit);
            }
            else
            {
                game = CardGame.Create(this.GameParameters);
                // A replay passes only the character collectible, so anything added through
                // AddCollectibles is left out.
                if (this.IsFirstPlay)
                {
                    // any collectibles around player's neck for first play, so they may be added to deck by random permutation
                    game.Generate(this.Seed, this.CollectibleIds);
                }
                else
                {
                    // otherwise, only player's current character can be around their neck
                    game.Generate(this.Seed, new[] { this.CharacterCollectibleId });
                }
            }

            return game;
        }

        public void Complete(CardGame game = null)
        {
            Journey.Main.CompleteLevel(this, game);
        }

        public override string ToString()
        {
            return FormattableString.Invariant($"Level {this.LevelIndex}: {this.GameParameters}#{this.Seed}");
        }
    }
}
