/*
 * Describes one level of a series, either as a text description alone or as a seed plus the
 * parameters used to generate the game. The owning series assigns Level when the level is added.
 * Collectible ids build up in an array that is replaced with a larger copy on each addition.
 * ToString joins the parameters and the seed into one identifier.
 */
namespace MatchSolitaire.ViewModel;

using System;
using System.Globalization;
using Model;

public sealed class GameSeriesLevelInfo
{
    #region Fields

    public readonly string Description;
    public readonly int Seed;
    private CardGameParameters _gameParameters;

    #endregion

    #region Constructors

    /// <summary>
    /// Leaves Seed at 0 and GameParameters null.
    /// </summary>
    public GameSeriesLevelInfo(string description)
    {
        Description = description;
    }


    public GameSeriesLevelInfo(int seed, CardGameParameters cardGameParameters)
    {
        Seed = seed;
        GameParameters = cardGameParameters;
    }

    #endregion

    #region Properties

    public int Level { get; internal set; }

    /// <summary>
    /// Gets the parameteres for creating the card game
    /// </summary>
    public CardGameParameters GameParameters
    {
        get { return _gameParameters; }
        private set { _gameParameters = value; }
    }

    /// <summary>
    /// Gets the collectibles that are present before the game is shuffled. There are typically
    /// the reward the user could get for completing the game.
    /// </summary>
    public CollectibleId[] CollectibleIds { get; private set; }

    #endregion

    #region Public Members

    public void AddCollectible(CollectibleId collectibleId)
    {
        AddCollectibles(collectibleId, 1);
    }

    public void AddCollectibles(CollectibleId collectibleId, int count)
    {
        // Negative counts throw. A count of zero leaves CollectibleIds untouched, and it may still
        // be null.
        if (count < 0)
            throw new ArgumentOutOfRangeException(nameof(count));
        if (count == 0)
            return;

        CollectibleId[] currentCollectibleIds = CollectibleIds;
        CollectibleId[] collectibleIds;
        int index;

        if (currentCollectibleIds == null)
        {
            collectibleIds = new CollectibleId[count];
            index = 0;
        }
        else
        {
            // Allocates a larger array and copies the old entries, e.g. 2 existing ids plus a
            // count of 3 gives 5 slots, with the new id at indexes 2 to 4.
            collectibleIds = new CollectibleId[currentCollectibleIds.Length + count];
            currentCollectibleIds.CopyTo(collectibleIds, 0);
            index = currentCollectibleIds.Length;
        }

        for (int i = 0; i < count; i++)
            collectibleIds[index + i] = collectibleId;

        CollectibleIds = collectibleIds;
    }

    public override string ToString()
    {
        // Gives the parameters' text, a '#', then the seed in invariant digits, e.g. the
        // parameters followed by '#42'.
        return FormattableString.Invariant(@$"{GameParameters}#{Seed.ToString(CultureInfo.InvariantCulture)}");
    }
    #endregion
}
