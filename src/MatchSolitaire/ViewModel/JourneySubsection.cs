/*
 * Holds a subsection's level count and collectible. Its StartLevelIndex and Journey are filled in
 * by JourneySection's Subsections setter, and its lock state is computed from the journey's
 * furthest level.
 */
namespace MatchSolitaire.ViewModel
{
    using System.Runtime.CompilerServices;
    using MatchSolitaire.Model;

    public sealed class JourneySubsection
    {
        public readonly int LevelCount;
        public readonly Collectible Collectible;

        internal Journey Journey;
        internal int StartLevelIndex;

        public JourneySubsection(int levelCount, Collectible collectible)
        {
            this.LevelCount = levelCount;
            this.Collectible = collectible;
        }

        /// <summary>
        /// Inclusive end; e.g. start 13 with 3 levels ends at 15.
        /// </summary>
        internal int EndLevelIndex { get { return this.StartLevelIndex + this.LevelCount - 1; } }

        public bool IsUnlocked
        {
            get
            {
                // Reports locked until a section has linked it to a journey.
                if (this.Journey == null)
                {
                    return false;
                }
                return (this.Journey.FurthestLevelIndex >= this.StartLevelIndex);
            }
        }
        public bool IsFurthestSubsection
        {
            get
            {
                if (this.Journey == null)
                {
                    return false;
                }

                var furthestLevelIndex = this.Journey.FurthestLevelIndex;
                return (furthestLevelIndex >= this.StartLevelIndex && furthestLevelIndex <= this.EndLevelIndex);
            }
        }
    }
}
