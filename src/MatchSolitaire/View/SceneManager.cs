/*
 * Creates the play, journey-start and store scenes once, all cached; the properties stay null
 * until Initialize runs.
 */
namespace MatchSolitaire.View;

using NorreTo.Game;

public static class SceneManager
{
    public static void Initialize(GameBase game)
    {
        PlayScene = new PlayScene(game)
        {
            IsCached = true,
        };

        JourneyStartScene = new JourneyStartScene(game)
        {
            IsCached = true,
        };

        StoreScene = new StoreScene(game)
        {
            IsCached = true,
        };
    }

    public static PlayScene? PlayScene { get; private set;}

    public static JourneyStartScene? JourneyStartScene { get; private set;}

    public static StoreScene? StoreScene { get; private set;}
}
