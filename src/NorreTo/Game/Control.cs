using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace NorreTo.Game
{
    /// <summary>
    /// A node of a scene's retained user interface. Its local space has (0, 0) at its top-left
    /// corner and spans <see cref="Size"/>; <see cref="Position"/> places the <see cref="Origin"/>
    /// point in the parent's space, and Scale and Rotation turn about that point. Children are
    /// updated, drawn and hit-tested after their parent (drawn over it), in the order added.
    /// </summary>
    public class Control
    {
        public Control()
        {
            _visible = true;
            _enabled = true;
            _opacity = 1f;
            _foregroundColor = Color.White;
            BackgroundColor = Color.Transparent;
            Scale = Vector2.One;
            _isLayoutInvalid = true;
        }

        #region Tree

        /// <summary>
        /// The control this one was added to; null for a control added to the scene itself.
        /// </summary>
        public Control Parent
        {
            get { return _parent; }
        }

        /// <summary>
        /// The scene this control (or its top-most parent) was added to; null while detached.
        /// </summary>
        public Scene Scene
        {
            get
            {
                if (_scene != null)
                {
                    return _scene;
                }
                return _parent?.Scene;
            }
        }

        public IReadOnlyList<Control> Children
        {
            get { return _children; }
        }

        /// <summary>
        /// Adds a child drawn over this control (moved from its former parent, if any). A child
        /// added to a loaded control is loaded at once.
        /// </summary>
        public virtual void AddChild(Control control)
        {
            if (control == null)
            {
                throw new ArgumentNullException(nameof(control));
            }
            if (control._parent == this)
            {
                return;
            }
            // A control moves from where it was (a scene rebuilding its controls may add one again).
            control._parent?._children.Remove(control);
            control._scene = null;

            control._parent = this;
            _children.Add(control);
            control.InvalidateLayout();
            if (_isLoaded && !control._isLoaded)
            {
                control.Load();
            }
        }

        /// <summary>
        /// The first direct child of exactly the given type, or null.
        /// </summary>
        public Control FindChildByType(Type type)
        {
            foreach (Control child in _children)
            {
                if (child.GetType() == type)
                {
                    return child;
                }
            }
            return null;
        }

        /// <summary>
        /// Attaches a top-level control to the scene's control container.
        /// </summary>
        internal void AttachToScene(Scene scene)
        {
            _parent?._children.Remove(this);
            _parent = null;
            _scene = scene;
        }

        internal void DetachFromScene()
        {
            _scene = null;
        }

        #endregion

        #region Layout

        public virtual Size Size
        {
            get { return _size; }
            set
            {
                if (_size != value)
                {
                    _size = value;
                    OnSizeChanged();
                }
            }
        }

        /// <summary>
        /// Where the origin point lies in the parent's space.
        /// </summary>
        public Vector2 Position { get; set; }

        /// <summary>
        /// The point of the control that Position places, as a fraction of its size.
        /// </summary>
        public Origin Origin { get; set; }

        /// <summary>
        /// The untransformed rectangle the control covers in its parent's space (Scale,
        /// Rotation and Translation not applied).
        /// </summary>
        public Rectangle Bounds
        {
            get
            {
                Vector2 topLeft = Position - OriginOffset;
                return new Rectangle((int)Math.Floor(topLeft.X), (int)Math.Floor(topLeft.Y), _size.Width, _size.Height);
            }
        }

        /// <summary>
        /// The control's rectangle in its own space: (0, 0, Width, Height).
        /// </summary>
        public Rectangle RenderBounds
        {
            get { return new Rectangle(0, 0, _size.Width, _size.Height); }
        }

        /// <summary>
        /// The origin point in local space, in pixels.
        /// </summary>
        internal Vector2 OriginOffset
        {
            get { return new Vector2(_size.Width, _size.Height) * Origin.Vector2; }
        }

        /// <summary>
        /// Sets the sizes of children. Runs before the children's own Measure.
        /// </summary>
        public virtual void Measure()
        {
        }

        /// <summary>
        /// Positions the children. Runs after every Measure of the pass, before the children's own Arrange.
        /// </summary>
        public virtual void Arrange()
        {
        }

        /// <summary>
        /// Measures and arranges this control and its descendants again on the next update.
        /// </summary>
        public virtual void InvalidateLayout()
        {
            _isLayoutInvalid = true;
        }

        /// <summary>
        /// Asks for this control to be laid out and drawn afresh.
        /// </summary>
        public void Invalidate()
        {
            InvalidateLayout();
        }

        protected internal virtual void OnSizeChanged()
        {
        }

        internal void MeasureTree()
        {
            _isLayoutInvalid = false;
            Measure();
            for (int i = 0; i < _children.Count; i++)
            {
                _children[i].MeasureTree();
            }
        }

        internal void ArrangeTree()
        {
            Arrange();
            for (int i = 0; i < _children.Count; i++)
            {
                _children[i].ArrangeTree();
            }
        }

        /// <summary>
        /// Lays out again every subtree whose root asked for it since the last pass.
        /// </summary>
        internal void UpdateLayoutTree()
        {
            if (_isLayoutInvalid)
            {
                MeasureTree();
                ArrangeTree();
                return;
            }
            for (int i = 0; i < _children.Count; i++)
            {
                _children[i].UpdateLayoutTree();
            }
        }

        #endregion

        #region Appearance

        public virtual bool Visible
        {
            get { return _visible; }
            set { _visible = value; }
        }

        public virtual bool Enabled
        {
            get { return _enabled; }
            set { _enabled = value; }
        }

        /// <summary>
        /// 0 to 1; multiplied with the parents' opacity when drawn.
        /// </summary>
        public virtual float Opacity
        {
            get { return _opacity; }
            set { _opacity = value; }
        }

        public virtual Color ForegroundColor
        {
            get { return _foregroundColor; }
            set { _foregroundColor = value; }
        }

        /// <summary>
        /// Filled over RenderBounds by the default Draw; transparent draws nothing.
        /// </summary>
        public Color BackgroundColor { get; set; }

        public Vector2 Scale { get; set; }

        /// <summary>
        /// An offset added to Position when drawn and hit-tested, animated by TranslateToDelta.
        /// </summary>
        public Vector2 Translation { get; set; }

        public Angle Rotation { get; set; }

        /// <summary>
        /// When set, the control and its children draw only inside its bounds.
        /// </summary>
        public bool Clip { get; set; }

        #endregion

        #region Lifecycle

        internal bool IsLoaded
        {
            get { return _isLoaded; }
        }

        /// <summary>
        /// If overriding, call base.Load() first: it loads the children added so far.
        /// </summary>
        public virtual void Load()
        {
            _isLoaded = true;
            for (int i = 0; i < _children.Count; i++)
            {
                if (!_children[i]._isLoaded)
                {
                    _children[i].Load();
                }
            }
        }

        public virtual void Unload()
        {
            for (int i = 0; i < _children.Count; i++)
            {
                if (_children[i]._isLoaded)
                {
                    _children[i].Unload();
                }
            }
            _isLoaded = false;
        }

        public virtual void Update(GameTime gameTime)
        {
        }

        public virtual void Draw(DrawContext context, GameTime gameTime)
        {
            if (BackgroundColor.A != 0)
            {
                context.DrawRectangle(RenderBounds, BackgroundColor);
            }
        }

        /// <summary>
        /// Drawn after (over) the children.
        /// </summary>
        public virtual void DrawForeground(DrawContext context, GameTime gameTime)
        {
        }

        /// <summary>
        /// Advances the animations, then Update, then the children; invisible controls too, so
        /// an animation may show them.
        /// </summary>
        internal void UpdateTree(GameTime gameTime)
        {
            if (_opacityAnimation != null && _opacityAnimation.IsRunning)
            {
                _opacityAnimation.Update(gameTime);
                Opacity = _opacityAnimation.Value;
            }
            if (_scaleAnimation != null && _scaleAnimation.IsRunning)
            {
                _scaleAnimation.Update(gameTime);
                Scale = _scaleAnimation.Value;
            }
            if (_translationAnimation != null && _translationAnimation.IsRunning)
            {
                _translationAnimation.Update(gameTime);
                Translation = _translationAnimation.Value;
            }

            Update(gameTime);

            for (int i = 0; i < _children.Count; i++)
            {
                _children[i].UpdateTree(gameTime);
            }
        }

        #endregion

        #region Transformations

        /// <summary>
        /// Local space to the parent's space.
        /// </summary>
        internal Matrix LocalTransform
        {
            get
            {
                Vector2 originOffset = OriginOffset;
                Vector2 position = Position + Translation;
                Matrix matrix = Matrix.CreateTranslation(-originOffset.X, -originOffset.Y, 0f);
                Vector2 scale = Scale;
                if (scale != Vector2.One)
                {
                    matrix *= Matrix.CreateScale(scale.X, scale.Y, 1f);
                }
                if (Rotation.Radians != 0f)
                {
                    matrix *= Matrix.CreateRotationZ(Rotation.Radians);
                }
                matrix *= Matrix.CreateTranslation(position.X, position.Y, 0f);
                return matrix;
            }
        }

        /// <summary>
        /// Local space to the scene's space (the scene's own translation not applied).
        /// </summary>
        internal Matrix SceneTransform
        {
            get
            {
                Matrix matrix = LocalTransform;
                for (Control parent = _parent; parent != null; parent = parent._parent)
                {
                    matrix *= parent.LocalTransform;
                }
                return matrix;
            }
        }

        /// <summary>
        /// Local space to the screen (viewport) in pixels.
        /// </summary>
        internal Matrix ProjectToViewportMatrix
        {
            get
            {
                Scene scene = Scene;
                Matrix matrix = SceneTransform;
                return scene != null ? matrix * scene.ProjectToViewportMatrix : matrix;
            }
        }

        /// <summary>
        /// Maps a screen point to this control's local space.
        /// </summary>
        internal Vector2 UnprojectFromScreen(Vector2 screenPoint)
        {
            Scene scene = Scene;
            Vector2 scenePoint = scene != null ? scene.UnprojectFromScreen(screenPoint) : screenPoint;
            return Vector2.Transform(scenePoint, Matrix.Invert(SceneTransform));
        }

        /// <summary>
        /// Maps a local point to the screen (viewport) in pixels.
        /// </summary>
        public Vector2 ToViewportPosition(Vector2 point)
        {
            return Vector2.Transform(point, ProjectToViewportMatrix);
        }

        /// <summary>
        /// Maps a screen (viewport) point to this control's local space.
        /// </summary>
        public Vector2 FromViewportPosition(Vector2 point)
        {
            return Vector2.Transform(point, Matrix.Invert(ProjectToViewportMatrix));
        }

        #endregion

        #region Input

        /// <summary>
        /// Whether this control itself takes pointer input; its children are offered input either way.
        /// </summary>
        public bool HitTestVisible { get; set; }

        /// <summary>
        /// Whether a local point lies on the control.
        /// </summary>
        public virtual bool HitTest(Vector2 point)
        {
            return RenderBounds.Contains(point);
        }

        public bool HitTest(PointerEventArgs e)
        {
            return HitTest(e.GetPosition(this));
        }

        /// <summary>
        /// Offers the event to the children (top-most first), then to this control's
        /// pressed/moved/released handlers. Returns true when it was consumed.
        /// </summary>
        public virtual bool HandlePointerEvent(PointerEventArgs e)
        {
            if (DispatchPointerEventToChildren(e))
            {
                return true;
            }

            switch (e.State)
            {
                case PointerEventState.Began:
                    return HandlePointerPressed(e);
                case PointerEventState.Moved:
                    return HandlePointerMoved(e);
                case PointerEventState.Ended:
                    return HandlePointerReleased(e);
            }
            return false;
        }

        public virtual bool HandlePointerPressed(PointerEventArgs e)
        {
            return false;
        }

        public virtual bool HandlePointerMoved(PointerEventArgs e)
        {
            return false;
        }

        public virtual bool HandlePointerReleased(PointerEventArgs e)
        {
            return false;
        }

        /// <summary>
        /// Called when this control captured a pointer.
        /// </summary>
        public virtual void HandlePointerCaptured()
        {
        }

        /// <summary>
        /// Called when another control took a pointer this control had captured.
        /// </summary>
        public virtual void HandlePointerCaptureLost(int pointerId)
        {
        }

        /// <summary>
        /// Called when a pointer's gesture ended without a release (e.g. the scene lost focus).
        /// </summary>
        public virtual void HandlePointerLost()
        {
        }

        /// <summary>
        /// Sends every later event of the pointer to this control only, until released.
        /// </summary>
        public void CapturePointer(int pointerId)
        {
            Scene?.CapturePointer(this, pointerId);
        }

        public void ReleasePointer(int pointerId)
        {
            Scene?.ReleasePointer(this, pointerId);
        }

        /// <summary>
        /// Routes an event to a child's subtree: a hit-test-visible control gets it only when
        /// the pointer is on it; others only pass it on to their children.
        /// </summary>
        internal static bool DispatchPointerEvent(Control control, PointerEventArgs e)
        {
            if (!control.Visible || !control.Enabled)
            {
                return false;
            }
            if (control.HitTestVisible)
            {
                if (!control.HitTest(e))
                {
                    return false;
                }
                return control.HandlePointerEvent(e);
            }
            return control.DispatchPointerEventToChildren(e);
        }

        private bool DispatchPointerEventToChildren(PointerEventArgs e)
        {
            for (int i = _children.Count - 1; i >= 0; i--)
            {
                if (DispatchPointerEvent(_children[i], e))
                {
                    return true;
                }
            }
            return false;
        }

        #endregion

        #region Drawing

        /// <summary>
        /// Draws the control and its children with the parent's transform and opacity; the
        /// modal control is skipped here and drawn last by the container.
        /// </summary>
        internal void DrawTree(DrawContext context, GameTime gameTime, Matrix parentTransform, float parentOpacity, Rectangle scissor, Control skip)
        {
            if (!Visible || this == skip)
            {
                return;
            }

            float opacity = parentOpacity * Opacity;
            if (opacity <= 0f)
            {
                return;
            }

            Matrix transform = LocalTransform * parentTransform;
            GraphicsDevice graphicsDevice = Scene?.Game.GraphicsDevice;
            if (Clip && graphicsDevice != null)
            {
                scissor = Rectangle.Intersect(scissor, GetScreenRectangle(transform));
                if (scissor.Width <= 0 || scissor.Height <= 0)
                {
                    return;
                }
            }
            if (graphicsDevice != null)
            {
                graphicsDevice.ScissorRectangle = scissor;
            }

            context.BeginDraw(transform, opacity);
            Draw(context, gameTime);
            context.EndDraw();

            for (int i = 0; i < _children.Count; i++)
            {
                _children[i].DrawTree(context, gameTime, transform, opacity, scissor, skip);
            }

            if (graphicsDevice != null)
            {
                graphicsDevice.ScissorRectangle = scissor;
            }
            context.BeginDraw(transform, opacity);
            DrawForeground(context, gameTime);
            context.EndDraw();
        }

        /// <summary>
        /// The opacity of the control as drawn: its own times its parents'.
        /// </summary>
        internal float EffectiveOpacity
        {
            get
            {
                float opacity = Opacity;
                for (Control parent = _parent; parent != null; parent = parent._parent)
                {
                    opacity *= parent.Opacity;
                }
                return opacity;
            }
        }

        private Rectangle GetScreenRectangle(Matrix transform)
        {
            Vector2 a = Vector2.Transform(Vector2.Zero, transform);
            Vector2 b = Vector2.Transform(new Vector2(_size.Width, 0), transform);
            Vector2 c = Vector2.Transform(new Vector2(0, _size.Height), transform);
            Vector2 d = Vector2.Transform(new Vector2(_size.Width, _size.Height), transform);
            float left = Math.Min(Math.Min(a.X, b.X), Math.Min(c.X, d.X));
            float top = Math.Min(Math.Min(a.Y, b.Y), Math.Min(c.Y, d.Y));
            float right = Math.Max(Math.Max(a.X, b.X), Math.Max(c.X, d.X));
            float bottom = Math.Max(Math.Max(a.Y, b.Y), Math.Max(c.Y, d.Y));
            int x = (int)Math.Floor(left);
            int y = (int)Math.Floor(top);
            return new Rectangle(x, y, (int)Math.Ceiling(right) - x, (int)Math.Ceiling(bottom) - y);
        }

        #endregion

        #region Animation

        /// <summary>
        /// Fades from the current opacity. A null ease is a cubic ease-out.
        /// </summary>
        public void FadeTo(float fadeTo, TimeSpan delay, TimeSpan duration, Action start = null, Action finish = null, IEasingFunction ease = null, bool loop = false)
        {
            FadeFrom(Opacity, fadeTo, delay, duration, start, finish, ease, loop);
        }

        public void FadeFrom(float fadeFrom, float fadeTo, TimeSpan delay, TimeSpan duration, Action start = null, Action finish = null, IEasingFunction ease = null, bool loop = false)
        {
            _opacityAnimation ??= new FloatAnimation();
            _opacityAnimation.EasingFunction = ease ?? new CubicEase(EasingMode.EaseOut);
            _opacityAnimation.Loop = loop;
            _opacityAnimation.Start(fadeFrom, fadeTo, delay, duration, finish, start);
        }

        /// <summary>
        /// Scales from the current scale. A null ease is a cubic ease-out.
        /// </summary>
        public void ScaleTo(Vector2 scaleTo, TimeSpan delay, TimeSpan duration, Action start = null, Action finish = null, IEasingFunction ease = null, bool loop = false)
        {
            ScaleFrom(Scale, scaleTo, delay, duration, start, finish, ease, loop);
        }

        public void ScaleFrom(Vector2 scaleFrom, Vector2 scaleTo, TimeSpan delay, TimeSpan duration, Action start = null, Action finish = null, IEasingFunction ease = null, bool loop = false)
        {
            _scaleAnimation ??= new Vector2Animation();
            _scaleAnimation.EasingFunction = ease ?? new CubicEase(EasingMode.EaseOut);
            _scaleAnimation.Loop = loop;
            _scaleAnimation.Start(scaleFrom, scaleTo, delay, duration, finish, start);
        }

        /// <summary>
        /// Animates Translation from its current value. A null ease is a cubic ease-out.
        /// </summary>
        public void TranslateToDelta(Vector2 toDelta, TimeSpan delay, TimeSpan duration, Action start = null, Action finish = null, IEasingFunction ease = null, bool loop = false)
        {
            TranslateFromDelta(Translation, toDelta, delay, duration, start, finish, ease, loop);
        }

        public void TranslateFromDelta(Vector2 fromDelta, Vector2 toDelta, TimeSpan delay, TimeSpan duration, Action start = null, Action finish = null, IEasingFunction ease = null, bool loop = false)
        {
            _translationAnimation ??= new Vector2Animation();
            _translationAnimation.EasingFunction = ease ?? new CubicEase(EasingMode.EaseOut);
            _translationAnimation.Loop = loop;
            _translationAnimation.Start(fromDelta, toDelta, delay, duration, finish, start);
        }

        /// <summary>
        /// Stops the running animations; the properties keep their current values.
        /// </summary>
        public virtual void StopAnimation()
        {
            _opacityAnimation?.Stop();
            _scaleAnimation?.Stop();
            _translationAnimation?.Stop();
        }

        #endregion

        private readonly List<Control> _children = new List<Control>();
        private Control _parent;
        private Scene _scene;
        private Size _size;
        private bool _visible;
        private bool _enabled;
        private float _opacity;
        private Color _foregroundColor;
        private bool _isLoaded;
        private bool _isLayoutInvalid;
        private FloatAnimation _opacityAnimation;
        private Vector2Animation _scaleAnimation;
        private Vector2Animation _translationAnimation;
    }
}
