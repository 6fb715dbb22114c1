using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace NorreTo.Game
{
    /// <summary>
    /// The scene's top-level controls: it loads, lays out, updates, draws and hit-tests them, and
    /// draws the modal control last, over a tint of the scene while the modal blur is on.
    /// </summary>
    internal sealed class ControlContainer
    {
        public ControlContainer(Scene scene)
        {
            if (scene == null)
            {
                throw new ArgumentNullException(nameof(scene));
            }
            _scene = scene;
        }

        internal IReadOnlyList<Control> Controls
        {
            get { return _controls; }
        }

        /// <summary>
        /// Adds a top-level control; it is loaded at once, so it may add children right away.
        /// </summary>
        public void Append(Control control)
        {
            if (control == null)
            {
                throw new ArgumentNullException(nameof(control));
            }
            if (_controls.Contains(control))
            {
                return;
            }
            control.AttachToScene(_scene);
            _controls.Add(control);
            control.InvalidateLayout();
            if (!control.IsLoaded)
            {
                control.Load();
            }
        }

        /// <summary>
        /// Loads the controls not loaded yet and the container's draw context.
        /// </summary>
        public void Load()
        {
            if (_drawContext == null)
            {
                _drawContext = new DrawContext(_scene.Game.GraphicsDevice);
                _drawContext.BlendState = BlendState.AlphaBlend;
                _drawContext.RasterizerState = _scene.RasterizerState;
                _drawContext.LoadContent();
            }
            for (int i = 0; i < _controls.Count; i++)
            {
                if (!_controls[i].IsLoaded)
                {
                    _controls[i].Load();
                }
            }
        }

        /// <summary>
        /// Unloads and removes every control: a scene's Load builds its controls anew.
        /// </summary>
        public void Unload()
        {
            for (int i = 0; i < _controls.Count; i++)
            {
                Control control = _controls[i];
                if (control.IsLoaded)
                {
                    control.Unload();
                }
                control.DetachFromScene();
            }
            _controls.Clear();

            if (_drawContext != null)
            {
                _drawContext.UnloadContent();
                _drawContext = null;
            }
        }

        public void Measure()
        {
            for (int i = 0; i < _controls.Count; i++)
            {
                _controls[i].MeasureTree();
            }
        }

        public void Arrange()
        {
            for (int i = 0; i < _controls.Count; i++)
            {
                _controls[i].ArrangeTree();
            }
        }

        /// <summary>
        /// Lays every control out again on the next update.
        /// </summary>
        public void Invalidate()
        {
            for (int i = 0; i < _controls.Count; i++)
            {
                _controls[i].InvalidateLayout();
            }
        }

        /// <summary>
        /// Updates the controls, then lays out those that asked for it.
        /// </summary>
        public void Update(GameTime gameTime)
        {
            for (int i = 0; i < _controls.Count; i++)
            {
                _controls[i].UpdateTree(gameTime);
            }
            for (int i = 0; i < _controls.Count; i++)
            {
                _controls[i].UpdateLayoutTree();
            }
        }

        /// <summary>
        /// Draws the controls in the order added, then the modal blur tint and the modal control.
        /// </summary>
        public void DrawScene(GameTime gameTime)
        {
            DrawContext drawContext = _drawContext;
            if (drawContext == null || _controls.Count == 0 && !_scene.IsBlurEnabled)
            {
                return;
            }

            GraphicsDevice graphicsDevice = _scene.Game.GraphicsDevice;
            Rectangle scissor = graphicsDevice.Viewport.Bounds;
            Matrix sceneTransform = _scene.ProjectToViewportMatrix;
            float opacity = _scene.Opacity;
            Control modalControl = _scene.ModalControl;

            for (int i = 0; i < _controls.Count; i++)
            {
                _controls[i].DrawTree(drawContext, gameTime, sceneTransform, opacity, scissor, modalControl);
            }

            if (_scene.IsBlurEnabled)
            {
                graphicsDevice.ScissorRectangle = scissor;
                drawContext.BeginDraw(sceneTransform, opacity);
                drawContext.DrawRectangle(_scene.WindowBounds, _scene.BlurTint * _scene.BlurValue);
                drawContext.EndDraw();
            }

            if (modalControl != null)
            {
                Control parent = modalControl.Parent;
                Matrix parentTransform = parent != null ? parent.SceneTransform * sceneTransform : sceneTransform;
                float parentOpacity = parent != null ? parent.EffectiveOpacity * opacity : opacity;
                modalControl.DrawTree(drawContext, gameTime, parentTransform, parentOpacity, scissor, null);
            }

            graphicsDevice.ScissorRectangle = scissor;
        }

        /// <summary>
        /// Offers a pointer event to the controls, top-most (last added) first.
        /// </summary>
        public bool HandlePointerEvent(PointerEventArgs e)
        {
            for (int i = _controls.Count - 1; i >= 0; i--)
            {
                if (Control.DispatchPointerEvent(_controls[i], e))
                {
                    return true;
                }
            }
            return false;
        }

        private readonly Scene _scene;
        private readonly List<Control> _controls = new List<Control>();
        private DrawContext _drawContext;
    }
}
