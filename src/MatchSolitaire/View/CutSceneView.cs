/*
 * Shows a modal panel with a header, main text, the daily-challenge win count and streak, and a
 * button, and lets callers await its dismissal. Load creates the child controls, Measure gives
 * them fixed or capped sizes, and Arrange places them relative to the control's bounds. ShowAsync
 * fills in the text, makes this control the scene's modal control, starts music and an optional
 * voice-over, and returns the task of a fresh completion source. A tap on the button completes
 * that task with true through Hide, while Cancel cancels it. Load must run before Measure,
 * Arrange, ShowAsync and ApplyThemeMode, since they dereference the children with the
 * null-forgiving operator.
 */
using NorreTo.Game;
using NorreTo.Game.Controls;
using NorreTo.Library;
using MatchSolitaire.ViewModel;
using Microsoft.Xna.Framework;
using System;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace MatchSolitaire.View
{
    public sealed class CutSceneView : NorreTo.Game.Control
    {
        private TextBlock? _headerTextBlock;
        private TextButton? _nextButton;
        private TextBlock? _mainTextBlock;
        private Label? _streakLabel;
        private Label? _multiplierLabel;
        /// <summary>
        /// Padded area around the main text down to the multiplier label, recomputed on every
        /// Arrange.
        /// </summary>
        private Rectangle _panelBounds;
        /// <summary>
        /// Pending result of the current ShowAsync call, or null when nothing is awaited.
        /// </summary>
        private TaskCompletionSource<bool>? _tcs;
        /// <summary>
        /// Advanced once per frame by Update.
        /// </summary>
        private readonly GameTimer _gameTimer;

        public CutSceneView()
        {
            _gameTimer = new GameTimer();
            HitTestVisible = true;
        }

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

            _nextButton = new TextButton
            {
                Font = Theme.LargeFont,
                BorderWidth = 1,
                Origin = Origin.Center,
                TextOrigin = Origin.Center,
                TappedAction = NextButton_Tapped,
                LongPressAction = SafeAsync.Action(NextButton_LongPressed),
            };
            AddChild(_nextButton);

            _mainTextBlock = new TextBlock
            {
                Font = Theme.LargeFont,
                Origin = Origin.Center,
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
        }

        public override void Measure()
        {
            base.Measure();

            // Header width follows the control but is capped: a 400-wide control gives 340, and
            // any width of 560 or more gives 500.
            _headerTextBlock!.Size = new Size(Math.Min(Size.Width - 60, 500), 120);
            _mainTextBlock!.Size = new Size(260, 0);
            _streakLabel!.Size = new Size(260, 40);
            _multiplierLabel!.Size = new Size(260, 40);
            _nextButton!.Size = new Size(220, 50);
        }

        public override void Arrange()
        {
            base.Arrange();

            var midPoint = RenderBounds.Center.ToVector2();

            _headerTextBlock!.Position = new Vector2(midPoint.X, 60);
            _mainTextBlock!.Position = new Vector2(midPoint.X, midPoint.Y);
            // Streak and multiplier labels sit near two thirds of the height: for a height of 900,
            // y is 575, the multiplier label is at 620 and the button at 840.
            float y = Size.Height * 2 / 3 - 25;
            _streakLabel!.Position = new Vector2(midPoint.X, y);
            _multiplierLabel!.Position = new Vector2(midPoint.X, y + 45);
            _nextButton!.Position = new Vector2(midPoint.X, Size.Height - 60);

            // Union of the main text and multiplier label bounds, grown by 20 on every side, so a
            // union 260 wide becomes 300 wide.
            _panelBounds = Rectangle.Union(_mainTextBlock.Bounds, _multiplierLabel.Bounds);
            _panelBounds.Inflate(20, 20);
        }

        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);

            _gameTimer.Update(gameTime);
        }

        public Task ShowAsync(CutSceneInfo info)
        {
            // Registers this control as the scene's modal control without background blur; Hide
            // and Cancel clear it again.
            Scene!.IsModalBlurEnabled = false;
            Scene.ModalControl = this;

            _headerTextBlock!.Text = info.HeaderText;
            _mainTextBlock!.Text = info.MainText;
            _nextButton!.Text = info.ButtonText;

            var dailyChallenge = DailyChallenge.Instance;
            // Number of completed daily challenges, shown as WIN for one and WINS otherwise.
            int count = dailyChallenge.GetCompletedCount();
            _streakLabel!.Text = LocalizableString.FormatPlural("{0} WIN", "{0} WINS", count);
            _multiplierLabel!.Text = LocalizableString.Formattable($"{dailyChallenge.GetStreakCount()} DAY STREAK!");

            // The text just changed, so layout is recomputed before the panel appears.
            InvalidateLayout();
            OnShow();

            Visible = true;

            // The voice-over is optional; VoiceOverKey.None means the music plays alone.
            if (info.VoiceOverKey != VoiceOverKey.None)
            {
                Theme.VoiceOverManager.Play(info.VoiceOverKey);
            }

            // A new source is made on each call; one still pending in _tcs is replaced without
            // being completed.
            _tcs = new TaskCompletionSource<bool>();

            return _tcs.Task;
        }

        public void Cancel()
        {
            Scene!.ModalControl = null;
            Visible = false;

            // The source is taken into a local and cleared first, so a second Cancel or Hide finds
            // null and does nothing; unlike Hide, this path skips OnHide and leaves the awaiting
            // task canceled.
            var tcs = _tcs;
            _tcs = null;
            tcs?.TrySetCanceled();
        }

        private void Hide()
        {
            Scene!.ModalControl = null;
            Visible = false;
            OnHide();

            // Same clear-then-complete order as Cancel; it also keeps SetResult from running twice
            // on one source, which would throw.
            var tcs = _tcs;
            _tcs = null;
            tcs?.SetResult(true);
        }

        public async Task WaitForClose()
        {
            // Returns at once when nothing is pending; otherwise waits until Hide or Cancel
            // finishes the current show, and a Cancel makes the await throw.
            var tcs = _tcs;
            if (_tcs != null)
            {
                await tcs!.Task;
            }
        }

        private void OnShow()
        {
            var soundPlayer = SoundPlayerQueue.Default;
            // Called from ShowAsync just before the panel becomes visible.
            soundPlayer.Play(Theme.ChallengeWinMusic, false);
        }

        private void OnHide()
        {
        }

        private void NextButton_Tapped()
        {
            Hide();
        }

        /// <summary>
        /// Opens the share scene only when sharing is allowed; the panel stays open and its task
        /// stays pending.
        /// </summary>
        private async Task NextButton_LongPressed()
        {
            if (DailyChallenge.Instance.CanShareGames)
            {
                var shareDailyScene = new ShareDailyScene(Scene!.Game!);
                await shareDailyScene.ShowAsync();
            }
        }

        /// <summary>
        /// Recolors the children from the current theme, so Load must have run first.
        /// </summary>
        internal void ApplyThemeMode()
        {
            _headerTextBlock!.ForegroundColor = Theme.NormalTextColor;
            _headerTextBlock!.ShadowColor = Theme.AccentColor2;
            var textColor = Theme.DialogTextColor;
            _mainTextBlock!.ForegroundColor = textColor;
            _streakLabel!.ForegroundColor = textColor;
            _multiplierLabel!.ForegroundColor = textColor;
            _nextButton!.ForegroundColor = Theme.NormalTextColor;
        }
    }
}
