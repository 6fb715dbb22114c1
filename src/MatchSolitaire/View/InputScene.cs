/*
 * Shows a popover that asks the user for one line of text and reports the answer through a task.
 * ShowAsync stores the label, default text, input type and maximum length, creates a
 * TaskCompletionSource and navigates to the scene. OnNavigatedTo pushes the stored values into the
 * controls and starts editing. The task then gets the typed text when OK is tapped, null when a
 * press lands outside every control, or is cancelled if the scene is left by back navigation while
 * the task is still pending.
 */
using System.Threading.Tasks;
using NorreTo.Game;
using NorreTo.Game.Controls;
using Microsoft.Xna.Framework;
using MatchSolitaire.ViewModel;
using Color = Microsoft.Xna.Framework.Color;
using GameTime = Microsoft.Xna.Framework.GameTime;

namespace MatchSolitaire.View
{
    public sealed class InputScene : Scene
    {
        Label _label;
        TextBox _textBox;
        TextButton _okButton;
        string _labelText;
        string _defaultText;
        TextInputType _inputType;
        int _maxLength;
        /// <summary>
        /// Non-null only while a request is pending. Close and OnNavigatedFrom each set it to null
        /// before completing it, so a request completes at most once.
        /// </summary>
        TaskCompletionSource<string> _taskCompletionSource;

        public InputScene(GameBase game)
            : base(game)
        {
            BackgroundColor = Theme.SceneBackgroundColor;
            Transition = new PopoverSceneTransition();
        }

        ThemeManager Theme => ThemeManager.Instance;

        public override void Load()
        {
            base.Load();

            _label = new Label { Font = Theme.LargeFont, Origin = Origin.TopCenter, TextOrigin = Origin.Center, ForegroundColor = Theme.NormalTextColor };
            AddChild(_label);

            _textBox = new TextBox { Origin = Origin.TopCenter, TextOrigin = Origin.Center, Font = Theme.LargeFont, Text = string.Empty, ForegroundColor = Theme.NormalTextColor, BackgroundColor = Theme.AccentColor };
            AddChild(_textBox);

            _okButton = new TextButton { Text = LocalizableString.Localize("OK"), Font = Theme.LargeFont, ForegroundColor = Theme.NormalTextColor, BorderWidth = 1.0f, Origin = Origin.TopCenter, TextOrigin = Origin.Center, TappedAction = OkButton_Tapped };
            AddChild(_okButton);
        }

        public override void Measure()
        {
            base.Measure();

            // Fixed sizes; Arrange uses them to stack the controls.
            _label.Size = new Size(360, 40);
            _textBox.Size = new Size(360, 40);
            _okButton.Size = new Size(230, 55);
        }

        public override void Arrange()
        {
            base.Arrange();

            Rectangle bounds = RenderBounds;
            Microsoft.Xna.Framework.Vector2 center = bounds.Center.ToVector2();

            _label.Position = new Microsoft.Xna.Framework.Vector2(center.X, bounds.Top + 60);
            // The controls stack downward from the top: the label at top + 60, the text box 20
            // pixels below the label, and the button 40 pixels below the text box.
            _textBox.Position = new Microsoft.Xna.Framework.Vector2(center.X, _label.Bounds.Bottom + 20);
            _okButton.Position = new Microsoft.Xna.Framework.Vector2(center.X, _textBox.Bounds.Bottom + 40);
        }

        public override void Draw(DrawContext context, GameTime gameTime)
        {
            context.DrawRectangle(WindowBounds, BackgroundColor);
        }

        public override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);

            // These values come from ShowAsync, which must therefore run before the navigation
            // reaches this scene.
            _label.Text = _labelText;
            _textBox.Text = _defaultText;
            _textBox.InputType = _inputType;
            _textBox.MaxLength = _maxLength;
            _textBox.BeginEdit();
        }

        public override void OnNavigatedFrom(NavigationEventArgs e)
        {
            base.OnNavigatedFrom(e);

            _textBox.EndEdit();
            // Resetting the fields means the next ShowAsync starts from the same defaults as its
            // parameters; -1 matches its default maxLength.
            _labelText = null;
            _defaultText = null;
            _inputType = TextInputType.Text;
            _maxLength = -1;

            // Close sets the source to null before calling NavigateBack, so a normal close finds
            // nothing here; only a back navigation with no answer cancels the task.
            if (e.NavigationMode == NavigationMode.Back)
            {
                TaskCompletionSource<string> taskCompletionSource = _taskCompletionSource;
                if (taskCompletionSource != null)
                {
                    _taskCompletionSource = null;
                    taskCompletionSource.TrySetCanceled();
                }
            }
        }

        public Task<string> ShowAsync(string label, string defaultValue = null, TextInputType inputType = TextInputType.Text, int maxLength = -1)
        {
            _labelText = label;
            _defaultText = defaultValue;
            _inputType = inputType;
            _maxLength = maxLength;

            // The task is created before the navigation, so OnNavigatedTo already has a pending
            // request.
            _taskCompletionSource = new TaskCompletionSource<string>();
            Navigation.NavigateTo(this);
            return _taskCompletionSource.Task;
        }

        void Close(string result)
        {
            TaskCompletionSource<string> taskCompletionSource = _taskCompletionSource;
            // The null check makes repeated taps, or a tap after a cancel, do nothing.
            if (taskCompletionSource != null)
            {
                _taskCompletionSource = null;
                taskCompletionSource.SetResult(result);
                Navigation.NavigateBack();
            }
        }

        protected override bool HandlePointerEvent(PointerEventArgs e)
        {
            bool isHandled = base.HandlePointerEvent(e);

            // Only the start of a press that no child handled, such as a tap on empty space,
            // dismisses the scene with a null result.
            if (!isHandled && e.State == PointerEventState.Began)
            {
                Close(null);
                isHandled = true;
            }

            return isHandled;
        }

        void OkButton_Tapped()
        {
            Close(_textBox.Text);
        }
    }
}
