namespace MatchSolitaire.ViewModel
{
    /// <summary>
    /// Describes whether the last game was a perfect victory and whether it was a world record victory.
    /// </summary>
    public sealed class GameResult
    {
        /// <summary>
        /// Flag indicating whether the level just played was a perfect victory.
        /// </summary>
        public bool IsPerfect;

        /// <summary>
        /// Flag indicating whether the level just played was also a "world record" victory.
        /// </summary>
        public bool IsWorldRecord;
    }
}
