/*
 * Builds a free-play setup page inside a flip view, with sections of option buttons for match
 * size, suit count, deck size and game type, a play button and a hidden seed keypad. Tapping an
 * option only stores the choice in a private selection field and calls UpdateState, which restyles
 * every button, rewrites the labels and decides which suit buttons can be chosen for the current
 * match and deck choices. The choices reach the shared Settings singleton only when Play is
 * tapped, and then the start scene begins a game with the keypad's seed. While journey progress is
 * low the page is locked: UpdateState caches the lock flag, DrawForeground paints an overlay with
 * a lock icon, and pointer input goes to a tap recognizer that shows unlock instructions. Load
 * must run before Measure, Arrange or UpdateState, because they all use the controls it creates.
 */
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using NorreTo.Game;
using NorreTo.Game.Controls;
using NorreTo.Library;
using MatchSolitaire.Analytics;
using MatchSolitaire.Model;
using MatchSolitaire.ViewModel;
using Microsoft.Xna.Framework;

namespace MatchSolitaire.View;

public sealed class FreePlayFlipViewItem : FlipViewItem, ITapGestureDelegate
{
    private const int BackgroundHeight = 110;
    private const int ControlWidth = 320;

    /// <summary>
    /// Used only while locked. HandlePointerEvent feeds it pointer events, Update feeds it game
    /// time, and a completed tap comes back through OnTapped.
    /// </summary>
    private readonly TapGestureRecognizer _gestureRecognizer;

    private LayoutControl _layout;

    private TextButton _startButton;

    private Image _matchBackground;
    private Image _suitsBackground;
    private Image _setsBackground;
    private Image _gameBackground;
    private Label _matchLabel;
    private Label _suitsLabel;
    private Label _setsLabel;
    private Label _gameLabel;
    private ImageButton _match2Button;
    private ImageButton _match3Button;
    private ImageButton _match4Button;
    private TextButton _sets1Button;
    private TextButton _sets2Button;
    private TextButton _sets3Button;
    private ImageButton _suits1Button;
    private ImageButton _suits2Button;
    private ImageButton _suits3Button;
    private ImageButton _suits4Button;
    private ImageButton _gameTypeBlindButton;
    private ImageButton _gameTypeOpenButton;
    private NumberKeypad _numberKeypad;
    private GameTimer _gameTimer;

    /// <summary>
    /// Area in local coordinates that is covered by the lock overlay. Arrange recomputes it and
    /// DrawForeground reads it.
    /// </summary>
    private Rectangle LockBackgroundBounds;
    /// <summary>
    /// Snapshot of IsLocked taken in UpdateState. Drawing, pointer routing and OnNavigatedTo read
    /// this snapshot, so a change in progress takes effect only after the next UpdateState.
    /// </summary>
    private bool _isLockedCache;

    /// <summary>
    /// Pending choices that the buttons edit. They are seeded from Settings in Load and written
    /// back to Settings only in StartButton_Tapped.
    /// </summary>
    private MatchType _selectedMatchType;
    private SuitType _selectedSuitType;
    private DeckType _selectedDeckType;
    private GameType _selectedGameType;

    public FreePlayFlipViewItem()
    {
        _gestureRecognizer = new TapGestureRecognizer(this);
    }

    private ThemeManager Theme => ThemeManager.Instance;
    /// <summary>
    /// Locked while the furthest journey level index is 10 or less. This is read live, but the rest
    /// of the class uses the _isLockedCache copy.
    /// </summary>
    public bool IsLocked => Journey.Main.FurthestLevelIndex <= 10;

    public override void Load()
    {
        base.Load();

        // Every interactive child goes under this container, so UpdateState can switch all of them
        // off at once while the page is locked.
        _layout = new LayoutControl
        {
            HitTestVisible = true
        };
        AddChild(_layout);

        _matchBackground = new Scale9Image
        {
            Source = Theme.SectionTopTexture,
            Origin = Origin.Center,
        };
        _layout.AddChild(_matchBackground);

        _matchLabel = new Label
        {
            Font = Theme.NormalFont,
            Origin = Origin.BottomCenter,
            TextOrigin = Origin.TopCenter,
        };
        _layout.AddChild(_matchLabel);

        _match2Button = new ImageButton()
        {
            Image = Theme.Match2Texture,
            Origin = Origin.Center,
            TappedAction = () => { MatchSelectionChanged(MatchType.Match2); }
        };
        _layout.AddChild(_match2Button);

        _match3Button = new ImageButton()
        {
            Image = Theme.Match3Texture,
            Origin = Origin.Center,
            TappedAction = () => { MatchSelectionChanged(MatchType.Match3); }
        };
        _layout.AddChild(_match3Button);

        _match4Button = new ImageButton()
        {
            Image = Theme.Match4Texture,
            Origin = Origin.Center,
            TappedAction = () => { MatchSelectionChanged(MatchType.Match4); }
        };
        _layout.AddChild(_match4Button);

        _suitsBackground = new Scale9Image
        {
            Source = Theme.SectionMiddleTexture,
            Origin = Origin.Center,
            ForegroundColor = Theme.ControlBackgroundColor
        };
        _layout.AddChild(_suitsBackground);

        _suitsLabel = new Label
        {
            Font = Theme.NormalFont,
            Origin = Origin.BottomCenter,
            TextOrigin = Origin.TopCenter,
        };
        _layout.AddChild(_suitsLabel);

        _suits1Button = new ImageButton()
        {
            Image = Theme.SuitDiamondsTexture,
            Origin = Origin.Center,
            TappedAction = () => { SuitSelectionChanged(SuitType.OneSuit); }
        };
        _layout.AddChild(_suits1Button);

        _suits2Button = new ImageButton()
        {
            Image = Theme.SuitSpadesTexture,
            Origin = Origin.Center,
            TappedAction = () => { SuitSelectionChanged(SuitType.TwoSuits); }
        };
        _layout.AddChild(_suits2Button);

        _suits3Button = new ImageButton()
        {
            Image = Theme.SuitHeartsTexture,
            Origin = Origin.Center,
            TappedAction = () => { SuitSelectionChanged(SuitType.ThreeSuits); }
        };
        _layout.AddChild(_suits3Button);

        _suits4Button = new ImageButton()
        {
            Image = Theme.SuitClubsTexture,
            Origin = Origin.Center,
            TappedAction = () => { SuitSelectionChanged(SuitType.FourSuits); }
        };
        _layout.AddChild(_suits4Button);

        _setsBackground = new Scale9Image
        {
            Source = Theme.SectionBottomTexture,
            Origin = Origin.Center,
            ForegroundColor = Theme.ControlBackgroundColor
        };
        _layout.AddChild(_setsBackground);

        _setsLabel = new Label
        {
            Font = Theme.NormalFont,
            Origin = Origin.BottomCenter,
            TextOrigin = Origin.TopCenter,
        };
        _layout.AddChild(_setsLabel);

        _sets1Button = new TextButton
        {
            Font = Theme.LargeFont,
            Origin = Origin.Center,
            TextOrigin = Origin.Center,
            Text = "10",
            TappedAction = () => { DeckSelectionChanged(DeckType.HalfDeck); }
        };
        _layout.AddChild(_sets1Button);

        _sets2Button = new TextButton
        {
            Font = Theme.LargeFont,
            Origin = Origin.Center,
            TextOrigin = Origin.Center,
            Text = "13",
            TappedAction = () => { DeckSelectionChanged(DeckType.FullDeck); }
        };
        _layout.AddChild(_sets2Button);

        _sets3Button = new TextButton
        {
            Font = Theme.LargeFont,
            Origin = Origin.Center,
            TextOrigin = Origin.Center,
            Text = "26",
            TappedAction = () => { DeckSelectionChanged(DeckType.DoubleDeck); }
        };
        _layout.AddChild(_sets3Button);

        _gameBackground = new Scale9Image
        {
            Source = Theme.SectionBottomTexture,
            Origin = Origin.Center,
        };

        _gameLabel = new Label
        {
            Font = Theme.NormalFont,
            Origin = Origin.BottomCenter,
            TextOrigin = Origin.TopCenter,
            Text = LocalizableString.Localize("GAME")
        };

        _gameTypeBlindButton = new ImageButton()
        {
            Image = Theme.GameTypeBlindTexture,
            Origin = Origin.Center,
            TappedAction = () => { GameTypeSelectionChanged(GameType.Closed); }
        };

        _gameTypeOpenButton = new ImageButton()
        {
            Image = Theme.DealOpenTexture,
            Origin = Origin.Center,
            TappedAction = () => { GameTypeSelectionChanged(GameType.Open); }
        };

        // The keypad starts hidden and disabled and is shown only by a long press on Play. Seven
        // digits at most keeps the entered seed within the int range (at most 9,999,999).
        _numberKeypad = new NumberKeypad
        {
            Origin = Origin.BottomCenter,
            Visible = false,
            Enabled = false,
            MaxLength = 7
        };
        // Keeps the Play caption in step with each keystroke while the keypad is open.
        _numberKeypad.TextChanged += NumberKeypad_TextChanged;
        _layout.AddChild(_numberKeypad);

        _startButton = new TextButton
        {
            Font = Theme.LargeFont,
            Text = LocalizableString.Localize("PLAY"),
            BorderWidth = 1,
            Origin = Origin.Center,
            TextOrigin = Origin.Center,
            TappedAction = StartButton_Tapped,
            LongPressAction = SafeAsync.Action(StartButton_LongPressed),
            AutoDisable = false
        };
        _layout.AddChild(_startButton);

        _gameTimer = new GameTimer();

        // Lets the page restyle its labels and backgrounds when dark mode is toggled.
        Settings.Instance.PropertyChanged += Settings_PropertyChanged;
        // ApplyThemeMode ends with UpdateState, which runs here before the selections below are
        // copied from Settings. The copied values show up the next time UpdateState runs, for
        // example in OnNavigatedTo.
        ApplyThemeMode();

        _selectedMatchType = Settings.Instance.MatchType;
        _selectedSuitType = Settings.Instance.SuitType;
        _selectedDeckType = Settings.Instance.DeckType;
        _selectedGameType = Settings.Instance.GameType;

    }

    /// <summary>
    /// The handler must come off the singleton's event. Otherwise Settings keeps a reference to
    /// this item and calls into it after it is unloaded.
    /// </summary>
    public override void Unload()
    {
        Settings.Instance.PropertyChanged -= Settings_PropertyChanged;
        base.Unload();
    }

    /// <summary>
    /// The four selection handlers work the same way: store the choice and restyle the whole page,
    /// because a match or deck choice can change which suit buttons are enabled.
    /// </summary>
    private void MatchSelectionChanged(MatchType matchType)
    {
        _selectedMatchType = matchType;
        UpdateState();
    }

    private void SuitSelectionChanged(SuitType suitType)
    {
        _selectedSuitType = suitType;
        UpdateState();
    }

    private void DeckSelectionChanged(DeckType deckType)
    {
        _selectedDeckType = deckType;
        UpdateState();
    }

    private void GameTypeSelectionChanged(GameType gameType)
    {
        _selectedGameType = gameType;
        UpdateState();
    }

    /// <summary>
    /// Sizes are fixed in pixels. Arrange positions each control around these sizes, using each
    /// control's origin.
    /// </summary>
    public override void Measure()
    {
        base.Measure();

        _layout.Size = Size;
        _matchBackground.Size = new Size(ControlWidth, BackgroundHeight);
        _matchLabel.Size = new Size(ControlWidth, 25);
        _match2Button.Size = new Size(60);
        _match3Button.Size = new Size(60);
        _match4Button.Size = new Size(60);
        _suitsBackground.Size = new Size(ControlWidth, BackgroundHeight);
        _suitsLabel.Size = new Size(ControlWidth, 25);
        _suits1Button.Size = new Size(60);
        _suits2Button.Size = new Size(60);
        _suits3Button.Size = new Size(60);
        _suits4Button.Size = new Size(60);
        _setsBackground.Size = new Size(ControlWidth, BackgroundHeight);
        _setsLabel.Size = new Size(ControlWidth, 25);
        _sets1Button.Size = new Size(80, 60);
        _sets2Button.Size = new Size(80, 60);
        _sets3Button.Size = new Size(80, 60);
        _gameBackground.Size = new Size(ControlWidth, BackgroundHeight);
        _gameLabel.Size = new Size(ControlWidth, 25);
        _gameTypeBlindButton.Size = new Size(80, 60);
        _gameTypeOpenButton.Size = new Size(80, 60);
        _numberKeypad.Size = new Size(ControlWidth, 340);
        _startButton.Size = new Size(220, 50);
    }

    public override void Arrange()
    {
        base.Arrange();

        _layout.Position = Vector2.Zero;
        // Sections are centred horizontally on the item's render centre. Each section's vertical
        // position is the centre of its background, because the backgrounds use a centre origin.
        var center = RenderBounds.Center.ToVector2();

        // Determine layout metrics
        int sectionsStartY;
        int sectionsHeight;
        float startButtonY;
        if (LayoutMetrics.Current.IsLandscape)
        {
            // In landscape mode, adjust the sections so that they all fit on screen
            sectionsStartY = 30;
            sectionsHeight = BackgroundHeight + 2; // Slightly taller to touch edges better
            startButtonY = 350; // Slightly higher up so that it doesn't go off the bottom
        }
        else
        {
            // Otherwise, center the sections vertically
            sectionsHeight = BackgroundHeight + 2; // Slightly taller to touch edges better
            // Only three section heights are counted. Integer division applies. With a height of
            // 800: (800 - 112 * 3) / 2 = 232.
            sectionsStartY = (Size.Height - sectionsHeight * 3) / 2;
            startButtonY = Size.Height - 60;
        }

        // Three or four buttons sit in a band 200 pixels wide around the centre. With center.X
        // 240: l = 140, c = 240, r = 340.
        float y = sectionsStartY;
        var w = 200.0f;
        var l = center.X - w / 2;
        var c = l + w / 2;
        var r = l + w;

        _matchBackground.Position = new Vector2(center.X, y);
        // The labels have a bottom-centre origin 18 above the section centre, so the text sits in
        // the upper part of each background. The buttons sit 20 below the centre.
        _matchLabel.Position = new Vector2(center.X, y - 18);
        _match2Button.Position = new Vector2(l, y + 20);
        _match3Button.Position = new Vector2(c, y + 20);
        _match4Button.Position = new Vector2(r, y + 20);
        // Moves down one section. Every section uses the same step, BackgroundHeight + 2.
        y += sectionsHeight;

        _suitsBackground.Position = new Vector2(center.X, y);
        _suitsLabel.Position = new Vector2(center.X, y - 18);
        _suits1Button.Position = new Vector2(l, y + 20);
        // Four suit buttons are spread at 0, 0.33, 0.66 and 1 of the band width. With l = 140 they
        // fall at 140, 206, 272 and 340.
        _suits2Button.Position = new Vector2(l + w * 0.33f, y + 20);
        _suits3Button.Position = new Vector2(l + w * 0.66f, y + 20);
        _suits4Button.Position = new Vector2(r, y + 20);
        y += sectionsHeight;

        _setsBackground.Position = new Vector2(center.X, y);
        _setsLabel.Position = new Vector2(center.X, y - 18);
        _sets1Button.Position = new Vector2(l, y + 20);
        _sets2Button.Position = new Vector2(c, y + 20);
        _sets3Button.Position = new Vector2(r, y + 20);
        y += sectionsHeight;

        _gameBackground.Position = new Vector2(center.X, y);
        _gameLabel.Position = new Vector2(center.X, y - 18);
        _gameTypeBlindButton.Position = new Vector2(l, y + 20);
        _gameTypeOpenButton.Position = new Vector2(r, y + 20);

        _startButton.Position = new Vector2(center.X, startButtonY);
        // This depends on the start button's Position being set on the line above, because the
        // keypad's bottom edge is placed 5 pixels above the button's top.
        _numberKeypad.Position = new Vector2(center.X, _startButton.Bounds.Top - 5);

        // "Dark" background area used when locked
        var windowBounds = GetWindowBounds();
        // The overlay runs from the window's top edge, in this item's coordinates, down to the
        // item's bottom and across its full width.
        LockBackgroundBounds = new Rectangle(0, windowBounds.Y, Size.Width, Bounds.Bottom - windowBounds.Top);
    }

    /// <summary>
    /// Maps the game window's screen corners into this control's local space. It floors the origin
    /// and ceils the size so the rectangle fully covers the window. For example, a top-left of
    /// (-0.4, -12.6) becomes (-1, -13).
    /// </summary>
    private Rectangle GetWindowBounds()
    {
        var topLeft = UnprojectFromScreen(new Vector2(Scene.Game.WindowBounds.Left, Scene.Game.WindowBounds.Top));
        var bottomRight = UnprojectFromScreen(new Vector2(
                Scene.Game.WindowBounds.Right, Scene.Game.WindowBounds.Bottom));
        return new Rectangle(
            (int)Math.Floor(topLeft.X),
            (int)Math.Floor(topLeft.Y),
            (int)Math.Ceiling(bottomRight.X - topLeft.X),
            (int)Math.Ceiling(bottomRight.Y - topLeft.Y));
    }

    public override void OnNavigatedTo(FlipViewNavigationEventArgs navigationEventArgs)
    {
        base.OnNavigatedTo(navigationEventArgs);

        // This refreshes _isLockedCache before the check below, so the decision uses current
        // journey progress.
        UpdateState();

        // Show unlock help when locked
        if (_isLockedCache)
        {
            // Clears any instructions text already shown on the scene before the unlock message is
            // shown.
            StartScene.VisibleInstructionsText = null;
            SafeAsync.Invoke(ShowUnlockInstructions());
        }

        AnalyticsManager.Instance.NavigateTo("ClassicScreen");
    }

    public override void OnNavigatedFrom()
    {
        base.OnNavigatedFrom();
    }

    public override void Update(GameTime gameTime)
    {
        base.Update(gameTime);

        // Both are advanced every frame. The recognizer receives game time here as well as pointer
        // events in HandlePointerEvent.
        _gameTimer.Update(gameTime);
        _gestureRecognizer.Update(gameTime);
    }

    public override void DrawForeground(DrawContext context, GameTime gameTime)
    {
        base.DrawForeground(context, gameTime);

        // This is drawn after base.DrawForeground, so the dark panel and the lock icon cover the
        // option controls.
        if (_isLockedCache)
        {
            context.DrawRectangle(LockBackgroundBounds, Theme.ControlBackgroundColor);
            context.DrawTexture(Theme.LockIconTexture,
                RenderBounds.Center.ToVector2(), Theme.AccentColor2);
        }
    }

    /// <summary>
    /// Disabled and Enabled use the same colour, so only Selected changes colour. The button is
    /// disabled only for the Disabled style.
    /// </summary>
    private void StyleButton(ImageButton button, ButtonStyle style)
    {
        switch (style)
        {
            case ButtonStyle.Disabled:
                button.ForegroundColor = Theme.AccentColor;
                break;
            case ButtonStyle.Enabled:
                button.ForegroundColor = Theme.AccentColor;
                break;
            case ButtonStyle.Selected:
                button.ForegroundColor = Theme.AccentColor2;
                break;
        }
        button.Enabled = style != ButtonStyle.Disabled;
    }

    /// <summary>
    /// Works like the ImageButton overload. Every call in this class passes no background, so the
    /// optional image argument is null here.
    /// </summary>
    private void StyleButton(TextButton button, ButtonStyle style, Image background = null)
    {
        switch (style)
        {
            case ButtonStyle.Disabled:
                button.ForegroundColor = Theme.AccentColor;
                if (background != null) background.Visible = false;
                break;
            case ButtonStyle.Enabled:
                button.ForegroundColor = Theme.AccentColor;
                if (background != null) background.Visible = false;
                break;
            case ButtonStyle.Selected:
                button.ForegroundColor = Theme.AccentColor2;
                if (background != null) background.Visible = false;
                break;
        }
        button.Enabled = style != ButtonStyle.Disabled;
    }

    private void UpdateState()
    {
        // Everything that depends on the lock reads this snapshot until the next UpdateState.
        // Turning off the layout blocks the option controls while locked.
        _isLockedCache = IsLocked;
        _layout.Enabled = !_isLockedCache;

        var matchType = _selectedMatchType;
        var suitType = _selectedSuitType;
        var deckType = _selectedDeckType;
        var gameType = _selectedGameType;

        // Match
        if (matchType == MatchType.Match2)
        {
            _matchLabel.Text = LocalizableString.Formattable($"MATCH {2}");

            StyleButton(_match2Button, ButtonStyle.Selected);
            StyleButton(_match3Button, ButtonStyle.Enabled);
            StyleButton(_match4Button, ButtonStyle.Enabled);

            // With Match2, suits 3 and 4 are allowed only when the deck compares at or above
            // FullDeck. Match3 relaxes this to suit 4 alone, and Match4 allows suits 2 to 4 for
            // any deck. Suit button 1 is never changed here.
            _suits2Button.Enabled = true;
            if (deckType >= DeckType.FullDeck)
            {
                _suits3Button.Enabled = true;
                _suits4Button.Enabled = true;
            }
            else
            {
                _suits3Button.Enabled = false;
                _suits4Button.Enabled = false;
            }
        }
        else if (matchType == MatchType.Match3)
        {
            _matchLabel.Text = LocalizableString.Formattable($"MATCH {3}");

            StyleButton(_match2Button, ButtonStyle.Enabled);
            StyleButton(_match3Button, ButtonStyle.Selected);
            StyleButton(_match4Button, ButtonStyle.Enabled);

            _suits2Button.Enabled = true;
            _suits3Button.Enabled = true;

            if (deckType >= DeckType.FullDeck)
            {
                _suits4Button.Enabled = true;
            }
            else
            {
                _suits4Button.Enabled = false;
            }
        }
        else if (matchType == MatchType.Match4)
        {
            _matchLabel.Text = LocalizableString.Formattable($"MATCH {4}");

            StyleButton(_match2Button, ButtonStyle.Enabled);
            StyleButton(_match3Button, ButtonStyle.Enabled);
            StyleButton(_match4Button, ButtonStyle.Selected);

            _suits2Button.Enabled = true;
            _suits3Button.Enabled = true;
            _suits4Button.Enabled = true;
        }

        // Suits
        if (suitType == SuitType.OneSuit)
        {
            _suitsLabel.Text = LocalizableString.FormatPlural("{0} SUIT", "{0} SUITS", 1);
            StyleButton(_suits1Button, _suits1Button.Enabled ? ButtonStyle.Selected : ButtonStyle.Disabled);
            StyleButton(_suits2Button, _suits2Button.Enabled ? ButtonStyle.Enabled : ButtonStyle.Disabled);
            StyleButton(_suits3Button, _suits3Button.Enabled ? ButtonStyle.Enabled : ButtonStyle.Disabled);
            StyleButton(_suits4Button, _suits4Button.Enabled ? ButtonStyle.Enabled : ButtonStyle.Disabled);
        }
        else if (suitType == SuitType.TwoSuits)
        {
            _suitsLabel.Text = LocalizableString.FormatPlural("{0} SUIT", "{0} SUITS", 2);
            StyleButton(_suits1Button, _suits1Button.Enabled ? ButtonStyle.Selected : ButtonStyle.Disabled);
            StyleButton(_suits2Button, _suits2Button.Enabled ? ButtonStyle.Selected : ButtonStyle.Disabled);
            StyleButton(_suits3Button, _suits3Button.Enabled ? ButtonStyle.Enabled : ButtonStyle.Disabled);
            StyleButton(_suits4Button, _suits4Button.Enabled ? ButtonStyle.Enabled : ButtonStyle.Disabled);
        }
        else if (suitType == SuitType.ThreeSuits)
        {
            _suitsLabel.Text = LocalizableString.FormatPlural("{0} SUIT", "{0} SUITS", 3);
            StyleButton(_suits1Button, _suits1Button.Enabled ? ButtonStyle.Selected : ButtonStyle.Disabled);
            StyleButton(_suits2Button, _suits2Button.Enabled ? ButtonStyle.Selected : ButtonStyle.Disabled);
            StyleButton(_suits3Button, _suits3Button.Enabled ? ButtonStyle.Selected : ButtonStyle.Disabled);
            StyleButton(_suits4Button, _suits4Button.Enabled ? ButtonStyle.Enabled : ButtonStyle.Disabled);
        }
        else if (suitType == SuitType.FourSuits)
        {
            _suitsLabel.Text = LocalizableString.FormatPlural("{0} SUIT", "{0} SUITS", 4);
            StyleButton(_suits1Button, _suits1Button.Enabled ? ButtonStyle.Selected : ButtonStyle.Disabled);
            StyleButton(_suits2Button, _suits2Button.Enabled ? ButtonStyle.Selected : ButtonStyle.Disabled);
            StyleButton(_suits3Button, _suits3Button.Enabled ? ButtonStyle.Selected : ButtonStyle.Disabled);
            StyleButton(_suits4Button, _suits4Button.Enabled ? ButtonStyle.Selected : ButtonStyle.Disabled);
        }

        // Sets
        if (deckType == DeckType.HalfDeck)
        {
            _setsLabel.Text = LocalizableString.FormatPlural("{0} MATCH", "{0} MATCHES", 10);

            StyleButton(_sets1Button, ButtonStyle.Selected);
            StyleButton(_sets2Button, ButtonStyle.Enabled);
            StyleButton(_sets3Button, ButtonStyle.Enabled);
        }
        else if (deckType == DeckType.FullDeck)
        {
            _setsLabel.Text = LocalizableString.FormatPlural("{0} MATCH", "{0} MATCHES", 13);

            StyleButton(_sets1Button, ButtonStyle.Enabled);
            StyleButton(_sets2Button, ButtonStyle.Selected);
            StyleButton(_sets3Button, ButtonStyle.Enabled);
        }
        else if (deckType == DeckType.DoubleDeck)
        {
            _setsLabel.Text = LocalizableString.FormatPlural("{0} MATCH", "{0} MATCHES", 26);

            StyleButton(_sets1Button, ButtonStyle.Enabled);
            StyleButton(_sets2Button, ButtonStyle.Enabled);
            StyleButton(_sets3Button, ButtonStyle.Selected);
        }

        // Game
        if (gameType.HasFlag(GameType.Closed))
        {
            StyleButton(_gameTypeBlindButton, ButtonStyle.Selected);
            StyleButton(_gameTypeOpenButton, ButtonStyle.Enabled);
        }
        else
        {
            StyleButton(_gameTypeBlindButton, ButtonStyle.Enabled);
            StyleButton(_gameTypeOpenButton, ButtonStyle.Selected);
        }

        // Start
        if (_numberKeypad.Value != 0)
        {
            _startButton.Text = LocalizableString.Formattable($"PLAY {_numberKeypad.Value}");
        }
        else
        {
            _startButton.Text = LocalizableString.Localize("PLAY");
        }
        _startButton.Enabled = true;
    }

    /// <summary>
    /// Mirrors the caption rule in UpdateState but works from the raw text, so any non-empty entry,
    /// including "0", is shown after PLAY.
    /// </summary>
    private void NumberKeypad_TextChanged(object sender, string text)
    {
        if (text.Length != 0)
        {
            _startButton.Text = LocalizableString.Formattable($"PLAY {text}");
        }
        else
        {
            _startButton.Text = LocalizableString.Localize("PLAY");
        }
        _startButton.Enabled = true;
    }

    private void StartButton_Tapped()
    {
        // The seed must be read before Clear resets the keypad. A seed of 0 is passed when nothing
        // was entered.
        var seed = _numberKeypad.Value;
        _numberKeypad.Clear();

        int matchCount;
        // The cap is taken from which suit buttons UpdateState left enabled: 4 if suit 4 is
        // enabled, 3 if suit 3 is, and 2 otherwise.
        if (_suits4Button.Enabled) // 4
            matchCount = 4;
        else if (_suits3Button.Enabled) // 3
            matchCount = 3;
        else
            matchCount = 2;

        Settings.Instance.MatchType = _selectedMatchType;
        // Clamps the stored suit choice by integer value to that cap. With Match2 and HalfDeck,
        // suits 3 and 4 are disabled, the cap is 2, and any suit value above 2 is stored as 2.
        Settings.Instance.SuitType = (SuitType)Math.Min(matchCount, (int)_selectedSuitType);
        Settings.Instance.DeckType = _selectedDeckType;
        Settings.Instance.GameType = _selectedGameType;

        // Settings are written first, so the scene sees the new choices when it starts the game.
        // The button then stays disabled until UpdateState or the long press turns it back on.
        StartScene.StartFreePlay(seed);
        _startButton.Enabled = false;
    }

    /// <summary>
    /// Waits for the keypad dialog to close, then re-enables Play and restyles the page, so the
    /// caption shows the entered seed.
    /// </summary>
    private async Task StartButton_LongPressed()
    {
        await _numberKeypad.ShowAsync();
        _startButton.Enabled = true;
        UpdateState();
    }

    /// <summary>
    /// Scene must be a JourneyStartScene, or the cast throws when this property is read.
    /// </summary>
    private JourneyStartScene StartScene => (JourneyStartScene)Scene;

    /// <summary>
    /// Only a dark-mode change triggers restyling. Other settings changes are ignored here.
    /// </summary>
    private void Settings_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName == nameof(Settings.DarkMode))
            ApplyThemeMode();
    }

    private void ApplyThemeMode()
    {
        // White tints replace the ControlBackgroundColor that Load gave the suits and sets
        // backgrounds. Theme colours are read again on each call, so a mode switch picks up the
        // new values, and UpdateState then reapplies the accent colours.
        _matchBackground.ForegroundColor = Color.White;
        _matchLabel.ForegroundColor = Theme.NormalTextColor;
        _suitsBackground.ForegroundColor = Color.White;
        _suitsLabel.ForegroundColor = Theme.NormalTextColor;
        _setsBackground.ForegroundColor = Color.White;
        _setsLabel.ForegroundColor = Theme.NormalTextColor;
        _gameBackground.ForegroundColor = Color.White;
        _gameLabel.ForegroundColor = Theme.NormalTextColor;
        _startButton.ForegroundColor = Theme.NormalTextColor;
        UpdateState();
    }

    public override bool HandlePointerEvent(PointerEventArgs e)
    {
        // While locked, every pointer event goes to the tap recognizer and none reaches the child
        // controls, so a tap anywhere on the page shows the unlock message.
        if (_isLockedCache)
            return _gestureRecognizer.HandlePointerEvent(e);
        else
            return base.HandlePointerEvent(e);
    }

    /// <summary>
    /// Explicit interface members forward the recognizer's capture requests to this control's own
    /// pointer capture, so a tap started here keeps its pointer.
    /// </summary>
    void ITapGestureDelegate.CapturePointer(int pointerId)
    {
        CapturePointer(pointerId);
    }

    void ITapGestureDelegate.ReleasePointer(int pointerId)
    {
        ReleasePointer(pointerId);
    }

    /// <summary>
    /// Gesture begin and end need no handling. Only a completed tap matters.
    /// </summary>
    public void OnBeginGesture() { }
    public void OnEndGesture() { }

    /// <summary>
    /// Reached only while locked, because the recognizer receives pointer events only in that
    /// state.
    /// </summary>
    public void OnTapped(TappedEventArgs e)
    {
        // Show unlock instructions
        SafeAsync.Invoke(ShowUnlockInstructions());
    }

    /// <summary>
    /// The message names level 10 and is shown through the start scene's instructions area.
    /// </summary>
    private async Task ShowUnlockInstructions()
    {
        await StartScene.ShowInstructionsAsync(LocalizableString.Formattable($"COMPLETE LEVEL {10} TO UNLOCK NEW PLAY MODES!"));
    }

    /// <summary>
    /// Empty subclass that gives a plain Control container for the option children.
    /// </summary>
    private sealed class LayoutControl : Control
    {
    }

    /// <summary>
    /// Style levels used by both StyleButton overloads. Only Disabled turns a button off.
    /// </summary>
    private enum ButtonStyle
    {
        Disabled,
        Enabled,
        Selected
    }
}
