/*
 * Shows the result screen after a daily challenge win. On a fresh navigation it fills the header
 * and body text from the daily challenge's cut-scene info and shows the completed win count and
 * the current streak. It offers a restore-streak button only when the recorded high streak exceeds
 * the current one. Callers await ShowAsync, which navigates here and hands out a task: Close
 * completes it with true, while leaving by back navigation first cancels it. Layout runs through
 * Measure, then Arrange, then ArrangeButtonBar, and tapping empty space fades the back and share
 * buttons out or in.
 */
using NorreTo.Game;
using NorreTo.Game.Controls;
using NorreTo.Library;
using Microsoft.Xna.Framework;
using MatchSolitaire.ViewModel;
using System;
using System.Threading.Tasks;

namespace MatchSolitaire.View
{
    public sealed class DailyChallengeCompleteScene : Scene
    {
        private TextBlock _headerTextBlock;
        private TextBlock _mainTextBlock;
        private Label _streakLabel;
        private Label _multiplierLabel;
        private TextButton _restoreButton;
        private RoundButton _backButton;
        private RoundButton _shareButton;
        /// <summary>
        /// Backs the task returned by ShowAsync. Whichever of Close or back navigation reaches it
        /// first sets it to null before settling it, so the task is settled at most once.
        /// </summary>
        private TaskCompletionSource<bool> _tcs;
        private TextureAsset _backgroundTexture;
        /// <summary>
        /// True while the back and share buttons are faded out; flipped on each unhandled pointer
        /// press.
        /// </summary>
        private bool _buttonsHidden;

        public DailyChallengeCompleteScene(GameBase game) : base(game) { }

        private ThemeManager Theme => ThemeManager.Instance;

        public override void Load()
        {
            base.Load();

            _headerTextBlock = new TextBlock
            {
                Font = Theme.TitleFont,
                Origin = Origin.TopCenter,
                TextOrigin = Origin.Center,
                LineBreakMode = LocalizableString.LineBreakMode,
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

            _streakLabel = new Label
            {
                Font = Theme.LargeFont,
                Origin = Origin.Center,
                TextOrigin = Origin.Center,
            };
            AddChild(_streakLabel);

            _multiplierLabel = new Label
            {
                Font = Theme.LargeFont,
                Origin = Origin.Center,
                TextOrigin = Origin.Center,
            };
            AddChild(_multiplierLabel);

            // Starts hidden; OnNavigatedTo decides on each new navigation whether it shows and
            // what its caption says.
            _restoreButton = new TextButton
            {
                Font = Theme.LargeFont,
                Origin = Origin.Center,
                TextOrigin = Origin.Center,
                Text = "RESTORE STREAK".Localize(),
                Caption = "",
                TappedAction = SafeAsync.Action(RestoreButton_Pressed),
                Visible = false,
            };
            AddChild(_restoreButton);

            // Tap and long press both close the scene, completing the ShowAsync task with true.
            _backButton = new RoundButton
            {
                Image = Theme.BackButtonTexture,
                Origin = Origin.Center,
                TappedAction = BackButton_Pressed,
                LongPressAction = BackButton_Pressed,
                HitTestShapeIsRound = false,
            };
            AddChild(_backButton);

            _shareButton = new RoundButton
            {
                Image = Theme.ShareButtonTexture,
                Origin = Origin.Center,
                TappedAction = SafeAsync.Action(ShareButton_Pressed),
                LongPressAction = SafeAsync.Action(ShareButton_Pressed),
                HitTestShapeIsRound = false,
            };
            AddChild(_shareButton);

            // Released in Unload; Draw and Unload both check it for null.
            _backgroundTexture = Theme.LoadExternalTextureAsset("Backgrounds/background_daily.png");
        }

        public override void Unload()
        {
            _backgroundTexture?.Unload();

            base.Unload();
        }

        public override void Measure()
        {
            base.Measure();

            _backButton.Size = new Size(40);
            _shareButton.Size = new Size(40);

            // Spans the scene width less 40, with TopCenter origin, which leaves 20 on each side
            // of the centered header.
            _headerTextBlock.Size = new Size(Size.Width - 40, 0);
            _mainTextBlock.Size = new Size(260, 0);
            _streakLabel.Size = new Size(260, 40);
            _multiplierLabel.Size = new Size(260, 40);
            _restoreButton.Size = new Size(260, 70);
        }

        public override void Arrange()
        {
            base.Arrange();

            var center = RenderBounds.Center.ToVector2();

            if (LayoutMetrics.Current.IsLandscape)
            {
                _headerTextBlock.Position = new Vector2(center.X, 20);
            }
            else
            {
                _headerTextBlock.Position = new Vector2(center.X, 0);
            }

            // Depends on the header's bounds from the position set just above, so the header must
            // be placed first; a taller header pushes the main text down.
            _mainTextBlock.Position = new Vector2(center.X, _headerTextBlock.Bounds.Bottom + 25);

            // Labels are 40 high with a centered origin. With mainY = 400, the streak label spans
            // 380 to 420 and the multiplier label 425 to 465, leaving a 5-unit gap.
            float mainY = Size.Height * 0.50f;

            _streakLabel.Position = new Vector2(center.X, mainY);
            _multiplierLabel.Position = new Vector2(center.X, mainY + 45);

            // Runs last because the restore button's position reads the multiplier label's bounds
            // set above.
            ArrangeButtonBar();
        }

        /// <summary>
        /// A window resize only re-places the bottom bar and restore button; the rest waits for the
        /// next Arrange.
        /// </summary>
        protected override void OnWindowSizeChanged(Rectangle windowBounds) => ArrangeButtonBar();

        private void ArrangeButtonBar()
        {
            var windowBounds = WindowBounds;
            var safeAreaBounds = SafeAreaBounds;

            // The left inset adds 20 to the safe area's left cut-out, so the back button clears
            // notches and still has a margin.
            var insets = new Thickness(
                safeAreaBounds.Left - windowBounds.Left + 20,
                2,
                windowBounds.Right - safeAreaBounds.Right + 15,
                0);

            // Centers the 40-high buttons 30 above the safe area bottom. With the bottom at 800, y
            // = 800 - 0 - 20 - 10 = 770.
            float y = safeAreaBounds.Bottom - insets.Bottom - _backButton.Size.Height / 2 - 10;

            // With no left cut-out, the center x is window left + 20 + 20, so the button's left
            // edge sits 20 in.
            _backButton.Position = new Vector2(windowBounds.Left + insets.Left + _backButton.Size.Width / 2, y);
            _shareButton.Position = new Vector2(windowBounds.Center.X, y);

            // Halfway between the multiplier label's bottom and the share button's top, which was
            // positioned just above. With 465 and 750, y = 607.5.
            _restoreButton.Position = new Vector2(
                windowBounds.Center.X,
                (_multiplierLabel.Bounds.Bottom + _shareButton.Bounds.Top) / 2);
        }

        public override void Draw(DrawContext context, GameTime gameTime)
        {
            if (_backgroundTexture != null)
            {
                // Cover scale, rounded up to a whole number. For a 1080x1920 window and a 512x1024
                // texture, max(2.11, 1.875) = 2.11, which becomes 3. The texture is then drawn
                // 1536x3072 around the window center and overflows every edge.
                float scale = MathF.Ceiling(MathF.Max(WindowBounds.Width / (float)_backgroundTexture.Width, WindowBounds.Height / (float)_backgroundTexture.Height));
                var size = new Vector2(scale);

                context.DrawTexture(_backgroundTexture, WindowBounds.Center.ToVector2(), Color.White, Angle.Zero, NorreTo.Game.Origin.Center, size);
            }
        }

        /// <summary>
        /// Each call replaces _tcs. The task resolves to true through Close, or is cancelled by
        /// back navigation away from the scene.
        /// </summary>
        public Task ShowAsync()
        {
            Navigation.NavigateTo(this);
            _tcs = new TaskCompletionSource<bool>();
            return _tcs.Task;
        }

        public override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);
            // Any other navigation mode leaves the texts, music and voice-over as they were.
            if (e.NavigationMode == NavigationMode.New)
            {
                var instance = DailyChallenge.Instance;
                var cutSceneInfo = instance.CutSceneInfo;

                _headerTextBlock.Text = cutSceneInfo.HeaderText;
                _mainTextBlock.Text = cutSceneInfo.MainText;

                int completedCount = instance.GetCompletedCount();

                // FormatPlural takes the singular or the plural format according to
                // completedCount.
                _streakLabel.Text = "{0} WIN".FormatPlural("{0} WINS", completedCount);

                _multiplierLabel.Text = LocalizableString.Formattable($"{instance.GetStreakCount()} DAY STREAK!");

                // The caption shows the high streak itself, not the difference. With a high of 12
                // and a current streak of 3, it reads "+12 DAYS".
                if (DailyChallenge.Instance.GetStreakHigh() > DailyChallenge.Instance.GetStreakCount())
                {
                    _restoreButton.Caption = LocalizableString.Formattable($"+{DailyChallenge.Instance.GetStreakHigh()} DAYS");
                    _restoreButton.Visible = true;
                }
                else
                {
                    _restoreButton.Visible = false;
                }

                ApplyThemeMode();

                // New text can change the header's height, which drives the main text's position,
                // so layout is redone.
                InvalidateLayout();

                // Plays once without looping; leaving by back navigation stops it with a
                // one-second fade.
                SoundPlayerQueue.Default.Play(Theme.ChallengeWinMusic, loop: false);

                if (cutSceneInfo.VoiceOverKey != VoiceOverKey.None)
                {
                    Theme.VoiceOverManager.Play(cutSceneInfo.VoiceOverKey);
                }
            }
        }

        public override void OnNavigatedFrom(NavigationEventArgs e)
        {
            base.OnNavigatedFrom(e);

            if (e.NavigationMode == NavigationMode.Back)
            {
                SoundService.Instance.Stop(Theme.ChallengeWinMusic, TimeSpan.FromSeconds(1));

                // Taking a local copy and clearing the field first means a later Close finds null
                // and does nothing.
                var tcs = _tcs;
                if (tcs != null)
                {
                    _tcs = null;
                    tcs?.TrySetCanceled();
                }
            }
        }

        private const float FadeOutSeconds = 0.5f;

        /// <summary>
        /// Only presses that no child consumed reach the toggle. Reacting to Began alone makes one
        /// press toggle once, not once per move or release.
        /// </summary>
        protected override bool HandlePointerEvent(PointerEventArgs e)
        {
            bool handled = base.HandlePointerEvent(e);

            if (!handled)
            {
                if (e.State == PointerEventState.Began)
                {
                    ToggleButtons();
                }
            }

            return handled;
        }

        private void ToggleButtons()
        {
            _buttonsHidden = !_buttonsHidden;
            if (_buttonsHidden)
            {
                // Each button fades over 0.5 s, and Visible turns false only in the fade's finish
                // callback.
                _backButton.FadeTo(0, TimeSpan.Zero, TimeSpan.FromMilliseconds(FadeOutSeconds * 1000), finish: () => _backButton.Visible = false);
                _shareButton.FadeTo(0, TimeSpan.Zero, TimeSpan.FromMilliseconds(FadeOutSeconds * 1000), finish: () => _shareButton.Visible = false);
            }
            else
            {
                // When showing, Visible turns true only once the fade-in's callback runs.
                _backButton.FadeTo(1, TimeSpan.Zero, TimeSpan.FromMilliseconds(FadeOutSeconds * 1000), () => _backButton.Visible = true);
                _shareButton.FadeTo(1, TimeSpan.Zero, TimeSpan.FromMilliseconds(FadeOutSeconds * 1000), () => _shareButton.Visible = true);
            }
        }

        /// <summary>
        /// Clearing _tcs before NavigateBack stops OnNavigatedFrom from cancelling the task, so it
        /// ends with true instead. A second call finds null and does nothing, so repeated taps
        /// close the scene only once.
        /// </summary>
        private void Close()
        {
            var tcs = _tcs;
            if (tcs != null)
            {
                _tcs = null;
                Navigation.NavigateBack();
                tcs?.SetResult(true);
            }
        }

        /// <summary>
        /// Runs on each new navigation. Header and buttons use the normal text color; body text and
        /// labels use the dialog color.
        /// </summary>
        internal void ApplyThemeMode()
        {
            _backButton.ForegroundColor = Theme.NormalTextColor;
            _shareButton.ForegroundColor = Theme.NormalTextColor;
            _headerTextBlock.ForegroundColor = Theme.NormalTextColor;
            _headerTextBlock.ShadowColor = Theme.DialogTextColor;

            _mainTextBlock.ForegroundColor = Theme.DialogTextColor;

            _streakLabel.ForegroundColor = Theme.DialogTextColor;
            _multiplierLabel.ForegroundColor = Theme.DialogTextColor;
            _restoreButton.ForegroundColor = Theme.NormalTextColor;
            _restoreButton.BorderWidth = 1;
        }

        private void BackButton_Pressed() => Close();

        /// <summary>
        /// Without sharing support the tap does nothing. Otherwise this scene stays underneath
        /// while the share scene is awaited.
        /// </summary>
        private async Task ShareButton_Pressed()
        {
            if (DailyChallenge.Instance.CanShareGames)
            {
                var scene = new ShareDailyScene(Game);
                await scene.ShowAsync();
            }
        }

        /// <summary>
        /// The restore scene's outcome is not examined; this scene closes once its task finishes.
        /// If that task faults or is cancelled, the await throws and Close is skipped.
        /// </summary>
        private async Task RestoreButton_Pressed()
        {
            var scene = new StreakRestoreScene(Game);
            await scene.ShowAsync();

            Close();
        }
    }
}
