/*
 * Fixed power up sets: empty; Undo with Sink, Wild and Collect; and Undo alone. The arrays are
 * shared, not copied.
 */
namespace MatchSolitaire.ViewModel
{
    public static class PowerUpCollection
    {
        public static readonly PowerUp[] None = new PowerUp[] { };
        public static readonly PowerUp[] All = new PowerUp[] { PowerUp.Undo, PowerUp.Sink, PowerUp.Wild, PowerUp.Collect };
        public static readonly PowerUp[] UndoOnly = new PowerUp[] { PowerUp.Undo };
    }
}
