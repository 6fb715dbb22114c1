/*
 * Runs the start screen. It holds a paged flip view, a coin counter, sound and dark-mode toggles,
 * and popups for instructions, statistics and the event. Behind them it draws a background, star
 * sprites and a parallax layer. Load must run first, because it creates every control, and it
 * subscribes to the settings, flip-view and journey events that Unload removes. Navigation picks
 * the starting page and either starts the journey or plays intro music. Queued journey rewards
 * become coin sprites that fly to the coin counter. All delayed work goes through one GameTimer,
 * which only advances while Update runs.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading.Tasks;
using NorreTo.Diagnostics;
using NorreTo.Game;
using NorreTo.Game.Controls;
using NorreTo.Library;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using MatchSolitaire.ViewModel;

namespace MatchSolitaire.View
{
    public class JourneyStartScene : Scene
    {
        /// <summary>
        /// Load adds four pages in the order title, main, levels and free play, so these indexes
        /// refer to that order and index 1 is the main page.
        /// </summary>
        private const int TitleFlipViewIndex = 0;
        public const int LevelsFlipViewIndex = 2;
        public const int FreePlayFlipViewIndex = 3;
        private const int StoreFlipViewIndex = 4;

        private FlipView _flipView;
        private MainFlipViewItem _mainFlipViewItem;
        private LevelsFlipViewItem _levelsFlipViewItem;
        private FreePlayFlipViewItem _freePlayFlipViewItem;
        private GameTimer _gameTimer;
        private RoundButton _soundButton;
        private RoundButton _darkModeButton;
        private CoinView _coinView;
        private Vector2 _backgroundScale;
        private Vector2 _backgroundPosition;
        /// <summary>
        /// Pixels the background layers shift per unit of flip-view scroll position, and also the
        /// slack used when clipping star rectangles.
        /// </summary>
        private const int ParallaxFactor = 100;
        /// <summary>
        /// Window-space areas where stars may hang, rebuilt by UpdateStars; _totalStarBoundsWidth
        /// is the sum of their widths, used for the width-weighted pick in InitializeGleam.
        /// </summary>
        private List<Rectangle> _starBounds = new List<Rectangle>();
        private int _totalStarBoundsWidth;
        /// <summary>
        /// Set once UpdateStars has run, so a window resize knows it must rebuild the stars for the
        /// new background scale.
        /// </summary>
        private bool _starsVisible;
        private SpriteBatch<GleamSprite> _gleamSpriteBatch;
        private Random _random;
        private FastRandom _fastRandom;
        private InstructionsView _instructionsView;
        private StatisticsView _statisticsView;
        private EventView _eventView;
        private SpriteBatchControl<RewardSprite> _rewardSpriteBatch;
        private CardParticleEmitter _particleEmitter;
        /// <summary>
        /// Captured on each pointer-down in PreviewPointerEvent so ShowInstructionsAsync can tell
        /// when a tap asks again for the text already on screen.
        /// </summary>
        internal string? VisibleInstructionsText;

        public JourneyStartScene(GameBase game) : base(game)
        {
            // Shown and hidden with a popover transition instead of the scene's default.
            Transition = new PopoverSceneTransition();
        }

        private static ThemeManager Theme => ThemeManager.Instance;

        /// <summary>
        /// Falls back to the title page before Load has created the flip view.
        /// </summary>
        public int PageIndex => _flipView?.SelectedPageIndex ?? TitleFlipViewIndex;

        public CoinView CoinView => _coinView;

        /// <summary>
        /// The returned point is where flying reward coins end; callers pass the control whose
        /// coordinate space the sprites live in.
        /// </summary>
        public Vector2 GetCoinFlyToPosition(Control relativeTo)
        {
            if (relativeTo == null) throw new ArgumentNullException(nameof(relativeTo));

            // Compute the center of the coin
            Vector2 position = new Vector2(_coinView.Position.X + 16, _coinView.Position.Y);

            // Convert from the normalized renderbounds to the viewport.
            Vector2 viewportPosition = ProjectToViewport(position);

            // Convert to the control's relative coordinates.
            return relativeTo.UnprojectFromScreen(viewportPosition);
        }

        /// <summary>
        /// Returns the control's origin point, such as its centre for Origin.Center, expressed in
        /// relativeTo's coordinates by going through viewport space.
        /// </summary>
        public static Vector2 GetControlPosition(Control control, Control relativeTo)
        {
            if (control == null) throw new ArgumentNullException(nameof(control));
            if (relativeTo == null) throw new ArgumentNullException(nameof(relativeTo));

            // Move the offset based on the control origin.
            Vector2 originPosition = new Vector2(control.Size.Width, control.Size.Height) * control.Origin.Vector2;

            // Convert the control's point from viewport coordinates to the relativeTo's coordinates.
            Vector2 viewportPosition = control.ToViewportPosition(originPosition);
            return relativeTo.FromViewportPosition(viewportPosition);
        }

        /// <summary>
        /// Maps both corners through viewport space, so scaling on either control carries into the
        /// result. Width and height round up so a fractional edge is still covered.
        /// </summary>
        public static Rectangle GetControlBounds(Control control, Control relativeTo)
        {
            if (control == null) throw new ArgumentNullException(nameof(control));
            if (relativeTo == null) throw new ArgumentNullException(nameof(relativeTo));

            Vector2 topLeft = control.ToViewportPosition(Vector2.Zero);
            Vector2 bottomRight = control.ToViewportPosition(new Vector2(control.Size.Width, control.Size.Height));

            Vector2 convertedTopLeft = relativeTo.FromViewportPosition(topLeft);
            Vector2 convertedBottomRight = relativeTo.FromViewportPosition(bottomRight);

            return new Rectangle(
                (int)convertedTopLeft.X,
                (int)convertedTopLeft.Y,
                (int)Math.Ceiling(convertedBottomRight.X - convertedTopLeft.X),
                (int)Math.Ceiling(convertedBottomRight.Y - convertedTopLeft.Y)
            );
        }

        /// <summary>
        /// Creates every child, so the other members that touch controls depend on it having run.
        /// Children added later are drawn above earlier ones, leaving the popups, reward sprites
        /// and particles over the flip view.
        /// </summary>
        public override void Load()
        {
            base.Load();

            _random = new Random();
            _fastRandom = new FastRandom();
            _gleamSpriteBatch = new SpriteBatch<GleamSprite>();

            _flipView = new FlipView
            {
                Origin = Origin.TopCenter,
                ForegroundColor = Theme.NormalTextColor,
                IndicatorHeight = 36,
                IndicatorTexture = Theme.FlipViewIndicatorTexture,
                UnselectedIndicatorTexture = Theme.FlipViewUnselectedIndicatorTexture,
                Clip = false
            };
            _flipView.PreviousPageTexture = Theme.FlipViewPreviousTexture;
            _flipView.NextPageTexture = Theme.FlipViewNextTexture;
            AddChild(_flipView);

            _flipView.AddChild(new TitleFlipViewItem());

            _mainFlipViewItem = new MainFlipViewItem();
            _flipView.AddChild(_mainFlipViewItem);

            _levelsFlipViewItem = new LevelsFlipViewItem();
            _flipView.AddChild(_levelsFlipViewItem);

            _freePlayFlipViewItem = new FreePlayFlipViewItem();
            _flipView.AddChild(_freePlayFlipViewItem);

            // The true argument and the tap handler make this counter the way into the store
            // scene.
            _coinView = new CoinView(true)
            {
                Origin = Origin.MiddleLeft,
                TappedAction = CoinView_Tapped
            };
            AddChild(_coinView);

            _soundButton = new RoundButton
            {
                Origin = Origin.Center,
                TappedAction = SoundButton_Pressed,
                HitTestScale = 1.68f
            };
            AddChild(_soundButton);

            _darkModeButton = new RoundButton
            {
                Origin = Origin.Center,
                TappedAction = DarkModeButton_Pressed,
                HitTestScale = 1.68f
            };
            AddChild(_darkModeButton);

            _instructionsView = new InstructionsView
            {
                Origin = Origin.Center,
                Visible = false
            };
            AddChild(_instructionsView);

            _statisticsView = new StatisticsView
            {
                Origin = Origin.Center,
                Visible = false
            };
            AddChild(_statisticsView);

            _eventView = new EventView
            {
                Origin = Origin.Center,
                Visible = false
            };
            AddChild(_eventView);

            _rewardSpriteBatch = new SpriteBatchControl<RewardSprite>();
            AddChild(_rewardSpriteBatch);

            _particleEmitter = new CardParticleEmitter();
            AddChild(_particleEmitter);

            _gameTimer = new GameTimer();
            // These handlers are on long-lived objects such as the settings singleton and
            // Journey.Main, so they keep this scene referenced until Unload removes them.
            Settings.Instance.PropertyChanged += Settings_PropertyChanged;
            _flipView.NavigatedToPage += FlipView_NavigatedToPage;
            Journey.Main.SettingsChanged += Journey_SettingsChanged;

            // Colours and button images are set once here and then refreshed by the settings and
            // navigation handlers.
            ApplyThemeMode();
            UpdateState();
        }

        public override void Unload()
        {
            _flipView.NavigatedToPage -= FlipView_NavigatedToPage;
            Settings.Instance.PropertyChanged -= Settings_PropertyChanged;
            Journey.Main.SettingsChanged -= Journey_SettingsChanged;
            base.Unload();
        }

        public override void Measure()
        {
            base.Measure();

            // The reward sprite layer spans the whole scene so coins can fly anywhere on it.
            _rewardSpriteBatch.Size = Size;
            var buttonSize = new Size(40);
            _soundButton.Size = buttonSize;
            _darkModeButton.Size = buttonSize;

            _coinView.Size = new Size(160, 40);

            // Only the width is fixed; the instructions view keeps whatever height it already has.
            _instructionsView.Size = new Size(320, _instructionsView.Size.Height);
            _statisticsView.Size = new Size(300, 400);
            _eventView.Size = new Size(300, 400);
        }

        public override void Arrange()
        {
            base.Arrange();
            var renderBoundsCenter = RenderBounds.Center.ToVector2();
            var windowBoundsCenter = WindowBounds.Center.ToVector2();

            // Instructions sit a quarter of the way down in landscape and a third in portrait.
            if (LayoutMetrics.Current.IsLandscape)
            {
                _instructionsView.Position = new Vector2(Size.Width / 2, Size.Height / 4);
            }
            else
            {
                _instructionsView.Position = new Vector2(Size.Width / 2, Size.Height / 3);
            }
            _statisticsView.Position = renderBoundsCenter - new Vector2(0, 10);
            // The statistics popup centres on the render area, 10 px high, while the event popup
            // centres on the full window.
            _eventView.Position = windowBoundsCenter;
        }

        protected override void OnWindowSizeChanged(Rectangle windowBounds)
        {
            base.OnWindowSizeChanged(windowBounds);

            // Scale the background
            var relativeSize = new Vector2(
                (float)WindowBounds.Width / Theme.StartBackgroundTexture.Width,
                (float)WindowBounds.Height / Theme.StartBackgroundTexture.Height);
            // Rounds the cover scale up to a whole number so the texture always fills the window.
            // For example, a 1920x1080 window over a 1024x768 texture gives ratios 1.875 and 1.41,
            // so the scale is 2, the texture is 2048x1536 and it is centred at (-64, -228).
            _backgroundScale = new Vector2((float)Math.Ceiling(Math.Max(relativeSize.X, relativeSize.Y)));
            var backgroundSize = new Vector2(Theme.StartBackgroundTexture.Width * _backgroundScale.X,
                Theme.StartBackgroundTexture.Height * _backgroundScale.Y);
            _backgroundPosition = new Vector2(WindowBounds.Left - (backgroundSize.X - WindowBounds.Width) / 2,
                WindowBounds.Top - (backgroundSize.Y - WindowBounds.Height) / 2);

            var margin = new Thickness(25);

            // On phones with buttom bezels, we want to move these up a bit to make room
            // for the coin view and dark mode and sound buttons.
            var safeAreaMargin = new Thickness(
                SafeAreaBounds.Left - WindowBounds.Left + 15,
                2,
                WindowBounds.Right - SafeAreaBounds.Right + 15,
                0);
            // With the 40 px buttons from Measure this is 32 px below the safe-area top, giving
            // the coin view and both buttons one shared centre line.
            var coinAndButtonY = SafeAreaBounds.Top + safeAreaMargin.Top + _soundButton.Size.Height / 2 + 10;

            _soundButton.Position = new Vector2(windowBounds.Right - safeAreaMargin.Right - _soundButton.Size.Width / 2,
                coinAndButtonY);
            // The dark-mode button sits one button width plus 25 px left of the sound button.
            _darkModeButton.Position = new Vector2(
                _soundButton.Position.X - _darkModeButton.Size.Width - margin.Right,
                coinAndButtonY);

            _coinView.Position = new Vector2(windowBounds.Left + safeAreaMargin.Left, coinAndButtonY);

            var flipViewTop = SafeAreaBounds.Top + 52;

            // Keep a minimum distance between the flip view and the bottom of the window.
            var bottomMargin = SafeAreaBounds.Bottom - WindowBounds.Bottom;
            // The flip view always keeps at least 10 px of space below it. For example, a safe
            // area from 0 to 800 gives a flip view 52 px down and 738 px tall.
            if (bottomMargin < 10)
            {
                bottomMargin = 10;
            }

            _flipView.Position = new Vector2(RenderBounds.Center.X, flipViewTop);
            _flipView.Size = new Size(WindowBounds.Width, SafeAreaBounds.Bottom - flipViewTop - bottomMargin);

            _flipView.InvalidateLayout();

            if (_starsVisible)
            {
                // Star rectangles are in window space and scaled by the background, so they are
                // rebuilt whenever the window changes.
                ResetStars();
            }
        }

        public override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);

            // Demo mode hides the coin counter, both toggles and the page indicator.
            _coinView.IsDrawEnabled = !Settings.Instance.IsDemoModeEnabled;
            _soundButton.IsDrawEnabled = !Settings.Instance.IsDemoModeEnabled;
            _darkModeButton.IsDrawEnabled = !Settings.Instance.IsDemoModeEnabled;
            _flipView.ShowIndicator = !Settings.Instance.IsDemoModeEnabled;

            if (e.NavigationMode == NavigationMode.Forward)
            {
                OnNavigatedForwardTo();
            }
            else
            {
                // Returning from another scene runs asynchronously because it awaits reward
                // animations and scrolling.
                SafeAsync.Invoke(OnNavigatedBackTo());
            }

            // The flip view is told last, after the page choice and state updates above.
            _flipView.NotifyNavigatedTo();
        }

        /// <summary>
        /// Chooses the page to show, then either sends a new player straight into the journey or
        /// starts the intro music and stars.
        /// </summary>
        private void OnNavigatedForwardTo()
        {
            _mainFlipViewItem.ScrollToSelectedSection();
            _mainFlipViewItem.UpdateChallengeButtons();

            ApplyThemeMode();

            int flipViewIndex = Settings.Instance.StartPageIndex;
            // Out-of-range, title and store indexes all fall back to the main page, as do the
            // levels and free-play pages while locked. For example, a saved index of 2 with levels
            // locked opens page 1.
            if (flipViewIndex < 0 || flipViewIndex >= _flipView.PageCount || flipViewIndex == TitleFlipViewIndex ||
                flipViewIndex == StoreFlipViewIndex)
            {
                flipViewIndex = 1;
            }
            if (flipViewIndex == LevelsFlipViewIndex && _levelsFlipViewItem.IsLocked ||
                flipViewIndex == FreePlayFlipViewIndex && _freePlayFlipViewItem.IsLocked)
            {
                flipViewIndex = 1;
            }

            // It's important that this happen before determining whether to start the journey
            _flipView.ScrollToPage(flipViewIndex, TimeSpan.Zero);

            UpdateState();

            // Players whose furthest level is below 5 skip the start screen and go straight into
            // play, except in demo mode.
            if (Journey.Main.FurthestLevelIndex < 5
                && !Settings.Instance.IsDemoModeEnabled)
            {
                SafeAsync.Invoke(StartJourney());
            }
            else
            {
                SoundPlayerQueue.Default.Play(ThemeManager.Instance.IntroMusic, false);
                // Stars appear half a second after the music starts, through the shared timer.
                _gameTimer.DelayMilliseconds(500, UpdateStars);

                SafeAsync.Invoke(_mainFlipViewItem.UpdateTutorialState(NavigationMode.Forward));
            }

            SafeAsync.Invoke(DailyChallenge.Instance.UpdateBadge());
        }

        private async Task OnNavigatedBackTo()
        {
            BoostStars();
            // Waiting on the game timer moves the rest of this method into a later Update, because
            // the timer only advances there.
            await _gameTimer.DelayAsync(TimeSpan.FromMilliseconds(1));

            _mainFlipViewItem.UpdateDailyButton();
            // Awaited so the coin animations and reward messages finish before the event button is
            // refreshed and the main page scrolls.
            await ApplyQueuedRewards();
            _mainFlipViewItem.UpdateEventButton();
            await _mainFlipViewItem.ScrollToFurthestSectionAsync();

            UpdateStars();
            UpdateState();

            SafeAsync.Invoke(_mainFlipViewItem.UpdateTutorialState(NavigationMode.Back));
        }

        public override bool OnNavigatingFrom(NavigationEventArgs e)
        {
            // Popups are closed only when moving forward to another scene, so they do not stay
            // open behind it.
            if (e.NavigationMode == NavigationMode.Forward)
            {
                if (_instructionsView.Visible)
                {
                    _instructionsView.Cancel();
                }

                if (_statisticsView.Visible)
                {
                    _statisticsView.Hide();
                }

                if (_eventView.Visible)
                {
                    _eventView.Cancel();
                }
            }
            return base.OnNavigatingFrom(e);
        }

        public override void OnNavigatedFrom(NavigationEventArgs e)
        {
            base.OnNavigatedFrom(e);

            _flipView.NotifyNavigatedFrom();
        }

        protected override void OnBackPressed()
        {
            // While the instructions view is waiting on the player, back does nothing here,
            // leaving the statistics and event popups open.
            if (!_instructionsView.IsWaiting)
            {
                // Esc on any popup will close the popup
                if (_statisticsView.Visible)
                {
                    _statisticsView.Hide();
                }
                if (_eventView.Visible)
                {
                    _eventView.Cancel();
                }
            }
        }

        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);
            // Advancing the timer here is what runs every delayed callback and completes every
            // DelayAsync in this scene.
            _gameTimer.Update(gameTime);
            _gleamSpriteBatch.Update(gameTime);

            // Reward sprites that have stopped animating are taken off the layer, while each one
            // still flying may leave a gold sparkle within 5 px of its position.
            foreach (RewardSprite rewardSprite in _rewardSpriteBatch)
            {
                if (rewardSprite.IsAnimating)
                {
                    // Spawn about 30% of the time, randomly.
                    if (_fastRandom.Next() <= 0x4CCCCCCC)
                    {
                        _particleEmitter.EmitSparkle(rewardSprite.Position +
                                new Vector2(_fastRandom.Next(-5, 5 + 1), _fastRandom.Next(-5, 5 + 1)),
                            Theme.GoldStarColor);
                    }
                }
                else
                {
                    _rewardSpriteBatch.Remove(rewardSprite);
                }
            }
        }

        public override void Draw(DrawContext context, GameTime gameTime)
        {
            base.Draw(context, gameTime);

            // The background and parallax layers share one tint and one scale, so they stay
            // aligned.
            var backgroundColor = Theme.BackgroundTint;
            var backgroundPosition = _backgroundPosition;

            var pageOffset = _flipView.ScrollPosition;
            // The offset moves opposite to the scroll, so at scroll position 2 both the stars and
            // the front layer shift 200 px left while the back texture stays still.
            var parallaxOffset = new Vector2(pageOffset * -ParallaxFactor, 0);
            var backgroundScale = _backgroundScale;

            // Background texture
            context.DrawTexture(Theme.StartBackgroundTexture, backgroundPosition, backgroundColor, Angle.Zero,
                Origin.TopLeft, _backgroundScale);

            // Stars are drawn between the background and the parallax layer and move with the parallax offset.
            foreach (GleamSprite sprite in _gleamSpriteBatch)
            {
                if (sprite.IsVisible)
                {
                    // Each visible star takes the parallax offset, and the line it hangs from is
                    // drawn with the same offset at 25% white.
                    sprite.Translation = parallaxOffset;
                    context.DrawLine(sprite.StringTop + parallaxOffset, sprite.StringAngle, sprite.StringLength,
                        Color.White * 0.25f);
                }
            }

            _gleamSpriteBatch.Draw(context, gameTime);

            // Parallax texture
            context.DrawTexture(Theme.StartParallaxTexture, backgroundPosition + parallaxOffset, backgroundColor,
                Angle.Zero,
                Origin.TopLeft, backgroundScale);
        }

        public void AnimateToPage(int pageIndex, TimeSpan delay, TimeSpan duration)
        {
            // Indexes outside the flip view's pages are ignored without scheduling anything.
            if (pageIndex < 0 || pageIndex >= _flipView.PageCount)
            {
                return;
            }

            _gameTimer.Delay(delay, () => { _flipView.ScrollToPage(pageIndex, duration); });
        }

        public void StopAnimationToPage()
        {
            // This is the same timer that schedules the star start, coin sprites and reward
            // delays, so clearing it affects those too.
            _gameTimer.Clear();
        }

        public void AttractFlipView()
        {
            _flipView.Attract();
        }

        public async Task ShowInstructionsAsync(string text, Vector2 translation = default(Vector2),
            VoiceOverKey voiceOverKey = VoiceOverKey.None, string? buttonText = null, bool? blurBackground = null,
            TimeSpan closeAfter = default(TimeSpan), bool isTriviaStyle = false)
        {
            // The voice-over plays even when the call ends up only closing the current
            // instructions.
            if (voiceOverKey != VoiceOverKey.None)
            {
                Theme.VoiceOverManager.Play(voiceOverKey);
            }

            // A repeat request for the text that was visible at the last pointer-down closes it
            // instead, so tapping whatever showed it acts as a toggle.
            if (VisibleInstructionsText == text)
            {
                _instructionsView.Cancel(); // cancel existng task
                return;
            }

            // Background blur is only passed through while the scene is enabled; otherwise it is
            // forced off.
            bool blurAllowed = Enabled;
            await _instructionsView.ShowAsync(text, buttonText,
                blurBackground: blurAllowed ? blurBackground : false, translation: translation, closeAfter: closeAfter,
                isTriviaStyle: isTriviaStyle);
        }

        public void HideInstructions()
        {
            _instructionsView.Cancel();
        }

        public bool IsInstructionsVisible => _instructionsView.Visible;

        public async Task ShowAboutView()
        {
            var scene = new AboutScene(Game);
            await scene.ShowAsync();
        }

        public async Task ShowCommunityView()
        {
            var scene = new CommunityScene(Game);
            await scene.ShowAsync();
        }

        public async Task ShowStatisticsView()
        {
            await _statisticsView.Show();
        }

        public async Task ShowEventView()
        {
            // The event popup opens only past level index 50; rewards it queued are applied once
            // it closes, and other players get an unlock message instead.
            if (Journey.Main.FurthestLevelIndex > 50)
            {
                await _eventView.ShowAsync();
                await ApplyQueuedRewards();
            }
            else
            {
                await ShowInstructionsAsync(LocalizableString.Formattable(
                    $"COMPLETE LEVEL {50} TO UNLOCK THE TEAM EVENT!"));
            }
        }

        public async Task ShowSettingsView()
        {
            var scene = new SettingsScene(Game);
            await scene.ShowAsync();
        }

        /// <summary>
        /// These start methods navigate to the play scene first and then hand it the game to start.
        /// </summary>
        public void StartFreePlay(int seed)
        {
            Navigation.NavigateTo(SceneManager.PlayScene);
            SceneManager.PlayScene.StartFreePlay(seed);
        }

        public void StartSeries(GameSeries gameSeries)
        {
            Navigation.NavigateTo(SceneManager.PlayScene);
            SceneManager.PlayScene.StartSeries(gameSeries);
        }

        public void StartLevel(LevelGenerator levelGenerator)
        {
            Navigation.NavigateTo(SceneManager.PlayScene);
            SceneManager.PlayScene.StartLevel(levelGenerator);
        }

        public async Task StartJourney()
        {
            Navigation.NavigateTo(SceneManager.PlayScene);
            try
            {
                await SceneManager.PlayScene.StartJourney();
            }
            catch (TaskCanceledException)
            {
                Navigation.NavigateBack();
            }
        }

        public bool StartUrlPlay(Uri? gameLink)
        {
            // A null link returns false without changing navigation; otherwise the link is logged,
            // the instructions closed, navigation steps back once if it can, and the play scene
            // opens with the link.
            if (gameLink is not null)
            {
                Trace.Write(3754621380u, gameLink.OriginalString);
                HideInstructions(); // dismiss the instructions in case the app was resumed
                if (Navigation.CanNavigateBack)
                {
                    Navigation.NavigateBack();
                }

                Navigation.NavigateTo(SceneManager.PlayScene);
                SceneManager.PlayScene.StartUrlPlay(gameLink);
                return true;
            }

            return false;
        }

        public void ApplyQueuedRewardsIfFocused()
        {
            // Rewards are only shown when this scene has focus and no modal control is open;
            // otherwise they stay queued for a later call.
            if (HasFocus && ModalControl is null)
            {
                SafeAsync.Invoke(ApplyQueuedRewards());
            }
        }

        private async Task ApplyQueuedRewards()
        {
            Trace.Write(656011339u, nameof(ApplyQueuedRewards));

            Journey journey = Journey.Main;
            RewardSource defaultRewardSource;

            // Coin rewards with no source are shown on the levels page while it is selected, and
            // on the main page otherwise.
            if (_flipView.SelectedPageIndex == LevelsFlipViewIndex)
            {
                defaultRewardSource = RewardSource.Levels;
            }
            else
            {
                defaultRewardSource = RewardSource.Unspecified;
            }

            int coinCount = 0;
            var messageRewards = new Dictionary<RewardSource, Reward>();
            // Drains the whole queue. Only coin rewards are counted, and coin rewards from the
            // same source merge into one. For example, gifts of 5 and 10 coins become a single
            // 15-coin gift that keeps the later text when it has one.
            while (journey.HasQueuedRewards)
            {
                Reward reward = journey.DequeueReward();
                if (reward.IsCoins)
                {
                    if (messageRewards.TryGetValue(reward.Source, out Reward combinedReward))
                    {
                        messageRewards[reward.Source] = Reward.CreateCoinReward(
                            combinedReward.Count + reward.Count,
                            reward.Text ?? combinedReward.Text,
                            reward.Source);
                    }
                    else
                    {
                        messageRewards.Add(reward.Source, reward);
                    }

                    coinCount += reward.Count;
                }
            }

            // This needs to be done before addressing the event button so that
            // the UI coinview count is correct before calling MakeEventButtonPop()
            if (coinCount > 0)
            {
                // The counter starts animating by the full total before any message is shown, and
                // EndAnimatedCount below closes that span.
                _coinView.BeginAnimatedCount(coinCount);

                foreach (Reward reward in messageRewards.Values)
                {
                    RewardSource source;
                    if (reward.Source == RewardSource.Unspecified)
                    {
                        source = defaultRewardSource;
                    }
                    else
                    {
                        source = reward.Source;
                    }

                    // Invitation, referral and gift coins each show a message with a collect
                    // button first, then play the fly-in while waiting for it to finish.
                    if (source == RewardSource.Invitation)
                    {
                        string message =
                            LocalizableString.FormatPlural(
                                "THANKS FOR PLAYING MATCH SOLITAIRE! HERE'S {0} COIN FOR USING YOUR FRIEND'S INVITATION LINK!",
                                "THANKS FOR PLAYING MATCH SOLITAIRE! HERE'S {0} COINS FOR USING YOUR FRIEND'S INVITATION LINK!",
                                reward.Count);
                        string buttonText = LocalizableString.Localize("COLLECT");
                        await ShowInstructionsAsync(message, buttonText: buttonText);
                        await DoCollectCoinRewardAnimationAsync(reward);
                    }
                    else if (source == RewardSource.Referral)
                    {
                        string message = LocalizableString.FormatPlural(
                            "THANKS FOR INVITING YOUR FRIEND! HERE'S {0} COIN!",
                            "THANKS FOR INVITING YOUR FRIEND! HERE'S {0} COINS!",
                            reward.Count);
                        string buttonText = LocalizableString.Localize("COLLECT");
                        await ShowInstructionsAsync(message, buttonText: buttonText);
                        await DoCollectCoinRewardAnimationAsync(reward);
                    }
                    else if (source == RewardSource.Gift)
                    {
                        string message = LocalizableString.FormatPlural(
                            "HERE'S {0} COIN FROM YOUR FRIEND!",
                            "HERE'S {0} COINS FROM YOUR FRIEND!",
                            reward.Count);
                        string buttonText = LocalizableString.Localize("COLLECT");
                        await ShowInstructionsAsync(message, buttonText: buttonText);
                        await DoCollectCoinRewardAnimationAsync(reward);
                    }
                    else if (source == RewardSource.Levels)
                    {
                        // There may not be any visibile levels
                        TimeSpan delay = _levelsFlipViewItem.DoCollectCoinRewardAnimation(reward);
                        if (delay != TimeSpan.Zero)
                        {
                            await _gameTimer.DelayAsync(delay);
                        }
                    }
                    else if (!Settings.Instance.IsDemoModeEnabled)
                    {
                        TimeSpan delay = _mainFlipViewItem.DoCollectCoinRewardAnimation(reward);

                        if (delay != TimeSpan.Zero)
                        {
                            await _gameTimer.DelayAsync(delay);
                        }
                    }
                }

                _coinView.EndAnimatedCount();
            }
        }

        private async Task DoCollectCoinRewardAnimationAsync(Reward reward)
        {
            // With no source or fly-from control, the coins rise from the centre of the render
            // bounds.
            TimeSpan duration = DoCollectCoinRewardAnimation(reward, null, null);

            // Ensure we show the animation while the message is visible
            await _gameTimer.DelayAsync(duration);
        }

        /// <summary>
        /// Returns how long until the last coin sprite arrives, so callers can wait for the whole
        /// fly-in. If a source control is given it shrinks, springs back and sparkles as the coins
        /// leave.
        /// </summary>
        public TimeSpan DoCollectCoinRewardAnimation(Reward reward, Control? sourceControl, Control? flyFromControl)
        {
            const float speedMultiplier = 0.8f;

            if (sourceControl is not null)
            {
                // Bounds are taken before the scale animation starts, so the sparkle covers the
                // control at full size.
                Rectangle sourceControlBounds = GetControlBounds(sourceControl, _particleEmitter);

                // The source control shrinks to 80% over 400 ms, returns to full size over 80 ms,
                // then sparkles.
                sourceControl.ScaleTo(new Vector2(0.8f), TimeSpan.Zero,
                    TimeSpan.FromMilliseconds(500 * speedMultiplier),
                    finish: () =>
                    {
                        sourceControl.ScaleTo(new Vector2(1f), TimeSpan.Zero,
                            TimeSpan.FromMilliseconds(100 * speedMultiplier),
                            finish: () => { _particleEmitter.TriggerSparkleEffect(sourceControlBounds); },
                            ease: new CubicEase(EasingMode.EaseIn));
                    }, ease: new CubicEase(EasingMode.EaseOut));
            }

            // For high numbers of count, we group the sprites up.
            int spriteCount = reward.Count;
            double countMultiplier = 1;
            // At most 100 sprites are made, each standing for Count/100 coins. For example, 250
            // coins gives 100 sprites worth 2.5 coins each.
            if (spriteCount > 100)
            {
                countMultiplier = reward.Count / 100d;
                spriteCount = 100;
            }

            double runningTotal = 0;

            // Sprites are added back to front, but each later sprite is delayed for slightly less time, so they
            // actually appear in a rough visible order front to back.
            for (int i = spriteCount - 1; i >= 0; i--)
            {
                RewardSprite rewardSprite = new RewardSprite(reward)
                {
                    Origin = Origin.Center,
                    Scale = new Vector2(0.5f)
                };

                // Sprite i leaves at 120·i ms. The start point and destination are read when it
                // leaves, so layout changes during the delay are picked up.
                _gameTimer.Delay(TimeSpan.FromMilliseconds(150 * i * speedMultiplier), () =>
                {
                    Vector2 startPosition = flyFromControl == null
                        ? RenderBounds.Center.ToVector2()
                        : GetControlPosition(flyFromControl, _rewardSpriteBatch);

                    // Each coin starts up to 40 px either side of the start point and between 20
                    // and 40 px above it.
                    rewardSprite.Position = startPosition +
                                            new Vector2(_fastRandom.Next(-40, 41), -20 - _fastRandom.Next(0, 21));

                    _rewardSpriteBatch.Add(rewardSprite);

                    Vector2 destination = GetCoinFlyToPosition(_rewardSpriteBatch);
                    rewardSprite.FlyTo(destination, speedMultiplier);
                });

                // Each coin's sound plays 800 ms after it leaves, when it reaches the counter, and
                // the counter increments at the same moment.
                TimeSpan arriveTime = TimeSpan.FromMilliseconds((1000 + 150 * i) * speedMultiplier);
                _gameTimer.Delay(arriveTime,
                    () => { SoundService.Instance.Play(Theme.CollectCoinSound, 1.0f, false); });

                // Integer differences of the running total spread the coins so that all the
                // increments add up exactly to Count. For example, at 2.5 per sprite the
                // increments run 2, 3, 2, 3 and so on, summing to 250.
                int sparkleCount = (int) (runningTotal + countMultiplier) - (int) runningTotal;
                runningTotal += countMultiplier;

                CoinView.EnqueueDisplayIncrement(sparkleCount, arriveTime);
            }

            // This matches the arrival time of the highest index, which is the latest sprite. For
            // example, 3 coins take (1000+300)·0.8 = 1040 ms and 250 coins take 12680 ms.
            return TimeSpan.FromMilliseconds((1000 + 150 * (spriteCount - 1)) * speedMultiplier);
        }

        public void OnResume()
        {
            // Refreshes the buttons and coins, wakes the stars, lets the main page resume, then
            // shows any rewards that arrived while the app was away.
            UpdateState();
            BoostStars();
            _mainFlipViewItem.OnResume();
            ApplyQueuedRewardsIfFocused();
        }

        public void OnDeactivated()
        {
            // The title and store pages are never saved as the start page; the forward-navigation
            // check also filters them when the value is read.
            if (PageIndex != TitleFlipViewIndex &&
                PageIndex != StoreFlipViewIndex)
            {
                Settings.Instance.StartPageIndex = PageIndex;
            }

            int selectedSectionIndex = _mainFlipViewItem.GetSelectedSectionIndex();
            Settings.Instance.SelectedSectionIndex = selectedSectionIndex;
        }

        private void UpdateState()
        {
            // Button images follow the sound and dark-mode settings, and the coin count follows
            // the journey.
            _soundButton.Image = Settings.Instance.SoundEnabled
                ? Theme.SoundOnButtonTexture
                : Theme.SoundOffButtonTexture;

            _darkModeButton.Image = Settings.Instance.DarkMode
                ? Theme.DarkModeButtonTexture
                : Theme.LightModeButtonTexture;

            Journey journey = Journey.Main;

            CoinView.SetCount(journey.CoinCount);

            // While rewards are still queued the display queue is left alone, so the coming fly-in
            // can still count up to the new total.
            if (!journey.HasQueuedRewards)
            {
                CoinView.SyncDisplayQueue();
            }
        }

        private void ApplyThemeMode()
        {
            _soundButton.ForegroundColor = Theme.AccentColor2;
            _darkModeButton.ForegroundColor = Theme.AccentColor2;
            
            _flipView.ForegroundColor = Theme.NormalTextColor;
        }

        private void UpdateStars()
        {
            // Star rectangles are rebuilt first because the gleams placed below pick positions
            // from them.
            PlayerStatistics statistics = PlayerStatistics.GetCurrent();

            _starBounds.Clear();
            _totalStarBoundsWidth = 0;

            var starBounds = MakeStarRectangle(115, 220, 375, 200);

            // A rectangle whose clipped size is 25 px or less in either direction is dropped and
            // gets no stars.
            if (starBounds.Height > 25 && starBounds.Width > 25)
            {
                _starBounds.Add(starBounds);
                _totalStarBoundsWidth += starBounds.Width;
            }

            starBounds = MakeStarRectangle(594, 310, 303, 200);

            if (starBounds.Height > 25 && starBounds.Width > 25)
            {
                _starBounds.Add(starBounds);
                _totalStarBoundsWidth += starBounds.Width;
            }

            starBounds = MakeStarRectangle(144, 500, 232, 135);

            if (starBounds.Height > 25 && starBounds.Width > 25)
            {
                _starBounds.Add(starBounds);
                _totalStarBoundsWidth += starBounds.Width;
            }

            // Existing sprites are reused up to the current counts and extras removed, then
            // missing ones are added. For example, with 10 stars of which 3 are gold, plus 5
            // regular and 4 gold sprites already present, all 5 regular sprites stay, one gold is
            // removed and 2 regular are added.
            _gleamSpriteBatch.Snapshot();

            int regularStarCount = statistics.StarCount - statistics.GoldCount;
            int goldStarCount = statistics.GoldCount;
            int gleamCount = 0;
            int goldGleamCount = 0;
            foreach (GleamSprite gleamSprite in _gleamSpriteBatch)
            {
                if (gleamSprite.IsGold)
                {
                    goldGleamCount += 1;
                    if (goldGleamCount > goldStarCount)
                    {
                        _gleamSpriteBatch.Remove(gleamSprite);
                    }
                    else
                    {
                        gleamSprite.IsVisible = true;
                        gleamSprite.StartAnimation(InitializeGleam);
                    }
                }
                else
                {
                    gleamCount += 1;
                    if (gleamCount > regularStarCount)
                    {
                        _gleamSpriteBatch.Remove(gleamSprite);
                    }
                    else
                    {
                        gleamSprite.IsVisible = true;
                        gleamSprite.StartAnimation(InitializeGleam);
                    }
                }
            }

            int remainingGleamCount = regularStarCount - gleamCount;
            if (remainingGleamCount > 0)
            {
                for (int i = 0; i < remainingGleamCount; i++)
                {
                    GleamSprite gleamSprite = new GleamSprite
                    {
                        IsGold = false
                    };
                    gleamSprite.StartAnimation(InitializeGleam);
                    _gleamSpriteBatch.Add(gleamSprite);
                }
            }

            int remainingGoldGleamCount = goldStarCount - goldGleamCount;
            if (remainingGoldGleamCount > 0)
            {
                for (int i = 0; i < remainingGoldGleamCount; i++)
                {
                    GleamSprite gleamSprite = new GleamSprite
                    {
                        IsGold = true
                    };
                    gleamSprite.StartAnimation(InitializeGleam);
                    _gleamSpriteBatch.Add(gleamSprite);
                }
            }

            _starsVisible = true;
        }

        /// <summary>
        /// Arguments are pixel positions on the background texture. They are scaled and offset into
        /// window space, raised 8 px, then clipped to the window inset by 10 px and widened for the
        /// parallax shift.
        /// </summary>
        private Rectangle MakeStarRectangle(int left, int top, int width, int height)
        {
            // Calculate the rectangle that the stars should occupy.
            var starBounds = new Rectangle(
                (int) (_backgroundPosition.X + left * _backgroundScale.X),
                (int) (_backgroundPosition.Y + top * _backgroundScale.Y) - 8,
                (int) (width * _backgroundScale.X),
                (int) (height * _backgroundScale.Y));

            var margin = new Thickness(10);
            var visibleBounds = new Rectangle(
                WindowBounds.X + (int) margin.Left + ParallaxFactor / (_flipView.PageCount - 1),
                WindowBounds.Y + (int) margin.Top,
                WindowBounds.Width - (int) margin.Horizontal + ParallaxFactor -
                200 / (_flipView.PageCount - 1),
                WindowBounds.Height - (int) margin.Vertical);
            return Rectangle.Intersect(starBounds, visibleBounds);
        }

        private void InitializeGleam(GleamSprite gleam)
        {
            // Only uninitialised gleams are placed, and nothing happens until at least one star
            // rectangle exists.
            if (!gleam.IsInitalized && _starBounds.Count > 0)
            {
                // Picks a column weighted by width. For example, with widths 300 and 200 the total
                // is 500, and a draw of 350 skips the first rectangle and lands 50 px into the
                // second.
                int starIndex = _random.Next(0, _totalStarBoundsWidth);
                Rectangle starBounds = Rectangle.Empty;
                foreach (Rectangle starBound in _starBounds)
                {
                    if (starIndex < starBound.Width)
                    {
                        starBounds = starBound;
                        break;
                    }

                    starIndex -= starBound.Width;
                }

                var stringBottom = new Vector2(
                    starBounds.Left + starIndex,
                    _random.Next(starBounds.Top + 20, starBounds.Bottom));
                var stringTop = new Vector2(stringBottom.X, starBounds.Top);

                gleam.StringTop = stringTop;

                // The gleam drops from the string's top to its end over 0.75 to 1.25 s, then
                // swings 10 to 19 degrees after a random delay of up to 750 ms.
                gleam.TranslateFrom(stringTop, stringBottom, TimeSpan.Zero,
                    TimeSpan.FromMilliseconds(_random.Next(750, 1250)), null, null,
                    new BackEase(EasingMode.EaseInOut));
                gleam.Swing(Angle.FromDegrees(_random.Next(10, 20)), TimeSpan.FromMilliseconds(_random.Next(0, 750)));
                
                // Larger = closer = larger scale and starts higher and started at different times==random & must start at different random places
                float dy = stringBottom.Y - stringTop.Y;
                // Longer strings allow larger stars. For example, a 200 px drop in a 1000 px
                // window with a random draw of 0.5 gives a scale of 0.7, and scales never fall
                // below 0.5.
                gleam.Scale = new Vector2((float) (0.5 + 2.0f * (dy / WindowBounds.Height) * _random.NextDouble()));
                gleam.Rotation = Angle.FromDegrees(_random.Next(0, 360));
            }
        }

        public void ResetStars()
        {
            // Stops and resets every sprite so UpdateStars places them again from scratch.
            foreach (GleamSprite gleamSprite in _gleamSpriteBatch)
            {
                gleamSprite.StopAnimation();
                gleamSprite.Reset();
            }

            UpdateStars();
        }

        public void RetractStars()
        {
            foreach (GleamSprite gleamSprite in _gleamSpriteBatch)
            {
                // Each star rises back up its string over 350 ms, then is stopped, reset and
                // hidden.
                gleamSprite.TranslateFrom(gleamSprite.Position, gleamSprite.StringTop, TimeSpan.Zero,
                    TimeSpan.FromMilliseconds(350), null,
                    () =>
                    {
                        gleamSprite.StopAnimation();
                        gleamSprite.Reset();
                        gleamSprite.IsVisible = false;
                    }, new BackEase(EasingMode.EaseIn));
            }
        }

        public void ToggleStars()
        {
        }

        public void StopStars()
        {
            foreach (GleamSprite gleamSprite in _gleamSpriteBatch)
            {
                gleamSprite.StopAnimation();
            }
        }

        public void BoostStars()
        {
            foreach (GleamSprite gleamSprite in _gleamSpriteBatch)
            {
                gleamSprite.Boost();
            }
        }

        private void FlipView_NavigatedToPage(object? sender, FlipViewNavigationEventArgs e)
        {
            // Every page change gives the stars a boost.
            BoostStars();
        }

        private void SoundButton_Pressed()
        {
            // The toggles only flip settings; Settings_PropertyChanged then refreshes the images
            // and colours.
            Settings.Instance.SoundEnabled = !Settings.Instance.SoundEnabled;
        }

        private void DarkModeButton_Pressed()
        {
            Settings.Instance.DarkMode = !Settings.Instance.DarkMode;
        }

        private void CoinView_Tapped()
        {
            Navigation.NavigateTo(SceneManager.StoreScene);
        }

        private void Settings_PropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            // Dark mode changes both the colours and the toggle image, while a sound change only
            // needs the image.
            if (e.PropertyName == nameof(Settings.DarkMode))
            {
                ApplyThemeMode();
                UpdateState();
            }
            else if (e.PropertyName == nameof(Settings.SoundEnabled))
            {
                UpdateState();
            }
        }

        private void Journey_SettingsChanged(object? sender, EventArgs e)
        {
            UpdateState();
        }

        protected override bool PreviewPointerEvent(PointerEventArgs e)
        {
            // The visible instructions text is recorded before any handler runs on pointer-down,
            // so a tap that asks for the same text again can close it.
            if (e.State == PointerEventState.Began)
            {
                if (_instructionsView.Visible)
                {
                    VisibleInstructionsText = _instructionsView.Text;
                }
                else
                {
                    VisibleInstructionsText = null;
                }
            }

            // While instructions are showing, a pointer-down goes to them instead of to the rest
            // of the scene.
            if (e.State == PointerEventState.Began && _instructionsView.Visible)
            {
                // Give the instructions view priority
                return _instructionsView.PreviewPointerEvent(e);
            }
            else
            {
                return base.PreviewPointerEvent(e);
            }
        }
    }
}
