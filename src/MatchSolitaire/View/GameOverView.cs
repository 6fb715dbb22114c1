/*
 * Shows a modal end-of-game screen and returns a task that finishes when the player closes it. The
 * screen has a stage with the theme's character, a light ring, a title, an info label the player
 * can cycle, and continue, replay and reward buttons. Load builds the child controls, and one of
 * the two ShowAsync overloads resets per-show state, builds a GameOverDetail snapshot, makes this
 * the scene's modal control, starts the fade, slide and sound timers, and hands back _tcs.Task.
 * Update advances the animations, Arrange stacks the visible buttons, and Draw paints the stage
 * layers by hand. A button tap records ButtonPressed and calls Hide, which may show ads before it
 * clears the modal state and completes the task; Cancel cancels the task instead.
 */
using System;
using System.Threading.Tasks;
using Microsoft.Xna.Framework;
using NorreTo.Game;
using NorreTo.Game.Controls;
using NorreTo.Library;
using MatchSolitaire.Advertising;
using MatchSolitaire.Analytics;
using MatchSolitaire.Model;
using MatchSolitaire.ViewModel;

namespace MatchSolitaire.View
{
    /// <summary>
    /// Besides its child controls, the view draws the win circle, the light ring, the character and
    /// the stage textures itself in Draw.
    /// </summary>
    sealed class GameOverView : Control
    {
        NotificationView _titleLabel;
        ShadowLabel _subtitleLabel;
        Label _nameLabel;
        Image _leftArrow;
        Image _rightArrow;
        TextButton _leftButton;
        TextButton _rightButton;
        TextButton _characterButton;
        ShadowLabel _perfectLabel;
        TextButton _nextButton;
        TextButton _rewardButton;
        TextButton _replayButton;
        /// <summary>
        /// Read by OnShow to decide whether the right hint arrow appears, and by RotateNameLabel to
        /// reveal the replay button. OnHide resets it to false, so callers must set IsReplayEnabled
        /// again before each ShowAsync.
        /// </summary>
        bool _isReplayEnabled;
        FloatAnimation _fadeAnimation = new FloatAnimation();
        /// <summary>
        /// When true, Hide may offer the remove-ads scene and an interstitial. The first ShowAsync
        /// always sets it. The journey overload sets it only past Journey.FirstAdLevelIndex, and it
        /// is cleared when the remove-ads scene returns true.
        /// </summary>
        bool _showAd;
        /// <summary>
        /// Decides whether the reward button is shown for a journey level. It needs the level to be
        /// past the first ad level, the caller's flag, and AdManager reporting a rewarded ad is
        /// available.
        /// </summary>
        bool _showRewardedAd;
        LevelName _levelName;
        Label _movesCount;
        GameOverDetail _gameDetails;
        TextButton _seedView;
        /// <summary>
        /// Created fresh by each ShowAsync. Hide completes it with true and Cancel cancels it. Both
        /// set the field to null before completing it, so a second close finds null and does
        /// nothing.
        /// </summary>
        TaskCompletionSource<bool> _tcs;
        /// <summary>
        /// Holds the delayed sound callbacks from DoGameOverAnimation. StopAnimation and OnHide
        /// clear it so queued sounds cannot play after the screen is gone.
        /// </summary>
        GameTimer _gameTimer;
        float _fadeOpacity;
        /// <summary>
        /// Slides the stage and its controls from 500 units below into place. Update copies its
        /// value into _characterTranslation.
        /// </summary>
        FloatAnimation _characterAnimation = new FloatAnimation();
        LightRingView _lightRing;
        /// <summary>
        /// _stageCenter, _stageScale and _stageTop are computed in Measure and Arrange and then
        /// reused by Draw, so Draw depends on a layout pass having run first.
        /// </summary>
        Vector2 _stageCenter;
        Vector2 _stageScale;
        float _stageTop;
        float _characterTranslation;
        SpriteSheetAnimation _spriteSheetAnimation;
        TextureAsset _gameOverCharacterTexture;
        /// <summary>
        /// Both ratings are reset to zero by each ShowAsync before they are handed to the light
        /// ring.
        /// </summary>
        float _rating;
        float _streakRating;
        /// <summary>
        /// Tint for the win circle and stage textures. It is white when no collectible theme is
        /// given.
        /// </summary>
        Color _accentColor;
        /// <summary>
        /// The last scene window bounds seen. Update compares against it so that _windowBounds is
        /// recomputed only when the window changes.
        /// </summary>
        Rectangle _sceneWindowBounds;
        Rectangle _windowBounds;
        Vector2 _topButtonPosition;
        ProgressView _progressView;
        CollectibleTheme _collectibleTheme;

        /// <summary>
        /// Set by the tap handlers before Hide runs, because Hide branches on it. OnShow resets it
        /// to None.
        /// </summary>
        public GameOverButton ButtonPressed;

        /// <summary>
        /// The ring and the win circle are both drawn 30 units above the stage center.
        /// </summary>
        const int RingDeltaPosition = -30;

        public GameOverView()
        {
            _gameTimer = new GameTimer();
            HitTestVisible = true;
            BackgroundColor = Color.Transparent;
        }

        ThemeManager Theme
        {
            get
            {
                return ThemeManager.Instance;
            }
        }

        public bool IsReplayEnabled
        {
            get
            {
                return _isReplayEnabled;
            }
            set
            {
                _isReplayEnabled = value;
            }
        }

        /// <summary>
        /// Creates every child control once. Theme fonts and textures are read here, and colors are
        /// applied later by ApplyThemeMode.
        /// </summary>
        public override void Load()
        {
            base.Load();

            // The light ring is not added as a child. This view loads, measures, arranges, updates
            // and draws it itself.
            _lightRing = new LightRingView(24);
            _lightRing.Load();

            _titleLabel = new NotificationView
            {
                Origin = Origin.Center
            };
            AddChild(_titleLabel);

            _subtitleLabel = new ShadowLabel
            {
                Font = Theme.TitleFont,
                Origin = Origin.Center,
                TextOrigin = Origin.Center
            };
            AddChild(_subtitleLabel);

            _nameLabel = new Label
            {
                Font = Theme.NormalFont,
                Origin = Origin.Center,
                TextOrigin = Origin.Center
            };
            AddChild(_nameLabel);

            _leftArrow = new Image
            {
                Origin = Origin.MiddleRight,
                ImageOrigin = Origin.MiddleRight,
                Source = Theme.FlipViewPreviousTexture
            };
            AddChild(_leftArrow);

            _rightArrow = new Image
            {
                Origin = Origin.MiddleLeft,
                ImageOrigin = Origin.MiddleLeft,
                Source = Theme.FlipViewNextTexture
            };
            AddChild(_rightArrow);

            // A tap switches the label to the theme name and plays the theme's next sound. A long
            // press toggles the theme's loop sound.
            _characterButton = new TextButton
            {
                Origin = Origin.BottomCenter,
                TappedAction = CharacterButton_Tapped,
                LongPressAction = CharacterButton_LongPressed
            };

            AddChild(_characterButton);

            // The left and right buttons sit over the name label so the tap target is larger than
            // the arrows. A long press on either copies the game link. Async handlers are passed
            // through SafeAsync.Action.
            _leftButton = new TextButton
            {
                Origin = Origin.MiddleRight,
                TappedAction = LeftButton_Tapped,
                LongPressAction = SafeAsync.Action(NameLabel_LongPressed)
            };
            AddChild(_leftButton);

            _rightButton = new TextButton
            {
                Origin = Origin.MiddleLeft,
                TappedAction = RightButton_Tapped,
                LongPressAction = SafeAsync.Action(NameLabel_LongPressed)
            };
            AddChild(_rightButton);

            _perfectLabel = new ShadowLabel
            {
                Font = Theme.NormalFont,
                Origin = Origin.Center,
                TextOrigin = Origin.Center
            };
            AddChild(_perfectLabel);

            _nextButton = new TextButton
            {
                Font = Theme.LargeFont,
                BorderWidth = 1,
                Origin = Origin.Center,
                TextOrigin = Origin.Center,
                TappedAction = SafeAsync.Action(NextButton_Tapped),
                AutoDisable = true
            };
            AddChild(_nextButton);

            // The 10 coins shown here must match Reward.CreateCoinReward(10) in Hide, or the label
            // will promise a different amount than is granted.
            _rewardButton = new TextButton
            {
                Font = Theme.LargeFont,
                BorderWidth = 1,
                Text = "+" + LocalizableString.FormatPlural("{0} COIN", "{0} COINS", 10),
                Origin = Origin.Center,
                TextOrigin = Origin.Center,
                TappedAction = SafeAsync.Action(RewardButton_Tapped)
            };
            AddChild(_rewardButton);

            _replayButton = new TextButton
            {
                Font = Theme.LargeFont,
                Text = LocalizableString.Localize("REPLAY"),
                BorderWidth = 1,
                Origin = Origin.Center,
                TextOrigin = Origin.Center,
                TappedAction = SafeAsync.Action(ReplayButton_Tapped)
            };
            AddChild(_replayButton);

            // Stays hidden unless the journey overload of ShowAsync is called with showProgress
            // set.
            _progressView = new ProgressView
            {
                Origin = Origin.Center,
                Enabled = false,
                Visible = false
            };
            AddChild(_progressView);

            _movesCount = new Label
            {
                Font = Theme.NormalFont,
                Origin = Origin.Center,
                TextOrigin = Origin.Center,
            };
            AddChild(_movesCount);

            _seedView = new TextButton
            {
                Origin = Origin.Center
            };
            AddChild(_seedView);

            // Casts Parent to PlayView, so this view must already be a child of a PlayView when
            // Load runs, or the cast throws.
            _seedView.TappedAction = SafeAsync.Action(((PlayView)Parent).SeedView_Tapped);
        }

        public override void Measure()
        {
            base.Measure();

            // Uniform scale: the smaller of width divided by the win circle texture width, and
            // 0.6. For example, width 800 with a 1000-wide texture gives 0.8, which is clamped to
            // 0.6, while width 450 gives 0.45. Stage-relative controls scale with it, but the
            // 180x50 buttons keep a fixed size.
            _stageScale = new Vector2(Math.Min((float)Size.Width / Theme.WinCircleTexture.Width, 0.6f));

            _titleLabel.Size = new Size(Size.Width - 40, 80);
            _nameLabel.Size = new Size((int)(220 * _stageScale.X), (int)(48 * _stageScale.Y));
            _leftArrow.Size = new Size((int)(30 * _stageScale.X), (int)(48 * _stageScale.Y));
            _rightArrow.Size = _leftArrow.Size;
            // These buttons are twice the name label's height so a tap near the label still
            // counts.
            _leftButton.Size = new Size((int)(200 * _stageScale.X), _nameLabel.Size.Height * 2);
            _rightButton.Size = _leftButton.Size;
            _perfectLabel.Size = new Size((int)(260 * _stageScale.X), (int)(48 * _stageScale.Y));
            _nextButton.Size = new Size(180, 50);
            _rewardButton.Size = new Size(180, 50);
            _replayButton.Size = new Size(180, 50);
            _characterButton.Size = new Size((int)(320 * _stageScale.X), (int)(360 * _stageScale.Y));

            // The ring keeps a fixed radius of 220 and is shrunk through Scale with the rest of
            // the stage.
            _lightRing.Radius = 220;
            _lightRing.LightSize = new Size(32);
            _lightRing.Scale = _stageScale;
            _lightRing.Measure();

            _progressView.Size = new Size(220, 50);
            _subtitleLabel.Size = new Size(Size.Width - 40, 65);

            _subtitleLabel.Scale = Vector2.One;
            _titleLabel.Scale = Vector2.One;
            _movesCount.Size = new Size(180, 25);
            _seedView.Size = new Size(Size.Width, 100);
        }
        
        public override void Arrange()
        {
            base.Arrange();

            var bounds = RenderBounds;
            // The stage center sits 20 units below the control's center. The stage top is 64
            // scaled units lower, for example 38.4 at scale 0.6.
            var center = bounds.Center.ToVector2() + new Vector2(0, 20);
            _stageCenter = center;
            _stageTop = _stageCenter.Y + 64f * _stageScale.Y;

            // Title at top of upper area
            var ringTopY = _stageCenter.Y - 290f * _stageScale.Y;
            // The title is centered between the ring's top and a point 10 units below the bounds
            // top. For example, center Y 500 at scale 0.5 gives ringTopY 355, and with Top 0 the
            // title lands at (355 + 10) / 2 = 182.5. Portrait layouts add another 10 units.
            var upperAreaCenter = (ringTopY + bounds.Top + 10f) / 2f;
            if (LayoutMetrics.Current.IsLandscape)
            {
                _titleLabel.Position = new Vector2(center.X, upperAreaCenter);
            }
            else
            {
                _titleLabel.Position = new Vector2(center.X, 10f + upperAreaCenter);
            }
            // The subtitle shares the title's spot. ShowDelayedMessage fades it in over the title
            // later.
            _subtitleLabel.Position = _titleLabel.Position;

            // Name label below character
            _nameLabel.Position = new Vector2(center.X, _stageTop + 36f * _stageScale.Y);
            // The arrows sit on the name label's left and right edges.
            _leftArrow.Position = new Vector2(center.X - (_nameLabel.Size.Width / 2), _nameLabel.Position.Y);
            _rightArrow.Position = new Vector2(center.X + (_nameLabel.Size.Width / 2), _nameLabel.Position.Y);
            _leftButton.Position = _nameLabel.Position;
            _rightButton.Position = _nameLabel.Position;

            _characterButton.Position = new Vector2(center.X, _stageTop);

            // Buttons start 90 unscaled units below the stage top, and the perfect label sits 45
            // units above that start.
            _topButtonPosition = new Vector2(center.X, _stageTop + 90f);
            _perfectLabel.Position = _topButtonPosition - new Vector2(0, 45);
            var position = _topButtonPosition;

            // Stacks the progress view, next, replay and reward from top to bottom, 60 units
            // apart, and skips hidden ones. For example, with progress hidden and next and reward
            // visible, next takes the start, replay +60 and reward +120.
            if (_progressView.Visible)
            {
                _progressView.Position = position;
                position += new Vector2(0, 60);
            }

            if (_nextButton.Visible)
            {
                _nextButton.Position = position;
                position += new Vector2(0, 60);
            }

            // Replay always gets a slot even while hidden, because RotateNameLabel makes it
            // visible without asking for a new layout.
            _replayButton.Position = position;
            position += new Vector2(0, 60);

            if (_rewardButton.Visible)
            {
                _rewardButton.Position = position;
                position += new Vector2(0, 60);
            }

            _lightRing.Position = center + new Vector2(0, RingDeltaPosition);
            _lightRing.Arrange();

            // The moves count sits 45 units above the next button, whatever position the stacking
            // gave it.
            _movesCount.Position = _nextButton.Position - new Vector2(0, 45);
            _seedView.Position = new Vector2(Size.Width / 2, 0);
        }

        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);

            // GetWindowBounds unprojects the game window into local coordinates. It is rerun only
            // when the scene's window bounds change.
            if (Scene.WindowBounds != _sceneWindowBounds)
            {
                _windowBounds = GetWindowBounds();
                _sceneWindowBounds = Scene.WindowBounds;
            }

            _gameTimer.Update(gameTime);
            _spriteSheetAnimation?.Update(gameTime);

            // While the slide runs, the same vertical offset moves the ring, the label and the
            // listed controls together with the drawn stage.
            if (_characterAnimation.IsRunning)
            {
                _characterAnimation.Update(gameTime);
                _characterTranslation = _characterAnimation.Value;

                var translation = new Vector2(0, _characterTranslation);

                _lightRing.Translation = translation;
                _nameLabel.Translation = translation;
                _leftArrow.Translation = translation;
                _rightArrow.Translation = translation;
                _perfectLabel.Translation = translation;
                _nextButton.Translation = translation;
                _rewardButton.Translation = translation;
                _progressView.Translation = translation;
                _movesCount.Translation = translation;
            }

            // The fade drives the title and subtitle opacity, from 0 to 1 over 250 ms.
            if (_fadeAnimation.IsRunning)
            {
                _fadeAnimation.Update(gameTime);
                _fadeOpacity = _fadeAnimation.Value;
                _titleLabel.Opacity = _fadeOpacity;
                _subtitleLabel.Opacity = _fadeOpacity;
            }

            // The ring is not a child control, so it must be updated here.
            _lightRing.Update(gameTime);
        }

        public override void Draw(DrawContext context, GameTime gameTime)
        {
            base.Draw(context, gameTime);

            // Recomputes the stage top the same way Arrange does. The stage base starts 72 scaled
            // units lower, and its vertical scale is the distance down to the window bottom plus
            // 1. For example, a bottom of 1000 and baseTop 600 give 401.
            var center = _stageCenter;
            var scale = _stageScale;
            var stageTop = center.Y + 64f * scale.Y;
            var baseTop = stageTop + 72f * scale.Y;
            var baseHeight = (float)_windowBounds.Bottom - baseTop + 1f;
            float alpha = 1f;
            var accentColor = _accentColor;

            // Paint order: win circle, ring, character, then stage and base. The stage textures
            // are drawn last, so they cover the character's lower part.
            context.DrawTexture(Theme.WinCircleTexture, center + new Vector2(0, _characterTranslation + RingDeltaPosition), accentColor * alpha, Angle.Zero, Origin.Center, scale);

            _lightRing.Draw(context, gameTime);

            var spriteSheetAnimation = _spriteSheetAnimation;
            // A running sprite-sheet animation is drawn in preference to the static cut-scene
            // texture. Both use a fixed 0.75 scale instead of _stageScale.
            if (spriteSheetAnimation != null && spriteSheetAnimation.IsAnimating)
            {
                float frameAlpha = 1f;
                var frame = spriteSheetAnimation.CurrentFrame;
                context.DrawTexture(
                    spriteSheetAnimation.Texture,
                    new Vector2(center.X, stageTop + _characterTranslation),
                    Theme.ImageTintColor * frameAlpha,
                    Angle.Zero,
                    frame.Origin + new Vector2(160, 304),
                    new Vector2(0.75f),
                    FlipOptions.None,
                    frame.SourceRectangle);
            }
            else if (_gameOverCharacterTexture != null)
            {
                float characterAlpha = 1f;
                context.DrawTexture(
                    _gameOverCharacterTexture,
                    new Vector2(center.X, stageTop + _characterTranslation),
                    Theme.ImageTintColor * characterAlpha,
                    Angle.Zero,
                    new Vector2(160, 384),
                    new Vector2(0.75f));
            }

            context.DrawTexture(Theme.WinStageTexture, new Vector2(center.X, stageTop + _characterTranslation), accentColor * alpha, Angle.Zero, Origin.TopCenter, scale);
            context.DrawTexture(Theme.WinStageBaseTexture, new Vector2(center.X, baseTop + _characterTranslation), accentColor * alpha, Angle.Zero, Origin.TopCenter, new Vector2(scale.X, baseHeight));
        }

        /// <summary>
        /// Cancels pending delayed sounds, fades the sound queue out over 1.5 seconds, and resets
        /// the title fade.
        /// </summary>
        public override void StopAnimation()
        {
            base.StopAnimation();
            _gameTimer.Clear();
            StopGameOverSounds();
            _fadeAnimation.Stop();
            _fadeOpacity = 0f;
            _lightRing.StopAnimation();
        }

        /// <summary>
        /// In light mode the accent color is multiplied by 0.65. XNA Color multiplication scales
        /// every channel, alpha included, so accent-colored text is dimmer there.
        /// </summary>
        internal void ApplyThemeMode()
        {
            var dark = MatchSolitaire.ViewModel.Settings.Instance.DarkMode;
            var accent = Theme.AccentColor * (dark ? 1f : 0.65f);
            _titleLabel.ForegroundColor = Theme.NormalTextColor;
            _subtitleLabel.ForegroundColor = Theme.AccentColor2;
            _nameLabel.ForegroundColor = accent;
            _leftArrow.ForegroundColor = accent;
            _rightArrow.ForegroundColor = accent;
            _perfectLabel.ForegroundColor = Theme.AccentColor2;
            _nextButton.ForegroundColor = Theme.NormalTextColor;
            _rewardButton.ForegroundColor = Theme.NormalTextColor;
            _replayButton.ForegroundColor = Theme.NormalTextColor;
            _movesCount.ForegroundColor = accent;
        }

        /// <summary>
        /// Overload without journey data. It always enables the interstitial path, and it hides the
        /// reward button and the progress view. The returned task completes when Hide finishes, or
        /// is canceled by Cancel.
        /// </summary>
        public Task ShowAsync(CollectibleTheme collectibleTheme, float rating, float streakRating, CardGame game)
        {
            _collectibleTheme = collectibleTheme;
            _rating = 0;
            _streakRating = 0;
            _showAd = true;
            _showRewardedAd = false;
            _levelName = null;

            // A perfect game here leads ShowDelayedMessage to fade in the "PERFECT GAME!"
            // subtitle.
            var isPerfect = game?.IsPerfect ?? false;

            SetGameDetails(collectibleTheme, game);

            // Makes this the scene's modal control without blurring the scene behind it.
            Scene.IsModalBlurEnabled = false;
            Scene.ModalControl = this;
            _accentColor = collectibleTheme == null ? Color.White : collectibleTheme.AccentColor;

            // OnShow must run before DoGameOverAnimation, because it clears the previous character
            // texture and sprite sheet that the animation then replaces.
            OnShow();

            _fadeAnimation.EasingFunction = new CubicEase(EasingMode.EaseIn);
            _fadeAnimation.Start(0f, 1f, TimeSpan.FromMilliseconds(0), TimeSpan.FromMilliseconds(250));
            DoGameOverAnimation(collectibleTheme);

            // Demo mode shows the theme name. Otherwise the label shows the move count.
            if (Settings.Instance.IsDemoModeEnabled)
            {
                SetNameLabel(GameOverMessage.Name);
            }
            else
            {
                SetNameLabel(GameOverMessage.Moves);
            }

            _titleLabel.Show(collectibleTheme?.Quote ?? LocalizableString.Localize("YOU DID IT!"));
            ShowDelayedMessage(isPerfect);
            _movesCount.Visible = false;

            _nextButton.Text = LocalizableString.Localize("CONTINUE");
            _nextButton.Enabled = true;
            _rewardButton.Visible = false;
            _progressView.Visible = false;
            // Visibility changes above affect the button stack, so a new layout is requested
            // before the view becomes visible.
            InvalidateLayout();
            Visible = true;
            
            _tcs = new TaskCompletionSource<bool>();
            return _tcs.Task;
        }

        /// <summary>
        /// Journey overload. Besides the common setup, it computes record statistics, chooses the
        /// title by priority, fills the progress view and may ask for a review.
        /// </summary>
        public Task ShowAsync(CollectibleTheme collectibleTheme, int currentProgress, int maxProgress, JourneySection nextSection, int nextLevel, bool showProgress, bool showRewardedAd, LevelName levelName, CardGame game, JourneyLevel level)
        {
            _collectibleTheme = collectibleTheme;
            _rating = 0;
            _streakRating = 0;
            _showAd = nextLevel > Journey.FirstAdLevelIndex;
            _showRewardedAd = nextLevel > Journey.FirstAdLevelIndex && showRewardedAd && AdManager.Instance.CanShowRewardedAd;
            _levelName = levelName;

            // A perfect game above level index 3 sets newRecord. That flag is passed to
            // ShowDelayedMessage as isPerfect, so it only drives the "PERFECT GAME!" subtitle.
            var newRecord = false;
            if (game.IsPerfect)
            {
                if (level.LevelIndex > 3)
                {
                    newRecord = true;
                }
            }

            SetGameDetails(collectibleTheme, game);

            Scene.IsModalBlurEnabled = false;
            Scene.ModalControl = this;
            _accentColor = collectibleTheme == null ? Color.White : collectibleTheme.AccentColor;
            // Set before OnShow and Arrange so the reward button gets its slot in the stack.
            _rewardButton.Visible = _showRewardedAd;

            OnShow();

            _fadeAnimation.EasingFunction = new CubicEase(EasingMode.EaseIn);
            _fadeAnimation.Start(0f, 1f, TimeSpan.FromMilliseconds(0), TimeSpan.FromMilliseconds(250));
            DoGameOverAnimation(collectibleTheme);

            // Title and subtitle start hidden. Only the branches below call Show on the title, and
            // in demo mode with no final level and no record none of them runs.
            _titleLabel.Visible = false;
            _subtitleLabel.Visible = false;
            _movesCount.Visible = false;

            var setRecord = false;
            // Statistics only exist above level index 3. A record needs completionCount 0 and
            // fewer moves than the record. For example, 42 moves against a record of 45 sets the
            // label to "42 MOVES", the record text to "42/45 MOVES", and disables replay.
            if (level.LevelIndex > 3)
            {
                Journey.Main.GetCompletionStatistics(level, game, out int completionCount, out int currentMoveCount, out int recordMoveCount);
                if (completionCount == 0 && currentMoveCount < recordMoveCount)
                {
                    setRecord = true;
                }

                if (setRecord)
                {
                    _gameDetails.MovesText = LocalizableString.Formattable($"{currentMoveCount} MOVES");
                    IsReplayEnabled = false;
                }

                // RecordText is set only here, so for lower levels it stays null and
                // RotateNameLabel skips it.
                _gameDetails.RecordText = LocalizableString.Formattable($"{currentMoveCount}/{recordMoveCount} MOVES");
            }

            // Title priority: the final level shows "GAME OVER", then a new record, then the theme
            // quote unless in demo mode.
            if (level.LevelIndex >= Journey.Main.FinalLevelIndex)
            {
                _titleLabel.Show(LocalizableString.Localize("GAME OVER"), true, true);
            }
            else if (setRecord)
            {
                _titleLabel.Show(LocalizableString.Localize("NEW WORLD RECORD!"), true, true);
            }
            else if (!Settings.Instance.IsDemoModeEnabled)
            {
                _titleLabel.Show(collectibleTheme?.Quote ?? LocalizableString.Localize("YOU DID IT!"));
                ShowDelayedMessage(newRecord);
            }

            // The starting label follows the same demo, then record, then moves order as the
            // title.
            if (Settings.Instance.IsDemoModeEnabled)
            {
                SetNameLabel(GameOverMessage.Name);
            }
            else if (setRecord)
            {
                SetNameLabel(GameOverMessage.Record);
            }
            else
            {
                SetNameLabel(GameOverMessage.Moves);
            }

            _nextButton.Text = LocalizableString.Localize("CONTINUE");
            _nextButton.Enabled = true;

            // The progress image comes from the next section's collectible. With no next section
            // the view shows only the bar values.
            if (showProgress)
            {
                if (nextSection != null)
                {
                    var nextCollectible = ThemeManager.Instance.CollectibleThemes[nextSection.CollectibleId];
                    _progressView.Image = nextCollectible.UnlockTexture;
                }
                else
                {
                    _progressView.Image = null;
                }

                _progressView.MaxValue = maxProgress;
                _progressView.CurrentValue = currentProgress;
                _progressView.Visible = true;
            }
            else
            {
                _progressView.Visible = false;
            }

            InvalidateLayout();
            Visible = true;
            // A review is requested only when nextLevel is exactly 26 or 51, and never in demo
            // mode.
            if (nextLevel == 26 || nextLevel == 51)
            {
                if (!Settings.Instance.IsDemoModeEnabled)
                {
                    FeedbackManager.Instance.RequestReview();
                }
            }
            _tcs = new TaskCompletionSource<bool>();
            return _tcs.Task;
        }

        /// <summary>
        /// Both delayed labels are hidden first. For a perfect game the subtitle waits 2750 ms,
        /// fades in over 500 ms, and becomes visible when the fade finishes. _perfectLabel is left
        /// hidden.
        /// </summary>
        void ShowDelayedMessage(bool isPerfect)
        {
            _subtitleLabel.Visible = false;
            _perfectLabel.Visible = false;
            string quote = null;

            if (isPerfect)
            {
                quote = LocalizableString.Localize("PERFECT GAME!");
            }

            if (quote != null)
            {
                _subtitleLabel.Text = quote;
                _subtitleLabel.FadeFrom(0, 1, TimeSpan.FromMilliseconds(2750), TimeSpan.FromMilliseconds(500), finish: () =>
                {
                    _subtitleLabel.Visible = true;
                }, ease: new CubicEase(EasingMode.EaseIn));
            }
        }

        /// <summary>
        /// Closes without ads and without OnHide. Anyone awaiting the task, including WaitForClose,
        /// receives a TaskCanceledException.
        /// </summary>
        public void Cancel()
        {
            Scene.ModalControl = null;
            Visible = false;
            var tcs = _tcs;
            _tcs = null;
            tcs?.TrySetCanceled();
        }

        /// <summary>
        /// The reward path stops sounds with a 1 second fade, hides the scene during the rewarded
        /// ad, and grants and logs 10 coins only on success. It skips the interstitial path
        /// entirely.
        /// </summary>
        async Task Hide()
        {
            if (ButtonPressed == GameOverButton.Reward)
            {
                SoundPlayerQueue.Default.Stop(TimeSpan.FromSeconds(1));
                Scene.Visible = false;
                bool success = await AdManager.Instance.ShowRewardedAdAsync();
                if (success)
                {
                    var reward = Reward.CreateCoinReward(10);
                    Journey.Main.CollectReward(reward);
                    AnalyticsManager.Instance.EarnReward(reward, SourceCategory.LevelAdReward, _levelName);
                }
                Scene.Visible = true;
            }
            else if (_showAd)
            {
                // On the first eligible close, the remove-ads scene is shown once and the flag is
                // set before awaiting it. A true result cancels this close's interstitial. The
                // interstitial is then shown only if AdManager reports one is available.
                if (AdManager.Instance.CanShowAds)
                {
                    if (!HintFlags.HasShownAdOptions)
                    {
                        HintFlags.HasShownAdOptions.Value = true;
                        var scene = new RemoveAdsScene(Scene.Game);
                        var result = await scene.ShowAsync();
                        _showAd = !result;
                    }
                    if (_showAd)
                    {
                        if (AdManager.Instance.CanShowInterstitialAd)
                        {
                            SoundPlayerQueue.Default.Stop(TimeSpan.FromSeconds(1));
                            Scene.Visible = false;
                            await AdManager.Instance.ShowInterstitialAdAsync();
                            Scene.Visible = true;
                        }
                    }
                }
            }

            // Modal state is cleared and OnHide runs only after any ad has finished, so the
            // returned task completes last.
            Scene.ModalControl = null;
            Visible = false;
            OnHide();

            var tcs = _tcs;
            _tcs = null;
            tcs?.SetResult(true);
        }

        /// <summary>
        /// Returns at once when no show is pending. Otherwise it waits on the same task ShowAsync
        /// returned.
        /// </summary>
        public async Task WaitForClose()
        {
            var tcs = _tcs;
            if (tcs == null)
            {
                return;
            }
            await tcs.Task;
        }

        /// <summary>
        /// Resets per-show state. The replay button stays hidden until the label is first rotated.
        /// The right hint arrow appears only when replay is enabled outside demo mode, and the next
        /// button is not drawn in demo mode.
        /// </summary>
        void OnShow()
        {
            _gameOverCharacterTexture = null;
            _spriteSheetAnimation?.Unload();
            _spriteSheetAnimation = null;
            _replayButton.Visible = false;

            _leftArrow.Visible = false;
            _rightArrow.Visible = IsReplayEnabled && !Settings.Instance.IsDemoModeEnabled;

            ButtonPressed = GameOverButton.None;
            _nextButton.IsDrawEnabled = !Settings.Instance.IsDemoModeEnabled;
        }

        /// <summary>
        /// Also unloads the sprite sheet, which is the theme's own object. DoGameOverAnimation
        /// calls Load on it again at the next show.
        /// </summary>
        void OnHide()
        {
            _isReplayEnabled = false;
            _fadeAnimation.Stop();
            _fadeOpacity = 0f;
            _gameTimer.Clear();
            _spriteSheetAnimation?.Unload();
            _spriteSheetAnimation = null;
        }

        /// <summary>
        /// The back key behaves like the continue button, including the ad flow in Hide.
        /// </summary>
        public async Task HandleBackPressed()
        {
            await NextButton_Tapped();
        }

        /// <summary>
        /// Each tap handler records its button before awaiting Hide, because Hide reads
        /// ButtonPressed.
        /// </summary>
        async Task NextButton_Tapped()
        {
            ButtonPressed = GameOverButton.Next;
            await Hide();
        }

        async Task RewardButton_Tapped()
        {
            ButtonPressed = GameOverButton.Reward;
            await Hide();
        }

        async Task ReplayButton_Tapped()
        {
            ButtonPressed = GameOverButton.Replay;
            await Hide();
        }

        /// <summary>
        /// Switches the label to the theme name and plays the theme's next sound, if it has one.
        /// </summary>
        void CharacterButton_Tapped()
        {
            SetNameLabel(GameOverMessage.Name);

            var theme = _collectibleTheme;
            if (theme != null)
            {
                var sound = theme.GetNextSound();
                if (sound != null)
                {
                    SoundService.Instance.Play(sound);
                }
            }
        }

        /// <summary>
        /// Turns sound on in the settings, then toggles: if the loop sound is playing the whole
        /// queue stops, otherwise it plays, looping when the theme says its audio loops.
        /// </summary>
        void CharacterButton_LongPressed()
        {
            var theme = _collectibleTheme;
            if (theme != null)
            {
                Settings.Instance.SoundEnabled = true;
                var sound = theme.LoopSound;
                if (sound != null)
                {
                    if (sound.IsPlaying)
                    {
                        SoundPlayerQueue.Default.Stop();
                    }
                    else
                    {
                        SoundPlayerQueue.Default.Play(sound, theme.IsLoopedAudio);
                    }
                }
            }
        }

        /// <summary>
        /// Both arrow buttons hide the right hint arrow and advance the label forward by one.
        /// </summary>
        void LeftButton_Tapped()
        {
            _rightArrow.Visible = false;
            RotateNameLabel(1);
        }

        void RightButton_Tapped()
        {
            _rightArrow.Visible = false;
            RotateNameLabel(1);
        }

        /// <summary>
        /// Adds direction to the enum value and wraps within Moves..Record. With 1, Name goes to
        /// Moves, Moves to Record, and Record wraps back to Moves, so Name is reached only through
        /// SetNameLabel. The loop skips empty texts, so when RecordText is null the label stays on
        /// Moves. It needs MovesText or RecordText to be non-empty to end.
        /// </summary>
        void RotateNameLabel(int direction)
        {
            var gameDetail = _gameDetails;
            if (gameDetail != null)
            {
                string text;

                do
                {
                    gameDetail.CurrentMessage = (GameOverMessage)gameDetail.CurrentMessage + direction;
                    if (gameDetail.CurrentMessage > GameOverMessage.Record)
                    {
                        gameDetail.CurrentMessage = GameOverMessage.Moves;
                    }
                    else if (gameDetail.CurrentMessage < GameOverMessage.Moves)
                    {
                        gameDetail.CurrentMessage = GameOverMessage.Record;
                    }

                    if (gameDetail.CurrentMessage == GameOverMessage.Moves)
                    {
                        text = gameDetail.MovesText;
                    }
                    else if (gameDetail.CurrentMessage == GameOverMessage.Record)
                    {
                        text = gameDetail.RecordText;
                    }
                    else
                    {
                        text = gameDetail.NameText;
                    }
                }
                while (string.IsNullOrEmpty(text));

                _nameLabel.Text = text;
            }

            // The first rotation on a replay-enabled show fades the replay button in over 250 ms
            // into the slot Arrange already reserved.
            if (IsReplayEnabled && !_replayButton.Visible)
            {
                _replayButton.FadeFrom(0, 1, TimeSpan.Zero, TimeSpan.FromMilliseconds(250));
                _replayButton.Visible = true;
            }
        }

        /// <summary>
        /// Unlike RotateNameLabel, this shows the chosen text even when it is null or empty, for
        /// example the theme name when there is no theme.
        /// </summary>
        void SetNameLabel(GameOverMessage message)
        {
            var gameDetail = _gameDetails;
            if (gameDetail != null)
            {
                gameDetail.CurrentMessage = message;
                if (message == GameOverMessage.Moves)
                {
                    _nameLabel.Text = gameDetail.MovesText;
                }
                else if (message == GameOverMessage.Record)
                {
                    _nameLabel.Text = gameDetail.RecordText;
                }
                else
                {
                    _nameLabel.Text = gameDetail.NameText;
                }
            }
        }

        /// <summary>
        /// Builds "link [hint] solution", leaving out empty parts. For example, link L, hint H and
        /// solution S give "L [H] S". It then copies that to the clipboard and shows a confirmation
        /// in the label. It needs _gameDetails, which exists only after ShowAsync.
        /// </summary>
        async Task NameLabel_LongPressed()
        {
            var sb = new System.Text.StringBuilder();
            sb.Append($"{_gameDetails.GameLink}");
            if (!string.IsNullOrEmpty(_gameDetails.HintString))
            {
                sb.Append($" [{_gameDetails.HintString}]");
            }

            if (!string.IsNullOrEmpty(_gameDetails.SolutionString))
            {
                sb.Append($" {_gameDetails.SolutionString}");
            }

            await NorreTo.PlatformServices.ClipboardService.CopyTextAsync(sb.ToString());
            _nameLabel.Text = LocalizableString.Localize("COPIED TO CLIPBOARD");
            _leftArrow.Visible = false;
            _rightArrow.Visible = false;
        }

        /// <summary>
        /// Starts the ring, then slides the stage from 500 to 0 after a 200 ms delay over 750 ms
        /// with an ease-out curve. Theme textures and sounds are set up only when a theme is given.
        /// </summary>
        void DoGameOverAnimation(CollectibleTheme collectibleTheme)
        {
            _lightRing.SetRating(_rating, _streakRating);
            _lightRing.StartAnimation();

            _characterAnimation.EasingFunction = new CubicEase(EasingMode.EaseOut);
            _characterAnimation.Start(
                from: 500, 
                to: 0, 
                beginTime: TimeSpan.FromMilliseconds(200), 
                duration: TimeSpan.FromMilliseconds(750),
                () => _characterTranslation = 0);

            if (collectibleTheme != null)
            {
                _gameOverCharacterTexture = collectibleTheme.CutSceneTexture;
                // Any sprite sheet still loaded is unloaded before the theme's sheet is loaded and
                // started.
                if (collectibleTheme.AnimationSpriteSheet != null)
                {
                    if (_spriteSheetAnimation != null)
                    {
                        _spriteSheetAnimation.Unload();
                        _spriteSheetAnimation = null;
                    }

                    _spriteSheetAnimation = collectibleTheme.AnimationSpriteSheet;
                    _spriteSheetAnimation.Load();
                    _spriteSheetAnimation.StartAnimation(true);
                }

                // The win sound, or the unlock sound if there is none, plays after 350 ms outside
                // demo mode. Its music intro delay is added to soundDelay, so the loop or intro
                // sound starts after it. For example, a 1200 ms intro queues the loop at 1550 ms.
                var soundDelay = TimeSpan.FromMilliseconds(350);
                if (!Settings.Instance.IsDemoModeEnabled)
                {
                    var sound = collectibleTheme.WinSound ?? collectibleTheme.UnlockSound;
                    if (sound != null)
                    {
                        soundDelay += collectibleTheme.GetMusicIntroDelay(sound);
                        _gameTimer.Delay(TimeSpan.FromMilliseconds(350), () => SoundService.Instance.Play(sound));
                        _collectibleTheme.SkipWinSound();
                    }
                }

                {
                    // The loop sound is preferred over the intro sound, and it loops only when it
                    // is the loop sound and the theme marks its audio as looped.
                    var sound = collectibleTheme.LoopSound ?? collectibleTheme.IntroSound;
                    if (sound != null)
                    {
                        var loop = (sound == collectibleTheme.LoopSound) && collectibleTheme.IsLoopedAudio;
                        _gameTimer.Delay(soundDelay, () => QueueAndPlayGameOverSound(sound, loop));
                    }
                }
            }
        }

        void QueueAndPlayGameOverSound(SoundEffectAsset sound, bool loop = false)
        {
            SoundPlayerQueue.Default.Play(sound, loop);
        }

        void StopGameOverSounds()
        {
            SoundPlayerQueue.Default.Stop(TimeSpan.FromSeconds(1.5));
        }

        /// <summary>
        /// Converts the game window's corners into this control's space. The minimum is floored and
        /// the size rounded up so the rectangle covers the whole window. For example, min (-0.4,
        /// 2.7) and max (799.6, 602.2) give x -1, y 2, width 800, height 600.
        /// </summary>
        Rectangle GetWindowBounds()
        {
            var min = UnprojectFromScreen(new Vector2(Scene.Game.WindowBounds.Left, Scene.Game.WindowBounds.Top));
            var max = UnprojectFromScreen(new Vector2(Scene.Game.WindowBounds.Right, Scene.Game.WindowBounds.Bottom));
            return new Rectangle((int)(Math.Floor(min.X)), (int)(Math.Floor(min.Y)), (int)Math.Ceiling(max.X - min.X), (int)(Math.Ceiling(max.Y - min.Y)));
        }
        /// <summary>
        /// Counts every move that is not a Move, Match or Deal as an undo. Hint and solution
        /// strings are built only for games with zero undos, and developer mode passes true when
        /// formatting the link.
        /// </summary>
        void SetGameDetails(CollectibleTheme collectibleTheme, CardGame game)
        {
            var moves = game.GetMoves();
            var undos = 0;
            foreach (var move in moves)
            {
                if (move.MoveType != CardMoveType.Move && move.MoveType != CardMoveType.Match && move.MoveType != CardMoveType.Deal)
                {
                    undos++;
                }
            }

            var sb = new System.Text.StringBuilder();
            var solutionString = string.Empty;
            var linkString = string.Empty;
            if (undos == 0)
            {
                // If formatting or solving throws, the exception is traced and whatever was
                // already built is kept, for example a link without a solution.
                try
                {
                    if (Settings.Instance.IsDeveloperModeEnabled)
                    {
                        linkString = game.ToString(CardGameParametersFormat.Link, true);
                    }
                    else
                    {
                        linkString = game.ToString(CardGameParametersFormat.Link, false);
                    }
                    GameSolver.BuildHint(game, sb);
                    solutionString = SolutionEncoding.Default.ToString(game);
                }
                catch (Exception ex)
                {
                    NorreTo.Diagnostics.Trace.Write(796938557U, ex);
                }
            }
            else
            {
                linkString = game.ToString(CardGameParametersFormat.Link, false);
            }

            // A new snapshot is made on each show. NameText is null when there is no theme, and
            // RecordText is left for the journey overload to fill.
            _gameDetails = new GameOverDetail
            {
                NameText = collectibleTheme?.Name,
                MovesText = LocalizableString.Formattable($"{game.MoveCount} MOVES"),
                GameName = game.ToString(CardGameParametersFormat.Display, false) ?? "",
                GameLink = linkString,
                SolutionString = solutionString,
                HintString = sb.ToString()
            };
        }
        
        /// <summary>
        /// Per-show text for the cycling name label and for the clipboard copy.
        /// </summary>
        sealed class GameOverDetail
        {
            public string NameText;
            public string MovesText;
            public string RecordText;
            public GameOverMessage CurrentMessage;
            public string GameName;
            public string GameLink;
            public string SolutionString;
            public string HintString;
        }

        /// <summary>
        /// RotateNameLabel does arithmetic on these values, so their order decides the cycle.
        /// </summary>
        enum GameOverMessage
        {
            Name,
            Moves,
            Record
        }
    }
}
