using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading.Tasks;
using NorreTo.Game;
using NorreTo.Game.Controls;
using NorreTo.Library;
using MatchSolitaire.Client;
using MatchSolitaire.Model;
using MatchSolitaire.ViewModel;
using Microsoft.Xna.Framework;

namespace MatchSolitaire.View
{
    public sealed class MainFlipViewItem : FlipViewItem
    {
        /// <summary>
        /// Reads ThemeManager.Instance again on every access rather than caching it in a field.
        /// </summary>
        private static ThemeManager Theme { get => ThemeManager.Instance; }
        private TextButton _levelButton;
        /// <summary>
        /// The section whose snap point the scroll view rests on. It stays null until
        /// ScrollToSelectedSection, ScrollToFurthestSection or a snap event sets it, and
        /// UpdateState treats null like an enabled section.
        /// </summary>
        private JourneySection _selectedSection;
        private ScrollView _scrollView;
        /// <summary>
        /// One view per journey section, in the order of Journey.Main.Sections, so a list index is
        /// also a section index and a snap point index.
        /// </summary>
        private readonly List<CollectibleView> _collectibleViews;
        /// <summary>
        /// Maps each section to the same view stored in _collectibleViews, so GetCollectibleView
        /// can find a view without an index.
        /// </summary>
        private readonly Dictionary<JourneySection, CollectibleView> _sectionCollectibleViews;
        private Size _collectibleSize;
        private RoundLabelButton _progressButton;
        private RoundLabelButton _statsButton;
        private ChallengeButton _dailyButton;
        private EventButton _eventButton;
        /// <summary>
        /// The control the coin reward animation starts from. LevelButton_Tapped and
        /// DailyButton_Tapped set it, and when it is null DoCollectCoinRewardAnimation falls back
        /// to the level button.
        /// </summary>
        private Control _rewardSourceControl;
        private NumberKeypad _numberKeypad;
        private NorreTo.Game.Controls.Label _bonusView;
        /// <summary>
        /// Advanced only in Update, so a delayed arrow or delayed scroll fires only while this page
        /// is being updated.
        /// </summary>
        private GameTimer _gameTimer;
        /// <summary>
        /// A value of -1 means no furthest section has been recorded yet. In that case
        /// ScrollToFurthestSection jumps straight to the section instead of animating.
        /// </summary>
        private int _furthestSectionIndex = -1;
        private CollectibleId _furthestCollectibleId;
        /// <summary>
        /// Set when a snap event changes section while _isUserChangingSection is true, or when a
        /// long press swaps the displayed collectible. QueueCollectibleIfChanged reads it and then
        /// clears it.
        /// </summary>
        private bool _didUserChangeSection = false;
        /// <summary>
        /// True between OnNavigatedTo and OnNavigatedFrom. While false, progress syncs update no UI
        /// and UpdateTutorialState returns at once.
        /// </summary>
        private bool HasFocus = false;
        private ArrowSprite _arrowSprite;
        /// <summary>
        /// Target of the tutorial arrow. When it is this page, its RenderBounds are used instead of
        /// its Bounds.
        /// </summary>
        private Control _pointAtControl;
        private Sprite _pointAtSprite;
        /// <summary>
        /// Fractions of the target's width and height that give the point aimed at; Origin.Center
        /// is used when none is given.
        /// </summary>
        private Origin _pointAtOrigin;
        /// <summary>
        /// Added to the aimed point to give the arrow head. PointAtControl resets it to zero
        /// whenever the caller passes none, which UpdateDailyButton checks.
        /// </summary>
        private Vector2 _pointAtHeadOffset;
        /// <summary>
        /// Offset from the arrow head to the arrow's own position, which sets the direction the
        /// arrow comes from.
        /// </summary>
        private Vector2 _pointAtTailOffset;
        private SpriteBatchControl<Sprite> _tutorialSpriteBatch;
        /// <summary>
        /// Cleared just before each scroll the code starts itself, so the snap event that scroll
        /// raises does not count as a user change. The snap handler sets it back to true after
        /// every event it gets.
        /// </summary>
        private bool _isUserChangingSection = true;

        public MainFlipViewItem()
        {
            _collectibleViews = new List<CollectibleView>();
            _sectionCollectibleViews = new Dictionary<JourneySection, CollectibleView>();
        }

        public override void Load()
        {
            base.Load();

            _gameTimer = new GameTimer();

            // Anchored at its bottom centre, so Arrange can pin the scroll view's bottom edge just
            // above the level button.
            _scrollView = new ScrollView(ScrollOrientation.Vertical)
            {
                ShowTouchScrollbars = false,
                ShowScrollbars = false,
                SmallIncrement = Theme.SmallScrollIncrement,
                Origin = Origin.BottomCenter,
            };

            AddChild(_scrollView);

            // Content gets one child per section, and Measure sizes the content from how many
            // views there are.
            var scrollContent = _scrollView.Content;
            var sections = Journey.Main.Sections;
            var snapPointIndex = 0;

            // Clearing both collections first means a repeated Load does not leave stale views
            // behind in them.
            _collectibleViews.Clear();
            _sectionCollectibleViews.Clear();

            foreach (var section in sections)
            {
                // Assumes CollectibleThemes has an entry for every section's collectible id; the
                // indexer lookup fails for a missing key.
                var collectibleTheme = Theme.CollectibleThemes[section.CollectibleId];
                var collectibleView = new CollectibleView(collectibleTheme)
                {
                    Origin = Origin.BottomCenter
                };

                // Each foreach iteration declares a new collectibleView variable, so each lambda
                // keeps its own view rather than the last one in the loop.
                collectibleView.TappedAction =
                    () => Collectible_Tapped(collectibleView);

                collectibleView.LongPressAction =
                    () => Collectible_LongPressed(collectibleView);

                // The quote handler is async, so it goes through SafeAsync.Action to be used as a
                // plain action, like the other async button handlers below.
                collectibleView.ShowQuoteAction =
                    SafeAsync.Action(() => Collectible_ShowQuote(collectibleView));

                _collectibleViews.Add(collectibleView);
                // Dictionary.Add throws if the same section appears twice in Sections, so every
                // section has to be a distinct key.
                _sectionCollectibleViews.Add(section, collectibleView);

                scrollContent.AddChild(collectibleView);

                snapPointIndex++;
            }

            // A tap starts the journey and a long press opens the number keypad. Both handlers,
            // and UpdateState, set Enabled directly as well.
            _levelButton = new TextButton
            {
                Font = Theme.LargeFont,
                BorderWidth = 1,
                Origin = Origin.Center,
                TextOrigin = Origin.Center,
                TappedAction = LevelButton_Tapped,
                LongPressAction = SafeAsync.Action(LevelButton_LongPressed),
                AutoDisable = true
            };

            AddChild(_levelButton);

            _progressButton = new RoundLabelButton
            {
                Image = Theme.RoundButtonTexture,
                Origin = Origin.Center,
                HitTestScale = 1.3f,
                TappedAction = SafeAsync.Action(ProgressButton_Tapped)
            };

            AddChild(_progressButton);

            // The statistics, daily and event buttons start hidden and appear only once
            // UpdateState or UpdateChallengeButtons finds the player far enough along.
            _statsButton = new RoundLabelButton
            {
                Image = Theme.StatisticsButtonTexture,
                Origin = Origin.Center,
                TappedAction = SafeAsync.Action(StatsButton_Tapped),
                HitTestScale = 1.3f,
                Visible = false
            };

            AddChild(_statsButton);

            _dailyButton = new ChallengeButton
            {
                Origin = Origin.Center,
                TappedAction = SafeAsync.Action(DailyButton_Tapped),
                HitTestScale = 1.3f,
                Visible = false
            };

            AddChild(_dailyButton);

            _eventButton = new EventButton
            {
                Image = Theme.RoundButtonTexture,
                Origin = Origin.Center,
                TappedAction = SafeAsync.Action(EventButton_Tapped),
                HitTestScale = 1.3f,
                Visible = false
            };

            AddChild(_eventButton);

            _bonusView = new NorreTo.Game.Controls.Label()
            {
                Font = Theme.TitleFont,
                Origin = Origin.Center,
                TextOrigin = Origin.Center,
                Visible = false
            };

            AddChild(_bonusView);

            // Hidden and disabled until a long press awaits ShowAsync. MaxLength 5 limits typed
            // entries to five digits, so at most 99999.
            _numberKeypad = new NumberKeypad()
            {
                Origin = Origin.BottomCenter,
                Visible = false,
                Enabled = false,
                MaxLength = 5
            };

            // Updates the level button's text while the player types, before the long-press
            // handler reads the final value.
            _numberKeypad.TextChanged += NumberKeypad_TextChanged;

            AddChild(_numberKeypad);

            // The sprite batch holds the tutorial arrow, which stays hidden until PointAtControl
            // shows it.
            _tutorialSpriteBatch = new SpriteBatchControl<Sprite>(0);
            AddChild(_tutorialSpriteBatch);

            _arrowSprite = new ArrowSprite()
            {
                IsVisible = false
            };
            _tutorialSpriteBatch.Add(_arrowSprite);

            // Runs only after every button it colours has been created.
            ApplyThemeMode();

            // Unload removes these three subscriptions: settings changes, scroll snaps and
            // progress syncs.
            Settings.Instance.PropertyChanged += Settings_PropertyChanged;

            _scrollView.ScrolledToSnapPoint += ScrollView_ScrolledToSnapPoint;

            GameClient.Instance.ProgressSynced += GameClient_ProgressSynced;
            // Starts a sync without awaiting it. GameClient_ProgressSynced applies the result when
            // the ProgressSynced event is raised.
            SafeAsync.Invoke(GameClient.Instance.SyncProgressAsync());
        }

        public override void Unload()
        {
            base.Unload();

            Settings.Instance.PropertyChanged -= Settings_PropertyChanged;

            _scrollView.ScrolledToSnapPoint -= ScrollView_ScrolledToSnapPoint;

            GameClient.Instance.ProgressSynced -= GameClient_ProgressSynced;
        }

        public override void Measure()
        {
            base.Measure();

            // Sizes are fixed layout units. The scroll view is 256 wide and 85 shorter than the
            // page, leaving room for the level button below it.
            _collectibleSize = new Size(256, 320);
            _scrollView.Size = new Size(256, Size.Height - 85);
            // Each collectible occupies one slot of the scroll height plus 10. Arrange uses the
            // same slot to space the views and their snap points.
            var scrollBoundHeight = _scrollView.Size.Height + 10;

            // For example, a page 1000 high gives a scroll view 915 high and a slot of 925, so 12
            // sections give content 11100 high.
            _scrollView.Content.Size = new Size(_scrollView.Size.Width, (int)(scrollBoundHeight * _collectibleViews.Count));

            foreach (var collectibleView in _collectibleViews)
            {
                collectibleView.Size = _collectibleSize;
            }

            _levelButton.Size = new Size(230, 65);
            _progressButton.Size = new Size(80);
            _statsButton.Size = new Size(80);
            _dailyButton.Size = new Size(80);
            _eventButton.Size = new Size(80);
            _bonusView.Size = new Size(300, 60);
            _numberKeypad.Size = new Size(320, 340);
        }

        public override void Arrange()
        {
            base.Arrange();

            var bounds = RenderBounds;
            // Only the horizontal centre is used, and it lines up the scroll view, the level
            // button and the keypad.
            var scrollCenter = bounds.Center.ToVector2();
            var scrollBoundHeight = _scrollView.Size.Height + 10;

            // _scrollView's origin is (0.5, 1.0).
            _scrollView.Position = new Vector2(scrollCenter.X, Size.Height - 85);

            // collectibleView's origin is (0.5, 1.0), so we need to position
            // the last collectibleView to be completely visible within the
            // _scrollView.RenderBounds.
            var y = _scrollView.Size.Height + 19.5f;  // NOTE: Unknown why 19.5 is required to fit.

            // Snap point i sits at i slots of offset, while view i sits at y = scroll height +
            // 19.5 + i slots. Snapping to point i therefore brings view i to the bottom of the
            // viewport. With a slot of 925, view 1 is at 1859.5 and snap point 1 is at 925.
            var snapPoints = new List<SnapPoint>();
            var scrollViewRect = _scrollView.RenderBounds;
            var scrollViewCenter = scrollViewRect.Center.ToVector2();

            for (var index = 0; index < _collectibleViews.Count; index++)
            {
                var collectibleView = _collectibleViews[index];
                collectibleView.Position = new Vector2(scrollViewCenter.X, y);

                snapPoints.Add(new SnapPoint(scrollViewCenter.X, scrollBoundHeight * index));

                y += scrollBoundHeight;
            }

            // The snap points are rebuilt on every Arrange, so they follow any change in page
            // height.
            _scrollView.SnapPoints = snapPoints;

            // The term pushes the button down by its origin fraction of its height plus 6. With
            // height 65 and an origin Y of 0.5, (int)(71 * 0.5) = 35, so the centre lands at
            // Size.Height - 53.
            _levelButton.Position = new Vector2(scrollCenter.X, (Size.Height - 88) + (int)((_levelButton.Size.Height + 6) * _levelButton.Origin.Y));

            // The corner buttons sit 60 units inside the safe area. Progress and statistics go on
            // the right, daily and event on the left, in rows at 75 and 190.
            var safeAreaMargin = GetSafeAreaMargin();
            var frontEdgeX = safeAreaMargin.Left + 60;
            var backEdgeX = Size.Width - safeAreaMargin.Right - 60;

            _progressButton.Position = new Vector2(backEdgeX, 75);
            _statsButton.Position = new Vector2(backEdgeX, 190);
            _dailyButton.Position = new Vector2(frontEdgeX, 75);
            _eventButton.Position = new Vector2(frontEdgeX, 190);

            // The bonus label starts on the level button, and ShowBonusNotification slides it
            // upward from there.
            _bonusView.Position = _levelButton.Position;
            // The keypad's origin is its bottom centre, so it sits 5 units above the top of the
            // level button.
            _numberKeypad.Position = new Vector2(scrollCenter.X, _levelButton.Bounds.Top - 5);

            // Re-aims the arrow, because the control it points at may have moved in this pass.
            ArrangeArrowPointer();
        }

        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);
            // Without this call no _gameTimer callback would fire, such as the delayed arrow or a
            // delayed scroll.
            _gameTimer.Update(gameTime);
        }

        public override void OnNavigatedTo(FlipViewNavigationEventArgs navigationEventArgs)
        {
            base.OnNavigatedTo(navigationEventArgs);

            HasFocus = true;

            // Refocuses the view of the section that was selected before leaving, if there is one.
            var collectibleView = GetCollectibleView(_selectedSection);

            if (collectibleView != null)
            {
                collectibleView.Focus(true);
            }

            // The progress button's visibility is touched only when it disagrees with demo mode.
            // Visible equal to demo-enabled means it is shown in demo mode or hidden outside it,
            // so Hide or Show flips it.
            if (_progressButton.Visible == Settings.Instance.IsDemoModeEnabled)
            {
                if (Settings.Instance.IsDemoModeEnabled)
                {
                    _progressButton.Hide();
                }
                else
                {
                    _progressButton.Show();
                }
            }

            // Refreshes the level and progress buttons first, then the daily and event buttons.
            UpdateState();
            UpdateChallengeButtons();

            MatchSolitaire.Analytics.AnalyticsManager.Instance.NavigateTo("MainScreen");
        }

        public override void OnNavigatedFrom()
        {
            base.OnNavigatedFrom();

            HasFocus = false;

            var collectibleView = GetCollectibleView(_selectedSection);

            if (collectibleView != null)
            {
                collectibleView.Focus(false);
            }

            // Hides any open instructions and queues a collectible the player picked by scrolling,
            // before the page loses focus.
            ClearTutorialState();

            QueueCollectibleIfChanged();
        }

        private void Settings_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Of the setting changes, only the dark mode switch needs this page's colours applied
            // again.
            if (e.PropertyName == nameof(Settings.DarkMode))
            {
                ApplyThemeMode();
            }
        }

        private void ScrollView_ScrolledToSnapPoint(object sender, ScrolledToSnapPointEventArgs e)
        {
            // A snap index maps straight to a section index, because Load and Arrange build views
            // and snap points in section order.
            if (Journey.Main.TryGetSectionByIndex(e.SnapIndex, out var section))
            {
                if (section != _selectedSection)
                {
                    // Unfocuses the old section's view before focusing the new one. A null
                    // _selectedSection simply gives no view to unfocus.
                    var deselecteeCollectibleView = GetCollectibleView(_selectedSection);

                    if (deselecteeCollectibleView != null)
                    {
                        deselecteeCollectibleView.Focus(false);
                    }

                    _selectedSection = section;

                    // A scroll started by the code cleared the flag, so only the player's own
                    // scrolls mark a section change for QueueCollectibleIfChanged.
                    if (_isUserChangingSection)
                    {
                        _didUserChangeSection = true;
                    }

                    var selecteeCollectibleView = GetCollectibleView(section);

                    if (selecteeCollectibleView != null)
                    {
                        selecteeCollectibleView.Focus(true);
                    }
                }

                // Runs even when the section did not change, so the level button stays current
                // after a snap.
                UpdateState();
            }

            // Reset after every event, including an index that maps to no section, so the next
            // scroll counts as the player's again.
            _isUserChangingSection = true;
        }

        private async Task LevelButton_LongPressed()
        {
            // The first long press ever records the hint as seen and closes the instructions that
            // explained it.
            if (!HintFlags.HasLongPressedLevelButton)
            {
                HintFlags.HasLongPressedLevelButton.Value = true;
                ClearTutorialState();
            }

            // Awaits until the keypad closes. The text handler may have disabled the level button
            // in the meantime, so it is re-enabled below.
            await _numberKeypad.ShowAsync();

            _levelButton.Enabled = true;

            var journey = Journey.Main;
            var levelIndex = _numberKeypad.Value;

            // Only levels 1 through FurthestLevelIndex are accepted; 0 or any number past that
            // falls back to the furthest level. With furthest 42, typing 17 selects level 17 and
            // typing 99 selects 42.
            if (levelIndex > 0 && levelIndex <= journey.FurthestLevelIndex)
            {
                journey.SetCurrentLevelIndex(levelIndex);
            }
            else
            {
                journey.SetCurrentLevelIndex(journey.FurthestLevelIndex);
            }

            UpdateState();
        }

        private void NumberKeypad_TextChanged(object sender, string text)
        {
            // Shows the digits as they are typed, or an underscore placeholder when nothing has
            // been typed yet.
            if (text.Length > 0)
            {
                _levelButton.Text = LocalizableString.Formattable($"LEVEL {text}");
            }
            else
            {
                _levelButton.Text = LocalizableString.Formattable($"LEVEL {'_'}");
            }

            // Clears the difficulty caption, since it described the level shown before typing
            // began.
            _levelButton.Caption = null;

            var levelIndex = _numberKeypad.Value;
            // Disables the button while the typed number is past the furthest level. With furthest
            // 42, typing 50 disables it and typing 5 enables it again.
            _levelButton.Enabled =
                levelIndex <= Journey.Main.FurthestLevelIndex;
        }

        private void LevelButton_Tapped()
        {
            var journey = Journey.Main;

            // An index past the final level is the game-over state: a tap boosts stars and keeps
            // the button usable instead of starting a level.
            if (journey.CurrentLevelIndex > journey.FinalLevelIndex)
            {
                StartScene.BoostStars();
                _levelButton.Enabled = true;
                return;
            }

            // On the first tap ever, clears _gameTimer, where UpdateTutorialState schedules the
            // first arrow, and hides the arrow.
            if (!HintFlags.HasTappedLevelButton)
            {
                HintFlags.HasTappedLevelButton.Value = true;
                _gameTimer.Clear();
                StopArrowPointer();
            }

            // Coins won from this run animate out of the level button.
            _rewardSourceControl = _levelButton;

            // Queues any collectible the player chose by scrolling before the journey starts.
            QueueCollectibleIfChanged();

            SafeAsync.Invoke(StartScene.StartJourney());
            // Starts the journey without awaiting it, then scrolls back toward the furthest
            // section. The button stays disabled until UpdateState or the keypad handlers enable
            // it again.
            ScrollToFurthestSection();

            _levelButton.Enabled = false;
        }

        private void QueueCollectibleIfChanged()
        {
            // Queues at most once per change, because the flag is cleared whether or not the
            // collectible was unlocked.
            if (_didUserChangeSection)
            {
                var collectibleView = GetCollectibleView(_selectedSection);

                if (collectibleView != null &&
                    collectibleView.Collectible.IsUnlocked)
                {
                    CollectibleSelector.Instance.QueueNextCollectible(
                        collectibleView.Collectible);
                }

                _didUserChangeSection = false;
            }
        }

        private async Task DailyButton_Tapped()
        {
            // Ignores taps while any instructions are on screen.
            if (StartScene.IsInstructionsVisible)
            {
                return;
            }

            var journey = Journey.Main;

            // Below level 20 the tap only explains the unlock, and the button keeps its Enabled
            // state.
            if (journey.FurthestLevelIndex < 20)
            {
                await StartScene.ShowInstructionsAsync(
                    LocalizableString.Formattable($"COMPLETE LEVEL {20} TO UNLOCK THE DAILY CHALLENGE!"));

                return;
            }

            if (!HintFlags.HasPlayedDailyChallenge)
            {
                HintFlags.HasPlayedDailyChallenge.Value = true;
            }

            // Coins from the daily challenge animate out of this button. It stays disabled until
            // UpdateDailyButton enables it again.
            _rewardSourceControl = _dailyButton;
            _dailyButton.Enabled = false;

            // On the first daily play, two instruction screens are shown one after the other, each
            // awaited before the next.
            if (!HintFlags.HasShownDailyChallengeHint)
            {
                HintFlags.HasShownDailyChallengeHint.Value = true;

                await StartScene.ShowInstructionsAsync(
                    LocalizableString.Localize(
                        "THE DAILY CHALLENGE STARTS OFF EASY ON MONDAY AND GETS HARDER THROUGHOUT THE WEEK!"),
                    buttonText: LocalizableString.Localize("GOT IT"));

                await StartScene.ShowInstructionsAsync(
                    LocalizableString.Localize("WIN MULTIPLE DAYS IN A ROW FOR A BIGGER BONUS!"),
                    buttonText: LocalizableString.Localize("LET'S PLAY!"));
            }

            var series = _dailyButton.Series;

            // A series that is not current is reset first, so the IsComplete test below and
            // StartSeries work on the fresh series.
            if (!series.IsCurrent)
            {
                series.Reset();
            }

            // A finished series opens the completion scene, which is not awaited, instead of
            // starting another game.
            if (series.IsComplete)
            {
                var dailyChallengeCompleteScene = new DailyChallengeCompleteScene(Scene.Game);
                SafeAsync.Invoke(dailyChallengeCompleteScene.ShowAsync());
            }
            else
            {
                StartScene.StartSeries(series);
            }
        }

        private async Task ProgressButton_Tapped()
        {
            var journey = Journey.Main;

            // TryGetSectionInfo fails when there is no section at the snap index or no furthest
            // section. The first case below handles a locked section the player scrolled to.
            if (TryGetSectionInfo(
                    out var selectedSection, out var selectedSectionIndex,
                    out var furthestSection, out var furthestSectionIndex))
            {
                if (selectedSection.IsLocked)
                {
                    // This scroll is started by the code, so the snap event it raises is not
                    // counted as the player changing section.
                    _isUserChangingSection = false;
                    _scrollView.ScrollToSnapPoint(furthestSectionIndex, TimeSpan.FromSeconds(0.5));

                    if (!HintFlags.HasShownProgressButtonHint.Value)
                    {
                        ClearTutorialState();
                    }
                }
                else if (journey.CurrentLevelIndex != journey.FurthestLevelIndex)
                {
                    journey.SetCurrentLevelIndex(journey.FurthestLevelIndex);
                    ClearTutorialState();
                    UpdateState();
                }
                else if (furthestSection.TryGetProgress(out var collectibleId, out var uncompletedLevel, out var levelsToComplete))
                {
                    var collectibleTheme = Theme.CollectibleThemes[collectibleId];

                    await StartScene.ShowInstructionsAsync(
                        LocalizableString.Formattable($"COMPLETE LEVEL {uncompletedLevel + levelsToComplete - 1} TO UNLOCK {collectibleTheme.Name}!"));
                }
                else if (!HintFlags.HasShownProgressButtonHint.Value)
                {
                    ClearTutorialState();
                }
            }
            else if (journey.FurthestLevelIndex > journey.FinalLevelIndex &&
                     journey.CurrentLevelIndex <= journey.FinalLevelIndex)
            {
                journey.SetCurrentLevelIndex(journey.FinalLevelIndex + 1);
                ClearTutorialState();
                UpdateState();
            }
        }

        private async Task StatsButton_Tapped()
        {
            await StartScene.ShowStatisticsView();
        }

        private async Task EventButton_Tapped()
        {
            // The team event hint counts as shown once the player opens the event, so
            // UpdateTutorialState stops suggesting it.
            if (!HintFlags.HasShownTeamEventHint)
            {
                HintFlags.HasShownTeamEventHint.Value = true;
            }

            await StartScene.ShowEventView();

            // Refreshes the button after the event view closes and enables it again.
            _eventButton.UpdateState();
            _eventButton.Enabled = true;
        }

        private void Collectible_Tapped(CollectibleView collectibleView)
        {
            // While instructions are showing, a tap on a collectible only dismisses them.
            if (StartScene.VisibleInstructionsText != null)
            {
                StartScene.HideInstructions();

                // HACK: Make sure the collectible didn't hijack this tap to run another animation.
                collectibleView.SuppressTapGesture();
            }

            // Boosts stars only for an unlocked collectible that is not already animating.
            if (collectibleView.IsUnlocked && !collectibleView.IsAnimating)
            {
                StartScene.BoostStars();
            }
        }

        private void Collectible_LongPressed(CollectibleView collectibleView)
        {
            // Works on the currently selected section, and only when that section has subsections
            // and its own collectible is unlocked.
            var section = _selectedSection;

            if (section != null)
            {
                if (section.HasSubsections && section.Collectible.IsUnlocked)
                {
                    // Given the collectible name, we can lookup the index of the subsection that has
                    // the collectible.

                    var startIndex = 0;

                    foreach (var subsection in section.Subsections)
                    {
                        if (collectibleView.CollectibleTheme.CollectibleId == subsection.Collectible.Id)
                        {
                            break;
                        }

                        startIndex++;
                    }

                    // Next try and retrieve the next subsection collectible and ensure
                    // it's unlocked.

                    Collectible collectible = null;

                    // Steps forward at most Length times. The index Length means the section's own
                    // collectible, and anything past it wraps to 0. With 3 subsections showing
                    // subsection 1, it tries subsection 2, then the section collectible, then
                    // subsection 0, stopping at the first unlocked one.
                    for (var subsectionIndex = 0; subsectionIndex < section.Subsections.Length; subsectionIndex++)
                    {
                        startIndex++;

                        if (startIndex == section.Subsections.Length)
                        {
                            collectible = section.SectionCollectible;
                        }
                        else
                        {
                            if (startIndex > section.Subsections.Length)
                            {
                                startIndex = 0;
                            }

                            collectible = section.Subsections[startIndex].Collectible;
                        }

                        if (collectible.IsUnlocked)
                        {
                            break;
                        }
                    }

                    // Shows the found collectible in this view and marks a section change, so
                    // QueueCollectibleIfChanged acts on this section later.
                    if (collectible != null && collectible.IsUnlocked)
                    {
                        // Now alter the collectible's theme and animate it.

                        var collectibleTheme = Theme.CollectibleThemes[collectible.Id];
                        collectibleView.CollectibleTheme = collectibleTheme;
                        collectibleView.AutostartAnimation();
                        _didUserChangeSection = true;
                    }
                }
            }
        }

        private async Task Collectible_ShowQuote(CollectibleView collectibleView)
        {
            // A null quote shows nothing. Otherwise the quote closes by itself after 5 seconds.
            var quote = collectibleView.CollectibleTheme.GetNextQuote();

            if (quote != null)
            {
                await StartScene.ShowInstructionsAsync(
                    text: quote,
                    closeAfter: TimeSpan.FromSeconds(5));
            }
        }

        private void GameClient_ProgressSynced(object sender, EventArgs args)
        {
            // The level index is synced even when the page is unfocused. OnNavigatedTo refreshes
            // the rest when the page comes back into view.
            Journey.Main.SyncLevelIndex();

            if (HasFocus)
            {
                // Scrolls to a new furthest section first, then refreshes both button groups.
                ScrollToFurthestSection();
                UpdateState();
                UpdateChallengeButtons();
            }
        }

        public void OnResume()
        {
            // Refreshes the same buttons as OnNavigatedTo, but leaves focus and tutorial state
            // alone.
            UpdateState();
            UpdateChallengeButtons();
        }

        private void UpdateState()
        {
            var journey = Journey.Main;
            // Parses as (_selectedSection?.IsEnabled ?? true) ? ... : ..., so no section or an
            // enabled one shows the current level. A disabled section shows the level before its
            // start, so a section starting at 61 shows LEVEL 60.
            var levelIndex = _selectedSection?.IsEnabled ?? true ? journey.CurrentLevelIndex : (_selectedSection.StartLevelIndex - 1);

            // Past the final level the button reads GAME OVER and stays enabled, because tapping
            // it boosts stars.
            if (levelIndex <= journey.FinalLevelIndex)
            {
                _levelButton.Text = LocalizableString.Formattable($"LEVEL {levelIndex}");
                _levelButton.Caption = journey.GetDifficultyLevelDescription(levelIndex);

                var difficultyLevel = journey.GetDifficultyLevel(levelIndex);

                if (difficultyLevel.HasValue)
                {
                    _levelButton.CaptionColor = Theme.DifficultyColors[difficultyLevel.Value];
                }
                else
                {
                    _levelButton.CaptionColor = Theme.NormalTextColor;
                }

                // Levels past the furthest one reached are shown but cannot be started.
                _levelButton.Enabled = levelIndex <= journey.FurthestLevelIndex;
            }
            else
            {
                _levelButton.Text = LocalizableString.Localize("GAME OVER");
                _levelButton.Caption = null;
                _levelButton.Enabled = true;
            }

            if (journey.TryGetSection(journey.FurthestLevelIndex, out var furthestSection))
            {
                if (furthestSection.TryGetProgress(out var collectibleId, out var uncompletedLevel, out var levelsToComplete))
                {
                    var collectibleTheme = ThemeManager.Instance.CollectibleThemes[collectibleId];
                    _progressButton.OverlayImage = collectibleTheme.PrimaryTexture;

                    var levelsCompleted = levelsToComplete;

                    if (levelsCompleted > 0)
                    {
                        // The fraction of the current run already done. With furthest 33,
                        // uncompletedLevel 31 and levelsToComplete 5 it is 2 / 5 = 0.4, and the
                        // zero check keeps the value at 0 rather than an infinite float result.
                        var percentComplete = (float)(journey.FurthestLevelIndex - uncompletedLevel) / levelsCompleted;
                        _progressButton.PercentComplete = percentComplete;
                    }
                    else
                    {
                        _progressButton.PercentComplete = 0;
                    }

                    _progressButton.Visible = true;
                }
                else
                {
                    // A furthest section with no further progress to report shows the trophy
                    // texture.
                    _progressButton.PercentComplete = 0;
                    _progressButton.OverlayImage = Theme.TrophyTexture;
                    _progressButton.Visible = true;
                }
            }
            else
            {
                // With no furthest section at all, the button shows the final trophy collectible.
                _progressButton.PercentComplete = 0;
                _progressButton.OverlayImage =
                    Theme.CollectibleThemes[CollectibleId.FinalTrophy].PrimaryTexture;
                _progressButton.Visible = true;
            }

            _dailyButton.UpdateState();
            _eventButton.UpdateState();

            // Selecting a section that does not hold the furthest level counts as having scrolled
            // to a collectible, so that hint is marked done and the instructions are closed.
            if (_selectedSection != null &&
                !_selectedSection.ContainsLevel(Journey.Main.FurthestLevelIndex) &&
                !HintFlags.HasScrolledToCollectible)
            {
                HintFlags.HasScrolledToCollectible.Value = true;
                ClearTutorialState();
            }

            // Statistics appear from level 26 on, and never in demo mode.
            if (journey.FurthestLevelIndex >= 26 && !Settings.Instance.IsDemoModeEnabled)
            {
                _statsButton.Show();
            }
            else
            {
                _statsButton.Hide();
            }
        }

        public async Task UpdateTutorialState(NavigationMode navigationMode = NavigationMode.Back)
        {
            // Shows nothing while instructions are already on screen or while the page lacks
            // focus.
            if (StartScene.IsInstructionsVisible || !HasFocus)
            {
                return;
            }

            var levelIndex = Journey.Main.FurthestLevelIndex;

            if (!HintFlags.HasTappedLevelButton)
            {
                // Before the first tap on the level button, its arrow appears after 0.75 seconds
                // through _gameTimer, 35 units above its centre. A first tap clears that timer.
                _gameTimer.DelaySeconds(0.75, () => PointAtControl(_levelButton, new Vector2(0, -35)));
            }
            else if (levelIndex >= 6 && levelIndex != 5)
            {
                // Show introduction hints next.
                if (!HintFlags.HasIntroducedProgressHint)
                {
                    // The progress introduction needs both a selected and a furthest section. If
                    // either is missing, nothing in this chain is shown on this call.
                    if (TryGetSectionInfo(
                            out var selectedSection, out var selectedSectionIndex,
                            out var furthestSection, out var furthestSectionIndex))
                    {
                        if (furthestSection.TryGetProgress(out var collectibleId, out var uncompletedLevel, out var levelsToComplete))
                        {
                            HintFlags.HasIntroducedProgressHint.Value = true;
                            var collectibleTheme = Theme.CollectibleThemes[collectibleId];
                            PointAtControl(_progressButton, new Vector2(-35, 35));
                            await StartScene.ShowInstructionsAsync(
                                LocalizableString.Formattable($"COMPLETE LEVEL {uncompletedLevel + levelsToComplete - 1} TO UNLOCK {collectibleTheme.Name}!"),
                                new Vector2(0, 70));
                            StopArrowPointer();
                            return;
                        }
                    }
                }
                else if (!HintFlags.HasIntroducedDailyHint && _dailyButton.Visible)
                {
                    HintFlags.HasIntroducedDailyHint.Value = true;

                    // The daily flag is set even past level 20, where there is no unlock message
                    // left to show, and the call then goes on to the game hints.
                    if (Journey.Main.FurthestLevelIndex <= 20)
                    {
                        PointAtControl(_dailyButton, new Vector2(35, 35));
                        await StartScene.ShowInstructionsAsync(
                            LocalizableString.Formattable($"COMPLETE LEVEL {20} TO UNLOCK THE DAILY CHALLENGE!"),
                            new Vector2(0, 70));
                        StopArrowPointer();
                        return;
                    }
                }
                else if (!HintFlags.HasIntroducedTeamEventHint && _eventButton.Visible)
                {
                    HintFlags.HasIntroducedTeamEventHint.Value = true;

                    if (Journey.Main.FurthestLevelIndex <= 50)
                    {
                        PointAtControl(_eventButton, new Vector2(25, 25));

                        // In portrait the message is moved 140 units down; in landscape it stays
                        // unmoved.
                        var offset = LayoutMetrics.Current.IsLandscape ? Vector2.Zero : new Vector2(0, 140);

                        await StartScene.ShowInstructionsAsync(
                            LocalizableString.Formattable($"COMPLETE LEVEL {50} TO UNLOCK THE TEAM EVENT!"),
                            offset);
                        StopArrowPointer();
                        return;
                    }
                }
            }

            // Game hints are shown only when coming back to this page, which is the default
            // navigation mode.
            if (navigationMode != NavigationMode.Back)
            {
                return;
            }

            // After this point, show game hints.
            if (!HintFlags.HasShownTeamEventHint &&
                levelIndex > 20 &&
                EventManager.Instance.IsEnabled &&
                _eventButton.Visible)
            {
                PointAtControl(_eventButton, new Vector2(35));

                var offset = LayoutMetrics.Current.IsLandscape ? Vector2.Zero : new Vector2(0, 200);

                await StartScene.ShowInstructionsAsync(
                    LocalizableString.Localize("PLAY THE TEAM EVENT FOR A CHANCE TO WIN THE JACKPOT!"),
                    offset);
                StopArrowPointer();
            }
            else if (!HintFlags.HasPlayedDailyChallenge &&
                     levelIndex > 20 &&
                     !DailyChallenge.Instance.IsComplete &&
                     _dailyButton.Visible)
            {
                PointAtControl(_dailyButton, new Vector2(35));
                await StartScene.ShowInstructionsAsync(
                    LocalizableString.Localize("PLAY THE DAILY CHALLENGE TO WIN EXTRA COINS!"),
                    new Vector2(0, 70));
                StopArrowPointer();
            }
            else if (!HintFlags.HasShownTitlePage &&
                     levelIndex > 30)
            {
                // Aims at the page's left edge, 55% down. The head sits 15 units left of that
                // point and the arrow 25 units right of the head, so it points left from 10 units
                // inside the edge.
                PointAtControl(this, new Vector2(25, 0), new Vector2(-15, 0), new Origin(0.0f, 0.55f));
                await StartScene.ShowInstructionsAsync(
                    LocalizableString.Localize("SWIPE OVER TO CONTACT ME OR JOIN THE COMMUNITY!") + "\r\n" +
                    LocalizableString.Localize("I'D LOVE TO HEAR FROM YOU!"));
                StopArrowPointer();
            }
            else if (!HintFlags.IsLevelsPageIntroComplete &&
                     levelIndex >= 35)
            {
                PointAtControl(this, new Vector2(-25, 0), new Vector2(15, 0), new Origin(1.0f, 0.55f));
                await StartScene.ShowInstructionsAsync(
                    LocalizableString.Localize("YOU CAN SWIPE OVER TO CHOOSE YOUR OWN DIFFICULTY IF YOU PREFER! YOUR CHOICE!"));
                StopArrowPointer();
            }
            else if (!HintFlags.HasScrolledToCollectible &&
                     levelIndex > 40)
            {
                // Resetting HasShownProgressButtonHint afterwards lets the progress button hint
                // follow on a later call.
                PointAtControl(_levelButton, new Vector2(0, -80), new Vector2(0, 0));
                await StartScene.ShowInstructionsAsync(
                    LocalizableString.Localize("SWIPE DOWN TO VISIT YOUR UNLOCKED CHARACTERS!"),
                    new Vector2(0, 25));
                StopArrowPointer();
                HintFlags.HasShownProgressButtonHint.Value = false;
            }
            else if (!HintFlags.HasShownProgressButtonHint &&
                     Journey.Main.CurrentLevelIndex != Journey.Main.FurthestLevelIndex)
            {
                PointAtControl(_progressButton, new Vector2(-35, 35));
                await StartScene.ShowInstructionsAsync(
                    LocalizableString.Localize("TAP THE PROGRESS BUTTON TO RETURN TO YOUR CURRENT LEVEL!"),
                    new Vector2(0, 70));
                StopArrowPointer();
                HintFlags.HasShownProgressButtonHint.Value = true;
                HintFlags.HasIntroducedProgressHint.Value = true;
            }
            else if (!HintFlags.HasShownStorePage &&
                     levelIndex >= 55)
            {
                // Aims at a point 35 units above the top centre of the daily button, with a
                // non-zero head offset, which UpdateDailyButton relies on.
                PointAtControl(_dailyButton, new Vector2(5, 25), new Vector2(7, -35), new Origin(0.5f, 0.0f));
                await StartScene.ShowInstructionsAsync(
                    LocalizableString.Localize("TAP YOUR COINS TO SHOP FOR MORE!"),
                    new Vector2(0, 50));
                StopArrowPointer();
            }
        }

        private void ClearTutorialState()
        {
            // Only hides the instructions; the arrow is hidden separately by StopArrowPointer.
            StartScene.HideInstructions();
        }

        public void UpdateChallengeButtons()
        {
            UpdateDailyButton();
            UpdateEventButton();
        }

        public void UpdateDailyButton()
        {
            _dailyButton.UpdateState();

            var journey = Journey.Main;

            // The button appears from level 11 but is active only from level 20, and is never
            // shown in demo mode.
            if (journey.FurthestLevelIndex >= 11 &&
                !MatchSolitaire.ViewModel.Settings.Instance.IsDemoModeEnabled)
            {
                _dailyButton.IsActive = journey.FurthestLevelIndex >= 20;
                _dailyButton.Show();
            }
            else if (_dailyButton.Visible)
            {
                _dailyButton.Hide();

                // When the button is hidden while the arrow points at it with no head offset, the
                // hint's instructions are closed. A hint with a head offset, such as the one aimed
                // above the button, is left open.
                if (_pointAtControl == _dailyButton)
                {
                    if (_pointAtHeadOffset == default)
                    {
                        ClearTutorialState();
                    }
                }
            }

            // Always re-enabled here, undoing the disable in DailyButton_Tapped.
            _dailyButton.Enabled = true;
        }

        public void UpdateEventButton()
        {
            _eventButton.UpdateState();
            _eventButton.Enabled = true;

            // Needs level 26, events enabled and demo mode off; otherwise the button is hidden.
            if (Journey.Main.FurthestLevelIndex >= 26 &&
                EventManager.Instance.IsEnabled &&
                !MatchSolitaire.ViewModel.Settings.Instance.IsDemoModeEnabled)
            {
                _eventButton.Show();
            }
            else
            {
                _eventButton.Hide();
            }
        }

        private CollectibleView GetCollectibleView(JourneySection section)
        {
            // A null section or one missing from the map both give null, so callers check only for
            // null.
            if (section == null)
            {
                return null;
            }

            if (!_sectionCollectibleViews.TryGetValue(section, out var collectibleView))
            {
                collectibleView = null;
            }

            return collectibleView;
        }

        /// <summary>
        /// The cast throws InvalidCastException when this page is hosted by any other scene type.
        /// </summary>
        private JourneyStartScene StartScene => (JourneyStartScene)Scene;

        public int GetSelectedSectionIndex()
        {
            // Snap point indexes equal section indexes, so this is also the selected section's
            // index.
            return _scrollView.SnapPointIndex;
        }

        /// <summary>
        /// Walks the sections up to and including the first furthest one. The saved index is kept
        /// only if it comes no later than that section, so a saved 7 with the furthest at 4 selects
        /// section 4.
        /// </summary>
        public void ScrollToSelectedSection()
        {
            var journey = Journey.Main;
            var desiredSectionIndex = Settings.Instance.SelectedSectionIndex;
            JourneySection selectedSection = null;
            JourneySection furthestSection = null;
            var sectionIndex = 0;

            foreach (var section in journey.Sections)
            {
                if (sectionIndex == desiredSectionIndex)
                {
                    selectedSection = section;
                }

                furthestSection = section;

                if (section.IsFurthest)
                {
                    if (selectedSection == null)
                    {
                        selectedSection = section;
                        desiredSectionIndex = sectionIndex;
                    }

                    break;
                }

                sectionIndex++;
            }

            // Sets the index directly with no animation, marking the scroll as one started by the
            // code.
            _isUserChangingSection = false;
            _scrollView.SnapPointIndex = desiredSectionIndex;
            _selectedSection = selectedSection;
            // When no section is furthest, the loop finishes with sectionIndex equal to the
            // section count and the last section as furthestSection.
            _furthestSectionIndex = sectionIndex;
            _furthestCollectibleId = furthestSection != null ?
                furthestSection.CollectibleId :
                CollectibleId.None;
        }

        public async Task ScrollToFurthestSectionAsync()
        {
            var duration = ScrollToFurthestSection();

            // Awaits the scroll through _gameTimer, and returns at once when no animated scroll
            // was started.
            if (duration != TimeSpan.Zero)
            {
                await _gameTimer.DelayAsync(duration);
            }
        }

        /// <summary>
        /// Scroll modestly to the furthest section after a short delay.
        /// </summary>
        public TimeSpan ScrollToFurthestSection()
        {
            return ScrollToFurthestSection(TimeSpan.FromMilliseconds(250), TimeSpan.FromSeconds(2));
        }

        /// <summary>
        /// Scroll modestly to the furthest section after a specified delay.
        /// </summary>
        /// <param name="delay">The amount of time to wait before scrolling.</param>
        /// <param name="requestedDuration">The desired time to scroll.</param>
        /// <returns>
        /// The duration of the scroll, or zero if no animated scroll was started.
        /// </returns>
        public TimeSpan ScrollToFurthestSection(TimeSpan delay, TimeSpan requestedDuration)
        {
            var duration = TimeSpan.Zero;
            var journey = Journey.Main;
            // The level index is synced first, so IsFurthest reflects the latest progress.
            journey.SyncLevelIndex();

            JourneySection furthestSection = null;
            var furthestSectionIndex = 0;
            var furthestCollectibleId = CollectibleId.None;

            foreach (var section in journey.Sections)
            {
                if (section.IsFurthest)
                {
                    furthestSection = section;
                    furthestCollectibleId = section.CollectibleId;
                    break;
                }

                furthestSectionIndex++;
            }

            // When no section is furthest, the index is clamped to the last section while
            // furthestSection stays null.
            if (furthestSectionIndex >= journey.Sections.Count)
            {
                furthestSectionIndex = journey.Sections.Count - 1;
            }

            if (furthestSectionIndex != _furthestSectionIndex)
            {
                // The first call jumps without animating. Later changes wait delay and then
                // animate over requestedDuration, so with the defaults a move from section 2 to 3
                // starts after 250 ms and returns 2 s.
                if (_furthestSectionIndex < 0)
                {
                    _isUserChangingSection = false;
                    _scrollView.SnapPointIndex = furthestSectionIndex;
                }
                else
                {
                    _gameTimer.Delay(delay, () =>
                    {
                        _isUserChangingSection = false;
                        _scrollView.ScrollToSnapPoint(furthestSectionIndex, requestedDuration);
                    });

                    duration = requestedDuration;
                }

                // The new furthest section becomes the selected one, and its view plays its
                // animation.
                _selectedSection = furthestSection;
                var furthestCollectibleView = _collectibleViews[furthestSectionIndex];
                OnCollectibleViewUnlocked(furthestCollectibleView);
            }
            else if (furthestSection != null && furthestCollectibleId != _furthestCollectibleId)
            {
                var collectibleView = _collectibleViews[furthestSectionIndex];
                collectibleView.CollectibleTheme = Theme.CollectibleThemes[furthestSection.CollectibleId];
                OnCollectibleViewUnlocked(collectibleView);
            }

            // Recording these here makes the next call do nothing while progress stays the same.
            _furthestSectionIndex = furthestSectionIndex;
            _furthestCollectibleId = furthestCollectibleId;

            return duration;
        }

        private void OnCollectibleViewUnlocked(CollectibleView collectibleView)
        {
            collectibleView.AutostartAnimation();
        }

        private bool TryGetSectionInfo(
            out JourneySection selectedSection, out int selectedSectionIndex,
            out JourneySection furthestSection, out int furthestSectionIndex)
        {
            var journey = Journey.Main;
            selectedSection = null;
            // The selected index comes from the scroll view, not from _selectedSection.
            selectedSectionIndex = _scrollView.SnapPointIndex;
            furthestSection = null;
            furthestSectionIndex = 0;

            var sectionIndex = 0;

            foreach (var section in journey.Sections)
            {
                if (sectionIndex == selectedSectionIndex)
                {
                    selectedSection = section;
                }

                // The loop does not stop at the first match, so when several sections report
                // IsFurthest the last one wins.
                if (section.IsFurthest)
                {
                    furthestSectionIndex = sectionIndex;
                    furthestSection = section;
                }

                sectionIndex++;
            }

            // Succeeds only when both sections are found.
            return selectedSection != null && furthestSection != null;
        }

        private void ApplyThemeMode()
        {
            _levelButton.ForegroundColor = Theme.NormalTextColor;

            // Each round button applies its own theme colours.
            _progressButton.ApplyThemeMode();
            _statsButton.ApplyThemeMode();
            _dailyButton.ApplyThemeMode();
            _eventButton.ApplyThemeMode();

            _bonusView.ForegroundColor = Theme.NormalTextColor;
        }

        public TimeSpan DoCollectCoinRewardAnimation(Reward reward)
        {
            // The source stays as set by the last level or daily tap, while team event rewards
            // always come from the event button.
            var sourceControl = _rewardSourceControl ?? _levelButton;

            if (reward.Source == RewardSource.TeamEvent)
            {
                sourceControl = _eventButton;
            }

            // No control is passed to point at when the source is the daily button; other sources
            // are passed on unchanged.
            var pointAtControl = sourceControl == _dailyButton ? null : sourceControl;

            // The delay comes from the scene's animation and is returned unchanged, after the
            // optional bonus text is started.
            var delay = StartScene.DoCollectCoinRewardAnimation(reward, sourceControl, pointAtControl);

            if (reward.Text != null)
            {
                ShowBonusNotification(reward.Text);
            }

            return delay;
        }

        private void ShowBonusNotification(string text)
        {
            _bonusView.Text = text;
            // The label slides 250 units upward over one second with a cubic ease-out, and one of
            // this animation's callbacks makes it visible.
            _bonusView.TranslateFromDelta(Vector2.Zero, new Vector2(0, -250), TimeSpan.Zero, TimeSpan.FromMilliseconds(1000), () =>
            {
                _bonusView.Visible = true;
            }, null, new CubicEase(EasingMode.EaseOut));
            // A fade from 1 to 0 follows with its own timings, and its callback hides the label
            // again.
            _bonusView.FadeFrom(1, 0, TimeSpan.FromMilliseconds(1250), TimeSpan.FromMilliseconds(500), null, () =>
            {
                _bonusView.Visible = false;
            }, new CubicEase(EasingMode.None));
        }

        public void PointAtControl(Control control, Vector2 tailOffset = default, Vector2 headOffset = default, Origin? origin = null)
        {
            // The sprite target is cleared so a control target takes over in ArrangeArrowPointer.
            _pointAtControl = control;
            _pointAtSprite = null;
            _pointAtTailOffset = tailOffset;
            _pointAtHeadOffset = headOffset;

            if (origin == null)
            {
                _pointAtOrigin = Origin.Center;
            }
            else
            {
                _pointAtOrigin = origin.Value;
            }

            // A null control stops the arrow, after the offsets and origin have already been
            // stored.
            if (control == null)
            {
                StopArrowPointer();
                return;
            }

            // Positions the arrow before showing it, so it never appears at a stale spot.
            ArrangeArrowPointer();

            _arrowSprite.IsVisible = true;
            _arrowSprite.StartPointAnimation();
        }

        public void ArrangeArrowPointer()
        {
            if (_pointAtControl != null)
            {
                Rectangle bounds;

                // This page is measured by its RenderBounds; other controls by their Bounds.
                if (_pointAtControl == this)
                {
                    bounds = RenderBounds;
                }
                else
                {
                    bounds = _pointAtControl.Bounds;
                }

                // The head is the origin fraction of the bounds plus the head offset. Bounds at
                // left 20, top 35 and size 80, with a centre origin, give (60, 75); a tail of (35,
                // 35) puts the arrow at (95, 110) pointing back to it.
                var headPosition =
                    new Vector2(
                        bounds.Left + _pointAtOrigin.X * bounds.Width,
                        bounds.Top + _pointAtOrigin.Y * bounds.Height) +
                    _pointAtHeadOffset;

                _arrowSprite.Position = headPosition + _pointAtTailOffset;
                _arrowSprite.PointAt(headPosition);
            }
            else if (_pointAtSprite != null)
            {
                var headPosition =
                    new Vector2(
                        _pointAtSprite.Position.X + (_pointAtSprite.Size.Width / 2),
                        _pointAtSprite.Position.Y + (_pointAtSprite.Size.Height / 2));

                _arrowSprite.Position = headPosition + _pointAtTailOffset;
                _arrowSprite.PointAt(headPosition);
            }
        }

        private void StopArrowPointer()
        {
            // Forgetting both targets keeps later Arrange calls from moving the hidden arrow.
            _arrowSprite.StopAnimation();
            _arrowSprite.IsVisible = false;
            _pointAtControl = null;
            _pointAtSprite = null;
        }

        private Thickness GetSafeAreaMargin()
        {
            var safeAreaMargin = Scene.Game.Margin;
            // The screen origin is unprojected too, so each margin becomes a distance in this
            // control's units rather than an absolute point. If unprojecting halves coordinates, a
            // 40-pixel margin becomes 20.
            var screenCoordinatesZero = UnprojectFromScreen(Vector2.Zero);
            var safeLeftTop = UnprojectFromScreen(new Vector2(safeAreaMargin.Left, safeAreaMargin.Top));
            var safeRightBottom = UnprojectFromScreen(new Vector2(safeAreaMargin.Right, safeAreaMargin.Bottom));

            // Right and bottom margins are also measured from the unprojected zero, like left and
            // top, so all four come back as distances.
            return new Thickness(
                safeLeftTop.X - screenCoordinatesZero.X,
                safeLeftTop.Y - screenCoordinatesZero.Y,
                safeRightBottom.X - screenCoordinatesZero.X,
                safeRightBottom.Y - screenCoordinatesZero.Y);
        }
    }
}
