/*
 * Single shared holder, through Instance, of the tutorial's active level and step numbers.
 */
namespace MatchSolitaire.ViewModel;

using View;

public sealed class TutorialSeries
{
    #region Public Members

    public readonly static TutorialSeries Instance = new();

    public int ActiveLevel;
    public int ActiveStep;

    #endregion

    #region Private Members

    private TutorialSeries()
    {
    }

    #endregion
}
