/*
 * Runs the play screen's share menu, its instruction hints and when they are dismissed, the
 * shatter-and-fly animation for collected cards, and the seed or game-name label. ShowHint first
 * force-clears any current hint. ClearHintAfter then records the condition and deadline for
 * dismissing it in _clearHintCondition and _hintClearTime and sets _isShowingHint. ClearHints
 * later reads that shared state to decide whether to tear down the finger sprite, the instruction
 * bubble, the rounded box, the disabled-card state and the flashing power-up buttons.
 * ShatterCollectible takes sprites in turn from a fixed pool and defers most of its work by 50 ms
 * on the game timer.
 */
namespace MatchSolitaire.View;

#region Using Directives

using System;
using System.Threading.Tasks;
using NorreTo.Game;
using Microsoft.Xna.Framework;
using MatchSolitaire.Model;
using MatchSolitaire.ViewModel;
using Color = Microsoft.Xna.Framework.Color;

#endregion Using Directives

public sealed partial class PlayView : Control
{
    //--------------------------------------------------------------------------
    #region Hints

    //--------------------------------------------------------------------------
    enum ClearHintCondition
    {
        Any, // hide hint on any touch
        /// <summary>
        /// ClearHints has no branch for Manual or MoveCompleted, so such a hint stays up until
        /// ClearHints is called with Any, which ShowHint does before showing the next hint.
        /// </summary>
        Manual,
        Timer,
        HasMoves,
        MoveCompleted,
    }

    //--------------------------------------------------------------------------
    enum RoundedBoxState
    {
        /// <summary>
        /// ClearHints resets the box to Hidden and re-arranges it, except while the tutorial runs.
        /// </summary>
        Hidden,
        StacksTopRow,
        FreeCells,
        CollectionArea,
    }

    //--------------------------------------------------------------------------
    #endregion Hints

    #region Input

    //--------------------------------------------------------------------------
    internal async Task SeedView_Tapped()
    {
        // Taps on the seed label do nothing during the tutorial.
        if (_isInTutorial)
        {
            return;
        }

        // The one capability check enables both solution sharing and notation sharing.
        var isShareSolutionEnabled = GameShareManager.CanShareSolution(_game);
        // Difficulty change is offered only when it is allowed, the game-over view is hidden and
        // the game is not complete.
        var scene = new ShareMenuScene(Scene.Game)
        {
            GameIdentifier = _game.Parameters.ToString(CardGameParametersFormat.Display, _game.Seed),
            IsShareSolutionEnabled = isShareSolutionEnabled,
            IsShareNotationEnabled = isShareSolutionEnabled,
            IsDifficultyEnabled = CanChangeDifficultyLevel && !_gameOverView.Visible && !_game.IsComplete,
        };

        // Any result not handled by the cases below does nothing.
        var result = await scene.ShowAsync();
        switch (result)
        {
            case ShareMenuButton.ShareLink:
                await GameShareManager.TryShareLink(_game);
                break;
            case ShareMenuButton.ShareSolution:
                await GameShareManager.TryShareSolution(_game);
                break;            
            case ShareMenuButton.ShareNotation:
                await GameShareManager.TryShareNotation(_game);
                break;            
            case ShareMenuButton.ChangeDifficulty:
                // CanChangeDifficultyLevel is checked again when the choice arrives, after the
                // await.
                if (CanChangeDifficultyLevel)
                {
                    NextJourneyLevel();
                }
                break;            
        }
    }

    #endregion Input

    //--------------------------------------------------------------------------
    #region Talk Bubble

    //--------------------------------------------------------------------------
    void ShowDealHint()
    {
        // The finger points 70 units above the stock stack, and the Manual condition keeps the
        // text up until something clears hints with Any.
        PointAtSprite(_stockStackView, new Vector2(0, -70));
        ShowHint(LocalizableString.Localize("TAP THE DECK TO DEAL A ROW OF CARDS"), PlayView.ClearHintCondition.Manual);
    }

    #endregion Talk Bubble

    //--------------------------------------------------------------------------
    #region Hints

    void ShowHint(string? text, ClearHintCondition clearHintCondition = ClearHintCondition.Timer, Vector2 translation= default)
    {
        // In demo mode no hint is shown and the hint state is left as it is.
        if (Settings.Instance.IsDemoModeEnabled)
        {
            return;
        }

        // Any forces teardown of the previous hint even if its own condition is not met yet.
        ClearHints(ClearHintCondition.Any);

        // Only Timer hints get a deadline, 3 seconds of game time from now; the other conditions
        // get no deadline.
        if (clearHintCondition == ClearHintCondition.Timer)
        {
            ClearHintAfter(clearHintCondition, TimeSpan.FromSeconds(3));
        }
        else
        {
            ClearHintAfter(clearHintCondition);
        }

        _instructionsView.Show(text, false, translation);

    }

    //--------------------------------------------------------------------------
    void ShowFeedbackHint(string text, Vector2 translation = default)
    {
        // With Any, the next ClearHints() call from anywhere dismisses this feedback.
        ShowHint(text, ClearHintCondition.Any, translation);
    }

    //--------------------------------------------------------------------------
    void ClearHintAfter(ClearHintCondition clearHintCondition, TimeSpan minimumDuration = default)
    {
        // The deadline is game time plus minimumDuration: shown at 12 s with 3 s, the hint clears
        // on the first ClearHints() at or after 15 s.
        if (clearHintCondition == ClearHintCondition.Timer)
        {
            _hintClearTime = _gameTimer.TotalGameTime + minimumDuration;
        }
        else
        {
            // MinValue means no deadline; the value is only read for the Timer condition.
            _hintClearTime = TimeSpan.MinValue;
        }

        _clearHintCondition = clearHintCondition;
        // ClearHints does nothing to the hint unless this flag is set.
        _isShowingHint = true;
    }

    //--------------------------------------------------------------------------
    void ClearHints()
    {
        // Checks the condition stored by the most recent ClearHintAfter.
        ClearHints(_clearHintCondition);
    }

    //--------------------------------------------------------------------------
    void ClearHints(ClearHintCondition clearHintCondition)
    {

        // When no hint is showing, the teardown is skipped, but the available-moves animation is
        // still stopped below.
        if (_isShowingHint)
        {
            var clear = false;

            if (clearHintCondition == ClearHintCondition.Any)
            {
                clear = true;
            }
            else if (clearHintCondition == ClearHintCondition.HasMoves)
            {
                // HasMoves clears only once the game has at least one move.
                if (_game.MoveCount > 0)
                {
                    clear = true;
                }
            }
            else if (clearHintCondition == ClearHintCondition.Timer)
            {
                // Timer clears once game time reaches the deadline set in ClearHintAfter.
                if (_gameTimer.TotalGameTime >= _hintClearTime)
                {
                    clear = true;
                }
            } 

            if (clear)
            {
                _fingerSprite.StopAnimation();
                _fingerSprite.IsVisible = false;

                _instructionsView.Cancel();

                PointAtControl(null);

                // During the tutorial the rounded box is kept where it is.
                if (!_isInTutorial)
                {
                    _roundedBoxState = RoundedBoxState.Hidden;
                    ArrangeRoundedBox();
                }

                // Covered cards are re-enabled, and UpdateDisabledCards then applies that to the
                // cards.
                _disableCoveredCards = false;
                UpdateDisabledCards();

                FlashPowerUpButtons(false);

                _isShowingHint = false;
                // The help flag is reset along with the hint flag.
                _isShowingHelp = false;

                _hintClearTime = TimeSpan.MinValue;

                if (_notificationMessage.Visible)
                {
                    _notificationMessage.Hide();
                }
            }
        }

        // Runs on every call, whether or not a hint was cleared.
        StopAvailableMovesAnimation();

    }


    #endregion Hints

    #region Collectibles

    //--------------------------------------------------------------------------
    void PlayCollectSound()
    {
        SoundService.Instance.Play(Theme.CollectItemSound);
    }

    //--------------------------------------------------------------------------
    void PlayShatterSound()
    {
        SoundService.Instance.Play(Theme.ShatterSound);
    }

    //--------------------------------------------------------------------------
    void PlayUnlockEffect(CardView cardView)
    {
        // Stars burst at the goal view, offset by (20, 50), in the card's light suit color.
        _cardParticleEmitter.TriggerStarEffect(_goalView.Position + new Vector2(20,50), cardView.SuitColor.LightBaseColor);
    }

    //--------------------------------------------------------------------------
    void ShatterCollectible(CardView cardView, CollectibleTheme collectibleTheme)
    {
        // The shatter covers the card's on-screen rectangle at its render position.
        Rectangle cardBounds = new Rectangle(cardView.RenderPosition.ToPoint(), cardView.Size);
        _cardParticleEmitter.TriggerShatterEffect(cardBounds, cardView.Color);

        // Only journey games whose theme has a background switch the scene background and the
        // level theme.
        if (IsJourney && collectibleTheme.BackgroundResourceId is not null)
        {
            PlayScene.ChangeBackground(collectibleTheme.BackgroundResourceId);
            _levelTheme = collectibleTheme;
        }

        // The index wraps, so sprites are reused in turn: with 3 sprites, the fourth shatter takes
        // sprite 0 again.
        if (_nextCollectibleSpriteIndex >= _collectibleSprites.Length)
        {
            _nextCollectibleSpriteIndex = 0;
        }

        var collectibleSprite = _collectibleSprites[_nextCollectibleSpriteIndex];
        _nextCollectibleSpriteIndex ++;

        // A reused sprite may still be animating from an earlier shatter, so its animation, origin
        // and scale are reset first.
        collectibleSprite.StopAnimation();
        collectibleSprite.Origin = Origin.Center;
        collectibleSprite.Scale = Vector2.One;
        // The sprite is 2.5 times the card size: a 100×140 card gives 250×350.
        collectibleSprite.Size = new Size((int)(_cardSize.Width * 2.5f), (int)(_cardSize.Height * 2.5f));
        // The centre-origin sprite is placed half a card width right of and half a card height
        // above the card's position.
        collectibleSprite.Position = cardView.Position + new Vector2(_cardSize.Width / 2, -_cardSize.Height / 2);

        collectibleSprite.Texture = collectibleTheme.UnlockTexture;

        // Showing the sprite, the sounds, the flight and hiding the card all wait 50 ms.
        _gameTimer.DelayMilliseconds(50, () =>
        {
            collectibleSprite.IsVisible = true;

            // The intro sound waits 750 ms by default; with an unlock sound, the theme's intro
            // delay for that sound is used instead.
            var unlockDelay = TimeSpan.FromMilliseconds(750);

            if (collectibleTheme.UnlockSound != null)
            {
                unlockDelay = collectibleTheme.GetMusicIntroDelay(collectibleTheme.UnlockSound);
                SoundService.Instance.Play(collectibleTheme.UnlockSound);
            }

            // Mythical collectibles never queue their intro sound.
            if (collectibleTheme.IntroSound != null && !collectibleTheme.IsMythical)
            {
                _gameTimer.Delay(unlockDelay, () =>
                {
                    SoundPlayerQueue.Default.Play(collectibleTheme.IntroSound);
                });
            }

            // Sink, Wildcard, Collect and Hint fall onto their own button when it is visible,
            // aiming an eighth of the sprite's height above it, drawn with SortOrder 1.
            if (collectibleTheme.CollectibleId == CollectibleId.Sink && _powerUp2Button.Visible)
            {
                collectibleSprite.SortOrder = 1;
                collectibleSprite.FallTo(_powerUp2Button.Position - new Vector2(0, collectibleSprite.Size.Height * 0.125f), 1.5);
            }
            else if (collectibleTheme.CollectibleId == CollectibleId.Wildcard && _powerUp3Button.Visible)
            {
                collectibleSprite.SortOrder = 1;
                collectibleSprite.FallTo(_powerUp3Button.Position - new Vector2(0, collectibleSprite.Size.Height * 0.125f), 1.5);
            }
            else if (collectibleTheme.CollectibleId == CollectibleId.Collect && _powerUp4Button.Visible)
            {
                collectibleSprite.SortOrder = 1;
                collectibleSprite.FallTo(_powerUp4Button.Position - new Vector2(0, collectibleSprite.Size.Height * 0.125f), 1.5);
            }
            else if (collectibleTheme.CollectibleId == CollectibleId.Hint && _hintButton.Visible)
            {
                collectibleSprite.SortOrder = 1;
                collectibleSprite.FallTo(_hintButton.Position - new Vector2(0, collectibleSprite.Size.Height * 0.125f), 1.5);
            }
            else if (collectibleTheme.CollectibleId == CollectibleId.Coin || IsPowerUp(collectibleTheme.CollectibleId))
            {
                collectibleSprite.SortOrder = 0;

                // The spin is skipped when reduced motion is preferred.
                if (!AccessibilitySettings.Instance.PrefersReducedMotion)
                {
                    collectibleSprite.Spin();
                }

                // After 400 ms the sprite rises fully above the top edge (y = -height) in 400 ms
                // with a back ease-in, then is hidden and stopped.
                collectibleSprite.TranslateTo(
                    new Vector2(collectibleSprite.Position.X, 0 - collectibleSprite.Size.Height),
                    duration: TimeSpan.FromMilliseconds(400),
                    delay: TimeSpan.FromMilliseconds(400),
                    ease: new BackEase(EasingMode.EaseIn),
                    endAction: () =>
                    {
                        collectibleSprite.IsVisible = false;
                        collectibleSprite.StopAnimation();
                    }
                );
            }
            else
            {
                // Other collectibles rise more slowly, 1000 ms with ease-in-out, and are only
                // hidden at the end.
                collectibleSprite.SortOrder = 0;

                collectibleSprite.TranslateTo(
                    new Vector2(collectibleSprite.Position.X, 0 - collectibleSprite.Size.Height),
                    duration: TimeSpan.FromMilliseconds(1000),
                    delay: TimeSpan.FromMilliseconds(400),
                    ease: new BackEase(EasingMode.EaseInOut),
                    endAction: () =>
                    {
                        collectibleSprite.IsVisible = false;
                    }
                );
            }

            // The card view is hidden and reset to zero position, unit scale, unselected and not
            // vibrating.
            cardView.Position = Vector2.Zero;
            cardView.IsVisible = false;
            cardView.Scale = Vector2.One;
            cardView.IsSelected = false;
            cardView.Vibrate(false);

            if (cardView.Card.CollectibleId == CollectibleId.None)
            {
                // On the first unlock, we release the CollectibleTheme only after the animation completes.
                cardView.CollectibleTheme = null;
            }

            // Unlocking happens only the first time this theme is collected.
            if (!collectibleTheme.IsUnlocked)
            {
                UnlockCollectible(collectibleTheme);
            }
        });
    }

    //--------------------------------------------------------------------------
    #endregion Collectibles

    //--------------------------------------------------------------------------
    #region Events

    #region Input Event Handlers

    static readonly TimeSpan LongPressDelay = TimeSpan.FromMilliseconds(500);

    /// <summary>
    /// Holds the touch and drag state for one card selection.
    /// </summary>
    private sealed class SelectionInfo
    {
        public CardStackView? StackView; // which stack view component is selected.
        public CardView? CardView;

        public bool CanTap;
        public bool CanDrag;
        public bool IsDragging;

        public Vector2 DragOrigin;
        public Vector2 DragOffset;
        public Vector2 DropOffset;
        public bool DidSelect;
        public bool DidMatch;

        /// <summary>
        /// -1 is the starting value, before any pointer id is stored.
        /// </summary>
        public int PointerId = -1;
        public bool IsTouchInProgress;

        public bool IsStationary;
        public bool IsTopCard;

        public bool DidLongPress;
        public DateTime LongPressTimestamp;

        public CardStackView? LockedStack;
    }

    #endregion Input Event Handlers

    #endregion Events

    //--------------------------------------------------------------------------
    #region Methods

    //--------------------------------------------------------------------------
    private void SetSeedView(bool detailed)
    {
        // The detailed form shows the display parameters and then "#" and the seed; otherwise the
        // label shows the game name.
        if (_seedView != null)
        {
            if (detailed)
            {
                _seedView.Text =  FormattableString.Invariant($"{_game.Parameters.ToString(CardGameParametersFormat.Display)} #{_game.Seed}");
            }
            else
            {
                _seedView.Text = GetGameName();
            }
        }

        // The flag is stored even when there is no seed label.
        _showDetailedSeedView = detailed;
    }

    //--------------------------------------------------------------------------
    private string GetGameName()
    {
        // Sources are tried in order: journey level, then series (only when level info exists),
        // then generator keyed by the invariant seed string, then free play. A null or empty name
        // falls back to parameters plus seed.
        string? gameName = null;

        if (_journeyLevel != null)
        {
            gameName = _journeyLevel.Description;
        }
        else if (_gameSeries != null)
        {
            var levelInfo = _levelInfo;

            if (levelInfo != null)
            {
                gameName = _gameSeries.GetLevelDescription(levelInfo);
            }
        }
        else if (_levelGenerator != null)
        {
            gameName = _levelGenerator.GetLevelDescription(_game.Seed.ToString(System.Globalization.CultureInfo.InvariantCulture));
        }
        else if (_isFreePlay)
        {
            gameName = FormattableString.Invariant($"{_game.Parameters.ToString(CardGameParametersFormat.Display)} #{_game.Seed}");
        }

        if (string.IsNullOrEmpty(gameName))
        {
            gameName = FormattableString.Invariant($"{_game.Parameters.ToString(CardGameParametersFormat.Display)} #{_game.Seed}");
        }

        return gameName;
    }

    //--------------------------------------------------------------------------
    private float GetPercentComplete()
    {
        // Without a series the result is 0.
        float percentComplete;

        if (_gameSeries != null)
        {
            percentComplete = _gameSeries.GetPercentComplete();
        }
        else
        {
            percentComplete = 0;
        }

        return percentComplete;
    }

    #endregion Methods
}
