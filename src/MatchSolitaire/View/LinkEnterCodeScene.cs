/*
 * Lets the user type a 14-digit link code on a keypad and links this device to another one. The
 * code is shown as dash-separated groups while it is typed. The Link button checks the length and
 * the check digit locally, then calls GameClient.TryLinkDeviceAsync and reports the outcome
 * through the shared InstructionsView. On success it unwinds the whole navigation stack and starts
 * a progress sync. Each time the scene is entered, the keypad is cleared, the theme is applied,
 * and two warning messages are shown one after the other.
 */
using System;
using System.Text;
using System.Threading.Tasks;
using NorreTo.Game;
using NorreTo.Game.Controls;
using NorreTo.Library;
using MatchSolitaire.Client;
using MatchSolitaire.ViewModel;
using Microsoft.Xna.Framework;

namespace MatchSolitaire.View
{
    public sealed class LinkEnterCodeScene : PopoverScene
    {
        RoundButton _backButton;
        Label _codeLabel;
        TextButton _linkButton;
        NumberKeypad _numberKeypad;
        InstructionsView _instructionsView;

        public LinkEnterCodeScene(GameBase game)
            : base(game)
        {
        }

        public override void Load()
        {
            base.Load();

            // Both a tap and a long press on the back button leave the scene.
            _backButton = new RoundButton { Image = Theme.BackButtonTexture, Origin = Origin.Center, TappedAction = BackButton_Pressed, LongPressAction = BackButton_Pressed, HitTestShapeIsRound = false };
            AddChild(_backButton);

            _codeLabel = new Label { Font = Theme.XLargeFont, Origin = Origin.Center, TextOrigin = Origin.Center };
            AddChild(_codeLabel);

            // AutoDisable is off because LinkButton_Tapped controls Enabled itself.
            _linkButton = new TextButton { Font = Theme.LargeFont, Text = LocalizableString.Localize("LINK"), BorderWidth = 1.0f, Origin = Origin.Center, TextOrigin = Origin.Center, TappedAction = SafeAsync.Action(LinkButton_Tapped), AutoDisable = false };
            AddChild(_linkButton);

            // The maximum length of 14 matches the exact length LinkButton_Tapped requires.
            _numberKeypad = new NumberKeypad { Origin = Origin.BottomCenter, MaxLength = 14 };
            _numberKeypad.TextChanged += NumberKeypad_TextChanged;
            AddChild(_numberKeypad);

            _instructionsView = new InstructionsView { Origin = Origin.Center, Visible = false };
            AddChild(_instructionsView);
        }

        public override void Measure()
        {
            base.Measure();

            _backButton.Size = new Size(40);
            _codeLabel.Size = new Size(Size.Width * 3 / 4, 60);
            _linkButton.Size = new Size(220, 50);
            _numberKeypad.Size = new Size(320, 340);
            // Only the width is fixed; the view keeps its current height.
            _instructionsView.Size = new Size(320, _instructionsView.Size.Height);
        }

        public override void Arrange()
        {
            base.Arrange();

            Microsoft.Xna.Framework.Vector2 center = RenderBounds.Center.ToVector2();
            // The Link button sits 25 pixels above the bottom. The keypad, anchored at its bottom
            // centre, sits 5 pixels above the button's top.
            _linkButton.Position = new Microsoft.Xna.Framework.Vector2(center.X, Size.Height - _linkButton.Size.Height / 2 - 25);
            _numberKeypad.Position = new Microsoft.Xna.Framework.Vector2(center.X, _linkButton.Bounds.Top - 5);

            // Instructions are placed a quarter of the way down in landscape and a third of the
            // way down in portrait.
            if (LayoutMetrics.Current.IsLandscape)
            {
                _instructionsView.Position = new Microsoft.Xna.Framework.Vector2(Size.Width / 2, Size.Height / 4);
            }
            else
            {
                _instructionsView.Position = new Microsoft.Xna.Framework.Vector2(Size.Width / 2, Size.Height / 3);
            }

            // Runs after the keypad is positioned, because the code label is centred against the
            // keypad's top edge.
            ArrangeTopBar();
        }

        protected override void OnWindowSizeChanged(Rectangle windowBounds)
        {
            base.OnWindowSizeChanged(windowBounds);
            // Repeated on window size changes because the top bar depends on the safe area.
            ArrangeTopBar();
        }

        void ArrangeTopBar()
        {
            Rectangle windowBounds = WindowBounds;
            Rectangle safeAreaBounds = SafeAreaBounds;
            // The left padding is the left safe-area inset plus 20, the top padding is 2, and the
            // right padding is the right inset plus 15. For example, a 44-pixel left inset puts
            // the 40-pixel back button's centre at left + 84.
            Thickness safeAreaPadding = new Thickness(safeAreaBounds.Left - windowBounds.Left + 20.0f, 2, windowBounds.Right - safeAreaBounds.Right + 15.0f, 0.0f);

            float top = safeAreaBounds.Top + safeAreaPadding.Top + _backButton.Size.Height / 2 + 10;
            _backButton.Position = new Microsoft.Xna.Framework.Vector2(windowBounds.Left + safeAreaPadding.Left + _backButton.Size.Width / 2, top);

            if (LayoutMetrics.Current.IsLandscape)
            {
                // In landscape, the label is centred between the back button's top and the keypad;
                // in portrait, between the back button's bottom and the keypad.
                _codeLabel.Position = new Microsoft.Xna.Framework.Vector2(windowBounds.Center.X, (_backButton.Bounds.Top + _numberKeypad.Bounds.Top) / 2);
            }
            else
            {
                _codeLabel.Position = new Microsoft.Xna.Framework.Vector2(windowBounds.Center.X, (_backButton.Bounds.Bottom + _numberKeypad.Bounds.Top) / 2);
            }
        }

        internal void ApplyThemeMode()
        {
            _backButton.ForegroundColor = Theme.NormalTextColor;
            _codeLabel.ForegroundColor = Theme.NormalTextColor;
            _linkButton.ForegroundColor = Theme.NormalTextColor;

            _numberKeypad.ApplyThemeMode();
            // Set after the keypad's own ApplyThemeMode, so the transparent background is the
            // value that remains.
            _numberKeypad.BackgroundColor = Microsoft.Xna.Framework.Color.Transparent;
        }

        public override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);

            _numberKeypad.Clear();
            ApplyThemeMode();
            // Started without awaiting, so navigation finishes while the messages are still
            // showing.
            SafeAsync.Invoke(ShowInstructionsAsync());
        }

        async Task ShowInstructionsAsync()
        {
            await ShowInstructionsAsync(LocalizableString.Localize("LINKING A DEVICE IS A PERMANENT OPERATION THAT CANNOT BE UNDONE."), buttonText: LocalizableString.Localize("GOT IT"));
            // Shown only after the first message is dismissed, since the first call is awaited.
            await ShowInstructionsAsync(LocalizableString.Localize("ENTER THE LINK CODE SHOWN ON YOUR OLD DEVICE AND PRESS THE LINK BUTTON."), buttonText: LocalizableString.Localize("GOT IT"));
        }

        void BackButton_Pressed()
        {
            Close();
        }

        void Close()
        {
            if (Navigation.CanNavigateBack)
            {
                Navigation.NavigateBack();
            }
        }

        async Task LinkButton_Tapped()
        {
            // Stays disabled through a server attempt, because every server outcome ends by
            // closing the scene; only a code rejected locally re-enables it.
            _linkButton.Enabled = false;

            string text = _numberKeypad.StringValue;
            ulong linkId;
            // The && operator short-circuits, so decoding runs only for 14-character input; the
            // decoder must accept the check digit and produce linkId.
            if (text.Length == 14 && VerhoeffCheckDigitEncoding.TryDecodeValueWithCheckDigit(text, out linkId))
            {
                ErrorCode errorCode = await GameClient.Instance.TryLinkDeviceAsync(linkId);
                if (errorCode == ErrorCode.None)
                {
                    await ShowInstructionsAsync(LocalizableString.Localize("DEVICE SUCCESSFULLY LINKED."), buttonText: LocalizableString.Localize("OK"));

                    // Pops every scene, returning to the root rather than to the previous screen.
                    while (Navigation.CanNavigateBack)
                    {
                        Navigation.NavigateBack();
                    }

                    // The timer is reset before the sync is started without awaiting.
                    GameClient.Instance.ResetSyncTimer();
                    SafeAsync.Invoke(GameClient.Instance.SyncProgressAsync());
                }
                else if (errorCode == ErrorCode.InvalidOperation)
                {
                    await ShowInstructionsAsync(LocalizableString.Localize("THIS IS THE OLD DEVICE. GO BACK AND CHOOSE THE \"OLD DEVICE\" OPTION TO COMPLETE THE LINK."), buttonText: LocalizableString.Localize("GOT IT"));
                }
                else if (errorCode > 0)
                {
                    await ShowInstructionsAsync(LocalizableString.Localize("THAT LINK CODE ISN'T VALID."), buttonText: LocalizableString.Localize("GOT IT"));
                }
                else if (errorCode != ErrorCode.None)
                {
                    await ShowInstructionsAsync(LocalizableString.Localize("UH-OH. SOMETHING WENT WRONG. TRY AGAIN LATER."), buttonText: LocalizableString.Localize("GOT IT"));
                }

                // After a successful link the stack is already empty, so CanNavigateBack is false
                // and this does nothing.
                Close();
            }
            else
            {
                await ShowInstructionsAsync(LocalizableString.Localize("THAT ISN'T A VALID LINK CODE. MAKE SURE YOU ENTERED IT CORRECTLY."), buttonText: LocalizableString.Localize("GOT IT"));
                _linkButton.Enabled = true;
            }
        }

        void NumberKeypad_TextChanged(object sender, string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                // An empty entry shows "0" instead of blank text.
                _codeLabel.Text = "0";
            }
            else
            {
                _codeLabel.Text = AddDashes(text);
            }
        }

        /// <summary>
        /// Inserts a dash every four characters, counting from the right and working leftward, so
        /// earlier indices stay valid. For "12345678901234", dashes go in at 10, 6 and 2, giving
        /// "12-3456-7890-1234".
        /// </summary>
        string AddDashes(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return text;
            }

            StringBuilder stringBuilder = new StringBuilder(text);
            for (int index = stringBuilder.Length - 4; index > 0; index -= 4)
            {
                stringBuilder.Insert(index, "-");
            }

            return stringBuilder.ToString();
        }

        async Task ShowInstructionsAsync(string text, Microsoft.Xna.Framework.Vector2 translation = new Microsoft.Xna.Framework.Vector2(), VoiceOverKey voiceOverKey = VoiceOverKey.None, string buttonText = null, bool? blurBackground = null)
        {
            if (voiceOverKey != VoiceOverKey.None)
            {
                Theme.VoiceOverManager.Play(voiceOverKey);
            }

            // Cancels a message that is already showing before the new one appears, for example
            // when Link is tapped while the entry instructions are still up.
            if (_instructionsView.Visible)
            {
                _instructionsView.Cancel();
            }

            await _instructionsView.ShowAsync(text, buttonText, false, false, blurBackground, translation, default(TimeSpan), false);
        }
    }
}
