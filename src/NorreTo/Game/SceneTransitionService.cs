namespace NorreTo.Game;

using System;
using System.Collections.Generic;

using Microsoft.Xna.Framework;

using NorreTo.Diagnostics;

/// <summary>
///   Plays scene transitions. The incoming scene is already in the game's scenes when a
///   transition starts; when it completes, the outgoing scene is removed from them (and so
///   unloaded unless cached) unless it is again the current scene or the transition keeps it.
///   The game ticks the service once per frame.
/// </summary>
public sealed class SceneTransitionService
{
    private static SceneTransitionService _instance;

    private readonly List<ActiveTransition> _transitions = new();

    private SceneCollection _scenes;

    private Func<Scene> _currentScene;

    public static SceneTransitionService Instance
    {
        get { return _instance ??= new SceneTransitionService(); }
    }

    /// <summary>
    ///   True while a transition plays.
    /// </summary>
    internal bool IsTransitioning
    {
        get { return _transitions.Count > 0; }
    }

    /// <summary>
    ///   Binds the service to a game's scenes and current scene.
    /// </summary>
    internal void Initialize(SceneCollection scenes, Func<Scene> currentScene)
    {
        _scenes = scenes;
        _currentScene = currentScene;
        _transitions.Clear();
    }

    public void StartTransition(Scene sceneIn, Scene sceneOut, SceneTransition transition, SceneTransitionMode transitionMode)
    {
        if (sceneIn == null)
        {
            throw new ArgumentNullException(nameof(sceneIn));
        }
        if (transition == null)
        {
            throw new ArgumentNullException(nameof(transition));
        }

        Trace.Write(0x5C3B7E21u, "StartTransition {0} -> {1} ({2})", sceneOut?.GetType().Name, sceneIn.GetType().Name, transitionMode);

        // A transition still playing with the same transition object is ended first, so its
        // outgoing scene is dealt with before the object is reused.
        for (int i = _transitions.Count - 1; i >= 0; i--)
        {
            if (_transitions[i].Transition == transition)
            {
                _transitions[i].ForceComplete();
            }
        }

        // Back navigation returns to a scene that may have left the game's scenes; it comes
        // back (loaded again unless cached) under the outgoing one, which plays out over it.
        _scenes?.AddBelow(sceneIn, transitionMode == SceneTransitionMode.Back ? sceneOut : null);
        sceneIn.Visible = true;
        sceneIn.Enabled = true;

        var active = new ActiveTransition(this, transition, sceneIn, sceneOut, transitionMode);
        _transitions.Add(active);
        transition.Completed += active.OnCompleted;
        transition.Start(sceneIn, sceneOut, transitionMode);
    }

    /// <summary>
    ///   Advances the transitions playing.
    /// </summary>
    internal void Update(GameTime gameTime)
    {
        if (_transitions.Count == 0)
        {
            return;
        }
        foreach (ActiveTransition active in _transitions.ToArray())
        {
            active.Transition.InternalUpdate(gameTime);
        }
    }

    private void OnTransitionCompleted(ActiveTransition active)
    {
        _transitions.Remove(active);
        active.Transition.Completed -= active.OnCompleted;

        Scene sceneOut = active.SceneOut;
        if (sceneOut == null || sceneOut == active.SceneIn)
        {
            return;
        }

        // The outgoing scene may have become current again (navigated back to) meanwhile.
        Scene current = _currentScene?.Invoke();
        if (sceneOut == current)
        {
            return;
        }

        if (active.Mode == SceneTransitionMode.Forward && active.Transition.KeepsSceneOut)
        {
            return;
        }

        sceneOut.Visible = false;
        _scenes?.Remove(sceneOut);
    }

    private sealed class ActiveTransition
    {
        private readonly SceneTransitionService _service;

        public ActiveTransition(SceneTransitionService service, SceneTransition transition, Scene sceneIn, Scene sceneOut, SceneTransitionMode mode)
        {
            _service = service;
            Transition = transition;
            SceneIn = sceneIn;
            SceneOut = sceneOut;
            Mode = mode;
        }

        public SceneTransition Transition { get; }

        public Scene SceneIn { get; }

        public Scene SceneOut { get; }

        public SceneTransitionMode Mode { get; }

        public void OnCompleted(object sender, EventArgs e)
        {
            _service.OnTransitionCompleted(this);
        }

        public void ForceComplete()
        {
            _service.OnTransitionCompleted(this);
        }
    }
}
