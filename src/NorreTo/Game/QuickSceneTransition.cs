namespace NorreTo.Game;

/// <summary>
///   An instant cut: the incoming scene is shown at once and the outgoing one leaves at once.
/// </summary>
public class QuickSceneTransition : SceneTransition
{
    /// <inheritdoc />
    protected override void OnStart()
    {
        Complete();
    }
}
