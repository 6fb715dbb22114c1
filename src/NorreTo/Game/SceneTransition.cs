namespace NorreTo.Game;

using System;

using Microsoft.Xna.Framework;

/// <summary>
///   Base of the transitions played when the navigation changes scene. The service starts it
///   with the incoming and outgoing scene; it ends with <see cref="Complete" />, after which the
///   outgoing scene is removed from the game's scenes (and unloaded unless cached).
/// </summary>
public abstract class SceneTransition
{
    /// <summary>
    ///   The scene being shown.
    /// </summary>
    protected Scene SceneIn { get; private set; }

    /// <summary>
    ///   The scene being left; null for the first scene.
    /// </summary>
    protected Scene SceneOut { get; private set; }

    protected SceneTransitionMode TransitionMode { get; private set; }

    /// <summary>
    ///   True from the start until Complete.
    /// </summary>
    internal bool IsRunning { get; private set; }

    /// <summary>
    ///   Whether the outgoing scene stays in the game's scenes (drawn under the incoming one)
    ///   once the transition completes. A forward transition that keeps the scene behind it
    ///   (a popover) returns true.
    /// </summary>
    protected internal virtual bool KeepsSceneOut
    {
        get { return false; }
    }

    internal event EventHandler Completed;

    internal void Start(Scene sceneIn, Scene sceneOut, SceneTransitionMode transitionMode)
    {
        SceneIn = sceneIn;
        SceneOut = sceneOut;
        TransitionMode = transitionMode;
        IsRunning = true;
        OnStart();
    }

    internal void InternalUpdate(GameTime gameTime)
    {
        if (IsRunning)
        {
            Update(gameTime);
        }
    }

    /// <summary>
    ///   Called once when the transition starts.
    /// </summary>
    protected virtual void OnStart()
    {
    }

    /// <summary>
    ///   Called each frame while the transition runs.
    /// </summary>
    protected virtual void Update(GameTime gameTime)
    {
    }

    /// <summary>
    ///   Called once when the transition completes.
    /// </summary>
    protected virtual void OnComplete()
    {
    }

    /// <summary>
    ///   Ends the transition; calling it again does nothing.
    /// </summary>
    protected void Complete()
    {
        if (!IsRunning)
        {
            return;
        }
        IsRunning = false;
        OnComplete();
        Completed?.Invoke(this, EventArgs.Empty);
    }
}
