using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Input.Touch;
using NorreTo.Diagnostics;

namespace NorreTo.Game
{
    /// <summary>
    /// The engine's game host. It owns the services (assets, navigation, sound, touch markers),
    /// maps the virtual scene size onto the window (uniform scale, centred, the rest cleared with
    /// the letterbox colour), and each frame runs the work queued for the game thread, routes
    /// back presses and pointer input to the current scene, ticks transitions, storyboards,
    /// scenes, sounds and music, then draws the scenes in order and the touch markers.
    /// Subclasses hook in through OnInitialize (before content loads), OnStart (once content
    /// has loaded), OnResume (when the game is activated again) and OnOrientationChanged.
    /// </summary>
    public abstract class GameBase : Microsoft.Xna.Framework.Game
    {
        /// <summary>
        /// The pointer id of the mouse (PointerEventArgs.IsMouse tests for it); touches get
        /// their panel id plus <see cref="TouchPointerIdBase"/>.
        /// </summary>
        internal const int MousePointerId = 1;

        internal const int TouchPointerIdBase = 2;

        /// <summary>
        /// The window size used when the game does not run full screen (a phone's portrait shape).
        /// </summary>
        private static readonly Size DefaultWindowSize = new Size(450, 800);

        /// <summary>
        /// The mouse wheel reports 120 per notch; deltas are passed on in notches.
        /// </summary>
        private const float WheelUnitsPerNotch = 120f;

        public static readonly EventArgs EmptyEventArgs = EventArgs.Empty;

        /// <summary>
        /// The game created last.
        /// </summary>
        public static GameBase Instance { get; private set; }

        protected GameBase()
        {
            Instance = this;
            _gameThreadId = Environment.CurrentManagedThreadId;

            _graphics = new GraphicsDeviceManager(this);
            _graphics.SupportedOrientations = DisplayOrientation.Portrait | DisplayOrientation.LandscapeLeft | DisplayOrientation.LandscapeRight;
            // On a phone the game covers the screen (IsFullScreen hides the system bars there); on
            // the desktop a phone-sized window stands for that screen.
            _graphics.PreferredBackBufferWidth = DefaultWindowSize.Width;
            _graphics.PreferredBackBufferHeight = DefaultWindowSize.Height;
            Window.AllowUserResizing = true;
            Window.ClientSizeChanged += Window_ClientSizeChanged;
            IsMouseVisible = true;

            _scenes = new SceneCollection();
            _navigation = new NavigationService(this);
            _sound = new SoundService();
            _touchPoints = new TouchPoints();
            LetterboxColor = Color.Black;

            RegisterPlatformView();
        }

        #region Services

        /// <summary>
        /// Created in Initialize, once the subclass has set Content.RootDirectory.
        /// </summary>
        public AssetManager Assets
        {
            get { return _assets; }
        }

        public NavigationService Navigation
        {
            get { return _navigation; }
        }

        public SoundService Sound
        {
            get { return _sound; }
        }

        public TouchPoints TouchPoints
        {
            get { return _touchPoints; }
        }

        /// <summary>
        /// The scenes drawn, bottom first.
        /// </summary>
        public SceneCollection Scenes
        {
            get { return _scenes; }
        }

        internal GraphicsDeviceManager Graphics
        {
            get { return _graphics; }
        }

        /// <summary>
        /// MonoGame's Android build registers its game view under typeof(Android.Views.View);
        /// where the platform registered none, the stand-in's view is registered, as the
        /// activity reads it at once.
        /// </summary>
        private void RegisterPlatformView()
        {
            if (Services.GetService(typeof(global::Android.Views.View)) == null)
            {
                Services.AddService(typeof(global::Android.Views.View), new global::Android.Views.View(Microsoft.Xna.Framework.Game.Activity));
            }
        }

        #endregion

        #region Screen

        /// <summary>
        /// Whether the game takes the whole screen, system bars included (a phone's; the desktop
        /// window is always phone-sized).
        /// </summary>
        protected virtual bool IsFullScreen
        {
            get { return false; }
        }

        /// <summary>
        /// The size scenes are laid out in; scaled uniformly to fit the window. Empty means the
        /// window's own size.
        /// </summary>
        public Size VirtualSize
        {
            get { return _virtualSize; }
            set
            {
                if (_virtualSize != value)
                {
                    _virtualSize = value;
                    UpdateViewport();
                    NotifyWindowChanged();
                }
            }
        }

        /// <summary>
        /// None keeps the virtual size (letterboxed); Vertical keeps the virtual width and
        /// stretches the scene's height to the window's shape.
        /// </summary>
        public Stretch SceneStretch
        {
            get { return _sceneStretch; }
            set
            {
                if (_sceneStretch != value)
                {
                    _sceneStretch = value;
                    UpdateViewport();
                    NotifyWindowChanged();
                }
            }
        }

        /// <summary>
        /// The size of every scene, in virtual units.
        /// </summary>
        public Size SceneSize
        {
            get { return _sceneSize; }
        }

        /// <summary>
        /// The colour of the window outside the scenes' drawing.
        /// </summary>
        public Color LetterboxColor { get; set; }

        /// <summary>
        /// The window in screen pixels: (0, 0, back buffer width, back buffer height).
        /// </summary>
        public Rectangle WindowBounds
        {
            get { return _windowBounds; }
        }

        /// <summary>
        /// Portrait when the window is at least as tall as wide, otherwise Landscape.
        /// </summary>
        public Orientation Orientation
        {
            get { return _orientation; }
        }

        /// <summary>
        /// The insets, in screen pixels, that scenes keep their content out of (cut-outs, system
        /// bars, a banner). May be set from any thread; scenes are laid out again on the next
        /// frame.
        /// </summary>
        public Thickness Margin
        {
            get { return _margin; }
            set
            {
                lock (_syncObject)
                {
                    _pendingMargin = value;
                    _hasPendingMargin = true;
                }
            }
        }

        /// <summary>
        /// The size, in screen pixels, of the screen's rounded corners.
        /// </summary>
        public Size CornerInsetsSize { get; set; }

        /// <summary>
        /// Virtual (scene) units to screen pixels.
        /// </summary>
        internal Matrix ProjectToViewportMatrix
        {
            get { return _projectToViewport; }
        }

        /// <summary>
        /// Screen pixels to virtual (scene) units.
        /// </summary>
        internal Matrix UnprojectFromScreenMatrix
        {
            get { return _unprojectFromScreen; }
        }

        /// <summary>
        /// Screen pixels per virtual unit.
        /// </summary>
        internal float ViewportScale
        {
            get { return _viewportScale; }
        }

        private void Window_ClientSizeChanged(object sender, EventArgs e)
        {
            if (_isApplyingWindowSize)
            {
                return;
            }
            Rectangle clientBounds = Window.ClientBounds;
            if (clientBounds.Width <= 0 || clientBounds.Height <= 0)
            {
                return;
            }
            if (clientBounds.Width != _graphics.PreferredBackBufferWidth || clientBounds.Height != _graphics.PreferredBackBufferHeight)
            {
                _isApplyingWindowSize = true;
                try
                {
                    _graphics.PreferredBackBufferWidth = clientBounds.Width;
                    _graphics.PreferredBackBufferHeight = clientBounds.Height;
                    _graphics.ApplyChanges();
                }
                finally
                {
                    _isApplyingWindowSize = false;
                }
            }
        }

        /// <summary>
        /// Reads the back buffer size; when it changed, recomputes the mapping, tells the game
        /// of a new orientation and the scenes of their new bounds.
        /// </summary>
        private void CheckWindowSize()
        {
            GraphicsDevice graphicsDevice = GraphicsDevice;
            if (graphicsDevice == null)
            {
                return;
            }
            PresentationParameters parameters = graphicsDevice.PresentationParameters;
            var windowBounds = new Rectangle(0, 0, parameters.BackBufferWidth, parameters.BackBufferHeight);
            if (windowBounds == _windowBounds)
            {
                return;
            }

            Trace.Write(0x41D2A7C3u, "WindowSize {0}x{1}", windowBounds.Width, windowBounds.Height);
            _windowBounds = windowBounds;
            UpdateViewport();

            Orientation orientation = windowBounds.Width > windowBounds.Height ? Orientation.Landscape : Orientation.Portrait;
            if (orientation != _orientation)
            {
                _orientation = orientation;
                if (_isInitialized)
                {
                    OnOrientationChanged(orientation);
                }
            }

            NotifyWindowChanged();
        }

        private void UpdateViewport()
        {
            int windowWidth = Math.Max(1, _windowBounds.Width);
            int windowHeight = Math.Max(1, _windowBounds.Height);
            Size virtualSize = _virtualSize;
            if (virtualSize.Width <= 0 || virtualSize.Height <= 0)
            {
                virtualSize = new Size(windowWidth, windowHeight);
            }

            float scale;
            Size sceneSize;
            if (_sceneStretch == Stretch.Vertical)
            {
                scale = (float)windowWidth / virtualSize.Width;
                sceneSize = new Size(virtualSize.Width, (int)Math.Ceiling(windowHeight / scale));
            }
            else
            {
                scale = Math.Min((float)windowWidth / virtualSize.Width, (float)windowHeight / virtualSize.Height);
                sceneSize = virtualSize;
            }

            // The scene is centred; the offsets are whole pixels so edges stay sharp.
            float offsetX = (float)Math.Floor((windowWidth - sceneSize.Width * scale) / 2f);
            float offsetY = (float)Math.Floor((windowHeight - sceneSize.Height * scale) / 2f);

            _viewportScale = scale;
            _sceneSize = sceneSize;
            _projectToViewport = Matrix.CreateScale(scale, scale, 1f) * Matrix.CreateTranslation(offsetX, offsetY, 0f);
            // Built directly rather than inverted, so window points map back to whole units.
            _unprojectFromScreen = Matrix.CreateTranslation(-offsetX, -offsetY, 0f) * Matrix.CreateScale(1f / scale, 1f / scale, 1f);
        }

        /// <summary>
        /// Scenes recompute their window and safe-area bounds and lay out again.
        /// </summary>
        private void NotifyWindowChanged()
        {
            foreach (Scene scene in _scenes)
            {
                if (scene.IsLoaded)
                {
                    scene.OnWindowSizeChangedInternal();
                }
            }
        }

        private void ApplyPendingMargin()
        {
            Thickness margin;
            lock (_syncObject)
            {
                if (!_hasPendingMargin)
                {
                    return;
                }
                _hasPendingMargin = false;
                margin = _pendingMargin;
            }
            if (margin != _margin)
            {
                Trace.Write(0x41D2A7C4u, "Margin {0}", margin);
                _margin = margin;
                NotifyWindowChanged();
            }
        }

        #endregion

        #region Render targets

        /// <summary>
        /// Draws into the target until the matching RestoreRenderTarget; calls nest.
        /// </summary>
        internal void SetRenderTarget(RenderTarget2D renderTarget)
        {
            RenderTargetBinding[] current = GraphicsDevice.GetRenderTargets();
            _renderTargetStack.Push(current.Length > 0 ? current[0].RenderTarget as RenderTarget2D : null);
            GraphicsDevice.SetRenderTarget(renderTarget);
        }

        /// <summary>
        /// Draws into the target set before the last SetRenderTarget again (the window for the
        /// first).
        /// </summary>
        internal void RestoreRenderTarget()
        {
            RenderTarget2D previous = _renderTargetStack.Count > 0 ? _renderTargetStack.Pop() : null;
            GraphicsDevice.SetRenderTarget(previous);
            if (previous == null)
            {
                GraphicsDevice.Viewport = new Viewport(_windowBounds);
                GraphicsDevice.ScissorRectangle = _windowBounds;
            }
        }

        #endregion

        #region Lifecycle

        protected override void Initialize()
        {
            Trace.Write(0x41D2A7C0u, "Initialize");
            _gameThreadId = Environment.CurrentManagedThreadId;
            // Code after an await begun on the game thread goes on there, at the next frame.
            SynchronizationContext.SetSynchronizationContext(new GameThreadSynchronizationContext(this));

            // Content.RootDirectory is set by the subclass's constructor, which the asset
            // manager's content manager copies.
            if (_assets == null)
            {
                _assets = AssetManager.InternalCreate(this);
            }

            // Storyboards count frames; their durations are converted with the frame time.
            StoryboardManager.ExpectedFrameTimeInMilliseconds = Math.Max(1, (int)TargetElapsedTime.TotalMilliseconds);
            SceneTransitionService.Instance.Initialize(_scenes, () => _navigation.CurrentScene);

            CheckWindowSize();

            // Loads content (LoadContent) once the graphics device exists. The game's own start-up
            // (OnInitialize) reads what LoadContent registers, such as the collectible themes.
            base.Initialize();

            OnInitialize();
            _isInitialized = true;

            _isStarted = true;
            OnStart();
        }

        /// <summary>
        /// Called once after content has loaded, before the first scene.
        /// </summary>
        protected virtual void OnInitialize()
        {
        }

        /// <summary>
        /// Called once after content has loaded; the game navigates to its first scene here.
        /// </summary>
        protected virtual void OnStart()
        {
            Trace.Write(0x41D2A7C1u, "OnStart");
        }

        /// <summary>
        /// Called when the game is activated again after having been deactivated; the current
        /// scene has been told already.
        /// </summary>
        protected virtual void OnResume()
        {
        }

        /// <summary>
        /// Called when the window turns between portrait and landscape.
        /// </summary>
        protected virtual void OnOrientationChanged(Orientation orientation)
        {
            Trace.Write(0x41D2A7C2u, "Orientation {0}", orientation);
        }

        protected override void OnActivated(object sender, EventArgs args)
        {
            base.OnActivated(sender, args);
            if (_isStarted && _wasDeactivated)
            {
                _wasDeactivated = false;
                _navigation.Resume();
                OnResume();
            }
        }

        protected override void OnDeactivated(object sender, EventArgs args)
        {
            base.OnDeactivated(sender, args);
            if (_isStarted)
            {
                _wasDeactivated = true;
            }
        }

        protected override void UnloadContent()
        {
            _scenes.Clear();
            base.UnloadContent();
        }

        /// <summary>
        /// Starts the game again at its first scene with every scene reloaded (e.g. after the
        /// language changed). Runs at the start of the next frame.
        /// </summary>
        public void Restart()
        {
            Trace.Write(0x41D2A7C5u, "Restart");
            _isRestartRequested = true;
        }

        private void RestartNow()
        {
            _isRestartRequested = false;
            _scenes.Clear();
            SceneTransitionService.Instance.Initialize(_scenes, () => _navigation.CurrentScene);
            _navigation.Restart();
        }

        #endregion

        #region Game thread

        /// <summary>
        /// A task that completes on the game thread at the start of the next frame (at once when
        /// called on the game thread), so code after <c>await</c> runs there.
        /// </summary>
        public Task ContinueOnGameThreadAsync()
        {
            if (Environment.CurrentManagedThreadId == _gameThreadId)
            {
                return Task.CompletedTask;
            }
            var completion = new TaskCompletionSource<bool>();
            PostToGameThread(() =>
            {
                // An await that captured no context (a thread-pool caller's) goes on inline only on
                // a thread without one, so the game thread's is set aside while the task completes.
                var context = SynchronizationContext.Current;
                SynchronizationContext.SetSynchronizationContext(null);
                completion.TrySetResult(true);
                SynchronizationContext.SetSynchronizationContext(context);
            });
            return completion.Task;
        }

        private void PostToGameThread(Action action)
        {
            lock (_syncObject)
            {
                _gameThreadContinuations.Add(action);
            }
        }

        /// <summary>
        /// The game thread's context: what is posted to it runs on the game thread at the start
        /// of the next frame.
        /// </summary>
        private sealed class GameThreadSynchronizationContext : SynchronizationContext
        {
            private readonly GameBase _game;

            public GameThreadSynchronizationContext(GameBase game)
            {
                _game = game;
            }

            public override void Post(SendOrPostCallback callback, object state) => _game.PostToGameThread(() => callback(state));

            public override SynchronizationContext CreateCopy() => this;
        }

        internal bool IsGameThread
        {
            get { return Environment.CurrentManagedThreadId == _gameThreadId; }
        }

        private void RunGameThreadContinuations()
        {
            List<Action> continuations = null;
            lock (_syncObject)
            {
                if (_gameThreadContinuations.Count > 0)
                {
                    continuations = new List<Action>(_gameThreadContinuations);
                    _gameThreadContinuations.Clear();
                }
            }
            if (continuations == null)
            {
                return;
            }
            foreach (Action continuation in continuations)
            {
                // Awaiting code continues synchronously here, on the game thread.
                try
                {
                    continuation();
                }
                catch (Exception e)
                {
                    Trace.Write(0x41D2A7C6u, e);
                }
            }
        }

        #endregion

        #region Back

        /// <summary>
        /// The system's back button: the current scene handles it on the next frame. May be
        /// called from any thread.
        /// </summary>
        public void HandleBackPressed()
        {
            lock (_syncObject)
            {
                _pendingBackPresses++;
            }
        }

        private void ProcessBackPresses()
        {
            int count;
            lock (_syncObject)
            {
                count = _pendingBackPresses;
                _pendingBackPresses = 0;
            }
            for (int i = 0; i < count; i++)
            {
                Scene scene = _navigation.CurrentScene;
                if (scene == null)
                {
                    break;
                }
                Trace.Write(0x41D2A7C7u, "Back {0}", scene.GetType().Name);
                scene.HandleBackButton();
            }
        }

        #endregion

        #region Update and draw

        protected override void Update(GameTime gameTime)
        {
            _frameCount++;

            RunGameThreadContinuations();
            if (_isRestartRequested)
            {
                RestartNow();
            }
            CheckWindowSize();
            ApplyPendingMargin();
            ProcessBackPresses();

            if (IsActive)
            {
                ProcessMouse(Mouse.GetState());
                ProcessTouch(TouchPanel.GetState());
            }

            StoryboardManager.Update(_frameCount);
            SceneTransitionService.Instance.Update(gameTime);
            foreach (Scene scene in _scenes)
            {
                scene.UpdateInternal(gameTime);
            }
            _assets?.Update(gameTime);
            MusicService.Instance.Update(gameTime);
            _touchPoints.Update(gameTime);

            base.Update(gameTime);
        }

        protected override void Draw(GameTime gameTime)
        {
            GraphicsDevice graphicsDevice = GraphicsDevice;
            _renderTargetStack.Clear();
            graphicsDevice.SetRenderTarget(null);
            graphicsDevice.Viewport = new Viewport(_windowBounds);
            graphicsDevice.Clear(LetterboxColor);

            foreach (Scene scene in _scenes)
            {
                if (scene.Visible && scene.IsLoaded)
                {
                    graphicsDevice.ScissorRectangle = _windowBounds;
                    scene.DrawInternal(gameTime);
                }
            }

            if (_touchPoints.Enabled && _touchPoints.Count > 0)
            {
                _touchPointBatch ??= new SpriteBatch(graphicsDevice);
                graphicsDevice.ScissorRectangle = _windowBounds;
                _touchPointBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend);
                _touchPoints.Draw(_touchPointBatch, new Vector2(_viewportScale));
                _touchPointBatch.End();
            }

            base.Draw(gameTime);
        }

        #endregion

        #region Pointer input

        /// <summary>
        /// Turns the mouse's state into pointer events (id 1): the left button's press, drag and
        /// release, and hovering moves that carry the wheels' notches.
        /// </summary>
        internal void ProcessMouse(MouseState state)
        {
            var position = new Vector2(state.X, state.Y);
            bool isPressed = state.LeftButton == ButtonState.Pressed;
            float wheelDelta = 0f;
            float horizontalWheelDelta = 0f;
            if (_hasMouseState)
            {
                wheelDelta = (state.ScrollWheelValue - _lastMouseState.ScrollWheelValue) / WheelUnitsPerNotch;
                horizontalWheelDelta = (state.HorizontalScrollWheelValue - _lastMouseState.HorizontalScrollWheelValue) / WheelUnitsPerNotch;
            }
            bool wasPressed = _hasMouseState && _lastMouseState.LeftButton == ButtonState.Pressed;
            bool hasMoved = !_hasMouseState || state.X != _lastMouseState.X || state.Y != _lastMouseState.Y;
            _lastMouseState = state;
            _hasMouseState = true;

            if (isPressed && !wasPressed)
            {
                if (_windowBounds.Contains(state.X, state.Y))
                {
                    _isMousePointerDown = true;
                    DispatchPointerEvent(new PointerEventArgs(PointerEventState.Began, MousePointerId, position, pointerButton: PointerButton.Left));
                }
            }
            else if (isPressed)
            {
                if (_isMousePointerDown && hasMoved)
                {
                    DispatchPointerEvent(new PointerEventArgs(PointerEventState.Moved, MousePointerId, position, pointerButton: PointerButton.Left));
                }
            }
            else if (wasPressed && _isMousePointerDown)
            {
                _isMousePointerDown = false;
                DispatchPointerEvent(new PointerEventArgs(PointerEventState.Ended, MousePointerId, position, pointerButton: PointerButton.Left));
            }
            else if ((hasMoved || wheelDelta != 0f || horizontalWheelDelta != 0f) && _windowBounds.Contains(state.X, state.Y))
            {
                DispatchPointerEvent(new PointerEventArgs(PointerEventState.Moved, MousePointerId, position, isHovering: true, scrollWheelDelta: wheelDelta, horizontalScrollWheelDelta: horizontalWheelDelta));
            }
        }

        /// <summary>
        /// Turns the touch panel's touches into pointer events, one id per finger.
        /// </summary>
        internal void ProcessTouch(TouchCollection touches)
        {
            int touchCount = touches.Count;
            for (int index = 0; index < touchCount; index++)
            {
                TouchLocation touch = touches[index];
                int pointerId = touch.Id + TouchPointerIdBase;
                PointerEventState state;
                switch (touch.State)
                {
                    case TouchLocationState.Pressed:
                        state = PointerEventState.Began;
                        _activeTouchIds.Add(pointerId);
                        break;
                    case TouchLocationState.Moved:
                        if (!_activeTouchIds.Contains(pointerId))
                        {
                            continue;
                        }
                        state = PointerEventState.Moved;
                        break;
                    case TouchLocationState.Released:
                        if (!_activeTouchIds.Remove(pointerId))
                        {
                            continue;
                        }
                        state = PointerEventState.Ended;
                        break;
                    default:
                        continue;
                }
                DispatchPointerEvent(new PointerEventArgs(state, pointerId, touch.Position, touchCount: touchCount, touchIndex: index));
            }
        }

        /// <summary>
        /// Routes a pointer event (position in window pixels) to the current scene and keeps the
        /// touch markers in step.
        /// </summary>
        internal void DispatchPointerEvent(PointerEventArgs e)
        {
            if (!e.IsHovering)
            {
                UpdateTouchPoint(e);
            }

            // A scene disabled (e.g. during a purchase) takes no pointer input.
            Scene scene = _navigation.CurrentScene;
            if (scene == null || !scene.IsLoaded || !scene.Enabled)
            {
                return;
            }
            scene.DispatchPointerEvent(e);
        }

        private void UpdateTouchPoint(PointerEventArgs e)
        {
            if (!_touchPoints.Enabled)
            {
                return;
            }
            switch (e.State)
            {
                case PointerEventState.Began:
                    var touchPoint = new TouchPoint();
                    touchPoint.Position = e.ScreenPosition;
                    touchPoint.FadeIn();
                    _touchPoints[e.PointerId] = touchPoint;
                    break;
                case PointerEventState.Moved:
                    if (_touchPoints.TryGetValue(e.PointerId, out TouchPoint moved) && moved != null)
                    {
                        moved.Position = e.ScreenPosition;
                    }
                    break;
                case PointerEventState.Ended:
                    _touchPoints.Remove(e.PointerId);
                    break;
            }
        }

        #endregion

        private readonly GraphicsDeviceManager _graphics;
        private readonly SceneCollection _scenes;
        private readonly NavigationService _navigation;
        private readonly SoundService _sound;
        private readonly TouchPoints _touchPoints;
        private readonly object _syncObject = new object();
        private readonly List<Action> _gameThreadContinuations = new List<Action>();
        private readonly Stack<RenderTarget2D> _renderTargetStack = new Stack<RenderTarget2D>();
        private readonly HashSet<int> _activeTouchIds = new HashSet<int>();
        private AssetManager _assets;
        private SpriteBatch _touchPointBatch;
        private int _gameThreadId;
        private ulong _frameCount;
        private bool _isInitialized;
        private bool _isStarted;
        private bool _wasDeactivated;
        private bool _isRestartRequested;
        private bool _isApplyingWindowSize;
        private int _pendingBackPresses;
        private Size _virtualSize;
        private Size _sceneSize;
        private Stretch _sceneStretch;
        private Rectangle _windowBounds;
        private Orientation _orientation;
        private Thickness _margin;
        private Thickness _pendingMargin;
        private bool _hasPendingMargin;
        private float _viewportScale = 1f;
        private Matrix _projectToViewport = Matrix.Identity;
        private Matrix _unprojectFromScreen = Matrix.Identity;
        private MouseState _lastMouseState;
        private bool _hasMouseState;
        private bool _isMousePointerDown;
    }
}
