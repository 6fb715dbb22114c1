/*
 * Hint modes: Play and Rewind.
 */
namespace MatchSolitaire.ViewModel
{
    public enum HintMode
    {
        Play,

        Rewind
    }
}
