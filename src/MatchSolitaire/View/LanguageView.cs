/*
 * Presents a modal list of language buttons; when one is tapped, it stores the chosen locale in
 * settings and restarts the game in that language. Load fills an auto-sizing stack with one button
 * per listed culture. Show applies theme colours, makes the control the scene's modal control and
 * re-enables the buttons, and Hide clears the modal state. A press that no button handles also
 * hides the view.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.Globalization;
using NorreTo.Game;
using NorreTo.Game.Controls;
using MatchSolitaire.ViewModel;
using MatchSolitaire.Localization;

namespace MatchSolitaire.View
{
    public sealed class LanguageView : Control
    {
        public LanguageView()
        {
            HitTestVisible = true;
        }

        #region Private Properties

        ThemeManager Theme
        {
            get
            {
                return ThemeManager.Instance;
            }
        }

        #endregion

        #region GameScene Overrides

        public override void Load()
        {
            base.Load();

            // The flag is reset before the buttons are added, so the first button gets no top
            // margin and each later one gets the padding.
            _isFirst = true;
            _layout = new StackLayout
            {
                AutoSize = true,
                Origin = Origin.Center,
                HitTestVisible = true,
            };
            AddChild(_layout);

            // Each button shows its translation's NativeName, and its tap passes the culture name
            // resolved by TranslationInfo rather than the short code given here.
            AddButton("de", 5);
            AddButton("en", 5);
            AddButton("es", 5);
            AddButton("fr", 5);
            AddButton("ru", 5);
            AddButton("zh-Hans", 5);
        }

        TextButton AddButton(string cultureName, int padding = 5)
        {
            var info = TranslationInfo.FromCultureName(cultureName);

            var font = Theme.LargeFont;
            var button = new TextButton
            {
                Size = new Size(240, 55),
                Font = font,
                Origin = Origin.TopCenter,
                TextOrigin = Origin.Center,
                Text = info.NativeName,
                TappedAction = () => Button_OnTapped(() => LocaleButton_Tapped(info.CultureInfo.Name))
            };
            _layout.AddChild(button, new Thickness(0, _isFirst?0:padding, 0, 0));
            _isFirst = false;
            return button;
        }

        public override void Measure()
        {
            base.Measure();

            // Only the width is imposed; a height of 0 with AutoSize leaves the stack to size
            // itself to its buttons.
            _layout.Size = new Size(Size.Width, 0);
        }

        public override void Arrange()
        {
            base.Arrange();

            var bounds = RenderBounds;
            var center = bounds.Center.ToVector2();

            _layout.Position = center;
        }

        #endregion

        #region Methods

        public void Show()
        {
            // Show walks the stack's children, so it must run after Load.
            ApplyTheme();

            Visible = true;
            Scene.SetModalControl(this, true, Theme.ControlBackgroundColor);

            foreach(Control child in _layout.Children)
            {
                TextButton textButton = child as TextButton;
                if(textButton != null)
                {
                    textButton.Enabled = true;
                }
            }
        }

        public void Hide()
        {
            Visible = false;
            Scene.ModalControl = null;
        }

        #endregion

        #region Private Methods

        void Button_OnTapped(System.Action action)
        {
            action.Invoke();

            Hide();
        }

        void LocaleButton_Tapped(string localeName)
        {
            // Don't swtich if we're already on the new Culture/UICulture
            if (LocalizableString.CurrentCulture.Name == localeName)
            {
                // Close the language view
                Hide();
            }
            else
            {
                TranslationInfo translationInfo = TranslationInfo.FromCultureName(localeName);
                // This resolves the device's current UI culture to a translation, so it can be
                // compared with the user's choice.
                TranslationInfo currentInfo = TranslationInfo.FromCultureName(System.Globalization.CultureInfo.CurrentUICulture.Name);

                // Set the locale
                // if the translation is exact starting point match and supports auto-selection, set the setting to null
                // which will enable auto-selection logic in future launches
                if (translationInfo.CultureInfo.Name == currentInfo.CultureInfo.Name && currentInfo.SupportsAutoSelection)
                {
                    Settings.Instance.Locale = null;
                }
                else
                {
                    Settings.Instance.Locale = translationInfo.CultureInfo.Name;
                }

                // The setting is written and the buttons re-enabled before SetLocale applies the
                // language and Restart reloads the game.
                UpdateState();

                // Set the game's language immediately
                GameMain.GameInstance.SetLocale();

                // Finally restart the game
                GameMain.GameInstance.Restart();
            }
        }

        void UpdateState()
        {
            foreach (Control child in _layout.Children)
            {
                TextButton textButton = child as TextButton;
                if (textButton != null)
                {
                    textButton.Enabled = true;
                }
            }
        }

        void ApplyTheme()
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

        public override bool HandlePointerEvent(PointerEventArgs e)
        {
            bool handled = base.HandlePointerEvent(e);

            // Any press that no button claims closes the view, giving tap-outside dismissal, and
            // is reported as handled.
            if (!handled && e.State == PointerEventState.Began)
            {
                Hide();
                handled = true;
            }

            return handled;
        }
        #endregion

        StackLayout _layout;
        bool _isFirst;
    }
}
