/*
 * Runs the play screen: Load builds the child controls and sprite pools and subscribes to settings
 * changes, which Unload undoes, while Measure and Arrange give those controls fixed sizes and
 * place them against the render and window bounds. Four public entry points start a daily series,
 * a generated level, free play or a journey level. Each one first clears the fields that belong to
 * the other modes, so the helper properties see only the active mode. Each then picks a deck theme
 * and a collectible theme and passes the game to StartInternal through SafeAsync.Invoke. NextLevel
 * and NextJourneyLevel produce the following game for the level and journey modes.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using NorreTo.Diagnostics;
using Trace = NorreTo.Diagnostics.Trace;
using NorreTo.Game;
using NorreTo.Game.Controls;
using NorreTo.Library;
using NorreTo.PlatformServices;
using Microsoft.Xna.Framework;
using MatchSolitaire.Model;
using MatchSolitaire.ViewModel;
using MatchSolitaire.Analytics;

namespace MatchSolitaire.View
{
	public sealed partial class PlayView : NorreTo.Game.Control
	{
		/// <summary>
		/// Pixel padding that insets the menu button from the left edge and extends the seed
		/// background 15 pixels left of the seed label.
		/// </summary>
		private const int TouchJitter = 15;

		private readonly SpriteBatch<Sprite> _layoutSpriteBatch;
		private readonly GameTimer _gameTimer = new GameTimer();

		private readonly List<CardStackView> _selectedStackViews = new List<CardStackView>();
		private readonly List<CardStackView> _expandedStackViews = new List<CardStackView>(4);

		private readonly SelectionInfo _selectionInfo = new SelectionInfo();

		private SpriteBatchControl<CardView> _cardSpriteBatch;
		private SpriteBatchControl<Sprite> _collectibleSpriteBatch;
		private SpriteBatchControl<Sprite> _tutorialSpriteBatch;
		/// <summary>
		/// Fixed pool of 32 collectible sprites, all created hidden in Load and added to the
		/// collectible batch; the array length never changes.
		/// </summary>
		private readonly CollectibleSprite[] _collectibleSprites = new CollectibleSprite[32];

		TimeSpan _animationEndTime = TimeSpan.Zero;
		private SoundEffectAsset _gameIntroSound;

		private CardGame _game;
		/// <summary>
		/// Set by every Start method: taken from the caller in series and free play, cleared in
		/// level mode, and taken from the journey level only when its index is above 3.
		/// </summary>
		private byte[] _solutionBytes;
		private bool _isExternalSolution;
		private RandomSequenceGenerator _random;
		private FastRandom _fastRandom;

		/// <summary>
		/// Read through the singleton on each access rather than cached, so it reflects whatever
		/// the current instance holds.
		/// </summary>
		private ThemeManager Theme { get { return ThemeManager.Instance; } }

		private PlayScene PlayScene { get { return SceneManager.PlayScene; } }

		private LevelName LevelName { get; set; }

		private CardStackView _stockStackView;
		private CardStackView _completedStackView;
		private CardStackView[] _playStackViews;
		private CardStackView[] _freeCellViews;

		private CardStackView[] _activeStackViews;
		private TextureSprite[] _moveIndicatorViews;

		private Scale9Image _seedBackground;
		private TextButton _seedView;

		private RoundButton _undoButton;
		private RoundButton _undoAltButton;
		private PowerUpButton _powerUp1Button;
		private PowerUpButton _powerUp2Button;
		private PowerUpButton _powerUp3Button;
		private PowerUpButton _powerUp4Button;
		private RoundButton _menuButton;
		private RoundButton _discordButton;
		private PowerUpButton _hintButton;

		private CutSceneView _cutSceneView;
		private GameOverView _gameOverView;
		private RewardView _rewardView;
		private InstructionsView _instructionsView;
		private GoalView _goalView;
		private PowerUpButton _helpButton;

		private CardFallView _cardFallView;

		private NotificationOverlayView _notificationMessage;

		private SpriteBatchControl<GleamSprite> _gleamOverlaySpriteBatch;
		private PowerUpButton _activePowerUpButton;

		private PowerUp _activePowerUp;

		private CardView _highlighterCardView;
		private CardStackView _dropTargetStackView;
		private CardView _dropTargetCardView;

		private Animation _availableMovesAnimation;

		private Size _cardSize;
		private RoundedBoxView _roundedBox;

		private Rectangle _dragBoundary;
		private Rectangle _freeCellBounds;

		CardView _animatedCardView;

		private CardParticleEmitter _cardParticleEmitter;

		// Level info
		private GameSeries _gameSeries;
		private GameSeriesLevelInfo _levelInfo;
		bool _isInTutorial;
		bool _isStarting;

		private CollectibleTheme _levelTheme;
		private LevelGenerator _levelGenerator;

		private JourneySection _journeySection;
		private JourneyLevel _journeyLevel;

		private bool _isFreePlay;
		private SeedStatus _seedStatus;

		// Helpers

		private bool IsJourney { get { return _journeyLevel != null; } }
		/// <summary>
		/// False outside a journey, and the short-circuit stops _journeyLevel from being
		/// dereferenced when it is null.
		/// </summary>
		private bool CanChangeDifficultyLevel { get { return IsJourney && _journeyLevel.CanChangeDifficulty; } }

		/// <summary>
		/// Only the count matters: one enabled power-up makes EnablePowerups true but leaves
		/// AdvancedPowerupsEnabled false, and two or more make both true.
		/// </summary>
		private bool EnablePowerups { get { return _enabledPowerUps.Count != 0; } }
		private bool AdvancedPowerupsEnabled { get { return _enabledPowerUps.Count > 1; } }

		private bool IsPowerUpEnabled(PowerUp powerUp)
		{
			return _enabledPowerUps.Contains(powerUp);
		}

		/// <summary>
		/// The result depends only on the journey level, not on powerUp: a journey level whose
		/// index is below Journey.FirstFullPowerUpLevelIndex gives true, and outside a journey the
		/// result is false.
		/// </summary>
		private bool IsPowerUpFree(PowerUp powerUp)
		{
			var isFree = false;
			if (_journeyLevel != null && _journeyLevel.LevelIndex < Journey.FirstFullPowerUpLevelIndex)
				isFree = true;
			return isFree;
		}

		/// <summary>
		/// True for exactly four ids: Sink, Wildcard, Collect and Hint.
		/// </summary>
		private bool IsPowerUp(CollectibleId collectibleId)
		{
			return collectibleId == CollectibleId.Sink || collectibleId == CollectibleId.Wildcard || collectibleId == CollectibleId.Collect || collectibleId == CollectibleId.Hint;
		}

		/// <summary>
		/// Starts empty, so EnablePowerups is false and IsPowerUpEnabled returns false for every
		/// power-up until the list is filled.
		/// </summary>
		private List<PowerUp> _enabledPowerUps = new List<PowerUp>();

		private bool _disableDrag;
		private bool _disableLongPress;
		private bool _disableFreeCells;
		private CardValue? _enabledCardValue;
		private int? _enabledCardIndex;
		private bool _disableCoveredCards;
		private bool _hasDisabledCards;
		private bool _hasMovesAvailable;
		private CardMove _availableMatchMove;

		private int? _tapOnStackIndex;
		private int? _dragFromStackIndex;
		private int? _dragToStackIndex;

		private Control _pointAtControl;
		private Sprite _pointAtSprite;
		private Vector2 _pointAtHeadOffset;
		private Vector2 _pointAtTailOffset;
		private RoundedBoxState _roundedBoxState;

		private FingerSprite _fingerSprite;
		private ArrowSprite _arrowSprite;
		private HandSprite _handSprite;

		private bool _hintHighlightingEnabled;
		
		/// <summary>
		/// One generator is created per view and kept across games started on it.
		/// </summary>
		private HintGenerator _hintGenerator = new HintGenerator();

		public float PercentComplete;

		/// <summary>
		/// Refreshed at the start of Arrange; ArrangeTopBar and the notification sizing read it, so
		/// they must run after that refresh.
		/// </summary>
		private Rectangle WindowBounds;

		private const double DefaultHintPlaybackSpeed = 1d;
		private const int NoPointerId = -1;

		private int _nextCollectibleSpriteIndex;
		private bool _showObjectiveOnDeal;
		private bool _isShowingHint;
		private bool _isShowingHelp;
		private int _stuckCount;
		private bool _didShowStuckHint;
		private TimeSpan _hintClearTime;
		private ClearHintCondition _clearHintCondition;
		private bool _showDetailedSeedView;

		/// <summary>
		/// Starts hit-testable but disabled; the layout sprite batch is created here because the
		/// field is readonly.
		/// </summary>
		public PlayView()
		{
			HitTestVisible = true;
			Enabled = false;

			_layoutSpriteBatch = new SpriteBatch<Sprite>();
		}

		public override void Load()
		{
			base.Load();

			// The null checks keep existing generators when Load runs again, and the tick-count
			// seed makes generated seeds differ between runs.
			if (_random == null)
				_random = new RandomSequenceGenerator(Environment.TickCount);
			if (_fastRandom == null)
				_fastRandom = new FastRandom();


			_seedBackground = new Scale9Image
			{
				Origin = Origin.MiddleRight,
				Source = Theme.TitleBackgroundTexture,
			};
			AddChild(_seedBackground);

			_seedView = new TextButton
			{
				Font = Theme.NormalFont,
				Origin = Origin.Center,
				TextOrigin = Origin.Center,
				TappedAction = SafeAsync.Action(SeedView_Tapped),
			};
			AddChild(_seedView);

			_goalView = new GoalView()
			{
				Origin = Origin.TopCenter,
				Visible = true,
				TappedAction = GoalView_Tapped,
			};
			AddChild(_goalView);

			_cardSpriteBatch = new SpriteBatchControl<CardView>();
			AddChild(_cardSpriteBatch);

			_collectibleSpriteBatch = new SpriteBatchControl<Sprite>();
			AddChild(_collectibleSpriteBatch);

			// Settings.Instance.UndoButton selects which undo button shows: 0 gives only this one
			// opacity 1, 1 gives only the alt button opacity 1, and any other value, such as 2,
			// shows both.
			_undoButton = new RoundButton
			{
				Image = Theme.UndoButtonTexture,
				Origin = Origin.Center,
				TappedAction = () => UndoButton_Pressed(0),
				Opacity = Settings.Instance.UndoButton != 1 ? 1 : 0,
			};
			AddChild(_undoButton);

			_undoAltButton = new RoundButton
			{
				Image = Theme.UndoButtonTexture,
				Origin = Origin.Center,
				TappedAction = () => UndoButton_Pressed(1),
				Opacity = Settings.Instance.UndoButton != 0 ? 1 : 0,
			};
			AddChild(_undoAltButton);

			_powerUp2Button = new PowerUpButton
			{
				Image = Theme.SinkPowerUpButtonTexture,
				Origin = Origin.Center,
				TappedAction = SafeAsync.Action(() => PowerUpButton_Pressed(PowerUp.Sink)),
			};
			AddChild(_powerUp2Button);

			_powerUp3Button = new PowerUpButton
			{
				Image = Theme.WildPowerUpButtonTexture,
				Origin = Origin.Center,
				TappedAction = SafeAsync.Action(() => PowerUpButton_Pressed(PowerUp.Wild)),
			};
			AddChild(_powerUp3Button);

			_powerUp4Button = new PowerUpButton
			{
				Image = Theme.CollectPowerUpButtonTexture,
				Origin = Origin.Center,
				TappedAction = SafeAsync.Action(() => PowerUpButton_Pressed(PowerUp.Collect)),
			};
			AddChild(_powerUp4Button);

			// A single button carries both undo, on its primary actions, and redo, on its
			// secondary actions; the redo handlers are attached directly rather than wrapped in
			// SafeAsync.Action.
			_powerUp1Button = new PowerUpButton
			{
				Image = Theme.UndoButtonTexture,
				SecondaryImage = Theme.RedoButtonTexture,
				Origin = Origin.Center,
				TappedAction = SafeAsync.Action(() => PowerUpButton_Pressed(PowerUp.Undo)),
				LongPressAction = SafeAsync.Action(() => PowerUpButton_LongPressed(PowerUp.Undo)),
				SecondaryTappedAction = RedoButton_Pressed,
				SecondaryLongPressAction = RedoButton_LongPressed,
			};
			AddChild(_powerUp1Button);

			// No image is set here, and the button starts hidden; its hit area is scaled 1.5
			// times, and its secondary tap starts hint playback.
			_hintButton = new PowerUpButton
			{
				Origin = Origin.Center,
				TappedAction = SafeAsync.Action(() => PowerUpButton_Pressed(PowerUp.Hint)),
				SecondaryTappedAction = SafeAsync.Action(HintPlayback),
				HitTestScale = 1.5f,
				Visible = false,
			};
			AddChild(_hintButton);

			// Tap and long press both route to the same handler, as they do on the menu button
			// below.
			_discordButton = new RoundButton
			{
				Image = Theme.DiscordIconTexture,
				Origin = Origin.Center,
				TappedAction = SafeAsync.Action(DiscordButton_Pressed),
				LongPressAction = SafeAsync.Action(DiscordButton_Pressed),
				HitTestShapeIsRound = true,
			};
			AddChild(_discordButton);

			_menuButton = new RoundButton
			{
				Image = Theme.MenuButtonTexture,
				Origin = Origin.Center,
				TappedAction = SafeAsync.Action(MenuButton_Pressed),
				LongPressAction = SafeAsync.Action(MenuButton_Pressed),
				HitTestShapeIsRound = false,
			};
			AddChild(_menuButton);

			_helpButton = new PowerUpButton
			{
				Image = Theme.HelpButtonTexture,
				Origin = Origin.Center,
				TappedAction = SafeAsync.Action(() => HelpButton_Pressed(false)),
				LongPressAction = SafeAsync.Action(() => HelpButton_Pressed(true)),
				HitTestScale = 1.5f,
				Visible = false,
			};
			AddChild(_helpButton);

			_cutSceneView = new CutSceneView
			{
				Origin = Origin.Center,
				Visible = false,
			};
			AddChild(_cutSceneView);

			_gameOverView = new GameOverView
			{
				Origin = Origin.Center,
				Visible = false,
			};
			AddChild(_gameOverView);

			_rewardView = new RewardView()
			{
				Origin = Origin.Center,
				Visible = false,
			};
			AddChild(_rewardView);

			_notificationMessage = new NotificationOverlayView()
			{
				Origin = Origin.BottomCenter,
				Visible = false,
				TappedAction = Notification_Tapped,
			};
			AddChild(_notificationMessage);

			_instructionsView = new InstructionsView
			{
				Origin = Origin.Center,
				Visible = false,
			};
			AddChild(_instructionsView);

			// Fills the whole pool up front so sprites can later be shown and hidden rather than
			// added to the batch.
			for (int i = 0; i < _collectibleSprites.Length; i++)
			{
				_collectibleSprites[i] = new CollectibleSprite
				{
					IsVisible = false,
					Origin = Origin.Center,
				};
				_collectibleSpriteBatch.Add(_collectibleSprites[i]);
			}

			_cardParticleEmitter = new CardParticleEmitter(1000);
			AddChild(_cardParticleEmitter);

			_roundedBox = new RoundedBoxView
			{
				Visible = false,
			};
			AddChild(_roundedBox);

			_tutorialSpriteBatch = new SpriteBatchControl<Sprite>();
			AddChild(_tutorialSpriteBatch);

			_fingerSprite = new FingerSprite()
			{
				IsVisible = false,
			};
			_tutorialSpriteBatch.Add(_fingerSprite);

			_arrowSprite = new ArrowSprite()
			{
				IsVisible = false,
			};
			_tutorialSpriteBatch.Add(_arrowSprite);

			_handSprite = new HandSprite()
			{
				IsVisible = false,
			};
			_tutorialSpriteBatch.Add(_handSprite);

			_cardFallView = new CardFallView();

			_gleamOverlaySpriteBatch = new SpriteBatchControl<GleamSprite>()
			{
				Origin = Origin.Center,
				Enabled = false,
				Visible = false,
			};
			AddChild(_gleamOverlaySpriteBatch);

			// Eight hidden gleam sprites are added, and Snapshot is called only after all of them
			// are in the batch.
			const int GleamSpriteCount = 8;
			for (int i = 0; i < GleamSpriteCount; i++)
			{
				var gleamSprite = new GleamSprite
				{
					Origin = Origin.Center,
					IsVisible = false,
				};
				_gleamOverlaySpriteBatch.Add(gleamSprite);
			}
			_gleamOverlaySpriteBatch.Snapshot();

			// Settings.Instance holds a reference to this view through the handler until Unload
			// removes it, so Load and Unload must stay paired.
			Settings.Instance.PropertyChanged += Settings_PropertyChanged;
		}

		public override void Unload()
		{
			base.Unload();

			Settings.Instance.PropertyChanged -= Settings_PropertyChanged;
		}

		/// <summary>
		/// Sizes are fixed pixel values except for the three full-screen overlays, which take the
		/// view's size, and the instructions view, whose width is set to 320 while it keeps its
		/// current height.
		/// </summary>
		public override void Measure()
		{
			base.Measure();

			var powerUpSize = new Size(68, 64);
			_undoButton.Size = new Size(40);
			_undoAltButton.Size = new Size(40);
			_powerUp1Button.Size = powerUpSize;
			_powerUp2Button.Size = powerUpSize;
			_powerUp3Button.Size = powerUpSize;
			_powerUp4Button.Size = powerUpSize;

			_menuButton.Size = new Size(40);
			_discordButton.Size = new Size(40);
			_hintButton.Size = powerUpSize;

			_goalView.Size = new Size(80, 80);

			_cutSceneView.Size = Size;
			_gameOverView.Size = Size;
			_rewardView.Size = Size;

			_instructionsView.Size = new Size(320, _instructionsView.Size.Height);

			_helpButton.Size = powerUpSize;
			// The gleam overlay is sized to the active power-up button only while one is active;
			// otherwise it keeps its previous size.
			if (_activePowerUpButton != null)
				_gleamOverlaySpriteBatch.Size = _activePowerUpButton.Size;
		}

		/// <summary>
		/// Fits the seed label between the leftmost top-bar item (hint button if visible, else
		/// discord button if visible, else menu button) and the goal view. Example: goal left 300
		/// and used right 100 give rightX 120 and maxWidth 180; 180 exceeds 120, so the width
		/// becomes 120 and rightX becomes 180, and the label spans 180 to 300 centred at 240.
		/// Narrower gaps are used as they are.
		/// </summary>
		void ArrangeTopBar()
		{
			const int RightEdgeGap = 120;
			const int gameSeedRightGap = 20;

			Rectangle globalBounds = RenderBounds;

			var usedBounds = _menuButton.Bounds;
			if (_hintButton.Visible)
			{
				usedBounds = _hintButton.Bounds;
				if (_hintButton.IsExpanded)
				{
					// An expanded hint button takes 47 more pixels to its right, which pushes the
					// seed label further right.
					usedBounds.Width += 47;
				}
			}
			else if (_discordButton.Visible)
			{
				usedBounds = _discordButton.Bounds;
			}

			var leftCoordinate = _goalView.Bounds.Left;
			var rightX = usedBounds.Right + gameSeedRightGap;
			var maxWidth = leftCoordinate - rightX;

			if (maxWidth > RightEdgeGap)
			{
				maxWidth = RightEdgeGap;
				rightX = leftCoordinate - RightEdgeGap;
			}
			_seedView.Size = new Size(maxWidth, 30);
			// The seed view has a centre origin, so it is placed at the horizontal midpoint of its
			// slot, 30 pixels below the top.
			var position = new Vector2(rightX + maxWidth / 2, globalBounds.Top + 30);
			_seedView.Position = position;

			var backgroundStartX = rightX - TouchJitter;

			// The background has a middle-right origin and is pinned to the window's right edge;
			// in the example above it starts at 165 and runs to WindowBounds.Right.
			_seedBackground.Size = new Size(WindowBounds.Right - backgroundStartX, 50);
			_seedBackground.Position = new Vector2(WindowBounds.Right, position.Y);
		}

		/// <summary>
		/// Positions depend on the sizes set in Measure. The power-up bar is at most 370 wide and
		/// centred. Example: render width 400 gives margin 370, bar x 15, and an area from 20 to
		/// 380 sitting 63 pixels above the bottom. ArrangeStacks and ArrangeTopBar run last because
		/// the top bar reads bounds of buttons placed here.
		/// </summary>
		public override void Arrange()
		{
			base.Arrange();

			WindowBounds = GetWindowBounds();
			var globalBounds = RenderBounds;

			var center = globalBounds.Center.ToVector2();

			_cutSceneView.Position = center;
			_gameOverView.Position = center;
			_rewardView.Position = center;

			Rectangle constraintsBounds = RenderBounds;

			const int powerUpBarCrossAxisSize = 55;
			const int powerUpOffsetX = -5;
			int powerUpBarMarginX = Math.Min(370, RenderBounds.Width - 10);
			var powerUpBarX = (int)(center.X - (powerUpBarMarginX / 2));
			var powerUpAreaBounds = new Rectangle(powerUpBarX + 5, RenderBounds.Bottom - powerUpBarCrossAxisSize - 8, powerUpBarMarginX - 10, powerUpBarCrossAxisSize);

			_menuButton.Position = new Vector2(constraintsBounds.Left + _menuButton.Size.Width / 2 + TouchJitter, constraintsBounds.Top + _menuButton.Size.Height / 2 + 10);

			// The branch is chosen by window width, while the bar is sized from render width. In
			// the narrow branch with the 400 example, the four power-up buttons land at x 50, 115,
			// 285 and 350.
			if (WindowBounds.Width > 420)
			{
				_hintButton.Position = new Vector2(_menuButton.Position.X + 75f, _menuButton.Position.Y);
				_powerUp1Button.Position = new Vector2(powerUpAreaBounds.Left + 35 + powerUpOffsetX, powerUpAreaBounds.Center.Y);
				_powerUp2Button.Position = new Vector2(powerUpAreaBounds.Left + 110 + powerUpOffsetX, powerUpAreaBounds.Center.Y);
				_powerUp3Button.Position = new Vector2(powerUpAreaBounds.Right - 100 + powerUpOffsetX, powerUpAreaBounds.Center.Y);
				_powerUp4Button.Position = new Vector2(powerUpAreaBounds.Right - 25 + powerUpOffsetX, powerUpAreaBounds.Center.Y);
			}
			else
			{
				_hintButton.Position = new Vector2(_menuButton.Position.X + 65f, _menuButton.Position.Y);
				_powerUp1Button.Position = new Vector2(powerUpAreaBounds.Left + 35 + powerUpOffsetX, powerUpAreaBounds.Center.Y);
				_powerUp2Button.Position = new Vector2(powerUpAreaBounds.Left + 100 + powerUpOffsetX, powerUpAreaBounds.Center.Y);
				_powerUp3Button.Position = new Vector2(powerUpAreaBounds.Right - 90 + powerUpOffsetX, powerUpAreaBounds.Center.Y);
				_powerUp4Button.Position = new Vector2(powerUpAreaBounds.Right - 25 + powerUpOffsetX, powerUpAreaBounds.Center.Y);
			}
			// The undo buttons share slots with power-up buttons 1 and 4, and the discord button
			// shares the hint button's slot, so these pairs overlap.
			_undoButton.Position = _powerUp1Button.Position;
			_undoAltButton.Position = _powerUp4Button.Position;
			_discordButton.Position = _hintButton.Position;
			// With its top-centre origin, the goal view sits 5 pixels from the right edge and 5
			// pixels below the top.
			_goalView.Position = new Vector2(constraintsBounds.Right - _goalView.Size.Width / 2 - 5, constraintsBounds.Top + 5);

			// The help button is centred horizontally on the power-up row.
			_helpButton.Position = new Vector2(center.X, _powerUp4Button.Position.Y);

			// The notification is two pixels wider than the window and placed one pixel above its
			// top, so it overhangs by a pixel; its height subtracts the window's top offset from
			// the content height.
			_notificationMessage.Size = new Size(WindowBounds.Width + 2, _notificationMessage.ContentHeight - WindowBounds.Top);
			_notificationMessage.Position = new Vector2(center.X, WindowBounds.Top - 1);
			_notificationMessage.InvalidateLayout();

			if (_activePowerUpButton != null)
				_gleamOverlaySpriteBatch.Position = _activePowerUpButton.Position;

			ArrangeStacks();
			ArrangeTopBar();
		}

		/// <summary>
		/// Starting a series discards any level, journey or free-play state. A complete series
		/// shows the completion scene on the daily background, clears _gameSeries and returns
		/// before the analytics navigation.
		/// </summary>
		public void StartSeries(GameSeries series, CardGame game = null, byte[] solutionBytes = null, bool isExternalSolution = false)
		{
			Trace.Write("StartSeries");

			if (series == null)
				throw new ArgumentNullException("series");

			_gameSeries = series;
			_levelGenerator = null;
			_levelInfo = null;
			_journeySection = null;
			_journeyLevel = null;
			_solutionBytes = solutionBytes;
			_isExternalSolution = isExternalSolution;
			_isFreePlay = false;

			if (series.IsComplete)
			{
				Clear();
				this.PlayScene.ChangeBackground("Backgrounds/background_daily.png");

				SafeAsync.Invoke(ShowSeriesCompleteScene());

				_gameSeries = null;
				return;
			}

			// A series that is not complete must supply level info; a missing one throws rather
			// than starting without it.
			var levelInfo = series.GetLevelInfo();
			if (levelInfo == null)
				throw new InvalidOperationException("Level not found");

			_levelInfo = levelInfo;

			// A game passed in (for example a saved one) is resumed; otherwise the series supplies
			// one.
			if (game == null)
				game = series.GetGame();

			var collectibleId = CollectibleSelector.Instance.GetNextCollectibleId();
			// If the collectible id has no theme, levelTheme is left null and null is passed on to
			// StartInternal.
			Theme.CollectibleThemes.TryGetValue(collectibleId, out var levelTheme);

			// Only series that allow it use the player's deck theme; all others force the classic
			// deck.
			if (series.AllowCustomDeckTheme)
			{
				Theme.SetDeckTheme(Settings.Instance.DeckTheme);
			}
			else
			{
				Theme.SetDeckTheme(CardDeckTheme.Classic);
			}
			SafeAsync.Invoke(StartInternal(game, levelTheme, series.PowerUps));

			AnalyticsManager.Instance.NavigateTo("DailyGame");
		}

		/// <summary>
		/// levelGenerator is stored without a null check, but NextLevel throws if it is null. A
		/// missing or already complete game generates a fresh level; otherwise the given game is
		/// resumed with the generator's power-ups.
		/// </summary>
		public void StartLevel(LevelGenerator levelGenerator, CardGame game = null)
		{
			Trace.Write("StartLevel");

			_levelGenerator = levelGenerator;
			_gameSeries = null;
			_levelInfo = null;
			_journeySection = null;
			_journeyLevel = null;
			_solutionBytes = null;
			_isExternalSolution = false;
			_isFreePlay = false;

			Theme.SetDeckTheme(Settings.Instance.DeckTheme);

			if (game == null || game.IsComplete)
			{
				NextLevel();
			}
			else
			{
				var collectibleId = CollectibleSelector.Instance.GetNextCollectibleId();
				Theme.CollectibleThemes.TryGetValue(collectibleId, out var levelTheme);
				SafeAsync.Invoke(StartInternal(game, levelTheme, levelGenerator.PowerUps));
			}

			AnalyticsManager.Instance.NavigateTo("LevelsGame");
		}

		/// <summary>
		/// Requires _levelGenerator from StartLevel; each call generates a new game and a new
		/// collectible theme.
		/// </summary>
		void NextLevel()
		{
			Trace.Write("NextLevel");

			if (_levelGenerator == null)
				throw new InvalidOperationException("Missing required level generator.");

			_isExternalSolution = false;

			var game = _levelGenerator.GenerateGame();
			var collectibleId = CollectibleSelector.Instance.GetNextCollectibleId();
			Theme.CollectibleThemes.TryGetValue(collectibleId, out var levelTheme);

			SafeAsync.Invoke(StartInternal(game, levelTheme, _levelGenerator.PowerUps));
		}

		/// <summary>
		/// Any seed of 0 or below asks SeedGenerator for one, and the loop keeps asking until it
		/// gets a positive seed, so the board is always generated from a positive seed.
		/// </summary>
		public void StartFreePlay(CardGameParameters cardGameParameters, int seed = 0, byte[] solutionBytes = null, bool isExternalSolution = false)
		{
			Trace.Write("StartFreePlay");

			while (seed <= 0)
				seed = SeedGenerator.Instance.NextSeed(_random, cardGameParameters);

			var board = CardGame.Create(cardGameParameters);
			board.Generate(seed);

			StartFreePlay(board, solutionBytes, isExternalSolution);
		}

		/// <summary>
		/// Free play is the only mode that sets _isFreePlay, and it always starts with
		/// PowerUpCollection.UndoOnly.
		/// </summary>
		public void StartFreePlay(CardGame game, byte[] solutionBytes = null, bool isExternalSolution = false)
		{
			Trace.Write("StartFreePlay");

			_gameSeries = null;
			_levelInfo = null;
			_levelGenerator = null;
			_journeySection = null;
			_journeyLevel = null;
			_solutionBytes = solutionBytes;
			_isExternalSolution = isExternalSolution;
			_isFreePlay = true;

			Theme.SetDeckTheme(Settings.Instance.DeckTheme);

			var collectibleId = CollectibleSelector.Instance.GetNextCollectibleId();
			Theme.CollectibleThemes.TryGetValue(collectibleId, out var levelTheme);

			SafeAsync.Invoke(StartInternal(game, levelTheme, PowerUpCollection.UndoOnly));

			AnalyticsManager.Instance.NavigateTo("ClassicGame");
		}

		/// <summary>
		/// Solution bytes are kept only above level index 3: index 3 gives null, and index 4 gives
		/// that level's bytes. An unfinished game passed in is resumed, a section and level
		/// together generate a new game, and anything else falls through to NextJourneyLevel.
		/// </summary>
		public void StartJourney(JourneySection journeySection, JourneyLevel journeyLevel, CardGame game = null)
		{
			Trace.Write("StartJourney");

			_journeySection = journeySection;
			_journeyLevel = journeyLevel;

			if (journeyLevel != null && journeyLevel.LevelIndex > 3)
				_solutionBytes = journeyLevel?.SolutionBytes;
			else
				_solutionBytes = null;

			_isExternalSolution = false;

			_gameSeries = null;
			_levelGenerator = null;
			_levelInfo = null;
			_isFreePlay = false;

			Theme.SetDeckTheme(Settings.Instance.DeckTheme);

			if (game != null && !game.IsComplete)
			{
				var collectibleId = CollectibleSelector.Instance.GetNextCollectibleId();
				// If the next collectible id has no theme, the section's own collectible theme is
				// used instead.
				if (!Theme.CollectibleThemes.TryGetValue(collectibleId, out var collectibleTheme))
					collectibleTheme = Theme.CollectibleThemes[journeySection.CollectibleId];

				SafeAsync.Invoke(StartInternal(game, collectibleTheme, journeySection.GetPowerUps()));
			}
			else if (journeySection != null && journeyLevel != null)
			{
				var collectibleId = CollectibleSelector.Instance.GetNextCollectibleId();
				if (!Theme.CollectibleThemes.TryGetValue(collectibleId, out var levelTheme))
					levelTheme = Theme.CollectibleThemes[journeySection.CollectibleId];

				game = journeyLevel.GenerateGame();
				SafeAsync.Invoke(StartInternal(game, levelTheme, journeySection.GetPowerUps()));
			}
			else
			{
				NextJourneyLevel();
			}

			AnalyticsManager.Instance.NavigateTo("JourneyGame");
		}

		/// <summary>
		/// Reads the current section from Journey.Main; when no section remains, the
		/// journey-complete flow starts and nothing is generated. A section without a current level
		/// throws.
		/// </summary>
		void NextJourneyLevel()
		{
			Trace.Write("NextJourneyLevel");

			Journey.Main.TryGetCurrentSection(out _journeySection);
			if (_journeySection == null)
			{
				SafeAsync.Invoke(OnJourneyComplete());
				return;
			}

			if (!_journeySection.TryGetCurrentLevel(out _journeyLevel))
				throw new InvalidOperationException("Invalid journey level");

			// Uses the same rule as StartJourney: solution bytes are kept only for level indexes
			// above 3.
			if (_journeyLevel != null && _journeyLevel.LevelIndex > 3)
				_solutionBytes = _journeyLevel?.SolutionBytes;
			else
				_solutionBytes = null;

			_isExternalSolution = false;

			var collectibleId = CollectibleSelector.Instance.GetNextCollectibleId();
			if (!Theme.CollectibleThemes.TryGetValue(collectibleId, out var levelTheme))
				levelTheme = Theme.CollectibleThemes[_journeySection.CollectibleId];

			var game = _journeyLevel.GenerateGame();
			SafeAsync.Invoke(StartInternal(game, levelTheme, _journeySection.GetPowerUps()));
		}
	}
}
