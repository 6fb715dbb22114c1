using MatchSolitaire.View;

namespace MatchSolitaire.Model
{
    public sealed partial class Card
    {
        /// <summary>
        /// The view that draws this card, set by the play view; null until then.
        /// </summary>
        public CardView View { get; set; }
    }
}
