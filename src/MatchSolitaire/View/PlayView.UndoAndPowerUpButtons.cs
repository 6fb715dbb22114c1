/*
 * Handles how the play screen reacts to collected cards and to presses on the undo, redo, hint and
 * power-up buttons. Collecting a card grants coin or power-up rewards through Journey.Main and
 * schedules one-time tutorial hints on _gameTimer, each guarded by a HintFlags entry. A power-up
 * press is let through if the power-up is free, already owned or bought with coins. Sink, wild and
 * collect then enter a targeting mode held in _activePowerUp and _activePowerUpButton, which
 * OnPowerUpTargetSelected finishes and ResetPowerUpButtons clears. Undo and redo step _game's move
 * history, give back or re-spend the power-up item tied to the move type, and then refresh counts,
 * hints, movable cards and the highlighter.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using NorreTo.Game;
using NorreTo.Game.Controls;
using MatchSolitaire.Analytics;
using MatchSolitaire.Model;
using MatchSolitaire.ViewModel;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace MatchSolitaire.View
{
    /// <summary>
    /// This is the primary view of the application.
    /// </summary>
    public sealed partial class PlayView : Control
    {
        /// <summary>
        /// Runs for each collected card: first it may show a tutorial hint about dealing or
        /// blockers, then it acts on the card's collectible theme, if the card has one.
        /// </summary>
        private void OnCardCollected(CardView cardView)
        {
            // -1 stands for "no journey level", so the TutuPig hint below only fires when a
            // journey level with index 0 is loaded.
            var levelIndex = _journeyLevel?.LevelIndex ?? -1;

            // The two tutorial branches are exclusive: while the deal tutorial applies, the
            // blocker hint is not considered, even in a game that has both stock and blockers.
            if (_game.HasStock && !HintFlags.HasCompletedHalfDealLevel)
            {
                // The count must equal exactly 2, so the hint appears right after the second
                // completed match and never later if that moment passes without it.
                if (!HintFlags.HasShownHalfDealHint && _game.MatchesCompleteCount == 2)
                {
                    HintFlags.HasShownHalfDealHint.Value = true;

                    // The pointer is placed 70 units above the stock stack's sprite.
                    PointAtSprite(_stockStackView, new Vector2(0, -70));
                    ShowHint(LocalizableString.Localize("DEAL MORE CARDS WHENEVER YOU'RE READY FOR THEM"), ClearHintCondition.Timer);
                }
            }
            else if (_game.HasBlockers && !HintFlags.HasCompletedBlockerLevel)
            {
                if (cardView.Card.IsBlocker)
                {
                    // The flag is set only inside the delayed callback, so until the 0.5 s delay
                    // ends, another blocker collected in that time can queue a second hint.
                    if (!HintFlags.HasShownBlockerCollectedHint)
                    {
                        // We may have animated new matches that we want to show the hint after, so delay a bit to allow for this.
                        EnsureAnimationEndTime(TimeSpan.FromSeconds(2.5d));

                        _gameTimer.DelaySeconds(0.5d, () =>
                        {
                            HintFlags.HasShownBlockerCollectedHint.Value = true;

                            ShowHint(LocalizableString.Localize("NICE JOB!") + "\r\n" + LocalizableString.Localize("YOU CLEARED THE BLOCKER!"), ClearHintCondition.Timer);
                        });
                    }
                }
            }

            // The null-conditional makes a card with no collectible theme match no case, so it
            // gets no reward.
            switch (cardView.CollectibleTheme?.CollectibleId)
            {
                case CollectibleId.Coin:
                    // Builds one coin. The same reward object is queued for display and then
                    // collected, so the display and the balance refer to the same reward.
                    var coinReward = Reward.CreateCoinReward(1, null, RewardSource.Unspecified);
                    Journey.Main.QueueRewardForDisplay(coinReward);
                    Journey.Main.CollectReward(coinReward);
                    EventManager.Instance.QueueTeamPoints(1);
                    AnalyticsManager.Instance.EarnReward(coinReward, SourceCategory.LevelReward, (string)LevelName);

                    // The coin hint is skipped while the instructions view is open. Because the
                    // flag is still unset then, the hint can appear on a later coin.
                    if (!HintFlags.HasShownCollectCoinHint && !_instructionsView.Visible)
                    {
                        // We may have animated new matches that we want to show the hint after, so delay a bit more to allow for this.
                        EnsureAnimationEndTime(TimeSpan.FromSeconds(4.0d));

                        _gameTimer.DelaySeconds(1.0d, () =>
                        {
                            HintFlags.HasShownCollectCoinHint.Value = true;

                            ShowHint(LocalizableString.Localize("YOU COLLECTED A COIN!") + "\r\n" + LocalizableString.Localize("COLLECT COINS TO BUY POWERUPS IN CASE YOU GET STUCK LATER"), ClearHintCondition.Timer);
                        });
                    }
                    break;

                case CollectibleId.Sink:
                case CollectibleId.Wildcard:
                case CollectibleId.Collect:
                case CollectibleId.Hint:
                    // Maps each collectible case to its power-up. The throw is reached only if a
                    // case label is added above without a branch here.
                    var powerUp = cardView.CollectibleTheme.CollectibleId == CollectibleId.Sink ? PowerUp.Sink
                        : cardView.CollectibleTheme.CollectibleId == CollectibleId.Wildcard ? PowerUp.Wild
                        : cardView.CollectibleTheme.CollectibleId == CollectibleId.Collect ? PowerUp.Collect
                        : cardView.CollectibleTheme.CollectibleId == CollectibleId.Hint ? PowerUp.Hint
                        : throw new NotSupportedException("Unsupported powerup collectible");
                    var powerUpReward = Reward.CreatePowerUpReward(powerUp, 1, RewardSource.Unspecified);
                    Journey.Main.CollectReward(powerUpReward);
                    AnalyticsManager.Instance.EarnReward(powerUpReward, SourceCategory.LevelReward, (string)LevelName);

                    // The button count refresh waits 1.4 s, while the reward itself is collected
                    // at once; UpdatePowerUpButtonCount also plays the button's pulse at that
                    // later moment.
                    _gameTimer.DelayMilliseconds(1400.0d, () =>
                    {
                        UpdatePowerUpButtonCount(powerUp);
                    });

                    // Unlike the coin and blocker hints, this flag is set before the delay, so
                    // only the first power-up collected ever schedules this hint.
                    if (!HintFlags.HasShownTopHatHint)
                    {
                        HintFlags.HasShownTopHatHint.Value = true;

                        // We may have animated new matches that we want to show the hint after, so delay a bit more to allow for this.
                        EnsureAnimationEndTime(TimeSpan.FromSeconds(4.0d));

                        _gameTimer.DelaySeconds(2.0d, () =>
                        {
                            ShowHint(LocalizableString.Localize("YOU WON A POWERUP!") + "\r\n" + LocalizableString.Localize("SAVE POWERUPS TO USE IN CASE YOU GET STUCK LATER"), ClearHintCondition.Timer);
                        });
                    }
                    break;

                case CollectibleId.TutuPig:
                    // Only the first journey level (index 0) shows the rescue message; elsewhere a
                    // TutuPig collectible does nothing here.
                    if (levelIndex == 0)
                    {
                        EnsureAnimationEndTime(TimeSpan.FromSeconds(4.0d));

                        _gameTimer.DelaySeconds(2.0d, () =>
                        {
                            // The theme's name is put into the first line through a formattable
                            // string, so it stays a separate value from the localized text around
                            // it.
                            ShowHint(LocalizableString.Formattable($"YOU RESCUED {cardView.CollectibleTheme.Name}!") + "\r\n" + LocalizableString.Localize("I KNEW YOU COULD DO IT!") + "\r\n" + LocalizableString.Localize("SHE'S A STAR AND BELONGS ON THE STAGE!"), ClearHintCondition.Timer);
                        });
                    }
                    break;
            }
        }

        private void UnlockCollectible(CollectibleTheme collectibleTheme)
        {
            // Removes the collectible's id from the game's collectible set.
            _game.CollectibleIds.Remove(collectibleTheme.CollectibleId);
        }

        /// <summary>
        /// buttonId chooses which of the two undo buttons was pressed: 1 means _undoAltButton and
        /// any other value means _undoButton. The pressed one becomes the visible button and is
        /// saved in settings.
        /// </summary>
        private void UndoButton_Pressed(int buttonId)
        {
            // While a card is selected or dragged, an undo would change the board under the touch,
            // so the press is ignored.
            if (_selectionInfo.IsTouchInProgress)
            {
                // The player has a card selected or is dragging a card.
                return;
            }

            // Selection and highlight are cleared and movable cards reset before the undo, so no
            // view state from the undone position is left over.
            ClearSelection(true);

            _highlighterCardView = null;
            UpdateHighlighter();
            ResetMovableCards();
            // Besides undoing the move, this gives back a sink, wild or collect item when the
            // undone move used one.
            UndoMoveAndRestorePowerup();
            SoundService.Instance.Play(Theme.CardDropSound);
            UpdateTutorialState();
            // The goal display is reset to the remaining-match count, because an undone match
            // raises that count again.
            _goalView.ResetGoalCount(_game.MatchesRemainingCount);

            RoundButton activeButton;
            RoundButton inactiveButton;

            // The setting is written only when it differs from the pressed button, so pressing the
            // same button again does not write it.
            if (buttonId == 1)
            {
                activeButton = _undoAltButton;
                inactiveButton = _undoButton;

                // Update selected undo button.
                if (Settings.Instance.UndoButton != 1)
                {
                    Settings.Instance.UndoButton = 1;
                }
            }
            else
            {
                activeButton = _undoButton;
                inactiveButton = _undoAltButton;

                // Update selected undo button.
                if (Settings.Instance.UndoButton != 0)
                {
                    Settings.Instance.UndoButton = 0;
                }
            }

            // Both buttons' running animations are stopped first, so a fade still running from an
            // earlier press does not fight the new one.
            activeButton.StopAnimation();
            inactiveButton.StopAnimation();

            if (activeButton.Opacity != 1.0f)
            {
                // The pressed button fades in over 250 ms. The completion callback sets opacity to
                // exactly 1.
                activeButton.FadeTo(1.0f, TimeSpan.Zero, TimeSpan.FromMilliseconds(250.0d), null, () =>
                {
                    activeButton.Opacity = 1.0f;
                }, new CubicEase(EasingMode.EaseOut));
            }

            if (inactiveButton.Opacity != 0.0f)
            {
                // The other button fades out more slowly, over 3 s. Its completion callback sets
                // opacity to exactly 0.
                inactiveButton.FadeTo(0.0f, TimeSpan.Zero, TimeSpan.FromMilliseconds(3000.0d), null, () =>
                {
                    inactiveButton.Opacity = 0.0f;
                }, new CubicEase(EasingMode.None));
            }

            // Calls are ordered so the redo state reflects the undo just made before movable cards
            // and the highlighter are recomputed.
            UpdateRedoButtonState();
            ClearHints();
            UpdateMovableCards(false);
            UpdateHighlighter();
        }

        /// <summary>
        /// Keeps redo visibility in step with _game.CanRedo: _powerUp1Button, the button that
        /// ResetPowerUpButtons fills with the Undo item count, is expanded while a redo exists and
        /// collapsed otherwise. Expand or Collapse is called only when the state actually changes.
        /// </summary>
        private void UpdateRedoButtonState()
        {
            // Show or hide the "Redo" button depending on whether or not it can be used.
            if (_game.CanRedo)
            {
                if (!_powerUp1Button.IsExpanded)
                {
                    _powerUp1Button.Expand(false);
                }
            }
            else if (_powerUp1Button.IsExpanded)
            {
                _powerUp1Button.Collapse();
            }
        }

        /// <summary>
        /// A tap on redo does one of two things: if a power-up is waiting for its target, it
        /// cancels it, with no sound; otherwise it redoes one move.
        /// </summary>
        private void RedoButton_Pressed()
        {
            if (_selectionInfo.IsTouchInProgress)
            {
                // The player has a card selected or is dragging a card.
                return;
            }

            if (_activePowerUp != PowerUp.None)
            {
                // Cancel the active powerup.
                ResetPowerUpButtons();
                UpdateMovableCards(false);
                UpdateHighlighter();
                return;
            }

            SoundService.Instance.Play(Theme.CardDropSound);
            RedoPowerUp();
        }

        /// <summary>
        /// A long press redoes every undone move in a row. If a power-up is waiting for its target,
        /// it cancels that instead, like a tap.
        /// </summary>
        private void RedoButton_LongPressed()
        {
            if (_selectionInfo.IsTouchInProgress)
            {
                // The player has a card selected or is dragging a card.
                return;
            }

            SoundService.Instance.Play(Theme.CardDropSound);

            if (_activePowerUp != PowerUp.None)
            {
                // Cancel the active powerup.
                ResetPowerUpButtons();
                UpdateMovableCards(false);
                UpdateHighlighter();
                return;
            }

            // Redo all of the player's undo moves.
            while(RedoPowerUp()) { }
        }

        /// <summary>
        /// Main entry for power-up buttons. After the touch guard it always clears hints,
        /// selection, highlighting and disabled cards and stops every power-up button animation,
        /// then either cancels an active power-up or starts the pressed one.
        /// </summary>
        private async Task PowerUpButton_Pressed(PowerUp powerUp)
        {
            if (_selectionInfo.IsTouchInProgress)
            {
                // The player has a card selected or is dragging a card.
                return;
            }

            SoundService.Instance.Play(Theme.CardDropSound);

            if (powerUp == PowerUp.Undo)
            {
                // Immediately clear any relevant hint when performing an undo power up.
                ClearHints();
            }
            else
            {
                // Immediately clear any hint when performing any other power up.
                ClearHints(ClearHintCondition.Any);
            }

            ClearSelection(true);

            _highlighterCardView = null;
            UpdateHighlighter();
            _disableFreeCells = false;
            _disableCoveredCards = false;
            UpdateDisabledCards();
            _powerUp1Button.StopAnimation();
            _powerUp2Button.StopAnimation();
            _powerUp3Button.StopAnimation();
            _powerUp4Button.StopAnimation();

            // While a power-up is waiting for its target, pressing any power-up button only
            // cancels it, even a different one; a second press is needed to start the new one.
            if (_activePowerUp != PowerUp.None)
            {
                // Cancel the active powerup.
                ResetPowerUpButtons();
                UpdateMovableCards(false);
                UpdateHighlighter();
            }
            else if (powerUp == PowerUp.Undo)
            {
                UndoPowerUp();
            }
            else if (powerUp == PowerUp.Sink)
            {
                if (!HintFlags.HasIntroducedSinkPowerUpHint)
                {
                    HintFlags.HasIntroducedSinkPowerUpHint.Value = true;
                }

                // Perform a sink push.
                if (IsPowerUpFree(PowerUp.Sink) || Journey.Main.CanUseItem(PowerUp.Sink, false) || PowerUpPurchase(PowerUp.Sink))
                {
                    SinkPowerUpBegin();
                }
            }
            else if (powerUp == PowerUp.Shuffle)
            {
                // Perform a shuffle.
                if (IsPowerUpFree(PowerUp.Shuffle) || Journey.Main.CanUseItem(PowerUp.Shuffle, false) || PowerUpPurchase(PowerUp.Shuffle))
                {
                    ShufflePowerUpBegin();
                }
            }
            else if (powerUp == PowerUp.Wild)
            {
                if (!HintFlags.HasIntroducedWildPowerUpHint)
                {
                    HintFlags.HasIntroducedWildPowerUpHint.Value = true;
                }

                if (IsPowerUpFree(PowerUp.Wild) || Journey.Main.CanUseItem(PowerUp.Wild, false) || PowerUpPurchase(PowerUp.Wild))
                {
                    WildPowerUpBegin();
                }
            }
            else if (powerUp == PowerUp.Collect)
            {
                if (!HintFlags.HasIntroducedCollectPowerUpHint)
                {
                    HintFlags.HasIntroducedCollectPowerUpHint.Value = true;
                }

                if (IsPowerUpFree(PowerUp.Collect) || Journey.Main.CanUseItem(PowerUp.Collect, false) || PowerUpPurchase(PowerUp.Collect))
                {
                    CollectPowerUpBegin();
                }
            }
            else if (powerUp == PowerUp.Hint)
            {
                // The hint button works as a toggle: when highlighting is on it is switched off,
                // with no item check.
                if (_hintHighlightingEnabled)
                {
                    await HintPowerDown();
                }
                else if (_game.HintLevel > 0 || this.IsHintFree)
                {
                    await HintPowerUp();
                }
                else if (Journey.Main.CanUseItem(PowerUp.Hint, false) || PowerUpPurchase(PowerUp.Hint))
                {
                    await HintPowerUp();
                }
            }
        }

        /// <summary>
        /// Only Undo has a long-press action; for other power-ups only the sound plays.
        /// </summary>
        private async Task PowerUpButton_LongPressed(PowerUp powerUp)
        {
            if (_selectionInfo.IsTouchInProgress)
            {
                // The player has a card selected or is dragging a card.
                return;
            }

            SoundService.Instance.Play(Theme.CardDropSound);

            if (powerUp == PowerUp.Undo)
            {
                // The first long press only explains the gesture. The flag is set after the dialog
                // closes, so every later long press restarts the level and logs the restart first.
                if (!HintFlags.HasShownLongPressUndoHint)
                {
                    await ShowInstructionsAsync(LocalizableString.Localize("TAP AND HOLD THE UNDO BUTTON TO RESTART THE GAME"), LocalizableString.Localize("GOT IT"), false, VoiceOverKey.None);
                    HintFlags.HasShownLongPressUndoHint.Value = true;
                }
                else
                {
                    AnalyticsManager.Instance.RestartLevel(LevelName);
                    RestartGame();
                }
            }
        }

        /// <summary>
        /// Called when the player picks a target for the active power-up. It dispatches to that
        /// power-up's End method, then returns every button and card state to normal. Hint has no
        /// End step here.
        /// </summary>
        private void OnPowerUpTargetSelected()
        {
            var activePowerUp = _activePowerUp;

            if (activePowerUp == PowerUp.Sink)
            {
                SinkPowerUpEnd();
            }
            else if (activePowerUp == PowerUp.Shuffle)
            {
                ShufflePowerUpEnd();
            }
            else if (activePowerUp == PowerUp.Wild)
            {
                WildPowerUpEnd();
            }
            else if (activePowerUp == PowerUp.Collect)
            {
                CollectPowerUpEnd();
            }

            // Runs after the End call, because ResetPowerUpButtons sets _activePowerUp back to
            // None and clears _activePowerUpButton.
            ResetPowerUpButtons();
            _disableFreeCells = false;
            _disableCoveredCards = false;
            UpdateDisabledCards();
            ResetMovableCards();
            UpdateMovableCards(false);
            UpdateHighlighter();
        }

        /// <summary>
        /// Returns all power-up buttons to their idle state: animations stopped, counts and prices
        /// reloaded from Journey.Main, no active power-up, and the gleam overlay and notification
        /// message hidden. The hint button only gets its count and price refreshed here.
        /// </summary>
        private void ResetPowerUpButtons()
        {
            _powerUp1Button.StopAnimation();
            _powerUp2Button.StopAnimation();
            _powerUp3Button.StopAnimation();
            _powerUp4Button.StopAnimation();
            _helpButton.StopAnimation();

            _powerUp1Button.Count = Journey.Main.GetItemCount(PowerUp.Undo);
            _powerUp1Button.Price = PowerUp.Undo.CostPerUnit;
            _powerUp2Button.Count = Journey.Main.GetItemCount(PowerUp.Sink);
            _powerUp2Button.Price = PowerUp.Sink.CostPerUnit;
            _powerUp3Button.Count = Journey.Main.GetItemCount(PowerUp.Wild);
            _powerUp3Button.Price = PowerUp.Wild.CostPerUnit;
            _powerUp4Button.Count = Journey.Main.GetItemCount(PowerUp.Collect);
            _powerUp4Button.Price = PowerUp.Collect.CostPerUnit;
            _hintButton.Count = Journey.Main.GetItemCount(PowerUp.Hint);
            _hintButton.Price = PowerUp.Hint.CostPerUnit;

            _activePowerUp = PowerUp.None;
            _activePowerUpButton = null;

            // Visibility is recomputed on every reset, so a power-up turned off by
            // IsPowerUpEnabled is hidden again even if something showed it.
            _powerUp1Button.Visible = IsPowerUpEnabled(PowerUp.Undo);
            _powerUp2Button.Visible = IsPowerUpEnabled(PowerUp.Sink);
            _powerUp3Button.Visible = IsPowerUpEnabled(PowerUp.Wild);
            _powerUp4Button.Visible = IsPowerUpEnabled(PowerUp.Collect);

            _powerUp1Button.IsDimmed = false;
            _powerUp1Button.IsActive = false;
            // In demo mode the four power-up buttons stay in place but are not drawn.
            _powerUp1Button.IsDrawEnabled = !Settings.Instance.IsDemoModeEnabled;
            _powerUp2Button.IsDimmed = false;
            _powerUp2Button.IsActive = false;
            _powerUp2Button.IsDrawEnabled = !Settings.Instance.IsDemoModeEnabled;
            _powerUp3Button.IsDimmed = false;
            _powerUp3Button.IsActive = false;
            _powerUp3Button.IsDrawEnabled = !Settings.Instance.IsDemoModeEnabled;
            _powerUp4Button.IsDimmed = false;
            _powerUp4Button.IsActive = false;
            _powerUp4Button.IsDrawEnabled = !Settings.Instance.IsDemoModeEnabled;
            _helpButton.IsDimmed = false;
            _helpButton.IsActive = false;
            _gleamOverlaySpriteBatch.Enabled = false;
            _gleamOverlaySpriteBatch.Visible = false;
            _notificationMessage.Hide();
        }

        /// <summary>
        /// Reloads one button's count and price from Journey.Main and plays a short pulse on it.
        /// Undo, Sink, Wild, Collect and Hint each map to a button. Any other power-up, such as
        /// Shuffle, matches no branch, so nothing changes and no pulse plays.
        /// </summary>
        private void UpdatePowerUpButtonCount(PowerUp powerUp)
        {
            PowerUpButton powerUpButton = null;

            if (powerUp == PowerUp.Undo)
            {
                powerUpButton = _powerUp1Button;
                powerUpButton.Count = Journey.Main.GetItemCount(PowerUp.Undo);
                powerUpButton.Price = PowerUp.Undo.CostPerUnit;
            }
            else if (powerUp == PowerUp.Sink)
            {
                powerUpButton = _powerUp2Button;
                powerUpButton.Count = Journey.Main.GetItemCount(PowerUp.Sink);
                powerUpButton.Price = PowerUp.Sink.CostPerUnit;
            }
            else if (powerUp == PowerUp.Wild)
            {
                powerUpButton = _powerUp3Button;
                powerUpButton.Count = Journey.Main.GetItemCount(PowerUp.Wild);
                powerUpButton.Price = PowerUp.Wild.CostPerUnit;
            }
            else if (powerUp == PowerUp.Collect)
            {
                powerUpButton = _powerUp4Button;
                powerUpButton.Count = Journey.Main.GetItemCount(PowerUp.Collect);
                powerUpButton.Price = PowerUp.Collect.CostPerUnit;
            }
            else if (powerUp == PowerUp.Hint)
            {
                powerUpButton = _hintButton;
                powerUpButton.Count = Journey.Main.GetItemCount(PowerUp.Hint);
                powerUpButton.Price = PowerUp.Hint.CostPerUnit;
            }

            if (powerUpButton != null)
            {
                // The pulse grows from scale 1 to 1.1 over 150 ms, then shrinks back over another
                // 150 ms. The last callback sets the scale to exactly 1.
                powerUpButton.ScaleFrom(Vector2.One, new Vector2(1.1f), TimeSpan.Zero, TimeSpan.FromMilliseconds(150.0d), null, () =>
                {
                    powerUpButton.ScaleFrom(new Vector2(1.1f), Vector2.One, TimeSpan.Zero, TimeSpan.FromMilliseconds(150.0d), null, () =>
                    {
                        powerUpButton.Scale = Vector2.One;
                    });
                });
            }
        }

        /// <summary>
        /// With flash true, buttons flash in a staggered wave 100 ms apart: hint and discord at 0
        /// ms, then power-ups 1 to 4 at 100, 200, 300 and 400 ms. With false, the same six buttons
        /// have their animations stopped.
        /// </summary>
        private void FlashPowerUpButtons(bool flash)
        {
            if (flash)
            {
                var flashAt = TimeSpan.Zero;
                var flashFrequency = TimeSpan.FromMilliseconds(100.0d);

                _hintButton.Flash(flashAt);
                _discordButton.Flash(flashAt);

                flashAt += flashFrequency;
                _powerUp1Button.Flash(flashAt);

                flashAt += flashFrequency;
                _powerUp2Button.Flash(flashAt);

                flashAt += flashFrequency;
                _powerUp3Button.Flash(flashAt);

                flashAt += flashFrequency;
                _powerUp4Button.Flash(flashAt);
            }
            else
            {
                _hintButton.StopAnimation();
                _discordButton.StopAnimation();
                _powerUp1Button.StopAnimation();
                _powerUp2Button.StopAnimation();
                _powerUp3Button.StopAnimation();
                _powerUp4Button.StopAnimation();
            }
        }

        /// <summary>
        /// Returns true only when coins were enough and the item was bought. On a shortfall it
        /// returns false right away without waiting for the dialog, so the caller does not start
        /// the power-up.
        /// </summary>
        private bool PowerUpPurchase(PowerUp powerUp)
        {
            if (powerUp.Cost > Journey.Main.CoinCount)
            {
                UpdateMovableCards(false);

                // The amount shown is the shortfall, not the price. For example, a cost of 3 with
                // 1 coin gives 2 and picks the plural "COINS" text.
                ShowInstructionsAsync(LocalizableString.FormatPlural("YOU NEED {0} MORE COIN TO PURCHASE THIS ITEM!", "YOU NEED {0} MORE COINS TO PURCHASE THIS ITEM!", powerUp.Cost - Journey.Main.CoinCount), LocalizableString.Localize("GET COINS"), true)
                    .ContinueWith(task =>
                    {
                        // The continuation runs only if the dialog task finished normally, and
                        // opens the store only when the player chose the Ok ("GET COINS") button.
                        if (task.Result == InstructionsView.ButtonId.Ok)
                        {
                            Scene.Navigation.NavigateTo(SceneManager.StoreScene);
                        }
                        // Runs on the thread that closes the dialog, the game thread, as navigation must.
                    }, TaskContinuationOptions.OnlyOnRanToCompletion | TaskContinuationOptions.ExecuteSynchronously);

                return false;
            }
            else
            {
                // After the purchase, spending and earning are both logged, and the button count
                // is refreshed to show the new item.
                Journey.Main.PurchaseItem(powerUp);

                AnalyticsManager.Instance.SpendVirtualCurrency(VirtualCurrencyName.Coins, powerUp.Cost, powerUp);
                AnalyticsManager.Instance.EarnPowerUp(powerUp, powerUp.Units, SourceCategory.VirtualPurchase, (string)VirtualCurrencyName.Coins);
                UpdatePowerUpButtonCount(powerUp);
            }

            return true;
        }

        /// <summary>
        /// Marks a button as the one waiting for a target. The gleam overlay is moved onto it at
        /// two thirds of its size, for example 90 by 120 becomes 60 by 80. Of the four power-up
        /// buttons and the help button, all but this one are dimmed.
        /// </summary>
        private void ActivatePowerUpButton(PowerUpButton powerupButton)
        {
            _activePowerUpButton = powerupButton;
            _gleamOverlaySpriteBatch.Position = powerupButton.Position;
            _gleamOverlaySpriteBatch.Size = new NorreTo.Game.Size(powerupButton.Size.Width * 2 / 3, powerupButton.Size.Height * 2 / 3);
            _gleamOverlaySpriteBatch.Enabled = true;
            _gleamOverlaySpriteBatch.Visible = true;

            foreach (var gleam in _gleamOverlaySpriteBatch)
            {
                // InitializeGleam is passed as the callback, so each gleam is placed by the
                // overlay's current bounds, which were set just above.
                gleam.StartSparkle(InitializeGleam);
            }

            foreach (var button in new[] { _powerUp1Button, _powerUp2Button, _powerUp3Button, _powerUp4Button, _helpButton })
            {
                if (button == powerupButton)
                {
                    button.IsActive = true;
                    button.IsDimmed = false;
                }
                else
                {
                    button.IsDimmed = true;
                    button.IsActive = false;
                }
            }
        }

        /// <summary>
        /// Places a gleam at a random point from 0 up to the overlay's width and height, and gives
        /// it a uniform random scale from 1 to 2.
        /// </summary>
        private void InitializeGleam(GleamSprite gleam)
        {
            var bounds = _gleamOverlaySpriteBatch.Bounds;
            gleam.Position = new Vector2(_fastRandom.Next(0, bounds.Width), _fastRandom.Next(0, bounds.Height));
            gleam.Scale = new Vector2(_fastRandom.NextSingle(1.0f, 2.0f));
        }

        /// <summary>
        /// Undo as run from the undo power-up. Unlike UndoButton_Pressed, it does not touch the
        /// undo button pair, the selected-button setting or the sound, and it updates the redo
        /// state last.
        /// </summary>
        private void UndoPowerUp()
        {
            UndoMoveAndRestorePowerup();
            ClearHints();
            UpdateTutorialState();
            _goalView.ResetGoalCount(_game.MatchesRemainingCount);
            UpdateMovableCards(false);
            UpdateHighlighter();

            // Update the "Redo" button state.
            UpdateRedoButtonState();
        }

        /// <summary>
        /// Undoes one move and gives back the power-up item that move used: ReorderStack returns a
        /// Sink, MakeWild a Wild and CollectCards a Collect. Other move types, and a null result
        /// when there is nothing to undo, give back nothing.
        /// </summary>
        private void UndoMoveAndRestorePowerup()
        {
            var cardMove = _game.Undo();
            if (cardMove != null)
            {
                if (cardMove.MoveType == CardMoveType.ReorderStack)
                {
                    Journey.Main.UndoUseItem(PowerUp.Sink);
                    UpdatePowerUpButtonCount(PowerUp.Sink);
                }
                else if (cardMove.MoveType == CardMoveType.MakeWild)
                {
                    Journey.Main.UndoUseItem(PowerUp.Wild);
                    UpdatePowerUpButtonCount(PowerUp.Wild);
                }
                else if (cardMove.MoveType == CardMoveType.CollectCards)
                {
                    Journey.Main.UndoUseItem(PowerUp.Collect);
                    UpdatePowerUpButtonCount(PowerUp.Collect);
                }
            }
        }

        /// <summary>
        /// Redoes one move. It peeks before redoing so the views and deal animation can be prepared
        /// from the move before _game applies it. Returns false only when there is nothing to redo.
        /// </summary>
        private bool RedoPowerUp()
        {
            var cardMove = _game.PeekRedo();

            if (cardMove == null)
            {
                Debug.Assert(false, "Redo() should only get called when CanRedo is true");
                return false;
            }

            ClearSelection(true);
            UpdateHighlighter();

            // Matched card views are collected while the move is still only peeked, and animated
            // after _game.Redo has applied it.
            List<CardView> cardViews = GetMatches(cardMove);

            if (cardMove.MoveType == CardMoveType.Deal)
            {
                // A 50 ms stagger is spread over the dealt cards. For example, 5 cards give a 10
                // ms step, so the cards start at 0, 10, 20, 30 and 40 ms, each moving for 100 ms.
                var delayTime = 50.0d / cardMove.CardCount;

                for (var column = 0; column < cardMove.CardCount; ++column)
                {
                    // Cards are taken from the top of the stock down: with 20 cards in the stock,
                    // column 0 uses index 19 and column 1 uses index 18.
                    _stockStackView.Stack.GetAt(_stockStackView.Stack.Count - column - 1).View.StartDeal(true, TimeSpan.FromMilliseconds(delayTime * column), TimeSpan.FromMilliseconds(100.0d), null);
                }

                // OnDealComplete is called here, after the deal animations are started and before
                // _game.Redo applies the move.
                OnDealComplete();
            }

            _game.Redo();
            // Mirrors UndoMoveAndRestorePowerup: the redone move uses up the same item again that
            // undo gave back.
            if (cardMove.MoveType == CardMoveType.ReorderStack)
            {
                Journey.Main.UseItem(PowerUp.Sink);
                UpdatePowerUpButtonCount(PowerUp.Sink);
            }
            else if (cardMove.MoveType == CardMoveType.MakeWild)
            {
                Journey.Main.UseItem(PowerUp.Wild);
                UpdatePowerUpButtonCount(PowerUp.Wild);
            }
            else if (cardMove.MoveType == CardMoveType.CollectCards)
            {
                Journey.Main.UseItem(PowerUp.Collect);
                UpdatePowerUpButtonCount(PowerUp.Collect);
            }

            AnimateMatches(cardViews);
            ClearHints();
            UpdateTutorialState();
            UpdateMovableCards(false);
            UpdateHighlighter();

            // A redo can finish the level, so completion is checked after each redone move.
            if (_game.IsComplete)
            {
                OnGameOver();
            }

            return true;
        }

        /// <summary>
        /// Starts Sink targeting: a prompt is shown, covered cards and free cells are disabled so
        /// only valid cards can be tapped, and _activePowerUp is set to Sink. The player's tap then
        /// reaches SinkPowerUpEnd through OnPowerUpTargetSelected.
        /// </summary>
        private void SinkPowerUpBegin()
        {
            _notificationMessage.Show(LocalizableString.Localize("TAP A HIGHLIGHTED CARD TO PUSH IT TO THE BACK!"), Theme.SinkPowerUpButtonTexture);

            ResetMovableCards();
            _disableCoveredCards = true;
            _disableFreeCells = true;
            UpdateDisabledCards();
            _activePowerUp = PowerUp.Sink;
            ActivatePowerUpButton(_powerUp2Button);
        }
    }
}
