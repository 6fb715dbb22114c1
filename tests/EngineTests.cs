/*
 * Engine tests sharing one game from GameTestHost, where each test navigates to a fresh
 * EngineTestScene and drives the game inside Host.Invoke. The scene counts its updates, draws,
 * layouts and back presses, and records where a press that reached it landed. Input is given in
 * scene units and turned into window pixels by ToWindow, so the checks read back scene
 * coordinates. Step updates a scene directly with fixed 50 ms frames, so animations, scrolls and
 * page flips move by known amounts. Because the game is shared, a test that changes game state
 * such as Margin sets it back.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using NorreTo.Game;
using NorreTo.Game.Controls;
using Xunit;

namespace MatchSolitaire.Tests
{
    /// <summary>
    /// A bare scene of the engine's own, navigated to in the run's one game.
    /// </summary>
    internal sealed class EngineTestScene : Scene
    {
        public EngineTestScene(GameBase game)
            : base(game)
        {
        }

        /// <summary>
        /// Counters and the press point the tests read after frames and input. PressedAt stays null
        /// while a child takes every press, which the button test checks.
        /// </summary>
        public int UpdateCount;
        public int DrawCount;
        public int MeasureCount;
        public int BackCount;
        public Vector2? PressedAt;

        public override void Update(GameTime gameTime)
        {
            UpdateCount++;
        }

        public override void Draw(DrawContext context, GameTime gameTime)
        {
            base.Draw(context, gameTime);
            DrawCount++;
        }

        public override void Measure()
        {
            // Layout is done by the base call; the count lets a test see that a margin change laid
            // the scene out again.
            base.Measure();
            MeasureCount++;
        }

        protected override void OnBackPressed()
        {
            BackCount++;
        }

        protected override bool HandlePointerPressed(PointerEventArgs e)
        {
            // GetPosition(this) gives the press in scene coordinates, which the first test
            // compares with the scene point it aimed at.
            PressedAt = e.GetPosition(this);
            return true;
        }
    }

    public sealed class EngineTests
    {
        /// <summary>
        /// Every test shares this one host and its game, so state one test changes is still there
        /// in the next unless it is put back.
        /// </summary>
        private static GameTestHost Host => GameTestHost.Instance;

        /// <summary>
        /// Navigates to a fresh scene and runs a frame, so it is loaded, laid out and current.
        /// </summary>
        private static EngineTestScene NewScene(Action<EngineTestScene> setUp = null)
        {
            // scene is set inside the action and returned afterwards, so Host.Invoke must have run
            // the action by the time it returns. setUp runs between navigation and the frame, so
            // children it adds and sizes are part of the first layout.
            EngineTestScene scene = null;
            Host.Invoke(game =>
            {
                scene = new EngineTestScene(game);
                game.Navigation.NavigateTo(scene);
                setUp?.Invoke(scene);
                game.RunOneFrame();
            });
            return scene;
        }

        /// <summary>
        /// Window pixels of a scene point: the scene is scaled uniformly to fit the window and
        /// centred on whole pixels.
        /// </summary>
        private static Vector2 ToWindow(GameBase game, Vector2 scenePoint)
        {
            Rectangle window = game.WindowBounds;
            Size scene = game.SceneSize;
            // Example: a 1080×1920 scene in a 1280×720 window has scale min(1.185, 0.375) = 0.375,
            // so it is 405 wide. The x offset is floor(437.5) = 437 and the y offset is 0, so the
            // scene point (100, 200) maps to (474.5, 75).
            float scale = Math.Min((float)window.Width / scene.Width, (float)window.Height / scene.Height);
            var offset = new Vector2((float)Math.Floor((window.Width - scene.Width * scale) / 2f), (float)Math.Floor((window.Height - scene.Height * scale) / 2f));
            return offset + scenePoint * scale;
        }

        private static PointerEventArgs Pointer(PointerEventState state, Vector2 scenePoint)
        {
            // The event is for pointer 1 and carries window pixels, so dispatch has to map them
            // back to the scene.
            return new PointerEventArgs(state, 1, ToWindow(Host.Game, scenePoint));
        }

        private static void Step(Scene scene, int frames, int milliseconds)
        {
            for (int i = 0; i < frames; i++)
            {
                // Each call passes a zero total time and a fixed elapsed time, with no draw and no
                // game loop. For example, 20 frames of 50 ms advance whatever the scene runs by
                // exactly one second.
                scene.UpdateInternal(new GameTime(TimeSpan.Zero, TimeSpan.FromMilliseconds(milliseconds)));
            }
        }

        [Fact]
        public void NavigatedScene_IsUpdatedDrawnAndGetsPressAtVirtualPosition()
        {
            EngineTestScene scene = NewScene();
            Host.Invoke(game =>
            {
                game.RunOneFrame();

                Assert.Same(scene, game.Navigation.CurrentScene);
                Assert.True(scene.UpdateCount > 0);
                Assert.True(scene.DrawCount > 0);

                // The left button going down in the window over the scene's (100, 200).
                Vector2 window = ToWindow(game, new Vector2(100, 200));
                // This is a left-button press and then a release at the same pixel. The press must
                // reach the scene at (100, 200), rounded to whole units, which checks ToWindow
                // against the game's own window-to-scene mapping.
                game.ProcessMouse(new MouseState((int)window.X, (int)window.Y, 0, ButtonState.Pressed, ButtonState.Released, ButtonState.Released, ButtonState.Released, ButtonState.Released));
                game.ProcessMouse(new MouseState((int)window.X, (int)window.Y, 0, ButtonState.Released, ButtonState.Released, ButtonState.Released, ButtonState.Released, ButtonState.Released));
                Assert.Equal(100f, scene.PressedAt.Value.X, 0);
                Assert.Equal(200f, scene.PressedAt.Value.Y, 0);
            });
        }

        [Fact]
        public void BackPress_ReachesCurrentScene_AndMarginChange_LaysSceneOutAgain()
        {
            EngineTestScene scene = NewScene();
            Host.Invoke(game =>
            {
                game.HandleBackPressed();
                // A frame runs before the check, so the check holds whether the back press is
                // handled at once or kept for the frame.
                game.RunOneFrame();
                Assert.Equal(1, scene.BackCount);

                Thickness margin = game.Margin;
                int measured = scene.MeasureCount;
                // A top margin reaching 40.5 scene units below the scene's top edge.
                float top = ToWindow(game, new Vector2(0, 40.5f)).Y;
                game.Margin = new Thickness(0, top, 0, 0);
                game.RunOneFrame();
                Assert.True(scene.MeasureCount > measured);
                // The edge at 40.5 falls between units, so the expected 40 pins how the margin is
                // cut down to whole scene units.
                Assert.Equal(40, scene.SafeAreaBounds.Top);
                // Restores the margin because the game goes on to the other tests.
                game.Margin = margin;
                game.RunOneFrame();
            });
        }

        [Fact]
        public void ContinueOnGameThread_RunsContinuationOnGameThread()
        {
            GameBase game = Host.Game;
            int continuedOn = -1;
            // Task.Run starts the await away from the game thread, so the thread check at the end
            // means something.
            Task task = Task.Run(async () =>
            {
                await game.ContinueOnGameThreadAsync();
                continuedOn = Environment.CurrentManagedThreadId;
            });
            // The task waits for the next frame.
            Assert.False(task.Wait(200));
            Host.Invoke(g => g.RunOneFrame());
            // The earlier 200 ms wait shows nothing resumes before a frame. The 5 s limit keeps a
            // failure from hanging the run.
            Assert.True(task.Wait(5000));
            Assert.Equal(Host.ThreadId, continuedOn);
        }

        [Fact]
        public void FloatAnimation_WaitsDelay_ThenEasesToEndValueAndCompletesOnce()
        {
            var animation = new FloatAnimation();
            int started = 0;
            int completed = 0;
            // By the checks below, the first span (100 ms) acts as the delay and the second (200
            // ms) as the duration. The completion callback comes before the start callback in the
            // argument list.
            animation.Start(0f, 10f, TimeSpan.FromMilliseconds(100), TimeSpan.FromMilliseconds(200), () => completed++, () => started++);

            var frame = new GameTime(TimeSpan.Zero, TimeSpan.FromMilliseconds(50));
            // At 50 ms the animation is still inside the 100 ms delay, so the value holds at the
            // start and the start callback has not fired.
            animation.Update(frame);
            Assert.Equal(0f, animation.Value);
            Assert.Equal(0, started);

            animation.Update(frame);
            animation.Update(frame);
            animation.Update(frame);
            // Without an ease the progress is linear: 100 of 200 ms.
            Assert.Equal(1, started);
            Assert.Equal(5f, animation.Value, 3);

            // Four more 50 ms frames bring the total to 400 ms, past the 300 ms of delay plus
            // duration, so the value must end exactly at 10 with one completion.
            for (int i = 0; i < 4; i++)
            {
                animation.Update(frame);
            }
            Assert.False(animation.IsRunning);
            Assert.Equal(10f, animation.Value);
            Assert.Equal(1, completed);
        }

        [Fact]
        public void ImageButton_PressAndReleaseOnIt_Taps_ReleaseOutsideOrDrag_DoesNot()
        {
            int taps = 0;
            ImageButton button = null;
            EngineTestScene scene = NewScene(s =>
            {
                button = new ImageButton { Position = new Vector2(100, 100), TappedAction = () => taps++ };
                s.AddChild(button);
                // The button covers (100, 100) to (180, 140), so the presses at (120, 110) land on
                // it.
                button.Size = new Size(80, 40);
            });
            Host.Invoke(game =>
            {
                // Moving one unit between press and release still counts as a tap. The scene's own
                // handler never sees the press.
                game.DispatchPointerEvent(Pointer(PointerEventState.Began, new Vector2(120, 110)));
                game.DispatchPointerEvent(Pointer(PointerEventState.Ended, new Vector2(121, 111)));
                Assert.Equal(1, taps);
                Assert.Null(scene.PressedAt);

                game.DispatchPointerEvent(Pointer(PointerEventState.Began, new Vector2(120, 110)));
                game.DispatchPointerEvent(Pointer(PointerEventState.Moved, new Vector2(300, 300)));
                game.DispatchPointerEvent(Pointer(PointerEventState.Ended, new Vector2(300, 300)));
                Assert.Equal(1, taps);

                // A press that moves more than a few pixels is a drag, let go to what lies beneath.
                game.DispatchPointerEvent(Pointer(PointerEventState.Began, new Vector2(120, 110)));
                // The move stays inside the button, so only the distance travelled, not where the
                // finger is let go, rules out this tap.
                game.DispatchPointerEvent(Pointer(PointerEventState.Moved, new Vector2(130, 110)));
                game.DispatchPointerEvent(Pointer(PointerEventState.Ended, new Vector2(130, 110)));
                Assert.Equal(1, taps);
            });
        }

        [Fact]
        public void ScrollView_Dragged_SettlesOnNearestSnapPoint()
        {
            ScrollView scrollView = null;
            var snaps = new List<int>();
            EngineTestScene scene = NewScene(s =>
            {
                scrollView = new ScrollView(ScrollOrientation.Vertical) { Position = new Vector2(50, 50) };
                s.AddChild(scrollView);
                scrollView.Size = new Size(200, 200);
                scrollView.Content.Size = new Size(200, 1000);
                scrollView.SnapPoints = new[] { new SnapPoint(100, 0), new SnapPoint(100, 200), new SnapPoint(100, 400) };
                scrollView.ScrolledToSnapPoint += (sender, e) => snaps.Add(e.SnapIndex);
            });
            Host.Invoke(game =>
            {
                // Dragged up by 130: past half way to the second snap point.
                game.DispatchPointerEvent(Pointer(PointerEventState.Began, new Vector2(150, 200)));
                game.DispatchPointerEvent(Pointer(PointerEventState.Moved, new Vector2(150, 120)));
                game.DispatchPointerEvent(Pointer(PointerEventState.Moved, new Vector2(150, 70)));
                // The content follows the finger one for one: 200 − 70 = 130 units up.
                Assert.Equal(-130f, scrollView.Content.Position.Y, 3);
                game.DispatchPointerEvent(Pointer(PointerEventState.Ended, new Vector2(150, 70)));

                // One second of 50 ms updates lets the settling finish. The event fires once, for
                // index 1, and the content rests at −200, the second snap point's 200 taken as a
                // scroll offset.
                Step(scene, 20, 50);
                Assert.Equal(new[] { 1 }, snaps);
                Assert.Equal(1, scrollView.SnapPointIndex);
                Assert.Equal(-200f, scrollView.Content.Position.Y, 3);
            });
        }

        [Fact]
        public void FlipViewIndicator_FollowsPage_AndItsDotSelectsPage()
        {
            FlipView flipView = null;
            var navigations = new List<bool>();
            EngineTestScene scene = NewScene(s =>
            {
                flipView = new FlipView();
                s.AddChild(flipView);
                flipView.Size = new Size(300, 400);
                flipView.AddChild(new FlipViewItem());
                flipView.AddChild(new FlipViewItem());
                flipView.AddChild(new FlipViewItem());
                flipView.NavigatedToPage += (sender, e) => navigations.Add(e.IsUserNavigation);
            });
            Host.Invoke(game =>
            {
                flipView.ScrollToPage(2, TimeSpan.Zero);
                // A zero duration asks for an immediate jump to the last of the three pages. Two
                // updates run before the checks so the change has had frames to apply.
                Step(scene, 2, 50);
                Assert.Equal(3, flipView.PageCount);
                Assert.Equal(2, flipView.SelectedPageIndex);

                // With no textures the dots are 20 wide, 35 apart, centred in the 60-high row at
                // the bottom: the first is at (115, 370).
                game.DispatchPointerEvent(Pointer(PointerEventState.Began, new Vector2(115, 370)));
                game.DispatchPointerEvent(Pointer(PointerEventState.Ended, new Vector2(115, 370)));
                // Ten 50 ms updates give the scroll back to page 0 half a second to finish.
                Step(scene, 10, 50);
                Assert.Equal(0, flipView.SelectedPageIndex);
                // The ScrollToPage call reports IsUserNavigation as false and the dot tap reports
                // it as true, in that order.
                Assert.Equal(new[] { false, true }, navigations);
            });
        }
    }
}
