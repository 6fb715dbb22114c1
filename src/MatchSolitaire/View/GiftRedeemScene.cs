/*
 * Collects a numeric gift code on a keypad, shows it grouped with dashes, and on redeem hands it
 * to the invitation manager as either a promo claim or an invitation claim, then navigates back.
 * Load builds the back button, code label, redeem button and keypad, and wires the keypad's
 * TextChanged event to the label. Measure sets fixed sizes. Arrange stacks the redeem button and
 * keypad up from the bottom, then ArrangeTopBar places the back button and centres the code label
 * between it and the keypad. Each arrival clears the keypad and reapplies theme colours.
 */
using System.Text;
using Microsoft.Xna.Framework;
using NorreTo.Game;
using NorreTo.Game.Controls;
using NorreTo.Library;
using MatchSolitaire.ViewModel;

namespace MatchSolitaire.View
{
    public sealed class GiftRedeemScene : PopoverScene
    {
        private RoundButton _backButton;
        private Label _codeLabel;
        private TextButton _sendButton;
        private NumberKeypad _numberKeypad;

        public GiftRedeemScene(GameBase game)
            : base(game)
        {
        }

        public override void Load()
        {
            base.Load();

            // back button
            _backButton = new RoundButton
            {
                Image = Theme.BackButtonTexture,
                Origin = Origin.Center,
                TappedAction = BackButton_Pressed,
                LongPressAction = BackButton_Pressed,
                HitTestShapeIsRound = false,
            };
            AddChild(_backButton);

            // code label
            _codeLabel = new Label
            {
                Font = Theme.XLargeFont,
                Origin = Origin.Center,
                TextOrigin = Origin.Center,
            };
            AddChild(_codeLabel);

            // redeem button
            _sendButton = new TextButton
            {
                Font = Theme.LargeFont,
                Text = "REDEEM".Localize(),
                BorderWidth = 1,
                Origin = Origin.Center,
                TextOrigin = Origin.Center,
                TappedAction = RedeemButton_Tapped,
                AutoDisable = false,
            };
            AddChild(_sendButton);

            // number keypad
            _numberKeypad = new NumberKeypad
            {
                Origin = Origin.BottomCenter,
                MaxLength = 13,
            };
            // Every keypad edit flows through this handler, the only place that sets the code
            // label's text.
            _numberKeypad.TextChanged += NumberKeypad_TextChanged;
            AddChild(_numberKeypad);
        }

        public override void Measure()
        {
            base.Measure();

            _backButton.Size = new Size(40);
            _codeLabel.Size = new Size(Size.Width*3/4, 60);
            _sendButton.Size = new Size(220, 50);
            _numberKeypad.Size = new Size(320, 340);
        }

        public override void Arrange()
        {
            base.Arrange();

            var bounds = RenderBounds;
            var center = bounds.Center.ToVector2();

            // The redeem button's centre sits half its height plus 25 above the bottom edge. With
            // a height of 800 that is 750, so its top is 725 and the bottom-centred keypad ends at
            // 720.
            _sendButton.Position = new Vector2(center.X, Size.Height - _sendButton.Size.Height/2 - 25);
            _numberKeypad.Position = new Vector2(center.X, _sendButton.Bounds.Top - 5);

            // ArrangeTopBar runs last because the code label's vertical position reads the
            // keypad's bounds, which are only correct once the keypad has been positioned above.
            ArrangeTopBar();
        }

        protected override void OnWindowSizeChanged(Rectangle windowBounds)
        {
            base.OnWindowSizeChanged(windowBounds);

            // A window change re-places only the back button and the code label from the safe
            // area; the keypad keeps its position until the next Arrange.
            ArrangeTopBar();
        }

        void ArrangeTopBar()
        {
            var windowBounds = WindowBounds;
            var safeAreaBounds = SafeAreaBounds;

            // The left and right padding add the safe-area insets to fixed margins of 20 and 15,
            // so the back button stays inside the safe area on either side.
            var padding = new Thickness(
                safeAreaBounds.Left-windowBounds.Left+20, 
                0 + 2, 
                windowBounds.Right - safeAreaBounds.Right+15, 
                0);
            // With a safe-area top of 44 and a 40-pixel button, the centre lands at 44 + 2 + 20 +
            // 10 = 76.
            var backY = safeAreaBounds.Top + padding.Top + _backButton.Size.Height/2 + 10;

            _backButton.Position = new Vector2(windowBounds.Left + padding.Left + _backButton.Size.Width / 2, backY);

            // The label is centred midway between the back button and the keypad top. In landscape
            // it measures from the button's top rather than its bottom, which moves the label up
            // by half the button's height.
            if(LayoutMetrics.Current.IsLandscape)
                _codeLabel.Position = new Vector2(windowBounds.Center.X, (_backButton.Bounds.Top + _numberKeypad.Bounds.Top) / 2);
            else
                _codeLabel.Position = new Vector2(windowBounds.Center.X, (_backButton.Bounds.Bottom + _numberKeypad.Bounds.Top) / 2);
        }

        #region Private Methods

        internal void ApplyThemeMode()
        {
            _backButton.ForegroundColor = Theme.NormalTextColor;
            _codeLabel.ForegroundColor = Theme.NormalTextColor;
            _sendButton.ForegroundColor = Theme.NormalTextColor;
            _numberKeypad.ApplyThemeMode();
            _numberKeypad.BackgroundColor = Color.Transparent;
        }

        #endregion

        #region Scene Overrides

        public override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);

            // Clearing on every arrival means a code typed on an earlier visit never carries over.
            _numberKeypad.Clear();

            ApplyThemeMode();
        }

        #endregion

        #region EventHandlers

        void BackButton_Pressed()
        {
            Close();
        }

        #endregion

        #region Methods

        void Close()
        {
            if (Navigation.CanNavigateBack)
            {
                Navigation.NavigateBack();
            }
        }

        void RedeemButton_Tapped()
        {
            // Only two half-open ranges are accepted; any other value does nothing and leaves the
            // scene open.
            var number = _numberKeypad.LongValue;

            // Codes from 3000000000000 up to, but not including, 5000000000000 are treated as
            // promo codes.
            if (number >= 3000000000000UL &&
                number < 5000000000000UL)
            {
                // The claim is started through SafeAsync.Invoke and not awaited, so the scene
                // closes at once and no outcome is reported here.
                SafeAsync.Invoke(ViewModel.InvitationManager.Instance.TryClaimPromoRewardAsync(number));
                Close();
            }
            else if (number >= 100000000000UL &&
                     number < 3000000000000UL)
            {
                SafeAsync.Invoke(ViewModel.InvitationManager.Instance.TryClaimInvitationRewardAsync(number));
                Close();
            }
        }

        void NumberKeypad_TextChanged(object sender, string text)
        {
            // An empty keypad shows "0" instead of a blank label.
            if (string.IsNullOrEmpty(text))
            {
                _codeLabel.Text = "0";
            }
            else
            {
                _codeLabel.Text = AddDashes(text);
            }
        }

        string AddDashes(string text)
        {
            if (string.IsNullOrEmpty(text))
                return text;

            var sb = new StringBuilder(text);

            // A dash goes in every four characters counted from the right, and inserting at lower
            // indices never shifts the positions still to visit. For "1234567890123" the inserts
            // at 9, 5 and 1 give "1-2345-6789-0123".
            for (int i = sb.Length - 4; i > 0; i -= 4)
                sb.Insert(i, "-");

            return sb.ToString();
        }

        #endregion
    }
}
