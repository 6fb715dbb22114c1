/*
 * Difficulty feedback choices numbered from 1, so the default value 0 is no choice.
 */
namespace MatchSolitaire.View
{
    public enum DifficultyFeedbackOption
    {
        JustRight = 1,
        WantEasier = 2,
        WantHarder = 3
    }
}
