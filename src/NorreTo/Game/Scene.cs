/*
 * Base for a game screen. It owns a container of child controls, and drives their update, layout,
 * drawing and pointer input alongside its own virtual hooks. Load creates the scene's DrawContext
 * and scissor-testing rasterizer state, and Unload releases them. UpdateInternal advances the
 * modal blur fade, runs Update and the child updates, then lays out again when invalidated.
 * DrawInternal draws in three passes: the scene background, then the children, then the scene
 * foreground. Pointer events go through a preview hook, then per-pointer captures, then the modal
 * control, then the children and finally the scene. Setting a modal control with blur fades the
 * blur in before the control becomes modal.
 */
using NorreTo.Diagnostics;
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Input.Touch;
using SpriteBatch = Microsoft.Xna.Framework.Graphics.SpriteBatch;

namespace NorreTo.Game
{
    public abstract class Scene
    {
        /// <summary>
        /// Visible and Enabled are not set here, so they start false, and UpdateInternal skips
        /// Update until something sets Visible.
        /// </summary>
        protected Scene(GameBase game)
        {
            if (game == null)
            {
                throw new ArgumentNullException("game");
            }
            _game = game;
            _children = new ControlContainer(this);
            BackgroundColor = Microsoft.Xna.Framework.Color.Transparent;
            Opacity = 1;
            _isLayoutInvalid = false;
            _transition = new QuickSceneTransition();
            _blurAnimation = new FloatAnimation(new CubicEase(EasingMode.EaseOut));
            BlurTint = DefaultBlurTint;
        }

        /// <summary>
        /// Color multiplication scales every channel, alpha included, so this is black at about 191
        /// alpha.
        /// </summary>
        static readonly Microsoft.Xna.Framework.Color DefaultBlurTint = Microsoft.Xna.Framework.Color.Black * 0.75f;

        readonly GameBase _game;

        protected internal GameBase Game
        {
            get { return _game; }
        }

        #region Children

        internal ControlContainer ChildControlContainer
        {
            get { return _children; }
        }

        readonly ControlContainer _children;

        #endregion

        #region Content

        internal Microsoft.Xna.Framework.Content.ContentManager Content
        {
            get { return this.Game.Content; }
        }

        #endregion

        #region Rendering

        internal RasterizerState RasterizerState
        {
            get { return _rasterizerState; }
        }

        /// <summary>
        /// Created in Load with scissor testing on, and disposed and nulled in Unload.
        /// </summary>
        RasterizerState _rasterizerState;

        /// <summary>
        /// Null before Load and after Unload. DrawInternal uses this to skip the scene's own draw
        /// passes while still drawing the children.
        /// </summary>
        DrawContext _drawContext;

        #endregion

        #region Transformations

        public Microsoft.Xna.Framework.Vector2 ProjectToViewport(Microsoft.Xna.Framework.Vector2 point)
        {
            return Microsoft.Xna.Framework.Vector2.Transform(point, this.ProjectToViewportMatrix);
        }

        /// <summary>
        /// XNA multiplies row vectors, so the scene's Translation is applied in scene units before
        /// the game's own projection. A translation of (50,0) moves the scene 50 scene units to the
        /// right before scaling.
        /// </summary>
        internal Microsoft.Xna.Framework.Matrix ProjectToViewportMatrix
        {
            get
            {
                var translation = this.Translation;
                var gameTransformationMatrix = this.Game.ProjectToViewportMatrix;

                return
                    Microsoft.Xna.Framework.Matrix.CreateTranslation(new Vector3(translation.X, translation.Y, 0)) * gameTransformationMatrix;
            }
        }

        /// <summary>
        /// Uses only the game's unprojection, so Translation plays no part and the result equals
        /// UnprojectFromScreen.
        /// </summary>
        public Microsoft.Xna.Framework.Vector2 UnprojectFromViewport(Microsoft.Xna.Framework.Vector2 screenPoint)
        {
            return Microsoft.Xna.Framework.Vector2.Transform(screenPoint, this.UnprojectFromScreenMatrix);
        }

        internal Microsoft.Xna.Framework.Matrix UnprojectFromScreenMatrix
        {
            get
            {
                return this.Game.UnprojectFromScreenMatrix;
            }
        }

        internal Microsoft.Xna.Framework.Vector2 UnprojectFromScreen(Microsoft.Xna.Framework.Vector2 screenPoint)
        {
            return Microsoft.Xna.Framework.Vector2.Transform(screenPoint, this.UnprojectFromScreenMatrix);
        }

        #endregion

        #region Render Target

        internal void SetRenderTarget(RenderTarget2D renderTarget)
        {
            this.Game.SetRenderTarget(renderTarget);
        }

        internal void RestoreRenderTarget()
        {
            this.Game.RestoreRenderTarget();
        }

        #endregion

        #region Background

        public Color BackgroundColor
        {
            get;
            set;
        }

        #endregion

        #region Layout

        /// <summary>
        /// Comes from the game, so every scene shares the same logical size. RenderBounds is that
        /// size placed at the origin.
        /// </summary>
        public Size Size
        {
            get { return this.Game.SceneSize; }
        }

        public int Width
        {
            get { return this.Size.Width; }
        }

        public int Height
        {
            get { return this.Size.Height; }
        }

        public Microsoft.Xna.Framework.Rectangle RenderBounds
        {
            get { return new Microsoft.Xna.Framework.Rectangle(0, 0, this.Size.Width, this.Size.Height); }
        }

        /// <summary>
        /// The un-transformed bounds of the scene's visible area, as limited by the device screen and the stretch mode.
        /// </summary>
        public Microsoft.Xna.Framework.Rectangle WindowBounds
        {
            get;
            private set;
        }

        /// <summary>
        /// The un-transformed safe area in which content should be placed, such that it remains visible on all devices.
        /// </summary>
        public Microsoft.Xna.Framework.Rectangle SafeAreaBounds
        {
            get;
            private set;
        }

        #endregion

        #region ModalControl

        public Control ModalControl
        {
            get
            {
                return _modalControl;
            }

            set
            {
                // Reassigning the same control does nothing, so an animation already running is
                // not restarted. Clearing also stops a blur fade-in that has not yet made its control
                // modal, so a control closed at once does not become modal afterwards.
                if (_modalControl != value || (value == null && _blurAnimation.IsRunning))
                {
                    // Clearing acts at once, with no fade-out: the blur is dropped to zero and the
                    // control is released.
                    if (value == null)
                    {
                        _blurAnimation.Stop();
                        _blurValue = 0;
                        _modalControl = null;
                    }
                    else if (IsModalBlurEnabled)
                    {
                        // Fades from the current blur value to 1 over 300 ms. The control is
                        // stored only in the completion callback, so during the fade
                        // DispatchPointerEvent still sees the earlier modal control, or none.
                        _blurAnimation.Stop();
                        _blurAnimation.EasingFunction.EasingMode = EasingMode.EaseOut;
                        _blurAnimation.Start(_blurValue, 1, TimeSpan.Zero, TimeSpan.FromMilliseconds(300),
                            null, () => _modalControl = value);
                    }
                    else
                    {
                        // Without blur, the control becomes modal at once and any leftover blur is
                        // removed.
                        _blurAnimation.Stop();
                        _blurValue = 0;
                        _modalControl = value;
                    }

                    // Fires when the request is made, so with blur the override runs before the
                    // control is stored.
                    OnModalControlChanged(value);
                }
            }
        }


        /// <summary>
        /// Set the control that will receive pointer input and can block input events 
        /// to lower-Z controls.
        /// </summary>
        public void SetModalControl(Control control, bool isBlurEnabled = true)
        {
            // The flag must be set before the assignment, because the setter reads it to pick a
            // branch. The tint goes back to the default on each call.
            this.IsModalBlurEnabled = isBlurEnabled;
            this.BlurTint = DefaultBlurTint;
            this.ModalControl = control;
        }

        /// <summary>
        /// When animateBlur is false, the setter sees blur as disabled and assigns the control at
        /// once. The flag is then restored and the blur set to full strength, so the blur shows
        /// without a fade.
        /// </summary>
        public void SetModalControl(Control control, bool isBlurEnabled, Microsoft.Xna.Framework.Color blurTint, bool animateBlur = true)
        {
            this.IsModalBlurEnabled = isBlurEnabled && animateBlur;
            this.BlurTint = blurTint;
            this.ModalControl = control;
            if (!animateBlur)
            {
                this.IsModalBlurEnabled = isBlurEnabled;
                _blurValue = 1f;
            }
        }

        protected virtual void OnModalControlChanged(Control control)
        {
        }

        Control _modalControl;

        #endregion

        #region Blur

        /// <summary>
        /// True whenever any blur remains, including partway through a fade.
        /// </summary>
        internal bool IsBlurEnabled
        {
            get { return _blurValue != 0f; }
        }

        internal float BlurValue
        {
            get { return _blurValue; }
        }

        internal Microsoft.Xna.Framework.Color BlurTint
        {
            get;
            set;
        }

        #endregion

        #region Loading and Preparing

        /// <summary>
        /// If overriding Load override, make sure to call base.Load().
        /// </summary>
        public virtual void Load()
        {
            // A second Load keeps the existing state unless it was disposed elsewhere.
            if (_rasterizerState == null || _rasterizerState.IsDisposed)
            {
                _rasterizerState = new RasterizerState();
                _rasterizerState.ScissorTestEnable = true;
            }

            // Built only once per load cycle, and it shares the rasterizer state above.
            if (_drawContext == null)
            {
                _drawContext = new DrawContext(this.Game.GraphicsDevice);
                _drawContext.BlendState = BlendState.AlphaBlend;
                _drawContext.RasterizerState = this.RasterizerState;
                _drawContext.LoadContent();
            }

            // Bounds are recomputed on every Load, since the window may have changed while the
            // scene was unloaded.
            UpdateWindowBounds();

            IsLoaded = true;
        }

        /// <summary>
        /// If overriding Unload override, make sure to call base.Unload().
        /// </summary>
        public virtual void Unload()
        {
            // Cleared directly rather than through the setter, so OnModalControlChanged is not
            // called and a running blur animation is not stopped.
            _modalControl = null;

            if (_drawContext != null)
            {
                _drawContext.UnloadContent();
                _drawContext = null;
            }

            if (_rasterizerState != null)
            {
                _rasterizerState.Dispose();
                _rasterizerState = null;
            }

            IsLoaded = false;
        }

        #endregion

        #region Layout

        /// <summary>
        /// Clears the invalid flag. An override that skips base leaves it as UpdateLayout set it.
        /// </summary>
        public virtual void Measure()
        {
            _isLayoutInvalid = false;
        }

        public virtual void Arrange()
        {
        }

        public virtual void InvalidateLayout()
        {
            _isLayoutInvalid = true;
        }

        /// <summary>
        /// The flag is cleared first, so an InvalidateLayout call made during Measure or Arrange
        /// schedules another pass on the next update instead of being lost. The scene is measured
        /// before its children, then arranged before them.
        /// </summary>
        internal void UpdateLayout()
        {
            _isLayoutInvalid = false;

            Measure();
            _children.Measure();

            Arrange();
            _children.Arrange();
        }

        /// <summary>
        /// Maps the game window's corners back into scene space. Floor on the origin and ceiling on
        /// the extent widen the rectangle to whole units that cover any fractional edge. For
        /// example, corners (-12.5,0) and (492.3,320) give X -13 and width ceil(492.3+13)=506.
        /// </summary>
        internal void UpdateWindowBounds()
        {
            // WindowBounds
            UpdateWindowBoundsOnly();

            // SafeAreaBounds
            Microsoft.Xna.Framework.Vector2 topLeftSafeArea = this.UnprojectFromViewport(new Microsoft.Xna.Framework.Vector2(this.Game.Margin.Left, this.Game.Margin.Top));
            // The safe area is the window without the game's margins, mapped the same way.
            Microsoft.Xna.Framework.Vector2 bottomRightSafeArea = this.UnprojectFromViewport(new Microsoft.Xna.Framework.Vector2(this.Game.WindowBounds.Right - this.Game.Margin.Right, this.Game.WindowBounds.Bottom - this.Game.Margin.Bottom));
            SafeAreaBounds = new Microsoft.Xna.Framework.Rectangle(
                   (int)Math.Floor(topLeftSafeArea.X),
                   (int)Math.Floor(topLeftSafeArea.Y),
                   (int)Math.Ceiling(bottomRightSafeArea.X - Math.Floor(topLeftSafeArea.X)),
                   (int)Math.Ceiling(bottomRightSafeArea.Y - Math.Floor(topLeftSafeArea.Y)));
        }

        private void UpdateWindowBoundsOnly()
        {
            Microsoft.Xna.Framework.Vector2 topLeft = this.UnprojectFromViewport(new Microsoft.Xna.Framework.Vector2(0, 0));
            Microsoft.Xna.Framework.Vector2 bottomRight = this.UnprojectFromViewport(new Microsoft.Xna.Framework.Vector2(this.Game.WindowBounds.Right, this.Game.WindowBounds.Bottom));
            WindowBounds = new Microsoft.Xna.Framework.Rectangle(
                   (int)Math.Floor(topLeft.X),
                   (int)Math.Floor(topLeft.Y),
                   (int)Math.Ceiling(bottomRight.X - Math.Floor(topLeft.X)),
                   (int)Math.Ceiling(bottomRight.Y - Math.Floor(topLeft.Y)));
        }

        /// <summary>
        /// The bounds are refreshed before the override is told, so it reads the new values. A
        /// vertically stretched scene returns before InvalidateLayout, so no relayout is scheduled
        /// here.
        /// </summary>
        internal void OnWindowSizeChangedInternal()
        {
            UpdateWindowBounds();

            this.OnWindowSizeChanged(this.WindowBounds);

            if (this.Game.SceneStretch == Stretch.Vertical)
            {
                return;
            }

            this.InvalidateLayout();
        }

        protected virtual void OnWindowSizeChanged(Microsoft.Xna.Framework.Rectangle windowBounds)
        {
        }
        #endregion

        #region Children

        public void AddChild(Control control)
        {
            _children.Append(control);
        }

        #endregion

        #region Update and Draw

        /// <summary>
        /// The blur fade advances even when the scene is unloaded or hidden, so a fade started just
        /// before hiding still completes.
        /// </summary>
        internal void UpdateInternal(Microsoft.Xna.Framework.GameTime gameTime)
        {
            if (_blurAnimation.IsRunning)
            {
                _blurAnimation.Update(gameTime);
                _blurValue = _blurAnimation.Value;
            }

            if (this.IsLoaded)
            {
                if (this.Visible)
                {
                    Update(gameTime);
                    _children.Update(gameTime);
                }

                // Layout runs after the updates, so changes made in Update are laid out within the
                // same frame.
                if (_isLayoutInvalid)
                {
                    UpdateLayout();
                }
            }
        }

        /// <summary>
        /// Each of the scene's passes opens its own BeginDraw with the translated matrix and
        /// Opacity. The children draw between them, so the background sits below the children and
        /// the foreground above them.
        /// </summary>
        internal void DrawInternal(Microsoft.Xna.Framework.GameTime gameTime)
        {
            DrawContext drawContext = _drawContext;
            if (drawContext != null)
            {
                // Draw self.
                drawContext.BeginDraw(this.ProjectToViewportMatrix, Opacity);
                Draw(drawContext, gameTime);
                drawContext.EndDraw();
            }

            // Draw children scene controls.
            _children.DrawScene(gameTime);

            if (drawContext != null)
            {
                drawContext.BeginDraw(this.ProjectToViewportMatrix, Opacity);
                DrawForeground(drawContext, gameTime);
                drawContext.EndDraw();
            }
        }

        public virtual void Update(Microsoft.Xna.Framework.GameTime gameTime)
        {
        }

        /// <summary>
        /// A fully transparent BackgroundColor, the default, skips the fill.
        /// </summary>
        public virtual void Draw(DrawContext context, Microsoft.Xna.Framework.GameTime gameTime)
        {
            // Alpha zero means no background at all.
            if (BackgroundColor.A != 0)
            {
                context.DrawRectangle(RenderBounds, BackgroundColor);
            }
        }

        public virtual void DrawForeground(DrawContext context, Microsoft.Xna.Framework.GameTime gameTime)
        {
        }

        #endregion

        public bool Enabled
        {
            get;
            set;
        }

        public bool Visible
        {
            get;
            set;
        }

        public bool HasFocus
        {
            get;
            private set;
        }

        #region Transition

        internal SceneTransition Transition
        {
            get { return _transition; }
            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException("value");
                }

                _transition = value;
            }
        }

        #endregion

        #region Services

        public AssetManager Assets
        {
            get { return _game.Assets; }
        }

        public NavigationService Navigation
        {
            get { return _game.Navigation; }
        }

        public SoundService Sound
        {
            get
            {
                return _game.Sound;
            }
        }

        #endregion

        #region Back Pressed

        internal void HandleBackButton()
        {
            this.OnBackPressed();
        }

        protected virtual void OnBackPressed()
        {
            this.Navigation.NavigateBack();
        }

        #endregion

        #region Pointer Events

        /// <summary>
        /// Links one pointer id to the control holding it. None uses id -1 and a null control, so a
        /// lookup that finds nothing returns a null control.
        /// </summary>
        struct PointerCapture : IEquatable<PointerCapture>
        {
            public static readonly PointerCapture None = 
                new PointerCapture(-1, null);

            public readonly int PointerId;

            public readonly Control Control;

            public PointerCapture(int pointerId, Control control)
            {
                PointerId = pointerId;
                Control = control;
            }

            public bool Equals(PointerCapture other)
            {
                return PointerId == other.PointerId && Control == other.Control;
            }

            public override bool Equals(Object obj)
            {
                if (obj is PointerCapture)
                {
                    PointerCapture other = (PointerCapture)obj;
                    return Equals(other);
                }
                return false;
            }

            public override int GetHashCode()
            {
                return HashCode.Combine<int, Control>(PointerId, Control);
            }
        }

        /// <summary>
        /// A true result from PreviewPointerEvent stops all further routing, including routing to
        /// captured controls.
        /// </summary>
        internal void DispatchPointerEvent(PointerEventArgs e)
        {
            if (PreviewPointerEvent(e))
            {
                return;
            }

            // First we check if the pointer was captured.
            Control captured = GetPointerCapture(e.PointerId);
            if (captured != null)
            {
                // The event is flagged as captured before the capturing control sees it, and no
                // other control receives it.
                e.IsPointerCaptured = true;
                captured.HandlePointerEvent(e);
                return;
            }

            // Next we check if there is a modal control. In that case we don't propagate 
            // the event to the lower-z children (but everything else is modal to a modal
            // control in our bounds hierarchy of course).
            Control modalControl = _modalControl;
            if (modalControl != null)
            {
                // When a control is modal, children outside it get nothing. The modal control
                // receives the event whether it handled it or not, and the scene's own handlers
                // are skipped.
                modalControl.HandlePointerEvent(e);
            }
            else
            {
                // The scene's handlers run only when no child has taken the event.
                if (!_children.HandlePointerEvent(e))
                {
                    this.HandlePointerEvent(e);
                }
            }
        }

        protected virtual bool PreviewPointerEvent(PointerEventArgs e)
        {
            return false;
        }

        /// <summary>
        /// States other than Began, Moved and Ended reach no handler and are not consumed.
        /// </summary>
        protected virtual bool HandlePointerEvent(PointerEventArgs e)
        {
            Boolean eatEvent = false;
            if (e.State == PointerEventState.Began)
            {
                eatEvent = HandlePointerPressed(e);
            }
            else if (e.State == PointerEventState.Moved)
            {
                eatEvent = HandlePointerMoved(e);
            }
            else if (e.State == PointerEventState.Ended)
            {
                eatEvent = HandlePointerReleased(e);
            }
            return eatEvent;
        }

        protected virtual bool HandlePointerPressed(PointerEventArgs e)
        {
            return false;
        }

        protected virtual bool HandlePointerMoved(PointerEventArgs e)
        {
            return false;
        }

        protected virtual bool HandlePointerReleased(PointerEventArgs e)
        {
            return false;
        }

        /// <summary>
        /// Keeps at most one entry per pointer id. Capturing again with the same control does
        /// nothing. A different control first gets HandlePointerCaptureLost and its entry is
        /// removed, and the new entry is appended, so the list stays ordered oldest first.
        /// </summary>
        internal void CapturePointer(Control control, int pointerId)
        {
            int index = -1;
            for (int i = 0; i < _pointerCaptures.Count; i++)
            {
                if (_pointerCaptures[i].PointerId == pointerId)
                {
                    index = i;
                    break;
                }
            }

            if (index >= 0)
            {
                // Check first if this capture entry already exists at the right index
                PointerCapture capture = _pointerCaptures[index];
                if (capture.PointerId == pointerId && capture.Control == control)
                {
                    return;
                }

                if (capture.Control != null)
                {
                    Trace.Write(783351247u, "CaptureLost (Control: {0} PointerId: {1})", new object[] { control, pointerId });
                    capture.Control.HandlePointerCaptureLost(capture.PointerId);
                }
                _pointerCaptures.RemoveAt(index);
            }

            // At the limit, the oldest capture is evicted. With ten pointers held, an eleventh
            // takes the capture from whichever was captured first.
            if (_pointerCaptures.Count >= _maxPointerCaptures)
            {
                PointerCapture removeCapture = _pointerCaptures[0];
                if (removeCapture.Control != null)
                {
                    Trace.Write(1421329351u, "CaptureLost (Control: {0} PointerId: {1})", new object[] { control, pointerId });
                    removeCapture.Control.HandlePointerCaptureLost(removeCapture.PointerId);
                }
                _pointerCaptures.RemoveAt(0);
            }

            _pointerCaptures.Add(new PointerCapture(pointerId, control));
            // The control is told only after its entry is in the list, so GetPointerCapture
            // already finds it.
            control.HandlePointerCaptured();
        }

        /// <summary>
        /// Only pointerId is matched, so the entry is removed whichever control holds it.
        /// HandlePointerCaptureLost is not called. Returns false when the pointer was not captured.
        /// </summary>
        internal bool ReleasePointer(Control control, int pointerId)
        {
            bool removed = false;

            int index = -1;
            for (int i = 0; i < _pointerCaptures.Count; i++)
            {
                if (_pointerCaptures[i].PointerId == pointerId)
                {
                    index = i;
                    break;
                }
            }

            if (index >= 0)
            {
                _pointerCaptures.RemoveAt(index);
                removed = true;
            }

            return removed;
        }

        private Control GetPointerCapture(int pointerId)
        {
            PointerCapture result = PointerCapture.None;
            foreach (PointerCapture capture in _pointerCaptures)
            {
                if (capture.PointerId == pointerId)
                {
                    result = capture;
                    break;
                }
            }
            return result.Control;
        }

        #endregion

        internal Control FocusedControl { get; set; }

        #region Navigation

        public virtual void OnNavigatingTo(NavigationEventArgs e)
        {
        }

        public virtual bool OnNavigatingFrom(NavigationEventArgs e)
        {
            return true;
        }

        /// <summary>
        /// Touch gestures are reset before OnNavigatedTo runs, so each scene turns on only the
        /// gestures it enables in its override.
        /// </summary>
        internal void OnNavigatedToInternal(NavigationEventArgs e)
        {
            Trace.Write(1404201511u);

            this.HasFocus = true;
            _children.Invalidate();

            // Disable gestures by default.
            TouchPanel.EnabledGestures = GestureType.None;
            TouchPanel.EnableMouseGestures = false;
            TouchPanel.EnableMouseTouchPoint = false;

            OnNavigatedTo(e);

            Trace.Write(115024994u);
        }

        /// <summary>
        /// Consumers should override this to restore state in a Scene.
        /// </summary>
        public virtual void OnNavigatedTo(NavigationEventArgs e)
        {
        }

        internal void OnNavigatedFromInternal(NavigationEventArgs e)
        {
            Trace.Write(2703225281u);

            // Focus is dropped before the override runs.
            this.HasFocus = false;

            OnNavigatedFrom(e);

            Trace.Write(2034566173u);
        }

        /// <summary>
        /// Consumers should override this to save state in a Scene.
        /// </summary>
        public virtual void OnNavigatedFrom(NavigationEventArgs e)
        {
            // Release all the pointer captures.
            if (_pointerCaptures.Count > 0)
            {
                foreach (PointerCapture capture in _pointerCaptures)
                {
                    capture.Control.HandlePointerCaptureLost(capture.PointerId);
                }
                _pointerCaptures.Clear();
            }
        }

        #endregion

        public virtual void OnResume()
        {
        }

        #region Limitations

        /// <summary>
        /// Limit enforced by CapturePointer. The list capacity below matches it.
        /// </summary>
        private static readonly Int32 _maxPointerCaptures = 10;

        private readonly List<PointerCapture> _pointerCaptures = new List<PointerCapture>(10);

        #endregion

        #region Fade

        /// <summary>
        /// Passed to DrawContext.BeginDraw for both of the scene's own draw passes.
        /// </summary>
        internal Single Opacity;

        #endregion

        #region Animated Geometry

        /// <summary>
        /// Applied in ProjectToViewportMatrix only, so drawing moves but UnprojectFromViewport does
        /// not.
        /// </summary>
        internal Microsoft.Xna.Framework.Vector2 Translation;

        #endregion

        private Boolean _isLayoutInvalid;

        /// <summary>
        /// Set by Load and cleared by Unload. UpdateInternal and SceneCollection read it to decide
        /// whether to update or load.
        /// </summary>
        internal Boolean IsLoaded;

        private SceneTransition _transition;

        /// <summary>
        /// Read by the ModalControl setter to choose between a fade and an immediate assignment.
        /// </summary>
        public bool IsModalBlurEnabled = true;

        /// <summary>
        /// When true, SceneCollection.Remove keeps the scene loaded, so a later Add skips Load.
        /// </summary>
        public bool IsCached;

        private readonly FloatAnimation _blurAnimation;

        /// <summary>
        /// Runs from 0 to 1. It is copied from the animation only in UpdateInternal, or set
        /// directly by the modal setters.
        /// </summary>
        private float _blurValue;
    }
}
