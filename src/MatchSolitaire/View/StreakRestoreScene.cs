/*
 * Popover scene offering to restore the daily-challenge streak for coins, with an awaitable
 * result. ShowAsync pushes the scene and returns a task held in _tcs. OnNavigatedTo refills the
 * streak length, price and restore button text each time the scene appears. Restore either
 * restores and closes or opens the store, and Cancel closes. Closing completes the task with true,
 * while leaving by back navigation cancels it.
 */
using NorreTo.Game;
using NorreTo.Game.Controls;
using MatchSolitaire.ViewModel;
using Microsoft.Xna.Framework;
using System.Threading.Tasks;

namespace MatchSolitaire.View
{
    public sealed class StreakRestoreScene : Scene
    {
        private TextBlock _headerTextBlock;
        private TextBlock _mainTextBlock;
        private Label _priceCaption;
        private Image _priceImage;
        private Label _priceLabel;
        private TextButton _restoreButton;
        private TextButton _cancelButton;
        /// <summary>
        /// Pending result of ShowAsync, or null when nothing is waiting. Each path that completes
        /// it clears the field first.
        /// </summary>
        private TaskCompletionSource<bool> _tcs;

        public StreakRestoreScene(GameBase game) : base(game)
        {
            BackgroundColor = Theme.SceneBackgroundColor;
            Transition = new PopoverSceneTransition();
        }

        private static ThemeManager Theme => ThemeManager.Instance;

        public override void Load()
        {
            base.Load();

            _headerTextBlock = new TextBlock
            {
                Font = Theme.XLargeFont,
                Origin = Origin.TopCenter,
                TextOrigin = Origin.Center,
                Text = LocalizableString.Localize("RESTORE STREAK"),
            };
            AddChild(_headerTextBlock);

            _mainTextBlock = new TextBlock
            {
                Font = Theme.LargeFont,
                Origin = Origin.TopCenter,
                TextOrigin = Origin.Center,
                LineBreakMode = LocalizableString.LineBreakMode,
            };
            AddChild(_mainTextBlock);

            _priceImage = new Image
            {
                Origin = Origin.Center,
                ImageOrigin = Origin.Center,
                ForegroundColor = Color.White,
                Source = Theme.LargeCoinTexture,
            };
            AddChild(_priceImage);

            _priceCaption = new Label
            {
                Font = Theme.LargeFont,
                Origin = Origin.Center,
                TextOrigin = Origin.Center,
                Text = LocalizableString.Localize("PRICE"),
            };
            AddChild(_priceCaption);

            _priceLabel = new Label
            {
                Font = Theme.LargeFont,
                Origin = Origin.Center,
                TextOrigin = Origin.Center,
            };
            AddChild(_priceLabel);

            _restoreButton = new TextButton
            {
                Font = Theme.LargeFont,
                Origin = Origin.Center,
                TextOrigin = Origin.Center,
                TappedAction = () => RestoreButton_Pressed(),
            };
            AddChild(_restoreButton);

            _cancelButton = new TextButton
            {
                Font = Theme.LargeFont,
                Origin = Origin.Center,
                TextOrigin = Origin.Center,
                Text = LocalizableString.Localize("CANCEL"),
                TappedAction = () => CancelButton_Pressed(),
            };
            AddChild(_cancelButton);
        }

        public override void Measure()
        {
            base.Measure();

            // The header spans the width less 30 on each side. The other controls get fixed sizes,
            // which Arrange relies on through their Bounds.
            _headerTextBlock.Size = new Size(Size.Width - 60, 0);
            _mainTextBlock.Size = new Size(260, 0);
            _priceImage.Size = new Size(120);
            _priceCaption.Size = new Size(260, 40);
            _priceLabel.Size = new Size(260, 40);
            _restoreButton.Size = new Size(220, 50);
            _cancelButton.Size = new Size(220, 50);
        }

        public override void Arrange()
        {
            base.Arrange();

            var bounds = RenderBounds;
            var center = bounds.Center.ToVector2();

            // Order matters: each control is placed after the one its position is computed from.
            // The header comes before the main text, the image before its caption and price, and
            // cancel before restore.
            _headerTextBlock.Position = new Vector2(center.X, 0);
            _mainTextBlock.Position = new Vector2(center.X, _headerTextBlock.Bounds.Bottom + 20);
            // The coin image sits 10 below the centre, with the caption 25 above its top and the
            // price 25 below its bottom.
            _priceImage.Position = new Vector2(center.X, center.Y + 10);
            _priceCaption.Position = new Vector2(center.X, _priceImage.Bounds.Top - 25);
            _priceLabel.Position = new Vector2(center.X, _priceImage.Bounds.Bottom + 25);
            _cancelButton.Position = new Vector2(center.X, bounds.Bottom - _cancelButton.Size.Height / 2);
            // The restore centre is half its height plus 10 above cancel's top, leaving a 10 gap.
            // With 50-high buttons it sits 35 above cancel's top.
            _restoreButton.Position = new Vector2(center.X, _cancelButton.Bounds.Top - _restoreButton.Size.Height / 2 - 10);
        }

        public override void Draw(DrawContext context, GameTime gameTime)
        {
            // Fills the whole window with the background colour, not only the scene's own bounds.
            context.DrawRectangle(WindowBounds, BackgroundColor);
        }

        public Task ShowAsync()
        {
            Navigation.NavigateTo(this);

            _tcs = new TaskCompletionSource<bool>();
            return _tcs.Task;
        }

        public override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);

            var dailyChallenge = DailyChallenge.Instance;

            _mainTextBlock.Text = LocalizableString.Formattable($"RESTORE YOUR\r\n{dailyChallenge.GetStreakHigh()}-DAY STREAK");
            _priceLabel.Text = LocalizableString.Formattable($"{dailyChallenge.GetRestoreStreakPrice():#,0} COINS");
            // Rebuilt on every arrival, so on return from the store the button reflects the
            // current coins. It reads GET COINS when the price exceeds Journey.Main.CoinCount, and
            // RESTORE otherwise.
            if (dailyChallenge.GetRestoreStreakPrice() > Journey.Main.CoinCount)
                _restoreButton.Text = LocalizableString.Localize("GET COINS");
            else
                _restoreButton.Text = LocalizableString.Localize("RESTORE");

            ApplyThemeMode();
            InvalidateLayout();
        }

        public override void OnNavigatedFrom(NavigationEventArgs e)
        {
            base.OnNavigatedFrom(e);

            // Only back navigation cancels the task. Going forward to the store leaves it pending,
            // so the scene can still complete after the player returns.
            if (e.NavigationMode == NavigationMode.Back)
            {
                var tcs = _tcs;
                if (tcs != null)
                {
                    // Cleared first, so a later Close finds nothing to complete.
                    _tcs = null;
                    tcs?.TrySetCanceled();
                }
            }
        }

        private void Close()
        {
            var tcs = _tcs;
            if (tcs != null)
            {
                // Clearing before NavigateBack means the OnNavigatedFrom raised by that back
                // navigation finds no task and does not cancel it. The result true is set
                // afterwards.
                _tcs = null;

                Navigation.NavigateBack();
                tcs?.SetResult(true);
            }
        }

        internal void ApplyThemeMode()
        {
            // Called from OnNavigatedTo, so the colours follow the theme in effect each time the
            // scene is shown.
            _headerTextBlock.ForegroundColor = Theme.AccentColor2;
            _headerTextBlock.ShadowColor = Theme.DialogTextColor;
            _mainTextBlock.ForegroundColor = Theme.NormalTextColor;
            _priceCaption.ForegroundColor = Theme.AccentColor2;
            _priceLabel.ForegroundColor = Theme.NormalTextColor;
            _restoreButton.ForegroundColor = Theme.NormalTextColor;
            _restoreButton.BorderWidth = 1;
            _cancelButton.ForegroundColor = Theme.NormalTextColor;
            _cancelButton.BorderWidth = 1;
        }

        private void RestoreButton_Pressed()
        {
            var dailyChallenge = DailyChallenge.Instance;

            // On failure the store scene is opened instead of closing, and _tcs stays set.
            if (dailyChallenge.TryRestoreStreak())
                Close();
            else
                Navigation.NavigateTo(SceneManager.StoreScene);
        }

        /// <summary>
        /// Completes with true just as a successful restore does, so the awaited result does not
        /// tell which button was used.
        /// </summary>
        private void CancelButton_Pressed()
        {
            Close();
        }
    }
}
