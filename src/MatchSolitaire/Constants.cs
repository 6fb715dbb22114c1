namespace MatchSolitaire
{
    public static class Constants
    {
        /// <summary>
        /// The game's name as shown to the player; a constant, since attributes use it.
        /// </summary>
        public const string GameName = "Match Solitaire";
    }
}
