/*
 * Requests a short-lived link code from the game client and shows it with a check digit and a
 * five-minute countdown, for entry on another device. Each arrival applies theme colours, resets
 * the code to "..." and the countdown to an empty time, then starts the request without awaiting
 * it. When the request finishes, it fills the labels on success or shows "---" on failure. The
 * Done button only navigates back.
 */
using System;
using System.Text;
using System.Threading.Tasks;
using Microsoft.Xna.Framework;
using NorreTo.Game;
using NorreTo.Game.Controls;
using MatchSolitaire.ViewModel;
using NorreTo.Library;
using MatchSolitaire.Client;

namespace MatchSolitaire.View
{
    public sealed class LinkViewCodeScene : PopoverScene
    {
        private TextBlock _instructionsTextBlock;
        private Label _codeHeading;
        private Label _codeLabel;
        private Label _timeHeading;
        private CountdownLabel _timeLabel;
        private TextButton _doneButton;

        public LinkViewCodeScene(GameBase game)
            : base(game)
        {
        }

        public override void Load()
        {
            base.Load();

            // instructions
            _instructionsTextBlock = new TextBlock
            {
                Font = Theme.LargeFont,
                Origin = Origin.Center,
                TextOrigin = Origin.Center,
                Text = "LEAVE THIS SCREEN OPEN AND ENTER THE LINK CODE ON THE NEW DEVICE".Localize(),
            };
            AddChild(_instructionsTextBlock);

            // code heading
            _codeHeading = new Label
            {
                Font = Theme.SmallFont,
                Origin = Origin.Center,
                TextOrigin = Origin.Center,
                Text = "LINK CODE".Localize(),
            };
            AddChild(_codeHeading);

            // code label
            _codeLabel = new Label
            {
                Font = Theme.LargeFont,
                Origin = Origin.Center,
                TextOrigin = Origin.Center,
            };
            AddChild(_codeLabel);

            // time heading
            _timeHeading = new Label
            {
                Font = Theme.SmallFont,
                Origin = Origin.Center,
                TextOrigin = Origin.Center,
                Text = "TIME REMAINING".Localize(),
            };
            AddChild(_timeHeading);

            // time label
            _timeLabel = new CountdownLabel
            {
                Font = Theme.NormalFont,
                Origin = Origin.Center,
                TextOrigin = Origin.Center,
            };
            AddChild(_timeLabel);

            // done button
            _doneButton = new TextButton
            {
                Font = Theme.LargeFont,
                Text = "DONE".Localize(),
                BorderWidth = 1,
                Origin = Origin.Center,
                TextOrigin = Origin.Center,
                TappedAction = DoneButton_Tapped,
                AutoDisable = false,
            };
            AddChild(_doneButton);
        }

        public override void Measure()
        {
            base.Measure();

            // The instruction width is three quarters of the scene width, capped at 300: a scene
            // 360 wide gives 270, and one 480 wide gives 300.
            _instructionsTextBlock.Size = new Size(Math.Min(300, Size.Width * 3 / 4), 120);
            _codeHeading.Size = new Size(Size.Width / 2, 20);
            _codeLabel.Size = new Size(Size.Width * 3 / 4, 60);
            _timeHeading.Size = new Size(Size.Width / 2, 20);
            _timeLabel.Size = new Size(Size.Width * 3 / 4, 40);
            _doneButton.Size = new Size(220, 50);
        }

        public override void Arrange()
        {
            base.Arrange();

            var bounds = RenderBounds;
            var center = bounds.Center.ToVector2();

            // Rows sit at fixed fractions of the height. With a height of 600, the instructions
            // centre at 150, the code heading and code at 288 and 316, the time heading and
            // countdown at 390 and 415, and the Done button at 500.
            _instructionsTextBlock.Position = new Vector2(center.X, Size.Height / 4);

            var codeCenter = new Vector2(center.X, Size.Height / 2);
            _codeHeading.Position = codeCenter + new Vector2(0, -12);
            _codeLabel.Position = codeCenter + new Vector2(0, 16);

            var timeCenter = new Vector2(center.X, Size.Height * 2 / 3);
            _timeHeading.Position = timeCenter + new Vector2(0, -10);
            _timeLabel.Position = timeCenter + new Vector2(0, 15);

            _doneButton.Position = new Vector2(center.X, Size.Height * 5 / 6);
        }

        #region Private Methods

        internal void ApplyThemeMode()
        {
            _instructionsTextBlock.ForegroundColor = Theme.AccentColor2;
            _codeHeading.ForegroundColor = Theme.AccentColor2;
            _codeLabel.ForegroundColor = Theme.NormalTextColor;
            _timeHeading.ForegroundColor = Theme.AccentColor2;
            _timeLabel.ForegroundColor = Theme.NormalTextColor;
            _doneButton.ForegroundColor = Theme.NormalTextColor;
        }

        #endregion

        #region Scene Overrides

        public override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);

            ApplyThemeMode();

            _codeLabel.Text = "...";
            // Resetting the countdown clears any time left over from an earlier visit before the
            // new request finishes.
            _timeLabel.UtcEventTime = default(DateTime);

            // SafeAsync.Invoke starts the request and returns without waiting, so the scene
            // appears right away showing "...".
            SafeAsync.Invoke(CreateLinkCodeAsync());
        }

        async Task CreateLinkCodeAsync()
        {
            var result = await GameClient.Instance.TryCreateLinkCodeAsync();
            if (result.ErrorCode == ErrorCode.Success)
            {
                // Add a check digit so the user gets immediate feedback if they transcribe it incorrectly or something
                _codeLabel.Text = VerhoeffCheckDigitEncoding.EncodeValueWithCheckDigit(result.LinkCode);
                // The five-minute window is measured from when the response is handled here.
                _timeLabel.UtcEventTime = DateTime.UtcNow + TimeSpan.FromMinutes(5);
            }
            else
            {
                // On failure the countdown keeps the reset value set on arrival.
                _codeLabel.Text = "---";
            }
        }

        #endregion

        #region EventHandlers

        void DoneButton_Tapped()
        {
            Close();
        }

        #endregion

        #region Methods

        void Close()
        {
            // Close does nothing when the navigation stack has no earlier page to return to.
            if (Navigation.CanNavigateBack)
            {
                Navigation.NavigateBack();
            }
        }

        string AddDashes(string text)
        {
            if (string.IsNullOrEmpty(text))
                return text;

            var sb = new StringBuilder(text);

            for (int i = sb.Length - 4; i > 0; i -= 4)
                sb.Insert(i, "-");

            return sb.ToString();
        }

        #endregion
    }
}
