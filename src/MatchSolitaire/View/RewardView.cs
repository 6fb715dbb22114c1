/*
 * Presents a modal reward panel after a level: it shows a title, detail text, the reward's icon
 * and count, an optional streak multiplier badge, a Collect button and sometimes a "No thanks"
 * button. ShowAsync fills in the controls, chooses whether Collect goes through a rewarded ad,
 * starts a fade-in and music, and returns a task. Hide completes that task with true; Cancel
 * cancels it. Collect may play an ad and then grants the multiplied reward only if the ad reports
 * success. Declining with no streak shows a hint for three seconds before closing. Load must run
 * before ShowAsync, the view must belong to a Scene, and Update must keep being called so the fade
 * and the hint delay advance.
 */
using System;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using NorreTo.Game;
using NorreTo.Game.Controls;
using NorreTo.Library;
using MatchSolitaire.Advertising;
using MatchSolitaire.Analytics;
using MatchSolitaire.ViewModel;
using Microsoft.Xna.Framework;
using Rectangle = Microsoft.Xna.Framework.Rectangle;

namespace MatchSolitaire.View
{
    internal sealed class RewardView
        : NorreTo.Game.Control
    {
        /// <summary>
        /// Created fresh by each ShowAsync call. Hide and Cancel set it to null before completing
        /// it, so a second close finds nothing to complete and WaitForClose returns immediately
        /// after a close.
        /// </summary>
        private TaskCompletionSource<bool> _tcs;
        /// <summary>
        /// Only advances inside Update. It drives the three-second hint delay and is cleared by
        /// OnHide and StopAnimation.
        /// </summary>
        private readonly GameTimer _gameTimer;

        private TextBlock _titleTextBlock;
        private TextBlock _detailLabel;
        private Image _rewardImage;
        private Image _unitsBackground;
        private Label _unitsLabel;
        private Image _multiplierBackground;
        private Label _multiplierLabel;
        private TextButton _collectButton;
        private Image _rewardedAdImage;
        private TextButton _noButton;
        private TextBlock _hintLabel;

        private readonly FloatAnimation _fadeAnimation = new FloatAnimation();

        /// <summary>
        /// The reward after applying the streak multiplier; this value, not the base reward, is
        /// granted and reported.
        /// </summary>
        private Reward _collectReward;
        /// <summary>
        /// Plain-string form of the level name, kept for the analytics call made on collect.
        /// </summary>
        private string _levelName;
        private int _streakMultiplier;
        private float _fadeOpacity;

        public RewardView()
        {
            _gameTimer = new GameTimer();

            this.HitTestVisible = true;
        }

        private ThemeManager Theme
        {
            get { return ThemeManager.Instance; }
        }

        public override void Load()
        {
            base.Load();

            _titleTextBlock = new TextBlock
            {
                Font = this.Theme.TitleFont,
                Origin = Origin.Center,
                TextOrigin = Origin.Center,
                LineBreakMode = LocalizableString.LineBreakMode
            };
            this.AddChild(_titleTextBlock);

            _detailLabel = new TextBlock
            {
                Font = Theme.LargeFont,
                Origin = Origin.Center,
                TextOrigin = Origin.Center,
                LineBreakMode = LocalizableString.LineBreakMode
            };
            this.AddChild(_detailLabel);

            _rewardImage = new Image
            {
                Origin = Origin.Center,
                ImageOrigin = Origin.Center,
                ForegroundColor = Color.White
            };
            this.AddChild(_rewardImage);

            _unitsBackground = new Image
            {
                Source = Theme.CounterBackgroundTexture,
                Origin = Origin.Center
            };
            this.AddChild(_unitsBackground);

            _unitsLabel = new Label
            {
                Font = Theme.LargeFont,
                Origin = Origin.Center,
                TextOrigin = Origin.Center
            };
            this.AddChild(_unitsLabel);

            _collectButton = new TextButton
            {
                Font = this.Theme.LargeFont,
                Origin = Origin.Center,
                TextOrigin = Origin.Center,
                Text = LocalizableString.Localize("COLLECT"),
                TappedAction = SafeAsync.Action(this.CollectButton_Tapped)
            };
            this.AddChild(_collectButton);

            _multiplierBackground = new Image
            {
                Source = Theme.CounterBackgroundTexture,
                Origin = Origin.Center
            };
            this.AddChild(_multiplierBackground);

            _multiplierLabel = new Label
            {
                Font = Theme.LargeFont,
                Origin = Origin.Center,
                TextOrigin = Origin.Center
            };
            this.AddChild(_multiplierLabel);

            _rewardedAdImage = new Image
            {
                Source = Theme.RewardedAdTexture,
                Origin = Origin.MiddleLeft
            };
            // The ad icon is added as a child of the Collect button, not of this view.
            _collectButton.AddChild(_rewardedAdImage);

            _noButton = new TextButton
            {
                Font = this.Theme.LargeFont,
                Origin = Origin.Center,
                TextOrigin = Origin.Center,
                Text = LocalizableString.Localize("NO THANKS"),
                TappedAction = SafeAsync.Action(this.NoButton_Tapped)
            };
            this.AddChild(_noButton);

            _hintLabel = new TextBlock
            {
                Font = Theme.LargeFont,
                Origin = Origin.BottomCenter,
                TextOrigin = Origin.Center,
                Padding = new Thickness(20),
                Text = LocalizableString.Localize("WIN AGAIN TOMORROW FOR A 2X BONUS!"),
                LineBreakMode = LocalizableString.LineBreakMode
            };
            this.AddChild(_hintLabel);
        }

        public override void Measure()
        {
            base.Measure();

            _titleTextBlock.Size = new Size(this.Size.Width - 40, 100);
            _detailLabel.Size = new Size(this.Size.Width - 40, 80);
            _rewardImage.Size = new Size(120);
            _unitsBackground.Size = new Size(50);
            _unitsLabel.Size = new Size(50, 40);
            _multiplierBackground.Size = new Size(50);
            _multiplierLabel.Size = new Size(50, 40);
            _collectButton.Size = new Size(260, 70);
            _rewardedAdImage.Size = new Size(80, 70);
            _noButton.Size = new Size(260, 50);
            _hintLabel.Size = new Size(340, 0);
        }

        public override void Arrange()
        {
            base.Arrange();

            Rectangle bounds = this.RenderBounds;
            Vector2 centerPosition = bounds.Center.ToVector2();
            Vector2 rewardImagePosition;
            // In landscape the title and detail are scaled down and kept near the top, and the
            // reward image sits at the view's centre. In portrait they use fractions of the
            // height: an 800 px view puts the detail at y 320 and the image at y 480.
            if (LayoutMetrics.Current.IsLandscape)
            {
                _titleTextBlock.Position = new Vector2(centerPosition.X, 50);
                _titleTextBlock.Scale = new Vector2(0.7f);

                _detailLabel.Position = new Vector2(centerPosition.X, 135);
                _detailLabel.Scale = new Vector2(0.8f);

                rewardImagePosition = centerPosition;
            }
            else
            {
                _titleTextBlock.Position = new Vector2(centerPosition.X, 100);
                _titleTextBlock.Scale = Vector2.One;

                _detailLabel.Position = new Vector2(centerPosition.X, MathF.Floor(Size.Height * 0.4f));
                _detailLabel.Scale = Vector2.One;

                rewardImagePosition = new Vector2(centerPosition.X, MathF.Floor(Size.Height * 0.6f));
            }

            _rewardImage.Position = rewardImagePosition;
            // The count badge and its label sit 40 px right of and 40 px below the reward image's
            // centre.
            _unitsBackground.Position = rewardImagePosition + new Vector2(40, 40);
            _unitsLabel.Position = _unitsBackground.Position;


            _collectButton.Position = new Vector2(centerPosition.X, bounds.Bottom - 120);
            _rewardedAdImage.Position = new Vector2(0, _collectButton.Bounds.Center.Y);
            // Collect is anchored 120 px and "No thanks" 50 px above the bottom edge.
            _noButton.Position = new Vector2(centerPosition.X, bounds.Bottom - 50);

            // The hint's bottom-centre anchor is 5 px below Collect's bottom edge. The hint only
            // appears after the "No thanks" button has been hidden.
            _hintLabel.Position = new Vector2(centerPosition.X, _collectButton.Bounds.Bottom + 5);

            // The multiplier badge sits at the upper right of the Collect button.
            _multiplierBackground.Position = _collectButton.Position + new Vector2(90, -15);
            _multiplierLabel.Position = _multiplierBackground.Position;
        }

        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);

            _gameTimer.Update(gameTime);
            // Opacity is pushed to the controls only while the fade runs, so they keep the final
            // value after it ends. The ad icon is not set directly here.
            if (_fadeAnimation.IsRunning)
            {
                _fadeAnimation.Update(gameTime);

                _fadeOpacity = _fadeAnimation.Value;

                _titleTextBlock.Opacity = _fadeOpacity;
                _detailLabel.Opacity = _fadeOpacity;
                _rewardImage.Opacity = _fadeOpacity;
                _unitsBackground.Opacity = _fadeOpacity;
                _unitsLabel.Opacity = _fadeOpacity;
                _multiplierBackground.Opacity = _fadeOpacity;
                _multiplierLabel.Opacity = _fadeOpacity;
                _hintLabel.Opacity = _fadeOpacity;
                _collectButton.Opacity = _fadeOpacity;
                _noButton.Opacity = _fadeOpacity;
            }
        }

        /// <summary>
        /// Besides stopping the fade and clearing pending timer delays, this fades out any playing
        /// music over one second.
        /// </summary>
        public override void StopAnimation()
        {
            base.StopAnimation();

            _gameTimer.Clear();
            _fadeAnimation.Stop();
            _fadeOpacity = 0;
            SoundPlayerQueue.Default.Stop(TimeSpan.FromSeconds(1));
        }

        /// <summary>
        /// ShowAsync does not set colours, so this method must be called for the panel to use the
        /// current theme.
        /// </summary>
        internal void ApplyThemeMode()
        {
            _titleTextBlock.ForegroundColor = this.Theme.NormalTextColor;
            _titleTextBlock.ShadowColor = this.Theme.DialogTextColor;
            _detailLabel.ForegroundColor = Theme.DialogTextColor;
            _unitsBackground.ForegroundColor = this.Theme.NormalTextColor;
            _unitsLabel.ForegroundColor = Color.Black;
            _multiplierBackground.ForegroundColor = this.Theme.AccentColor;
            _multiplierLabel.ForegroundColor = this.Theme.NormalTextColor;
            _collectButton.ForegroundColor = this.Theme.NormalTextColor;
            _collectButton.BorderWidth = 1;
            _noButton.ForegroundColor = this.Theme.NormalTextColor;
            _hintLabel.BackgroundColor = this.Theme.NormalTextColor;
            _hintLabel.ForegroundColor = Color.Black;
        }

        /// <summary>
        /// Throws if rewardInfo or levelName is null. Scene must already be set because it is
        /// dereferenced immediately.
        /// </summary>
        public Task ShowAsync(RewardInfo rewardInfo, LevelName levelName, int completed, int streak, int streakMultiplier)
        {
            if (rewardInfo == null)
            {
                throw new ArgumentNullException(nameof(rewardInfo));
            }

            if (levelName == null)
            {
                throw new ArgumentNullException(nameof(levelName));
            }
            // The name is converted to a string through its analytics parameter type.
            _levelName = (string)(AnalyticsParameterBase)levelName;

            // The view becomes the scene's modal control, without blurring what lies behind it.
            this.Scene.IsModalBlurEnabled = false;
            this.Scene.ModalControl = this;

            _fadeAnimation.EasingFunction = new CubicEase(EasingMode.EaseIn);
            // Fades from 0 to 1 over 250 ms with no delay, using an ease-in curve.
            _fadeAnimation.Start(0, 1, TimeSpan.FromMilliseconds(0D), TimeSpan.FromMilliseconds(250D));

            SoundPlayerQueue.Default.Play(Theme.ChallengeWinMusic);

            _streakMultiplier = streakMultiplier;
            Reward reward = rewardInfo.Reward;

            _titleTextBlock.Text = rewardInfo.Title;
            _detailLabel.Text = rewardInfo.Detail;
            _unitsLabel.Text = FormattableString.Invariant($"+{reward.Count}");
            // A multiplier of 2 shows "X2"; both texts use invariant culture.
            _multiplierLabel.Text = FormattableString.Invariant($"X{_streakMultiplier}");

            _hintLabel.Visible = false;
            _collectButton.Enabled = true;
            _noButton.Enabled = true;

            // A multiplier of 1 means no active streak: the badge is hidden and the caption
            // advertises tomorrow's bonus. Any other value shows the badge and the streak length.
            // In both branches, if no rewarded ad is available the ad icon is dropped and Collect
            // becomes the only choice.
            if (_streakMultiplier == 1)
            {
                _multiplierBackground.Visible = false;
                _multiplierLabel.Visible = false;
                _collectButton.Caption = LocalizableString.Localize("2X BONUS TOMORROW!");

                if (!AdManager.Instance.CanShowRewardedAd)
                {
                    _collectButton.Icon = null;
                    _noButton.Visible = false;
                }
                else
                {
                    _collectButton.Icon = Theme.RewardedAdTexture;
                    _noButton.Visible = true;
                }
            }
            else
            {
                _multiplierBackground.Visible = true;
                _multiplierLabel.Visible = true;
                _collectButton.Caption = LocalizableString.Formattable($"{streak} DAY STREAK!");

                if (!AdManager.Instance.CanShowRewardedAd)
                {
                    _collectButton.Icon = null;
                    _noButton.Visible = false;
                }
                else
                {
                    _collectButton.Icon = Theme.RewardedAdTexture;
                    _noButton.Visible = true;
                }
            }
            // Computed once here, so the amount granted on collect is fixed when the panel opens.
            _collectReward = Reward.Multiply(reward, _streakMultiplier);

            _rewardImage.Visible = true;
            if (reward.IsPowerUp)
            {
                // Power-ups are matched by reference identity against the known instances.
                if ((object)reward.PowerUp == (object)PowerUp.Swap)
                {
                    _rewardImage.Source = Theme.SwapPowerUpButtonTexture;
                }
                else if ((object)reward.PowerUp == (object)PowerUp.Sink)
                {
                    _rewardImage.Source = Theme.SinkPowerUpButtonTexture;
                }
                else if ((object)reward.PowerUp == (object)PowerUp.Shuffle)
                {
                    _rewardImage.Source = Theme.ShufflePowerUpButtonTexture;
                }
                else if ((object)reward.PowerUp == (object)PowerUp.Wild)
                {
                    _rewardImage.Source = Theme.WildPowerUpButtonTexture;
                }
                else if ((object)reward.PowerUp == (object)PowerUp.Collect)
                {
                    _rewardImage.Source = Theme.CollectPowerUpButtonTexture;
                }
                else if ((object)reward.PowerUp == (object)PowerUp.Hint)
                {
                    _rewardImage.Source = Theme.HintItemTexture;
                }
            }
            else if (reward.IsCoins)
            {
                _rewardImage.Source = Theme.LargeCoinTexture;
            }
            else
            {
                // A reward that is neither a power-up nor coins shows no image.
                _rewardImage.Visible = false;
            }

            this.Visible = true;

            _tcs = new TaskCompletionSource<bool>();
            return _tcs.Task;
        }

        /// <summary>
        /// Same teardown as Hide, except callers awaiting the task see it cancelled rather than
        /// completed. TrySetCanceled does not throw if the task has already finished.
        /// </summary>
        public void Cancel()
        {
            this.Scene.ModalControl = null;
            this.Visible = false;

            this.OnHide();

            var tcs = _tcs;
            _tcs = null;

            tcs?.TrySetCanceled();
        }

        private void Hide()
        {
            this.Scene.ModalControl = null;
            this.Visible = false;

            this.OnHide();

            var tcs = _tcs;
            _tcs = null;

            tcs?.SetResult(true);
        }

        /// <summary>
        /// Returns at once if the panel was never shown or has already closed; otherwise it waits
        /// for Hide or Cancel.
        /// </summary>
        public async Task WaitForClose()
        {
            TaskCompletionSource<bool> tcs = _tcs;
            if (tcs == null)
            {
                return;
            }

            await tcs.Task;
        }

        private void OnHide()
        {
            _fadeAnimation.Stop();
            _fadeOpacity = 0;

            _gameTimer.Clear();
        }

        /// <summary>
        /// Both buttons are disabled first so a second tap cannot start another ad or a second
        /// grant while this awaits. Without an ad the reward is granted directly. With an ad, the
        /// music fades out and the whole scene is hidden while the ad plays. The panel closes with
        /// result true even if the ad was not rewarded.
        /// </summary>
        private async Task CollectButton_Tapped()
        {
            _collectButton.Enabled = false;
            _noButton.Enabled = false;

            bool isRewarded;
            if (!AdManager.Instance.CanShowRewardedAd)
            {
                isRewarded = true;
            }
            else
            {
                SoundPlayerQueue.Default.Stop(TimeSpan.FromSeconds(1));

                this.Scene.Visible = false;
                isRewarded = await AdManager.Instance.ShowRewardedAdAsync();
                this.Scene.Visible = true;
            }
            if (isRewarded)
            {
                // The reward is queued for display before it is collected. Coin rewards also count
                // toward team points.
                Journey.Main.QueueRewardForDisplay(_collectReward);
                Journey.Main.CollectReward(_collectReward);

                if (_collectReward.IsCoins)
                {
                    EventManager.Instance.QueueTeamPoints(_collectReward.Count);
                }

                AnalyticsManager.Instance.EarnReward(_collectReward, SourceCategory.LevelReward, _levelName);
            }

            this.Hide();
        }

        /// <summary>
        /// Disables both buttons, shows the streak hint when it applies, then closes.
        /// </summary>
        private async Task NoButton_Tapped()
        {
            _collectButton.Enabled = false;
            _noButton.Enabled = false;

            await this.ShowStreakHint();

            this.Hide();
        }

        /// <summary>
        /// Only runs when there is no streak. It hides "No thanks", scales the hint up from zero
        /// over 250 ms with an ease-out, then waits three seconds on the game timer. With any other
        /// multiplier it returns immediately and the panel closes at once.
        /// </summary>
        private async Task ShowStreakHint()
        {
            if (_streakMultiplier == 1)
            {
                _noButton.Visible = false;

                _hintLabel.ScaleFrom(Vector2.Zero, Vector2.One, TimeSpan.Zero, TimeSpan.FromMilliseconds(250),
                                     ease: new CubicEase(EasingMode.EaseOut));
                _hintLabel.Visible = true;
                await _gameTimer.DelayAsync(TimeSpan.FromSeconds(3));
            }
        }
    }
}
