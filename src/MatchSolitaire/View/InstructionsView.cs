/*
 * A dialog control that shows a text block and an optional button, either awaited through
 * ShowAsync or shown without a task through Show. ShowAsync stores a TaskCompletionSource; Close
 * completes it with the ButtonId and Cancel cancels it, so only one awaited display can be
 * pending. Light dismiss, the button and the timed auto-close all end in Close. Load must run
 * before either show method, because they use the text block, button and timer it creates, and
 * Update must keep running for the close timer to advance.
 */
using System;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using NorreTo.Diagnostics;
using NorreTo.Game;
using NorreTo.Game.Controls;
using Microsoft.Xna.Framework;

namespace MatchSolitaire.View
{
    public sealed class InstructionsView : Control
    {
        public enum ButtonId
        {
            None = 0,
            Ok = 1
        }

        TextBlock _textBlock;
        TextButton _okButton;
        /// <summary>
        /// Set on each show; it decides whether presses outside the dialog, or anywhere when there
        /// is no button, close it.
        /// </summary>
        bool _lightDismissEnabled;
        GameTimer _gameTimer;

        ThemeManager Theme => ThemeManager.Instance;

        /// <summary>
        /// Chosen on each show; it selects the background texture, the text colour and the padding
        /// in Autosize.
        /// </summary>
        bool IsTriviaStyle;

        public InstructionsView()
        {
            HitTestVisible = true;
            Visible = false;
        }

        public string Text => _textBlock.Text;

        public override void Load()
        {
            base.Load();

            _gameTimer = new GameTimer();

            _textBlock = new TextBlock
            {
                Font = Theme.LargeFont,
                ForegroundColor = Theme.NormalTextColor,
                Origin = Origin.Center,
                TextOrigin = Origin.Center,
                LineBreakMode = MatchSolitaire.ViewModel.LocalizableString.LineBreakMode,
            };
            AddChild(_textBlock);

            _okButton = new TextButton
            {
                Origin = Origin.TopCenter,
                TextOrigin = Origin.Center,
                Font = Theme.LargeFont,
                TappedAction = OkButton_Tapped,
                AutoDisable = true,
                AutoSize = true,
                Visible = false,
            };
            AddChild(_okButton);
        }

        public override void Measure()
        {
            base.Measure();

            // The text block is 40 narrower than the control and keeps its own height; the button
            // is capped at three quarters of the width and 45 tall.
            _textBlock.Size = new Size(Size.Width - 40, _textBlock.Size.Height);
            _okButton.MaxSize = new Size(Size.Width * 3 / 4, 45);
            _okButton.Size = _okButton.MaxSize;
        }

        public override void Arrange()
        {
            base.Arrange();
            // Autosize sets the control's height from the measured text, so every arrange pass can
            // resize it.
            Autosize();
        }

        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);

            _gameTimer.Update(gameTime);
        }

        public override void Draw(DrawContext context, GameTime gameTime)
        {
            base.Draw(context, gameTime);

            if (IsTriviaStyle)
            {
                // The tailed background is drawn 30 taller than the control, so the tail extends
                // below its bounds.
                var rect = new Rectangle(0, 0, Size.Width, Size.Height + 30);
                context.DrawTexture(
                        Theme.DialogBackgroundWithTailTexture,
                        rect,
                        Theme.ControlBackgroundColor);
            }
            else
            {
                context.DrawTexture(
                        Theme.DialogBackgroundTexture,
                        RenderBounds,
                        Theme.DialogBackgroundColor);
            }
        }

        void Autosize()
        {
            _textBlock.Measure();

            if (_okButton.Visible)
            {
                // With a button, the height is the text height plus 110. Text 100 tall gives 210,
                // with the text centred at y = 75 and the button's top at 145.
                Size = new Size(Size.Width, _textBlock.Size.Height + 20 + 90);

                Vector2 center = RenderBounds.Center.ToVector2();
                
                _textBlock.Position = new Vector2(center.X, (Size.Height - 60) / 2);
                _okButton.Position = new Vector2(center.X, Size.Height - 65);
            }
            else
            {
                // Without a button, the height is the text height plus 40 for trivia style or 30
                // otherwise, and at least 70. Text 20 tall gives max(70, 50) = 70.
                Size = new Size(Size.Width, Math.Max(70, _textBlock.Size.Height + (IsTriviaStyle ? 40 : 30)));

                Vector2 center = RenderBounds.Center.ToVector2();

                _textBlock.Position = center;
            }

            // If the translated top would be above zero, the translation is replaced so the top
            // sits at 10 and any horizontal offset is dropped. For example, Top 50 with
            // Translation.Y -80 becomes Translation (0, -40).
            if (Bounds.Top + Translation.Y < 0f)
            {
                Translation = new Vector2(0f, -Bounds.Top + 10);
            }
        }

        void OkButton_Tapped()
        {
            Close(ButtonId.Ok);
        }

        void LightDismiss()
        {
            Close(ButtonId.None);
        }

        void Close(ButtonId result)
        {
            Trace.Write(0xAA3A1A95u);

            // This clears the scene-wide modal control whenever any modal control is set or this
            // view is visible.
            if (Scene.ModalControl != null || Visible)
                Scene.ModalControl = null;

            Visible = false;
            _gameTimer.Clear();

            // _tcs is cleared before the result is set, so a continuation that runs synchronously
            // and calls ShowAsync again sees no pending display.
            var tcs = _tcs;
            if (tcs != null)
            {
                _tcs = null;
                tcs.TrySetResult(result);
            }
        }

        public bool IsWaiting => _tcs != null;

        TaskCompletionSource<ButtonId> _tcs;

        public Task<ButtonId> ShowAsync(
            string text,
            string buttonText = null,
            bool cancelButton = false,
            bool passthroughEnabled = false,
            bool? blurBackground = null,
            Vector2 translation = default(Vector2),
            TimeSpan closeAfter = default(TimeSpan),
            bool isTriviaStyle = false)
        {
            // A second awaited display cancels the pending one when light dismiss is on; otherwise
            // it throws, naming both texts.
            if (_tcs != null)
            {
                if (_lightDismissEnabled)
                {
                    Cancel();
                }
                else
                {
                    throw new InvalidOperationException(FormattableString.Invariant(FormattableStringFactory.Create("Modal instructions already displayed. Requested: '{0}'/'{1}' Displayed: '{2}'/'{3}'",
                        text, buttonText, _textBlock?.Text, _okButton?.Text)
                    ));
                }
            }

            bool cancel;
            bool disablePassthrough;
            // Without a button, light dismiss is always on and the dialog is modal unless
            // passthrough is enabled. With a button, it is always modal and light dismiss follows
            // cancelButton. ShowAsync("Hi") is modal and dismissable; ShowAsync("Hi", "OK") is
            // modal and closes only through the button or the timer.
            if (buttonText == null)
            {
                if (cancelButton)
                {
                    throw new InvalidOperationException("Cancel button specified with no primary button.");
                }

                cancel = true;
                disablePassthrough = !passthroughEnabled;
            }
            else
            {
                cancel = cancelButton;
                disablePassthrough = true;
            }

            InternalShow(text, buttonText, cancel, disablePassthrough, blurBackground, translation, closeAfter, isTriviaStyle);

            _tcs = new TaskCompletionSource<ButtonId>();
            return _tcs.Task;
        }

        public void Show(
            string text,
            bool lightDismiss,
            Vector2 translation = default(Vector2),
            bool? blurBackground = null,
            TimeSpan closeAfter = default(TimeSpan),
            bool isTriviaStyle = false)
        {
            // Only an awaited display blocks Show; an earlier Show leaves _tcs null and is simply
            // replaced.
            if (_tcs != null)
            {
                throw new InvalidOperationException(FormattableString.Invariant(FormattableStringFactory.Create("Modal instructions already displayed. Requested: '{0}' Displayed: '{1}'/'{2}'",
                    text, _textBlock?.Text, _okButton?.Text)
                ));
            }

            // Show never has a button and never sets a modal control, and lightDismiss passes
            // straight through.
            InternalShow(text, null, lightDismiss, false, blurBackground, translation, closeAfter, isTriviaStyle);
        }

        void InternalShow(
            string text,
            string buttonText,
            bool lightDismiss,
            bool isModal,
            bool? blurBackground = null,
            Vector2 translation = default(Vector2),
            TimeSpan closeAfter = default(TimeSpan),
            bool isTriviaStyle = false)
        {
            Trace.Write(0x8F068727u, "{0}", text);
            // Read again on every show instead of only in Load.
            _textBlock.LineBreakMode = MatchSolitaire.ViewModel.LocalizableString.LineBreakMode;
            _textBlock.Text = text;
            if (buttonText != null)
            {
                _okButton.Text = buttonText;
                _okButton.BorderWidth = 1;
                _okButton.ForegroundColor = Theme.NormalTextColor;
                _okButton.Visible = true;
                _okButton.Enabled = true;
                Trace.Write(0x3D8CD224u, "{0}", buttonText);
            }
            else
            {
                _okButton.Visible = false;
            }
            _lightDismissEnabled = lightDismiss;
            if (isModal)
            {
                // Background blur defaults to on when the caller passes null.
                Scene.SetModalControl(this, blurBackground ?? true, Theme.ControlBackgroundColor);
            }
            else
            {
                Scene.ModalControl = null;
            }
            Translation = translation;

            IsTriviaStyle = isTriviaStyle;
            if (IsTriviaStyle)
            {
                _textBlock.ForegroundColor = Theme.NormalTextColor;
            }
            else
            {
                _textBlock.ForegroundColor = Theme.DialogTextColor;
            }

            // A zero closeAfter means no auto-close; otherwise the timer calls Hide, which closes
            // with ButtonId.None. Close and Cancel both clear the timer.
            if (closeAfter != default(TimeSpan))
            {
                _gameTimer.Delay(closeAfter, Hide);
            }

            // Sizing runs before the view becomes visible, so the first visible frame already uses
            // the new size.
            Autosize();

            Visible = true;

            // Grows in from zero scale over 250 ms with a cubic ease-out.
            ScaleFrom(
                Vector2.Zero,
                Vector2.One,
                TimeSpan.Zero,
                TimeSpan.FromMilliseconds(250),
                ease: new CubicEase(EasingMode.EaseOut));
        }

        void Hide()
        {
            Close(ButtonId.None);
        }

        /// <summary>
        /// Does the same teardown as Close, but cancels the pending task, so an awaiter of
        /// ShowAsync gets a cancellation exception instead of a ButtonId.
        /// </summary>
        public void Cancel()
        {
            if (Scene.ModalControl != null || Visible)
                Scene.ModalControl = null;

            Visible = false;
            _gameTimer.Clear();

            var tcs = _tcs;
            if (tcs != null)
            {
                _tcs = null;
                tcs.TrySetCanceled();
            }
        }

        public override bool HandlePointerEvent(PointerEventArgs e)
        {
            // With a button, only presses outside the dialog dismiss it; without one, any press
            // does. A dismissal consumes the event.
            if (Enabled && e.State == PointerEventState.Began && _lightDismissEnabled)
            {
                var dismiss = false;
                if (_okButton.Visible)
                {
                    if (!HitTest(e))
                        dismiss = true;
                }
                else
                {
                    dismiss = true;
                }

                if (dismiss)
                {
                    LightDismiss();
                    return true;
                }
            }
            return base.HandlePointerEvent(e);
        }

        /// <summary>
        /// Dismisses on a press outside the dialog but always returns false, so the event still
        /// continues onward; it checks Visible rather than Enabled.
        /// </summary>
        public bool PreviewPointerEvent(PointerEventArgs e)
        {
            if (Visible && e.State == PointerEventState.Began && _lightDismissEnabled)
            {
                if (!HitTest(e))
                {
                    LightDismiss();
                }
            }
            return false;
        }
    }
}
