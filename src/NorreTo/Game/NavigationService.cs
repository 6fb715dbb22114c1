using System;
using System.Collections.Generic;

using Android.App;
using Microsoft.Xna.Framework;

using NorreTo.Diagnostics;

namespace NorreTo.Game
{
    /// <summary>
    /// Provides a simple navigation implementation for playing scenes in back-stack order.
    /// </summary>
    public sealed class NavigationService
    {
        /// <summary>
        /// The top is the current scene and the bottom is the root; Game.Scenes is kept separately
        /// and only reordered for drawing.
        /// </summary>
        private Stack<Scene> _scenes;

        private Scene _rootScene;

        /// <summary>
        /// The current scene
        /// </summary>
        public Scene CurrentScene;

        /// <summary>
        /// Initializes a new instance of the <see cref="NavigationService" /> class.
        /// </summary>
        /// <param name="game">The <see cref="GameBase" /> instance that this service is initialized from.</param>
        /// <exception cref="System.ArgumentNullException"><c>game</c> is <see langword="null" />.</exception>
        public NavigationService(GameBase game)
        {
            if (null == game)
            {
                throw new ArgumentNullException("game");
            }

            this.Game = game;

            _scenes = new Stack<Scene>();
        }

        /// <summary>
        /// The <see cref="GameBase" /> instance that this service is initialized.
        /// </summary>
        public GameBase Game
        {
            get;
            private set;
        }

        internal Scene RootScene
        {
            get { return _rootScene; }
        }

        /// <summary>
        /// Determines if sufficient backstack content exists to allow performing back navigation.
        /// </summary>
        /// <returns>true to indicate back navigation is possible, false otherwise.</returns>
        public bool CanNavigateBack
        {
            get
            {
                /* Check backstack for more than only the root current content item, bail otherwise. */
                return _scenes.Count > 1;
            }
        }

        /// <summary>
        /// Push a new scene onto the navigation service stack with an optional transition.
        /// Based on the transition's animation will determine if the current scene is played out or not.
        /// If it is not then the scene will not follow the standard GameState order (Load, Run, Exit).
        /// It will dirver out of order, or be removed from the games scene list.
        /// </summary>
        /// <param name="scene"></param>
        /// <param name="transition"></param>
        public void NavigateTo(Scene scene, SceneTransition transition = null)
        {
            if (null == scene)
            {
                throw new ArgumentNullException("scene");
            }

            Trace.Write(0x732DDE34);

            Scene previousScene = null;
            if (_scenes.Count > 0)
            {
                previousScene = _scenes.Peek();
                Trace.Write(0xD939F337, FormattableString.Invariant($"NavigateTo(From: {previousScene.GetType().Name})"));
                // The current scene may veto a forward navigation; on false nothing changes, not
                // even the root.
                if (!previousScene.OnNavigatingFrom(new NavigationEventArgs(NavigationMode.Forward)))
                {
                    return;
                }
            }
            else
            {
                // The first scene pushed becomes the root that Restart returns to.
                _rootScene = scene;
            }
            if (null != previousScene)
            {
                // Event order: NavigatingFrom and NavigatedFrom on the old scene, NavigatingTo on
                // the new one, push, transition, then NavigatedTo.
                previousScene.OnNavigatedFromInternal(new NavigationEventArgs(NavigationMode.Forward));
            }

            Trace.Write(0x6E60C321, FormattableString.Invariant($"NavigateTo(To: {scene.GetType().Name})"));
            scene.OnNavigatingTo(new NavigationEventArgs(NavigationMode.Forward));

            _scenes.Push(scene);

            /* Move scene to end of scene list to draw it over other extant scenes (even if the only one). */
            Game.Scenes.Remove(scene);
            Game.Scenes.Add(scene);

            CurrentScene = scene;

            /* If no transition specified, then use the transition defined on the Scene. Else override it explicitly. */
            if (null == transition)
            {
                transition = scene.Transition;
            }
            else
            {
                // An explicit transition is stored on the scene, so a later NavigateBack from that
                // scene plays the same transition in Back mode.
                scene.Transition = transition;
            }

            /* Hand off drawing to the transition service rather than the game loop (cannot be simultaneous drawing i.e. cross animating). */
            SceneTransitionService.Instance.StartTransition(scene, previousScene, transition, SceneTransitionMode.Forward);

            scene.OnNavigatedToInternal(new NavigationEventArgs(NavigationMode.Forward));

        }

        /// <summary>
        /// Navigate back one level on the scene navigation stack.
        /// Based on the transition's animation will determine if the current scene is played out or not.
        /// If it is not then the scene will not follow the standard GameState order (Load, Run, Exit).
        /// It will driver out of order, or be removed from the games scene list.
        /// </summary>
        public bool NavigateBack()
        {
            Trace.Write(0x1D3C482C);

            /* If only one scene exists, means we are at the root scene, thus send the app to the background. */
            if (_scenes.Count <= 1)
            {
                // At the root, or with no scene at all, nothing is popped; the Android task moves
                // to the background (MoveTaskToBack(true) works whether or not this is the root
                // activity), and true is returned as if handled.
                Android.App.Activity activity = (Activity)Microsoft.Xna.Framework.Game.Activity;
                activity.MoveTaskToBack(true);
                return true;
            }

            var currentScene = _scenes.Pop();
            // The scene was popped before the veto check, so a cancelled navigation has to push it
            // back.
            Trace.Write(0x796748BF, FormattableString.Invariant($"NavigateBack(From: {currentScene.GetType().Name})"));

            /* Scene must allow navigate out, else stops the attempted navigation completely and recovers the scene stack (to try again later). */
            if (!currentScene.OnNavigatingFrom(new NavigationEventArgs(NavigationMode.Back)))
            {
                Trace.Write(0xD4E95732, FormattableString.Invariant($"NavigationBackCanceled(From: {currentScene.GetType().Name})"));

                /* Didn't navigate back, put the scene back onto the stack. */
                _scenes.Push(currentScene);
                return false;
            }
            currentScene.OnNavigatedFromInternal(new NavigationEventArgs(NavigationMode.Back));

            /* Navigate back target scene after raising the navigated from event of the current scene. */
            if (_scenes.Count > 0)
            {
                var nextScene = _scenes.Peek();
                Trace.Write(0xD949291E, FormattableString.Invariant($"NavigateBack(To: {nextScene.GetType().Name})"));
                nextScene.OnNavigatingTo(new NavigationEventArgs(NavigationMode.Back));

                CurrentScene = nextScene;

                // Back navigation reuses the transition of the scene being left, played in Back
                // mode.
                var transition = currentScene.Transition;

                /* Hand off drawing to the transition service rather than the game loop (cannot be simultaneous drawing i.e. cross animating). */
                SceneTransitionService.Instance.StartTransition(nextScene, currentScene, transition, SceneTransitionMode.Back);

                nextScene.OnNavigatedToInternal(new NavigationEventArgs(NavigationMode.Back));
            }
            else
            {
                Trace.Write(0x58154887, FormattableString.Invariant($"NavigateBack from {currentScene.GetType().Name} has a scene count of 0"));

                /* Remove the scene since it's not going to appear anywhere, meaning we leaved scene-less. Seems a bit hacky to have to do this. */
                Game.Scenes.Remove(currentScene);
            }

            return true;
        }

        /// <summary>
        /// Resumes the current game (i.e. when coming out of background, resturns to the app from another app).
        /// </summary>
        internal void Resume()
        {
            if (_scenes.Count > 0)
            {
                var currentScene = _scenes.Peek();
                if (null != currentScene)
                {
                    // Only the top scene is told to resume.
                    currentScene.OnResume();
                }
            }
        }

        /// <summary>
        /// Restarts the current game (i.e. relaunch the app from scratch; reset the back stack and start at the root scene).
        /// </summary>
        internal void Restart()
        {
            // Clears without raising navigation events on the removed scenes, and with the stack
            // empty the root cannot veto. If nothing was ever navigated to, _rootScene is null and
            // NavigateTo throws ArgumentNullException.
            _scenes.Clear();

            NavigateTo(_rootScene);
        }
    }
}
