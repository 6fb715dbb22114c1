using MatchSolitaire.Analytics;
using MatchSolitaire.Client;
using MatchSolitaire.View.Popups;
using MatchSolitaire.ViewModel;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using NorreTo.Game;
using NorreTo.Game.Controls;
using NorreTo.Library;
using NorreTo.PlatformServices;
using Color = Microsoft.Xna.Framework.Color;
using Point = Microsoft.Xna.Framework.Point;
using Rectangle = Microsoft.Xna.Framework.Rectangle;
using Vector2 = Microsoft.Xna.Framework.Vector2;

namespace MatchSolitaire.View
{
    /// <summary>
    /// Turns taps into numbers and matches them, one tap at a time, against a fixed sequence. With
    /// touch, the number is the highest touch index used in the tap plus one, so a two-finger tap
    /// gives 2. With a mouse, the number is the bitwise OR of the buttons pressed. A tap whose
    /// number equals ResetInputValue restarts matching.
    /// </summary>
    internal sealed class TapSequenceGestureRecognizer
    {
        /// <summary>
        /// Expected tap values in order. The array is kept as passed in, not copied.
        /// </summary>
        private int[] _sequence;
        /// <summary>
        /// Position in _sequence of the next expected value.
        /// </summary>
        private int _sequenceIndex;
        /// <summary>
        /// Becomes false at the first wrong value and stays false until Reset, so later right
        /// values can't resume a broken sequence.
        /// </summary>
        private bool _isSequenceValid;
        /// <summary>
        /// True while a tap is in progress, from its first Began event until its last pointer is
        /// released.
        /// </summary>
        private bool _isGesturePossible;
        /// <summary>
        /// Value built up for the tap in progress: OR'd buttons for a mouse, or the highest touch
        /// index plus one for touch.
        /// </summary>
        private int _gestureInput;
        /// <summary>
        /// Fingers still down in the current touch tap. When it reaches zero the tap ends.
        /// </summary>
        private int _touchesDown;
        private bool _isSequenceComplete;

        /// <summary>
        /// Throws on a null sequence. Matching starts at the first element.
        /// </summary>
        internal TapSequenceGestureRecognizer(params int[] sequence)
        {
            if (sequence == null)
                throw new ArgumentNullException("sequence");

            _sequence = sequence;
            _sequenceIndex = 0;
            _isSequenceValid = true;
        }

        internal Action OnSequenceComplete;
        /// <summary>
        /// Tap value that restarts matching. With the default of 3, a three-finger tap resets.
        /// </summary>
        internal int ResetInputValue = 3;
        /// <summary>
        /// Public setter, so callers can mark the sequence complete or clear it directly.
        /// </summary>
        internal bool IsComplete { get { return _isSequenceComplete; } set { _isSequenceComplete = value; } }

        /// <summary>
        /// Leaves _isGesturePossible alone, so a tap already in progress still finishes and reports
        /// its value.
        /// </summary>
        internal void Reset()
        {
            _sequenceIndex = 0;
            _isSequenceValid = true;
            _isSequenceComplete = false;
        }

        /// <summary>
        /// Drops the current tap without passing any value to HandleInput.
        /// </summary>
        internal void HandlePointerLost()
        {
            _isGesturePossible = false;
        }

        /// <summary>
        /// Returns false only when no tap is in progress and the event is not a Began, which lets
        /// the caller pass the event to other handlers. Every event during a tap is consumed.
        /// </summary>
        internal bool HandlePointerEvent(PointerEventArgs e)
        {
            if (e.IsMouse)
            {
                // Only a Began event can start a tap. Stray Moved or Ended events are ignored.
                if (!_isGesturePossible)
                {
                    if (e.State == PointerEventState.Began)
                    {
                        _isGesturePossible = true;
                        // The first button pressed gives the starting value for the mouse tap.
                        _gestureInput = (int)e.PointerButton;
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
                else
                {
                    // Pressing another button adds its bits. OR never lowers the value, so the
                    // comparison only checks whether a new bit was added.
                    if (e.State == PointerEventState.Began)
                    {
                        //Mouse
                        int newInput = _gestureInput | (int)e.PointerButton;
                        if (newInput > _gestureInput)
                        {
                            _gestureInput = newInput;
                        }
                    }
                    else if (e.State == PointerEventState.Ended && e.TouchCount == 0)
                    {
                        // The mouse tap ends only when the release leaves no pointers down. The
                        // tap's combined value is then matched.
                        _isGesturePossible = false;
                        HandleInput(_gestureInput);
                    }
                    return true;
                }
            }
            else
            {
                //Touch
                if (!_isGesturePossible)
                {
                    if (e.State == PointerEventState.Began)
                    {
                        _isGesturePossible = true;
                        // Touch value is the index plus one, so the first finger (index 0) gives
                        // 1.
                        _gestureInput = e.TouchIndex + 1;
                        _touchesDown = e.TouchCount;
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
                else
                {
                    // Events for the first finger refresh the count of fingers down from the
                    // event.
                    if (e.TouchIndex == 0)
                    {
                        _touchesDown = e.TouchCount;
                    }

                    if (e.State == PointerEventState.Began)
                    {
                        // A later finger raises the value. For example, a second finger (index 1)
                        // makes the tap worth 2, whatever order the fingers lift in.
                        if (e.TouchIndex + 1 > _gestureInput)
                        {
                            _gestureInput = e.TouchIndex + 1;
                        }
                    }
                    else if (e.State == PointerEventState.Ended)
                    {
                        // Each release lowers the count. The tap is reported only when the last
                        // finger lifts.
                        --_touchesDown;
                        if (_touchesDown == 0)
                        {
                            _isGesturePossible = false;
                            HandleInput(_gestureInput);
                        }
                    }

                    return true;
                }
            }
        }

        /// <summary>
        /// Moves the match along by one tap value. HandlePointerEvent calls it, and
        /// TitleFlipViewItem also calls it directly with 1, 2 or 3.
        /// </summary>
        internal void HandleInput(int input)
        {
            // The reset check comes first, so a reset value works even after the sequence is
            // complete or broken.
            if (input == ResetInputValue)
            {
                Reset();
                return;
            }

            // Once complete, every further non-reset tap fires the callback again without any new
            // matching.
            if (_isSequenceComplete)
            {
                if (OnSequenceComplete != null)
                    OnSequenceComplete.Invoke();
                return;
            }

            // A broken sequence ignores every value except the reset value.
            if (_isSequenceValid)
            {
                int expectedInput = _sequence[_sequenceIndex];
                if (input == expectedInput)
                {
                    ++_sequenceIndex;
                    // Worked example with the 2,2,1,1,2,2 sequence: after six matching taps the
                    // index reaches 6, which equals Length, so the sequence is marked complete and
                    // the callback fires at once.
                    if (_sequenceIndex >= _sequence.Length)
                    {
                        _isSequenceComplete = true;
                        if (OnSequenceComplete != null)
                            OnSequenceComplete.Invoke();
                        return;
                    }
                }
                else
                {
                    // One wrong value breaks the sequence. A reset tap is needed before matching
                    // can start again.
                    _isSequenceValid = false;
                }
            }
        }
    }

    public sealed class TitleFlipViewItem : FlipViewItem
    {
        private Image _titleImage;
        private Label _developerModeGestureControl;
        /// <summary>
        /// Screen area over the logo, clipped to this item, where whole taps go to the recognizer.
        /// It is recalculated on each Arrange.
        /// </summary>
        private Rectangle _developerModeGestureBounds;
        /// <summary>
        /// Narrow strip inside the logo area. A tap that ends in its left, middle or right third
        /// counts as the value 1, 2 or 3. It is checked before _developerModeGestureBounds, so it
        /// wins where the two overlap.
        /// </summary>
        private Rectangle _developerModeAltGestureBounds;
        private StackLayout _buttonsLayout;
        private TextButton _aboutButton;
        private TextButton _socialButton;
        private TextButton _settingsButton;
        private StackLayout _copyrightLayout;
        private Label _versionLabel;
        private Label _copyrightLabel;
        private Label _rightsLabel;
        private static readonly FeedbackManager Feedback = FeedbackManager.Instance;
        /// <summary>
        /// The recognizer is created in the constructor, so it keeps its progress across Load and
        /// Unload.
        /// </summary>
        private TapSequenceGestureRecognizer _developerModeGestureRecognizer;

        public TitleFlipViewItem()
        {
            HitTestVisible = true;
            // Two-finger, two-finger, one, one, two, two taps open the developer scene. The async
            // method is wrapped as the completion callback.
            _developerModeGestureRecognizer = new TapSequenceGestureRecognizer(2, 2, 1, 1, 2, 2)
            {
                OnSequenceComplete = SafeAsync.Action(ShowDeveloperScene)
            };
        }

        private ThemeManager Theme { get { return ThemeManager.Instance; } }

        public override void Load()
        {
            base.Load();

            var appVersion = GetAppVersion();

            _titleImage = new Image()
            {
                Origin = Origin.TopCenter,
                Source = Theme.TitleLogoTexture,
            };
            AddChild(_titleImage);

            _developerModeGestureControl = new Label()
            {
                Origin = Origin.TopCenter,
            };
            AddChild(_developerModeGestureControl);

            _buttonsLayout = new StackLayout()
            {
                Origin = Origin.Center,
            };
            AddChild(_buttonsLayout);

            var stackSpacing = new Thickness(0, 10, 0, 0);

            _settingsButton = new TextButton()
            {
                Font = Theme.NormalFont,
                Origin = Origin.TopCenter,
                TextOrigin = Origin.Center,
                Text = LocalizableString.Localize("SETTINGS"),
                Icon = Theme.SettingsIconTexture,
                TappedAction = SafeAsync.Action(ShowSettings),
            };
            _buttonsLayout.AddChild(_settingsButton);

            _socialButton = new TextButton()
            {
                Font = Theme.NormalFont,
                Origin = Origin.TopCenter,
                TextOrigin = Origin.Center,
                Text = LocalizableString.Localize("SOCIAL"),
                Icon = Theme.CommunityIconTexture,
                TappedAction = SafeAsync.Action(ShowContact),
            };
            _buttonsLayout.AddChild(_socialButton, stackSpacing);

            _aboutButton = new TextButton()
            {
                Font = Theme.NormalFont,
                Origin = Origin.TopCenter,
                TextOrigin = Origin.Center,
                Text = LocalizableString.Localize("ABOUT"),
                Icon = Theme.HelpIconTexture,
                TappedAction = SafeAsync.Action(ShowAbout),
            };
            _buttonsLayout.AddChild(_aboutButton, stackSpacing);

            _copyrightLayout = new StackLayout()
            {
                Origin = Origin.BottomCenter,
            };
            AddChild(_copyrightLayout);

            _versionLabel = new Label()
            {
                Font = Theme.SmallFont,
                ForegroundColor = Theme.NormalTextColor,
                Origin = Origin.TopCenter,
                TextOrigin = Origin.Center,
                Text = string.Format(CultureInfo.InvariantCulture, LocalizableString.Localize("VERSION {0}.{1}.{2}"), appVersion.Major, appVersion.Minor, appVersion.Build),
            };
            _copyrightLayout.AddChild(_versionLabel);

            _copyrightLabel = new Label()
            {
                Font = Theme.SmallFont,
                ForegroundColor = Theme.NormalTextColor,
                Origin = Origin.TopCenter,
                TextOrigin = Origin.Center,
                Text = "© 2020-2023, EXAMPLE GAME STUDIO"
            };
            _copyrightLayout.AddChild(_copyrightLabel);

            _rightsLabel = new Label()
            {
                Font = Theme.SmallFont,
                ForegroundColor = Theme.NormalTextColor,
                Origin = Origin.TopCenter,
                TextOrigin = Origin.Center,
                Text = LocalizableString.Localize("ALL RIGHTS RESERVED.")
            };
            _copyrightLayout.AddChild(_rightsLabel);

            // Subscribes to setting changes so dark mode can recolor the page. Unload removes this
            // handler.
            Settings.Instance.PropertyChanged += Settings_PropertyChanged;
            // Runs after every control is created, because it sets colors on them.
            ApplyThemeMode();
        }

        public override void Unload()
        {
            base.Unload();
            // Balances the subscription made in Load, so the settings singleton holds no reference
            // to an unloaded page.
            Settings.Instance.PropertyChanged -= Settings_PropertyChanged;
        }

        public override void Measure()
        {
            base.Measure();

            // Sizes here are fixed, unscaled units. Arrange applies the landscape or portrait
            // scale.
            _titleImage.Size = new Size(300, 350);

            // The invisible gesture label covers the top 230 units of the 300-wide logo. Arrange
            // copies the logo's position and scale to it.
            _developerModeGestureControl.Size = new Size(300, 230);

            var buttonSize = new Size(240, 50);

            // Both stacks are 50 units narrower than the page. The labels span the full width.
            _buttonsLayout.Size = new Size(Size.Width - 50, 170);
            _aboutButton.Size = buttonSize;
            _socialButton.Size = buttonSize;
            _settingsButton.Size = buttonSize;

            _copyrightLayout.Size = new Size(Size.Width - 50, 60);
            _versionLabel.Size = new Size(Size.Width, 20);
            _copyrightLabel.Size = new Size(Size.Width, 20);
            _rightsLabel.Size = new Size(Size.Width, 20);
        }

        public override void Arrange()
        {
            base.Arrange();

            var centerPoint = RenderBounds.Center.ToVector2();

            if (LayoutMetrics.Current.IsLandscape)
            {
                // Places the logo top about a third of the way from the top to the point where a
                // centered logo would start, but never above -20. Example: center Y 300 gives (300
                // - 350 * 0.75) / 1.5 = 25.
                _titleImage.Position = new Vector2(centerPoint.X, Math.Max(-20, (centerPoint.Y - _titleImage.Size.Height * 0.75f) / 1.5f));
                _titleImage.Scale = new Vector2(0.75f);

                _buttonsLayout.Scale = new Vector2(0.75f);

                _copyrightLayout.Scale = new Vector2(0.65f);
                _copyrightLayout.Position = new Vector2(centerPoint.X, RenderBounds.Bottom - 5);
            }
            else
            {
                // Portrait uses a 0.9 scale and a floor of 0. Example: center Y 400 gives (400 -
                // 315) / 1.5 ≈ 56.7.
                _titleImage.Position = new Vector2(centerPoint.X, Math.Max(0, (centerPoint.Y - _titleImage.Size.Height * 0.9f) / 1.5f));
                _titleImage.Scale = new Vector2(0.9f);

                _buttonsLayout.Scale = Vector2.One;

                _copyrightLayout.Scale = Vector2.One;
                _copyrightLayout.Position = new Vector2(centerPoint.X, RenderBounds.Bottom - 10);
            }

            // The button area starts at 80% of the logo's scaled height, below the logo's top.
            float buttonsTop = _titleImage.Position.Y + _titleImage.Size.Height * 0.8f * _titleImage.Scale.Y;
            float buttonsBottom = _copyrightLayout.Position.Y - _copyrightLayout.Size.Height * _copyrightLayout.Scale.Y;
            _buttonsLayout.Position = new Vector2(centerPoint.X, (buttonsTop + buttonsBottom) / 2);

            _developerModeGestureControl.Position = _titleImage.Position;
            _developerModeGestureControl.Scale = _titleImage.Scale;

            // Builds the scaled on-screen box of the gesture label. Its origin X and Y are used as
            // fractions of the scaled size, counted back from the position.
            _developerModeGestureBounds = new Rectangle
            (
                (int)(_developerModeGestureControl.Position.X - _developerModeGestureControl.Size.Width * _developerModeGestureControl.Scale.X * _developerModeGestureControl.Origin.X),
                (int)(_developerModeGestureControl.Position.Y - _developerModeGestureControl.Size.Height * _developerModeGestureControl.Scale.Y * _developerModeGestureControl.Origin.Y),
                (int)(_developerModeGestureControl.Size.Width * _developerModeGestureControl.Scale.X),
                (int)(_developerModeGestureControl.Size.Height * _developerModeGestureControl.Scale.Y)
            );
            // Clipping to this item keeps taps outside the page from being counted as logo taps.
            _developerModeGestureBounds = Rectangle.Intersect(_developerModeGestureBounds, RenderBounds);

            // The strip starts a fixed 168 scaled units below the logo top and is half the logo
            // width. Example at 0.9 scale: it starts 151 units below the top, is 135 wide and 45
            // tall.
            var logoLine = (int)(_titleImage.Position.Y + 168 * _titleImage.Scale.Y);
            var logoLineWidth = (int)(_titleImage.Size.Width * 0.5f * _titleImage.Scale.X);

            _developerModeAltGestureBounds = new Rectangle(
                (int)(centerPoint.X - logoLineWidth / 2),
                logoLine,
                logoLineWidth,
                (int)(50 * _titleImage.Scale.Y)
            );
        }

        public override void Draw(DrawContext context, GameTime gameTime)
        {
            base.Draw(context, gameTime);

            // Draws a one-pixel accent line from the logo position for the full page height. It is
            // shifted half a unit left of the logo center.
            context.DrawLine(_titleImage.Position + new Vector2(-0.5f, 0f), -Angle.QuarterCircle, Size.Height, Theme.AccentColor, 1f);
        }

        public override void OnNavigatedTo(FlipViewNavigationEventArgs navigationEventArgs)
        {
            base.OnNavigatedTo(navigationEventArgs);

            UpdateState();

            // Records that the title page has been seen.
            HintFlags.HasShownTitlePage.Value = true;

            AnalyticsManager.Instance.NavigateTo("TitleScreen");
        }

        #region User interaction

        private static Version GetAppVersion()
        {
            return ServiceRegistry.Default.ApplicationIdentity.BuildVersion;
        }

        private void UpdateState()
        {
            _aboutButton.Enabled = true;
            _socialButton.Enabled = true;
            _settingsButton.Enabled = true;
        }

        private void ApplyThemeMode()
        {
            _titleImage.ForegroundColor = Theme.ImageTintColor;

            _aboutButton.BorderWidth = 1f;
            _aboutButton.ForegroundColor = Theme.NormalTextColor;
            _aboutButton.IconTint = Theme.AccentColor2;
            _socialButton.BorderWidth = 1f;
            _socialButton.ForegroundColor = Theme.NormalTextColor;
            _socialButton.IconTint = Theme.AccentColor2;
            _settingsButton.BorderWidth = 1f;
            _settingsButton.ForegroundColor = Theme.NormalTextColor;
            _settingsButton.IconTint = Theme.AccentColor2;

            _versionLabel.ForegroundColor = Theme.NormalTextColor;
            _copyrightLabel.ForegroundColor = Theme.NormalTextColor;
            _rightsLabel.ForegroundColor = Theme.NormalTextColor;
        }

        private async Task ShowSettings()
        {
            // Each action assumes the hosting scene is a JourneyStartScene. Any other scene makes
            // the cast throw.
            await ((JourneyStartScene)Scene).ShowSettingsView();
        }

        private async Task ShowAbout()
        {
            await ((JourneyStartScene)Scene).ShowAboutView();
        }

        private async Task ShowContact()
        {
            await ((JourneyStartScene)Scene).ShowCommunityView();
        }

        /// <summary>
        /// Sends non-move pointer events over the logo areas to the hidden sequence first. Anything
        /// not consumed there goes to the base handler, which reaches the buttons.
        /// </summary>
        public override bool HandlePointerEvent(PointerEventArgs e)
        {
            bool hasHandled = false;

            // Move events never count as taps and always go to the base handler.
            if (e.State != PointerEventState.Moved)
            {
                var point = e.GetPosition(this);
                // In the strip, every Began and Ended event is consumed, but only the Ended event
                // adds a value. A press in the strip therefore counts as a single tap, whatever
                // the finger count.
                if (_developerModeAltGestureBounds.Contains(point))
                {
                    if (e.State == PointerEventState.Ended)
                    {
                        // Maps the release to thirds of the strip. Example: X = 100, width 120,
                        // release at 180 gives 1 + (80 * 3) / 120 = 3, which is the reset value.
                        // Contains excludes the right edge, so the result stays within 1 to 3. A
                        // zero-width strip contains nothing, so this never divides by zero.
                        var sequence = 1 + (((int)point.X - _developerModeAltGestureBounds.X) * 3) / (_developerModeAltGestureBounds.Width); // Sequence 1,2,3 for title gesture thirds
                        _developerModeGestureRecognizer.HandleInput(sequence);
                    }
                    hasHandled = true;
                }
                else if (_developerModeGestureBounds.Contains(point))
                {
                    // Outside the strip, the recognizer handles whole taps. Its result decides
                    // whether the base handler still sees the event.
                    hasHandled = _developerModeGestureRecognizer.HandlePointerEvent(e);
                }
            }

            if (!hasHandled)
            {
                hasHandled = base.HandlePointerEvent(e);
            }

            return hasHandled;
        }

        #endregion

        #region Developer Mode

        private async Task ShowDeveloperScene()
        {
            await new DeveloperScene(Scene.Game).ShowAsync();
        }

        private void Settings_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only the DarkMode setting triggers a recolor. Other property changes are ignored.
            if (e.PropertyName == "DarkMode")
            {
                ApplyThemeMode();
            }
        }

        #endregion
    }

    /// <summary>
    /// Levels page. It shows one tile per level generator in a vertical scroll view, starts the
    /// tapped level and fills each tile from that level's statistics. While IsLocked holds, it
    /// covers the tiles with a lock and answers taps with unlock instructions.
    /// </summary>
    public sealed class LevelsFlipViewItem : FlipViewItem, ITapGestureDelegate
    {
        private ScrollView _scrollView;
        private AdventureTileView _selectedTileView;
        private AdventureTileView _level1TileView;
        private LevelGenerator _level1 = LevelGenerator.Level1;
        private AdventureTileView _level2TileView;
        private LevelGenerator _level2 = LevelGenerator.Level2;
        private AdventureTileView _level3TileView;
        private LevelGenerator _level3 = LevelGenerator.Level3;
        private AdventureTileView _level4TileView;
        private LevelGenerator _level4 = LevelGenerator.Level4;
        private AdventureTileView _level5TileView;
        private LevelGenerator _level5 = LevelGenerator.Level5;
        private AdventureTileView _level6TileView;
        private LevelGenerator _level6 = LevelGenerator.Level6;
        private AdventureTileView _level7TileView;
        private LevelGenerator _level7 = LevelGenerator.Level7;
        private List<AdventureTileView> _tileViews = new List<AdventureTileView>();
        /// <summary>
        /// Display order for Arrange: the entry at position i is the index into _tileViews of the
        /// tile drawn i-th. AddTileView appends each tile's own index, so the order is the order in
        /// which tiles were added.
        /// </summary>
        private List<int> _tileViewIndexes = new List<int>();
        private TapGestureRecognizer _gestureRecognizer;
        private GameTimer _gameTimer;
        private Rectangle LockBackgroundBounds;
        /// <summary>
        /// Lock state as of the last UpdateState. Drawing and pointer handling read this value
        /// instead of calling IsLocked each frame.
        /// </summary>
        private bool _isLockedCache;

        public LevelsFlipViewItem()
            : base()
        {
            _gestureRecognizer = new TapGestureRecognizer(this);
        }

        private ThemeManager Theme { get { return ThemeManager.Instance; } }

        /// <summary>
        /// Locked while the furthest level index is 10 or lower.
        /// </summary>
        public bool IsLocked { get { return Journey.Main.FurthestLevelIndex <= 10; } }

        public override void Load()
        {
            base.Load();

            // Per-page timer used for the intro delay. It only advances from this page's Update.
            _gameTimer = new GameTimer();

            _scrollView = new ScrollView(ScrollOrientation.Vertical)
            {
                ShowTouchScrollbars = false,
                ShowScrollbars = true,
                SmallIncrement = Theme.SmallScrollIncrement
            };
            AddChild(_scrollView);

            // Each tile's tap lambda reads its tile field when it runs, not when it is created,
            // and then starts the matching generator.
            var scrollPanel = _scrollView.Content;

            //Adventure
            _level1TileView = new AdventureTileView(LevelGenerator.Level1.LevelName)
            {
                Image = Theme.Level1TileTexture,
                Origin = Origin.Center,
                TappedAction = () => { OnStartLevel(_level1TileView, _level1); },
            };
            scrollPanel.AddChild(_level1TileView);

            _level2TileView = new AdventureTileView(LevelGenerator.Level2.LevelName)
            {
                Image = Theme.Level2TileTexture,
                Origin = Origin.Center,
                TappedAction = () => { OnStartLevel(_level2TileView, _level2); },
            };
            scrollPanel.AddChild(_level2TileView);

            _level3TileView = new AdventureTileView(LevelGenerator.Level3.LevelName)
            {
                Image = Theme.Level3TileTexture,
                Origin = Origin.Center,
                TappedAction = () => { OnStartLevel(_level3TileView, _level3); },
            };
            scrollPanel.AddChild(_level3TileView);

            _level4TileView = new AdventureTileView(LevelGenerator.Level4.LevelName)
            {
                Image = Theme.Level4TileTexture,
                Origin = Origin.Center,
                TappedAction = () => { OnStartLevel(_level4TileView, _level4); },
            };
            scrollPanel.AddChild(_level4TileView);

            _level5TileView = new AdventureTileView(LevelGenerator.Level5.LevelName)
            {
                Image = Theme.Level5TileTexture,
                Origin = Origin.Center,
                TappedAction = () => { OnStartLevel(_level5TileView, _level5); },
            };
            scrollPanel.AddChild(_level5TileView);

            _level6TileView = new AdventureTileView(LevelGenerator.Level6.LevelName)
            {
                Image = Theme.Level6TileTexture,
                Origin = Origin.Center,
                TappedAction = () => { OnStartLevel(_level6TileView, _level6); },
            };
            scrollPanel.AddChild(_level6TileView);

            _level7TileView = new AdventureTileView(LevelGenerator.Level7.LevelName)
            {
                Image = Theme.Level7TileTexture,
                Origin = Origin.Center,
                TappedAction = () => { OnStartLevel(_level7TileView, _level7); },
            };
            scrollPanel.AddChild(_level7TileView);

            // Rebuilds the display lists, so tiles appear from top to bottom in Level1 to Level7
            // order.
            ClearTileViews();
            AddTileView(_level1TileView);
            AddTileView(_level2TileView);
            AddTileView(_level3TileView);
            AddTileView(_level4TileView);
            AddTileView(_level5TileView);
            AddTileView(_level6TileView);
            AddTileView(_level7TileView);

            // Progress synced from the game client may change both the statistics and the lock
            // state, so a sync triggers UpdateState.
            GameClient.Instance.ProgressSynced += GameClient_ProgressSynced;
        }

        public override void Measure()
        {
            base.Measure();

            _scrollView.Size = Size;
            // Gives each tile one spacing of height. Example: 7 tiles at spacing 200 gives 1400 of
            // content.
            _scrollView.Content.Size = new Size(Size.Width, LayoutMetrics.Current.TilesSpacing * _tileViews.Count);

            var tileSize = LayoutMetrics.Current.TileSize;
            foreach (var tileView in _tileViews)
            {
                tileView.Size = tileSize;
            }
        }

        public override void Arrange()
        {
            base.Arrange();

            var centerPoint = RenderBounds.Center.ToVector2();
            var top = LayoutMetrics.Current.TilesTop;
            var spacing = LayoutMetrics.Current.TilesSpacing;
            // Tiles are centered in their slots, so the first center sits half a spacing below
            // TilesTop. Example: TilesTop 0 and spacing 200 give centers at 100, 300, … 1300.
            top += spacing / 2;

            _scrollView.Position = Vector2.Zero;

            var snapPoints = new List<SnapPoint>();

            for (int i = 0; i < _tileViews.Count; ++i)
            {
                var tileView = _tileViews[_tileViewIndexes[i]];
                tileView.Position = new Vector2(centerPoint.X, top);
                top += spacing;
                snapPoints.Add(new SnapPoint(centerPoint.X, i * spacing));
            }

            var windowBounds = GetWindowBounds();
            // The lock background runs the full width from the window's top, in local coordinates,
            // down to this item's bottom edge.
            LockBackgroundBounds = new Rectangle(0, windowBounds.Y, Size.Width, Bounds.Bottom - windowBounds.Top);
        }

        /// <summary>
        /// Maps the game window's corners into this item's coordinates. It floors the origin and
        /// rounds the size up, so the rectangle covers at least the whole window.
        /// </summary>
        private Rectangle GetWindowBounds()
        {
            var topLeft = UnprojectFromScreen(new Vector2(Scene.Game.WindowBounds.Left, Scene.Game.WindowBounds.Top));
            var bottomRight = UnprojectFromScreen(new Vector2(Scene.Game.WindowBounds.Right, Scene.Game.WindowBounds.Bottom));

            return new Rectangle
            (
                (int)Math.Floor(topLeft.X), (int)Math.Floor(topLeft.Y),
                (int)Math.Ceiling(bottomRight.X - topLeft.X), (int)Math.Ceiling((bottomRight.Y - topLeft.Y))
            );
        }

        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);
            // Both the timer and the tap recognizer need ticks every frame. Without them the intro
            // delay and the locked-page taps never finish.
            _gameTimer.Update(gameTime);
            _gestureRecognizer.Update(gameTime);
        }

        #region User interaction

        public override void OnNavigatedTo(FlipViewNavigationEventArgs navigationEventArgs)
        {
            base.OnNavigatedTo(navigationEventArgs);

            // Runs first so the lock check below sees the current state.
            UpdateState();

            // On a locked page it clears any instruction text already showing, then shows the
            // unlock message.
            if (_isLockedCache)
            {
                StartScene.VisibleInstructionsText = null;
                NorreTo.Library.SafeAsync.Invoke(ShowUnlockInstructions());
            }
            else if (!HintFlags.IsLevelsPageIntroComplete.Value)
            {
                // The flag is set before the intro runs, so the intro shows only once even if it
                // is interrupted.
                HintFlags.IsLevelsPageIntroComplete.Value = true;
                NorreTo.Library.SafeAsync.Invoke(DoIntro());
            }

            Analytics.AnalyticsManager.Instance.NavigateTo("LevelsScreen");
        }

        public void OnDeactivated()
        {
        }

        private void GameClient_ProgressSynced(object sender, EventArgs e)
        {
            UpdateState();
        }

        private async Task DoIntro()
        {
            await _gameTimer.DelayAsync(TimeSpan.FromSeconds(0.25));
            await StartScene.ShowInstructionsAsync(LocalizableString.Localize("HERE YOU'LL FIND LEVELS RANGING FROM CASUAL RELAX TO MIND-BENDING OVERLOAD"), Vector2.Zero, VoiceOverKey.Levels_Description);
        }

        private static void UpdateTile(AdventureTileView tileView, LevelGenerator levelGenerator)
        {
            // Statistics are synced before they are read, so the tile shows the latest values.
            levelGenerator.SyncStatistics();
            var stats = levelGenerator.GetStatistics();
            tileView.StarRating = stats.Rating;
            tileView.StreakCount = stats.StreakCount;
            tileView.StreakRating = levelGenerator.CalculateStreakRating(stats.StreakCount);
            tileView.CompletedCount = stats.CompletedCount;
            tileView.SkippedCount = stats.SkippedCount;
            tileView.LevelIndex = stats.CurrentSeed;
            tileView.Enabled = true;
        }

        private void UpdateState()
        {
            // Refreshes the cached lock state and disables scrolling while locked.
            _isLockedCache = IsLocked;
            _scrollView.Enabled = !_isLockedCache;
            UpdateTile(_level1TileView, _level1);
            UpdateTile(_level2TileView, _level2);
            UpdateTile(_level3TileView, _level3);
            UpdateTile(_level4TileView, _level4);
            UpdateTile(_level5TileView, _level5);
            UpdateTile(_level6TileView, _level6);
            UpdateTile(_level7TileView, _level7);
        }

        private void OnStartLevel(AdventureTileView tileView, LevelGenerator levelGenerator)
        {
            // Stores the tapped tile so the coin reward animation can start from it later.
            _selectedTileView = tileView;
            StartScene.StartLevel(levelGenerator);
        }

        private JourneyStartScene StartScene { get { return (JourneyStartScene)Scene; } }

        private void ClearTileViews()
        {
            _tileViews.Clear();
            _tileViewIndexes.Clear();
        }

        private void AddTileView(AdventureTileView tileView)
        {
            var index = _tileViews.Count;
            _tileViews.Add(tileView);
            _tileViewIndexes.Add(index);
        }

        public TimeSpan DoCollectCoinRewardAnimation(Reward reward)
        {
            // Uses the first tile when no level has been started from this page yet.
            var tileView = _selectedTileView ?? _tileViews[0];
            return StartScene.DoCollectCoinRewardAnimation(reward, tileView, tileView);
        }
        #endregion

        #region Drawing

        public override void DrawForeground(DrawContext context, GameTime gameTime)
        {
            base.DrawForeground(context, gameTime);

            // Drawn after the tiles, so the background and lock icon cover them.
            if (_isLockedCache)
            {
                context.DrawRectangle(LockBackgroundBounds, Theme.ControlBackgroundColor);
                context.DrawTexture(Theme.LockIconTexture, RenderBounds.Center.ToVector2(), Theme.AccentColor2);
            }
        }
        #endregion

        public override bool HandlePointerEvent(PointerEventArgs e)
        {
            // While locked, every pointer event goes to the tap recognizer and never reaches the
            // tiles.
            if (_isLockedCache)
            {
                return _gestureRecognizer.HandlePointerEvent(e);
            }
            else
            {
                return base.HandlePointerEvent(e);
            }
        }

        /// <summary>
        /// Lets the tap recognizer capture and release pointers through this item.
        /// </summary>
        void ITapGestureDelegate.CapturePointer(int pointerId)
        {
            CapturePointer(pointerId);
        }

        void ITapGestureDelegate.ReleasePointer(int pointerId)
        {
            ReleasePointer(pointerId);
        }

        void ITapGestureDelegate.OnBeginGesture() { }

        void ITapGestureDelegate.OnEndGesture() { }

        /// <summary>
        /// A tap anywhere on the locked page shows the unlock instructions.
        /// </summary>
        void ITapGestureDelegate.OnTapped(TappedEventArgs e)
        {
            SafeAsync.Invoke(ShowUnlockInstructions());
        }

        private async Task ShowUnlockInstructions()
        {
            // The level number is passed as a formattable argument rather than written into the
            // text.
            await StartScene.ShowInstructionsAsync(LocalizableString.Formattable($"COMPLETE LEVEL {10} TO UNLOCK NEW PLAY MODES!"));
        }
    }
}
