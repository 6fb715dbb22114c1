namespace MatchSolitaire.ViewModel
{
    /// <summary>
    /// How far a game's hints have gone, as stored in <see cref="Model.CardGame.HintLevel"/>: 0 no
    /// hints, 1 the next match highlighted, n from 2 up the solution autoplayed through match n-2.
    /// Converts to and from int both ways.
    /// </summary>
    public readonly struct HintLevel
    {
        public static readonly HintLevel NoHints = new HintLevel(0);
        public static readonly HintLevel NextMatch = new HintLevel(1);

        private readonly int _value;

        public HintLevel(int value)
        {
            _value = value;
        }

        public static implicit operator int(HintLevel hintLevel)
        {
            return hintLevel._value;
        }

        public static implicit operator HintLevel(int value)
        {
            return new HintLevel(value);
        }

        public override string ToString()
        {
            return _value.ToString(System.Globalization.CultureInfo.InvariantCulture);
        }
    }
}
