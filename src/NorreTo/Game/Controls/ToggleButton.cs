/*
 * Implements a two-state switch that draws a background tinted by state and a half-width knob that
 * slides between left and right. IsOn is where the state changes: it plays the matching sound,
 * starts a 100 ms eased animation of the knob position, stores the value and raises Toggled.
 * Pointer handlers feed IsOn. A press captures the pointer and records its start; a drag beyond 50
 * px sets the state from the drag direction; and a release without such a drag either follows a
 * swipe over 10 px or flips the state.
 */
using System;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Threading;

using Microsoft.Xna.Framework;

namespace NorreTo.Game.Controls
{
    public class ToggleButton : Control
    {
        private bool _isOn;
        /// <summary>
        /// Storyboard name made distinct per instance from a shared counter, so the animations of
        /// different buttons are kept apart by name.
        /// </summary>
        private string _onOffStoryboardName;
        private static int InstanceCount;
        private Vector2 _capturePosition;
        /// <summary>
        /// Set when a drag already changed the state during the current press, so the release does
        /// not toggle again.
        /// </summary>
        private bool _toggled;

        // Fields
        public event EventHandler Toggled;

        // Constructor
        public ToggleButton()
        {
            // Interlocked keeps the numbers distinct even when buttons are constructed on several
            // threads.
            var count = Interlocked.Increment(ref InstanceCount);
            _onOffStoryboardName = "ToggleButton" + count.ToString(CultureInfo.InvariantCulture);
            ToggleOnBackgroundImageColor = ToggleOffBackgroundImageColor = Color.White;
            HitTestVisible = true;
        }

        // Properties
        public bool IsOn
        {
            get => _isOn;
            set
            {
                // Assigning the current value does nothing: no sound, no animation and no event.
                if (value == _isOn) return;

                if (value)
                {
                    var soundEffect = ToggledOnSound;
                    if (soundEffect != null)
                        Scene.Sound.Play(soundEffect, 1f, false);
                }
                else
                {
                    var soundEffect = ToggledOffSound;
                    if (soundEffect != null)
                        Scene.Sound.Play(soundEffect, 1f, false);
                }

                // Knob origin runs from 0 (left) to 1 (right). The animation starts from the
                // knob's current position, so a toggle during an animation continues from wherever
                // the knob is.
                var to = value ? new Vector2(1, 0) : new Vector2(0, 0);
                StoryboardManager.Play(
                    _onOffStoryboardName,
                    (newValue, _) => ButtonOrigin = newValue,
                    null,
                    null,
                    TimeSpan.Zero,
                    null,
                    new VectorAnimations(
                        ButtonOrigin,
                        to,
                        TimeSpan.FromMilliseconds(100),
                        new CubicEase(EasingMode.EaseOut))
                );

                _isOn = value;
                // Raised after _isOn is updated, so handlers read the new state. The event args
                // are null.
                Toggled?.Invoke(this, null);
            }
        }

        public Scale9TextureAsset BackgroundImage { get; set; }

        public Color ToggleOnBackgroundImageColor { get; set; }

        public Color ToggleOffBackgroundImageColor { get; set; }

        public Scale9TextureAsset ButtonImage { get; set; }

        public SoundEffectAsset ToggledOnSound { get; set; }
        public SoundEffectAsset ToggledOffSound { get; set; }
        /// <summary>
        /// Only X is used, as a fraction from 0 to 1 of the knob's travel.
        /// </summary>
        private Vector2 ButtonOrigin { get; set; }

        // Methods
        public override void Draw(DrawContext context, GameTime gameTime)
        {
            if (BackgroundImage != null)
            {
                var color = _isOn ? ToggleOnBackgroundImageColor : ToggleOffBackgroundImageColor;
                context.DrawTexture(BackgroundImage, RenderBounds, color);
            }

            if (ButtonImage != null)
            {
                // The knob is half the width minus 4 and the height minus 4, inset by 2. Bounds of
                // 100 x 40 give a 46 x 36 knob travelling 100 - 46 - 4 = 50 px, from X+2 to X+52.
                var size = new Size(RenderBounds.Width / 2 - 4, RenderBounds.Height - 4);
                var position = new Vector2(
                    x: RenderBounds.X + 2 + ButtonOrigin.X * (RenderBounds.Width - size.Width - 4),
                    y: RenderBounds.Y + 2);
                context.DrawTexture(ButtonImage,
                    new Rectangle((int)position.X, (int)position.Y, size.Width, size.Height),
                    Color.White);
            }
        }

        public override bool HandlePointerPressed(PointerEventArgs e)
        {
            CapturePointer(e.PointerId);
            _capturePosition = e.ScreenPosition;
            _toggled = false;
            return true;
        }

        public override bool HandlePointerMoved(PointerEventArgs e)
        {
            // Moves while hovering, without a press, go to the base handler.
            if (e.IsHovering) return base.HandlePointerMoved(e);

            var deltaX = e.ScreenPosition.X - _capturePosition.X;
            // The threshold is measured from the press point, not from the last move. Dragging
            // back past the start therefore reverses the state within the same press.
            if (Math.Abs(deltaX) > 50)
            {
                IsOn = deltaX > 0;
                _toggled = true;
            }

            return true;
        }

        public override bool HandlePointerReleased(PointerEventArgs e)
        {
            ReleasePointer(e.PointerId);

            // A drag already decided the state during this press.
            if (_toggled) return true;

            // A release within 10 px of the press point counts as a tap and flips the state. A
            // larger rightward or leftward shift sets the state explicitly.
            if (e.ScreenPosition.X > _capturePosition.X + 10)
                IsOn = true;
            else if (e.ScreenPosition.X < _capturePosition.X - 10)
                IsOn = false;
            else
                IsOn = !IsOn;

            return true;
        }
    }
}
