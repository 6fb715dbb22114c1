using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using System.Threading;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using NorreTo.Game;
using NorreTo.PlatformServices;
using MatchSolitaire.Model;
using MatchSolitaire.View;
using MatchSolitaire.ViewModel;
using Xunit;
using Xunit.Abstractions;

// The tests share the game, its singletons and the app's data folder: they run one at a time, in
// the same order each run.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
[assembly: TestCollectionOrderer("MatchSolitaire.Tests.ByNameOrderer", "MatchSolitaire.Tests")]

namespace MatchSolitaire.Tests
{
    /// <summary>
    /// The one game of the test run (MonoGame allows one UI thread per process, and the engine one
    /// asset manager): the real game (GameMain) on its own thread, which owns the window and the
    /// graphics device, started the way the host starts it, with the game server switched off,
    /// dialogs answered at once (the developer switch) and the journey at level 40, past the
    /// tutorials. Every test that needs the game or the state it sets up shares it.
    /// </summary>
    internal sealed class GameTestHost
    {
        public const int JourneyLevel = 40;

        private static readonly Lazy<GameTestHost> _instance = new Lazy<GameTestHost>(() => new GameTestHost(), LazyThreadSafetyMode.ExecutionAndPublication);
        private static readonly FieldInfo PlayViewGameField = typeof(PlayView).GetField("_game", BindingFlags.NonPublic | BindingFlags.Instance);
        private static readonly Action RunUIThreadActions = typeof(Microsoft.Xna.Framework.Game).Assembly.GetType("Microsoft.Xna.Framework.Threading")
            .GetMethod("Run", BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Static).CreateDelegate<Action>();
        private readonly BlockingCollection<Action> _queue = new BlockingCollection<Action>();

        public static GameTestHost Instance => _instance.Value;

        public GameMain Game { get; private set; }

        public int ThreadId { get; private set; }

        /// <summary>
        /// The app's files for the whole run, in a fresh folder kept out of the user's own.
        /// </summary>
        [ModuleInitializer]
        internal static void ChooseDataFolder()
        {
            FileStorage.DirectoryPath = Path.Combine(Path.GetTempPath(), "MatchSolitaireTests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(FileStorage.DirectoryPath);
        }

        private GameTestHost()
        {
            Exception error = null;
            using var ready = new ManualResetEventSlim();
            var thread = new Thread(() =>
            {
                try
                {
                    ThreadId = Environment.CurrentManagedThreadId;
                    Game = new GameMain();

                    Settings.Instance.Initialize();
                    Settings.Instance.IsGameClientDisabled = true;
                    Settings.Instance.IsDialogDisabled = true;
                    var journey = Journey.Main;
                    journey.UpdateSettings(Settings.Instance.GetJourneySettings(journey.SaveName).SetFurthestLevel(JourneyLevel).SetCurrentLevel(JourneyLevel));

                    RunFrames(Game, 11);
                }
                catch (Exception e)
                {
                    error = e;
                }
                ready.Set();
                // Between the tests' actions the game thread still does what MonoGame asks of its UI thread
                // (a texture loaded where the game client's answer arrives on another thread), as it does
                // at every frame of the running game.
                while (true)
                {
                    if (_queue.TryTake(out Action action, 10))
                    {
                        action();
                    }
                    else
                    {
                        RunUIThreadActions();
                    }
                }
            });
            thread.IsBackground = true;
            thread.Start();
            ready.Wait();
            if (error != null)
            {
                ExceptionDispatchInfo.Capture(error).Throw();
            }
        }

        /// <summary>
        /// Runs the action on the game thread and waits for it.
        /// </summary>
        public void Invoke(Action<GameMain> action)
        {
            Exception error = null;
            using var done = new ManualResetEventSlim();
            _queue.Add(() =>
            {
                try
                {
                    action(Game);
                }
                catch (Exception e)
                {
                    error = e;
                }
                done.Set();
            });
            done.Wait();
            if (error != null)
            {
                ExceptionDispatchInfo.Capture(error).Throw();
            }
        }

        public static void RunFrames(GameMain game, int frames)
        {
            for (int i = 0; i < frames; i++)
            {
                game.RunOneFrame();
            }
        }

        /// <summary>
        /// Runs frames until the condition holds, by default for at most about a minute of frames.
        /// </summary>
        public static void RunUntil(GameMain game, Func<bool> condition, string what, int frames = 3600)
        {
            for (int i = 0; i < frames; i++)
            {
                if (condition())
                    return;
                game.RunOneFrame();
            }
            var scene = game.Navigation.CurrentScene;
            Assert.Fail($"Timed out waiting until {what} (scene {scene?.GetType().Name}, loaded {scene?.IsLoaded}, enabled {scene?.Enabled}, modal {scene?.ModalControl?.GetType().Name} {(scene?.ModalControl as InstructionsView)?.Text}, furthest level {Journey.Main.FurthestLevelIndex}, home page {SceneManager.JourneyStartScene.PageIndex})");
        }

        /// <summary>
        /// A press and release of the left button at a point of the control.
        /// </summary>
        public static void Tap(GameMain game, Control control, Vector2 point)
        {
            CloseHomeBubble(game, control);
            Press(game, control, point);
        }

        private static void Press(GameMain game, Control control, Vector2 point)
        {
            var window = control.ToViewportPosition(point);
            int x = (int)Math.Round(window.X);
            int y = (int)Math.Round(window.Y);
            game.ProcessMouse(new MouseState(x, y, 0, ButtonState.Pressed, ButtonState.Released, ButtonState.Released, ButtonState.Released, ButtonState.Released));
            game.ProcessMouse(new MouseState(x, y, 0, ButtonState.Released, ButtonState.Released, ButtonState.Released, ButtonState.Released, ButtonState.Released));
            RunFrames(game, 2);
        }

        /// <summary>
        /// A hint bubble that came up on the home scene meanwhile takes the next touch: it is closed first.
        /// </summary>
        public static void CloseHomeBubble(GameMain game, Control control)
        {
            if (control.Scene == SceneManager.JourneyStartScene)
            {
                HideHomeBubble(game);
            }
        }

        private static void HideHomeBubble(GameMain game)
        {
            if (SceneManager.JourneyStartScene.IsInstructionsVisible)
            {
                // A bubble takes the scene's input (its modal) from the frame after it shows.
                game.RunOneFrame();
                CloseBubble(game, SceneManager.JourneyStartScene);
            }
        }

        /// <summary>
        /// Closes the scene's instruction bubble as a player does: a bubble with a button (GOT IT,
        /// COLLECT) by a tap on that button, one without by hiding it.
        /// </summary>
        public static void CloseBubble(GameMain game, Scene scene)
        {
            var bubble = Descendants(scene).OfType<InstructionsView>().Single();
            var button = bubble.Children.OfType<TextButton>().SingleOrDefault(child => child.Visible);
            if (button != null)
            {
                RunUntil(game, () => button.Enabled && bubble.Scale == Vector2.One, "the bubble has grown", 120);
                Press(game, button, button.RenderBounds.Center.ToVector2());
            }
            else
            {
                (scene as JourneyStartScene)?.HideInstructions();
            }
            RunFrames(game, 2);
        }

        /// <summary>
        /// Back to the home scene, as the back button would go.
        /// </summary>
        public static void GoHome(GameMain game)
        {
            bool navigated = false;
            while (game.Navigation.CanNavigateBack)
            {
                game.Navigation.NavigateBack();
                RunFrames(game, 2);
                navigated = true;
            }
            // What the return starts (queued rewards, the scroll to the furthest section) ends first; a
            // bubble it shows (a reward's COLLECT, a hint) is closed as a player would.
            for (int i = 0; i < (navigated ? 300 : 10); i++)
            {
                HideHomeBubble(game);
                game.RunOneFrame();
            }
            Assert.Same(SceneManager.JourneyStartScene, game.Navigation.CurrentScene);
        }

        public static PlayView GetPlayView() => Descendants(SceneManager.PlayScene).OfType<PlayView>().Single();

        /// <summary>
        /// The play scene's view once it has been shown, else null.
        /// </summary>
        public static PlayView CurrentPlayView() => SceneManager.PlayScene.IsLoaded ? GetPlayView() : null;

        public static CardGame GetGame(PlayView playView) => (CardGame)PlayViewGameField.GetValue(playView);

        /// <summary>
        /// Waits until the play view plays a game other than the previous one and its deal has
        /// ended, so the cards lie where they are tapped.
        /// </summary>
        public static CardGame WaitForGame(GameMain game, PlayView playView, CardGame previous)
        {
            RunUntil(game, () =>
            {
                var current = GetGame(playView);
                return current != null && current != previous && playView.Enabled &&
                    current.Board.AllCards.All(card => card.View != null && !card.View.IsAnimating);
            }, "a new game is dealt");
            RunFrames(game, 5);
            return GetGame(playView);
        }

        public static IEnumerable<Control> Descendants(Scene scene)
        {
            foreach (var control in scene.ChildControlContainer.Controls)
            {
                foreach (var descendant in Descendants(control))
                    yield return descendant;
            }
        }

        private static IEnumerable<Control> Descendants(Control control)
        {
            yield return control;
            foreach (var child in control.Children)
            {
                foreach (var descendant in Descendants(child))
                    yield return descendant;
            }
        }
    }

    public sealed class ByNameOrderer : ITestCollectionOrderer
    {
        public IEnumerable<ITestCollection> OrderTestCollections(IEnumerable<ITestCollection> testCollections)
        {
            return testCollections.OrderBy(collection => collection.DisplayName, StringComparer.Ordinal);
        }
    }
}
