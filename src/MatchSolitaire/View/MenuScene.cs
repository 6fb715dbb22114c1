/*
 * Hosts a centred column of menu buttons as a popover scene and reports the user's choice to the
 * caller as an awaited TResult. ShowAsync creates a TaskCompletionSource and navigates to the
 * scene, and Close(result) completes it and navigates back. A back navigation without a choice
 * cancels the task. When light dismiss is on, an unhandled press completes it with
 * default(TResult). Subclasses add buttons through AddButton, and ApplyTheme and UpdateView run on
 * every arrival to refresh them.
 */
using System;
using Microsoft.Xna.Framework;
using NorreTo.Game;

namespace MatchSolitaire.View
{
    public class MenuScene<TResult> : Scene
    {
        #region Fields

        StackLayout _layout;
        public bool IsLightDismissEnabled;

        /// <summary>
        /// Non-null only from ShowAsync until the first Close or back navigation; both clear it, so
        /// the task completes at most once.
        /// </summary>
        System.Threading.Tasks.TaskCompletionSource<TResult> _taskCompletionSource;

        /// <summary>
        /// Read as each button is added, so changing it affects only buttons added afterwards.
        /// </summary>
        public int ButtonPadding = 5;
        private bool _isFirstChild = true;

        #endregion

        #region Constructor

        public MenuScene(GameBase game)
            : base(game)
        {
            BackgroundColor = Theme.MenuBackgroundColor;
            IsLightDismissEnabled = true;
            Transition = new PopoverSceneTransition();
        }

        #endregion

        #region Public Properties

        protected static ThemeManager Theme
        {
            get { return ThemeManager.Instance; }
        }

        protected StackLayout Layout
        {
            get { return _layout; }
        }

        protected Rectangle LayoutBounds
        {
            get { return _layout.Bounds; }
        }

        #endregion

        #region Scene Overrides

        public override void Load()
        {
            base.Load();

            // background / content
            _layout = new StackLayout(){
                Origin = Origin.Center,
                HitTestVisible = true,
                AutoSize = true,
            };
            AddChild(_layout);
        }

        public override void Measure()
        {
            base.Measure();

            // Only the width is imposed; the stack's AutoSize decides its height.
            _layout.Size = new Size(Size.Width, -1);
        }

        public override void Arrange()
        {
            base.Arrange();

            var bounds = RenderBounds;
            var center = bounds.Center.ToVector2();

            _layout.Position = center;
        }

        public override void Draw(DrawContext context, GameTime gameTime)
        {
            // Fills the whole window, not just the scene bounds, with BackgroundColor, and does
            // not call base.Draw.
            context.DrawRectangle(WindowBounds, BackgroundColor);
        }
        #endregion

        public virtual System.Threading.Tasks.Task<TResult> ShowAsync()
        {
            // Each call replaces the stored source, so Close completes only the task returned by
            // the most recent call.
            _taskCompletionSource = new System.Threading.Tasks.TaskCompletionSource<TResult>();
            Navigation.NavigateTo(this);
            return _taskCompletionSource.Task;
        }

        protected void Close(TResult result)
        {
            // The field is cleared before NavigateBack. An OnNavigatedFrom raised by that back
            // navigation therefore finds null and does not cancel the task, and the result is set
            // once navigation has been requested.
            var task = _taskCompletionSource;
            if (task != null)
            {
                _taskCompletionSource = null;
                Navigation.NavigateBack();
                task.SetResult(result);
            }
        }

        public override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);

            foreach (Control child in _layout.Children)
            {
                TextButton textButton = child as TextButton;
                if (textButton != null)
                {
                    textButton.Enabled = true;
                }
            }

            ApplyTheme();

            UpdateView();
        }

        public override void OnNavigatedFrom(NavigationEventArgs e)
        {
            base.OnNavigatedFrom(e);

            // If we navigate backward, cancel the task
            if (e.NavigationMode == NavigationMode.Back)
            {
                var task = _taskCompletionSource;
                if (task != null)
                {
                    _taskCompletionSource = null;
                    task.TrySetCanceled();
                }
            }
        }

        protected override bool HandlePointerEvent(PointerEventArgs e)
        {
            bool handled = base.HandlePointerEvent(e);

            // A press that no button handles closes the menu with default(TResult), such as null
            // for a reference type or 0 for int.
            if (!handled && IsLightDismissEnabled && e.State == PointerEventState.Began)
            {
                Close(default(TResult));
                handled = true;
            }

            return handled;
        }

        #region Protected Methods

        protected virtual void ApplyTheme()
        {
            foreach (Control child in _layout.Children)
            {
                TextButton textButton = child as TextButton;
                if (textButton != null)
                {
                    textButton.ForegroundColor = Theme.NormalTextColor;
                    textButton.BorderWidth = 1;
                }
            }
        }

        /// <summary>
        /// Used to update the view based on the view model
        /// </summary>
        protected virtual void UpdateView()
        {
        }

        protected TextButton AddButton(string text, string caption=null, TextureAsset icon=null, Action action=null, Color? iconTint=null)
        {
            var font = Theme.LargeFont;
            var button = new TextButton()
            {
                Size = new Size(280, caption==null?55:70),
                Font = font,
                Origin = Origin.TopCenter,
                TextOrigin = Origin.Center,
                Text = text,
                Caption = caption,
                Icon = icon,
                TappedAction = action,
            };
            if(iconTint != null)
                button.IconTint = iconTint.Value;

            Thickness margin;
            // Only the very first button added gets no top margin; the flag is never reset.
            if (_isFirstChild)
            {
                margin = new Thickness(0);
                _isFirstChild = false;
            }
            else
            {
                margin = new Thickness(0, ButtonPadding, 0, 0);
            }           
            _layout.AddChild(button, margin);
            return button;
        }
        #endregion
    }
}
