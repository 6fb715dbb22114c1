/*
 * Builds the in-game menu. Load adds one button per enabled Is...Enabled flag, each closing the
 * menu with a GameMenuButton value, and always adds Exit. It also adds two round toggles, for dark
 * mode and sound, placed below the list. UpdateState refreshes the toggle images and the
 * difficulty caption from Settings and Journey whenever the menu is navigated to and after each
 * toggle.
 */
using NorreTo.Game;
using NorreTo.Library;
using MatchSolitaire.ViewModel;
using Microsoft.Xna.Framework;
using System.Threading.Tasks;

namespace MatchSolitaire.View
{
    public sealed class GameMenu : MenuScene<GameMenuButton>
    {
        private TextButton _difficultyButton;
        private RoundButton _darkModeButton;
        private RoundButton _muteButton;
        /// <summary>
        /// These flags are read only in Load, so they must be set before it runs.
        /// </summary>
        internal bool IsRestartEnabled;
        internal bool IsSolveEnabled;
        internal bool IsHintEnabled;
        internal bool IsDifficultyEnabled;
        /// <summary>
        /// New game is shown by default; every other optional button starts off.
        /// </summary>
        internal bool IsSkipEnabled = true;

        private readonly Size RoundButtonSize = new Size(40);

        public GameMenu(GameBase game)
            : base(game)
        {
        }

        public override void Load()
        {
            base.Load();

            // Difficulty (Game Settings)
            if (IsDifficultyEnabled)
            {
                TextureAsset difficultyIcon = Theme.DifficultyIconTexture;
                // The difficulty button is kept so UpdateState can set its caption; pressing it
                // opens a submenu instead of closing this menu at once.
                _difficultyButton = AddButton(LocalizableString.Localize("DIFFICULTY"), string.Empty, difficultyIcon, SafeAsync.Action(DifficultyButton_Pressed));
            }

            // Restart Level (No Penalty)
            if (IsRestartEnabled)
            {
                var restartIcon = Theme.RestartGameIconTexture;
                AddButton(LocalizableString.Localize("RESTART"), LocalizableString.Localize("NO PENALTY"), restartIcon, () => Close(GameMenuButton.Restart));
            }

            // New Game
            if (IsSkipEnabled)
            {
                var skipIcon = Theme.SkipGameIconTexture;
                AddButton(LocalizableString.Localize("NEW"), LocalizableString.Localize("START A NEW GAME"), skipIcon, () => Close(GameMenuButton.SkipGame));
            }

            // Solve / Hint
            if (IsSolveEnabled)
            {
                AddButton("SOLVE", "RUN THE SOLVER", null, () => Close(GameMenuButton.Solve));
            }
            if (IsHintEnabled)
            {
                AddButton("HINT", "GENERATE A HINT", null, () => Close(GameMenuButton.Hint));
            }

            // Exit
            var quitIcon = Theme.QuitGameIconTexture;
            AddButton(LocalizableString.Localize("EXIT"), LocalizableString.Localize("GAME WILL BE SAVED"), quitIcon, () => Close(GameMenuButton.Quit));

            // Lower Buttons - Use initial theme color, will be updated in ApplyTheme
            _darkModeButton = new RoundButton
            {
                ForegroundColor = Theme.NormalTextColor,
                Origin = Origin.Center,
                TappedAction = DarkModeButton_Pressed
            };
            // The round buttons are children, not menu entries, so Arrange places them itself
            // below the list.
            AddChild(_darkModeButton);

            _muteButton = new RoundButton
            {
                ForegroundColor = Theme.NormalTextColor,
                Origin = Origin.Center,
                TappedAction = MuteButton_Pressed
            };
            AddChild(_muteButton);
        }

        public override void Measure()
        {
            base.Measure();

            // Both toggles get a fixed 40 by 40 size; this needs Load to have created them.
            _darkModeButton.Size = RoundButtonSize;
            _muteButton.Size = RoundButtonSize;
        }

        public override void Arrange()
        {
            base.Arrange();

            var center = this.RenderBounds.Center;
            // Example: a center X of 200 and a layout bottom of 500 put the toggles at (160, 540)
            // and (240, 540), each centered on its position because of Origin.Center.
            int verticalOffset = this.LayoutBounds.Bottom + 40;
            _darkModeButton.Position = new Vector2(center.X - 40, verticalOffset);
            _muteButton.Position = new Vector2(center.X + 40, verticalOffset);
        }

        public override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);
            UpdateState();
        }

        protected override void ApplyTheme()
        {
            base.ApplyTheme();
            
            // Replaces the NormalTextColor set in Load, so the toggles follow the theme after
            // every ApplyTheme.
            _darkModeButton.ForegroundColor = Theme.AccentColor2;
            _muteButton.ForegroundColor = Theme.AccentColor2;
        }

        private void UpdateState()
        {
            _darkModeButton.Image = Settings.Instance.DarkMode ? Theme.DarkModeButtonTexture : Theme.LightModeButtonTexture;
            _muteButton.Image = Settings.Instance.SoundEnabled ? Theme.SoundOnButtonTexture : Theme.SoundOffButtonTexture;
            
            if (_difficultyButton != null)
            {
                _difficultyButton.Caption = DifficultyMenu.GetDifficultyDescription(Journey.Main.DifficultyLevel);
            }
        }

        private void DarkModeButton_Pressed()
        {
            Settings.Instance.DarkMode = !Settings.Instance.DarkMode;
            UpdateState();
            // The theme is applied again so this menu, including the toggles, takes on the new
            // mode's colors.
            this.ApplyTheme();
        }

        private void MuteButton_Pressed()
        {
            Settings.Instance.SoundEnabled = !Settings.Instance.SoundEnabled;
            // Sound has no effect on colors, so only the image is refreshed.
            UpdateState();
        }

        private async Task DifficultyButton_Pressed()
        {
            // The menu closes with Difficulty only when the submenu returns true; otherwise it
            // stays open.
            bool result = await new DifficultyMenu(this.Game).ShowAsync();

            if (result)
            {
                Close(GameMenuButton.Difficulty);
            }
        }
    }
}
