/*
 * Handles the play screen's power-ups, its hint and help buttons, and the back and menu actions.
 * Each power-up works in two steps. The Begin method shows a notification, disables some cards and
 * records the active power-up. The End method reads the current selection, builds a CardMove and
 * sends it to the game. The item is charged only if that move succeeds. The hint feature needs
 * solution bytes, either supplied with the level or made by the developer menu's solver, and
 * switches between playing the next hint's moves and rewinding them. One-time tutorial messages
 * are gated by persistent HintFlags, and each flag is set once its message has been shown.
 */
using System;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Input.Touch;
using Microsoft.Xna.Framework.Content;

using NorreTo.Game;
using NorreTo.Library;
using NorreTo.Diagnostics;

using MatchSolitaire.Model;

using MatchSolitaire.ViewModel;
using MatchSolitaire.View;

using MatchSolitaire.Analytics;

namespace MatchSolitaire.View
{
    public sealed partial class PlayView : Control
    {
        #region Methods (power-ups)

        /// <summary>
        /// Moves the card at the last index of a playing stack to index 0 and shifts every other
        /// card up by one. It acts only when a stack is selected, the selection is its top card and
        /// the stack holds more than one card. For Count = 4 the new index list is [3, 0, 1, 2].
        /// The item is charged, and the first-time hint shown, only after _game.Move accepts the
        /// reorder.
        /// </summary>
        void SinkPowerUpEnd()
        {
            SelectionInfo selectionInfo = _selectionInfo;

            if (selectionInfo != null)
            {
                if ((selectionInfo.StackView != null)
                    && (selectionInfo.IsTopCard))
                {
                    CardStack cardStack = selectionInfo.StackView.Stack;

                    if ((cardStack.StackType == CardStackType.Playing)
                        && (cardStack.Count >1))
                    {
                        List<int> newIndices = new List<int>(cardStack.Count);
                        // The first entry is the old last index, so that card goes to position 0.
                        newIndices.Add(cardStack.Count - 1);

                        // The loop starts at 1, so index - 1 runs from 0 to Count - 2 and covers
                        // every remaining card once, in its old order.
                        for (int index = 1 ; index < cardStack.Count ; index++)
                        {
                            newIndices.Add(index - 1);
                        }

                        CardMove cardMove = CardMove.ReorderStack(cardStack, newIndices);

                        if (_game.Move(cardMove, false))
                        {
                            // Free power-ups skip both the inventory deduction and the spend
                            // analytics event.
                            if (!IsPowerUpFree(PowerUp.Sink))
                            {
                                Journey.Main.UseItem(PowerUp.Sink);
                                AnalyticsManager.Instance.SpendPowerUp(PowerUp.Sink, LevelName);
                            }

                            if (!HintFlags.HasShownSinkPowerUpHint)
                            {
                                HintFlags.HasShownSinkPowerUpHint.Value = true;

                                // The hint is delayed by 0.4 seconds so the reorder can play on
                                // screen first.
                                _gameTimer.DelaySeconds(0.4, delegate ()
                                {
                                    ShowHint(LocalizableString.Localize("NICE!")
                                        + "\r\n"
                                        + LocalizableString.Localize("THE PUSH POWERUP PUSHES A CARD TO THE BACK OF THE STACK"),
                                        ClearHintCondition.Timer);
                                });
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Enters shuffle selection mode. Free cells are disabled so only a stack can be picked,
        /// and ShufflePowerUpEnd then acts on the selected stack.
        /// </summary>
        void ShufflePowerUpBegin()
        {
            _notificationMessage.Show(LocalizableString.Localize("TAP A STACK TO SHUFFLE IT"), Theme.ShufflePowerUpButtonTexture);

            // Clears the current movable-card highlights before cards are disabled for the
            // power-up.
            ResetMovableCards();

            _disableFreeCells = true;
            UpdateDisabledCards();
            _activePowerUp = PowerUp.Shuffle;
        }

        /// <summary>
        /// Randomly reorders the selected stack of any type, as long as it has two or more cards.
        /// The permutation is redrawn until the card at the last index is a different one, so the
        /// shuffle always changes that position.
        /// </summary>
        void ShufflePowerUpEnd()
        {
            SelectionInfo selectionInfo = _selectionInfo;

            if (selectionInfo != null)
            {
                if (selectionInfo.StackView != null)
                {
                    CardStack cardStack = selectionInfo.StackView.Stack;

                    // The count must be above 1. With one card no permutation could move the last
                    // index, and the do-while below would never end.
                    if (cardStack.Count > 1)
                    {
                        List<int> indices = new List<int>(cardStack.Count);

                        for (int index = 0 ; index < cardStack.Count ; index++)
                        {
                            indices.Add(index);
                        }

                        // Copies the identity list, so the original order stays available for the
                        // comparison in the loop condition.
                        List<int> shuffledIndices = new List<int>(indices);
                        // For Count = 2 the only accepted result is [1, 0]. For larger stacks the
                        // other positions may still stay where they were.
                        do
                        {
                            _random.Shuffle(shuffledIndices);
                        }
                        while (indices[indices.Count - 1] == shuffledIndices[indices.Count - 1]);

                        CardMove cardMove = CardMove.ReorderStack(cardStack, shuffledIndices);

                        if (_game.Move(cardMove, false))
                        {
                            if (!IsPowerUpFree(PowerUp.Shuffle))
                            {
                                Journey.Main.UseItem(PowerUp.Shuffle);
                                AnalyticsManager.Instance.SpendPowerUp(PowerUp.Shuffle, LevelName);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Enters wild selection mode. Covered cards are disabled so only highlighted top cards can
        /// be tapped, and the third power-up button is shown as active.
        /// </summary>
        void WildPowerUpBegin()
        {
            _notificationMessage.Show(LocalizableString.Localize("TAP A HIGHLIGHTED CARD TO MAKE IT A WILD!"), Theme.WildPowerUpButtonTexture);

            ResetMovableCards();

            _disableCoveredCards = true;
            UpdateDisabledCards();
            _activePowerUp = PowerUp.Wild;
            ActivatePowerUpButton(_powerUp3Button);
        }

        /// <summary>
        /// Turns the selected top card's stack into a wild via CardMove.MakeCardWild. It requires a
        /// card view in the selection and that it is the top card. The first successful use shows
        /// an explanatory hint right away, with no delay.
        /// </summary>
        void WildPowerUpEnd()
        {
            SelectionInfo selectionInfo = _selectionInfo;

            if (selectionInfo != null)
            {
                if (selectionInfo.CardView != null)
                {
                    if (selectionInfo.IsTopCard)
                    {
                        CardMove cardMove = CardMove.MakeCardWild(selectionInfo.StackView.Stack);

                        if (_game.Move(cardMove, false))
                        {
                            if (!IsPowerUpFree(PowerUp.Wild))
                            {
                                Journey.Main.UseItem(PowerUp.Wild);
                                AnalyticsManager.Instance.SpendPowerUp(PowerUp.Wild, LevelName);
                            }

                            if (!HintFlags.HasShownWildPowerUpHint)
                            {
                                HintFlags.HasShownWildPowerUpHint.Value = true;

                                ShowHint(LocalizableString.Localize("A WILD CARD CAN STACK ON ANY OTHER CARD!")
                                    + "\r\n"
                                    + LocalizableString.Localize("TRY IT!"),
                                    ClearHintCondition.Timer);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Enters collect selection mode. Covered cards are disabled, and the fourth power-up
        /// button is marked active.
        /// </summary>
        void CollectPowerUpBegin()
        {
            _notificationMessage.Show(LocalizableString.Localize("TAP A HIGHLIGHTED CARD TO COLLECT THE MATCH!"), Theme.CollectPowerUpButtonTexture);

            ResetMovableCards();

            _disableCoveredCards = true;
            UpdateDisabledCards();
            _activePowerUp = PowerUp.Collect;
            ActivatePowerUpButton(_powerUp4Button);
        }

        /// <summary>
        /// Gathers every card on the board that matches the selected top card into one collect
        /// move. On success it animates the matched cards, charges the item, shows the first-time
        /// hint and ends the game if that move completed it.
        /// </summary>
        void CollectPowerUpEnd()
        {
            SelectionInfo selectionInfo = _selectionInfo;

            if (selectionInfo != null)
            {
                if (selectionInfo.CardView != null)
                {
                    if (selectionInfo.IsTopCard)
                    {
                        Card card = selectionInfo.CardView.Card;

                        // These three lists run in parallel: entry i holds the stack, the count of
                        // non-matching cards before the match, and the matched card's view.
                        List<CardStack> sourceStacks = new List<CardStack>();
                        List<int> cardCounts = new List<int>();
                        List<CardView> cardViews = new List<CardView>();

                        foreach (CardStack stack in _game.Board.AllStacks)
                        {
                            // Completed stacks are skipped, so already collected cards are never
                            // gathered again.
                            if (stack.StackType != CardStackType.Completed)
                            {
                                // Reset for each stack. The counter grows only on non-matching
                                // cards, so a match records how many non-matching cards came
                                // before it in this stack's enumeration order.
                                int cardCount = 0;

                                foreach (Card c in stack.Cards)
                                {
                                    // If stack.Cards enumerates [A, X, B], where A and B match and
                                    // X does not, the stack is added twice, with counts 0 and 1.
                                    if (_game.Matches(c, card))
                                    {
                                        sourceStacks.Add(stack);
                                        cardCounts.Add(cardCount);
                                        cardViews.Add(c.View);
                                    }
                                    else
                                    {
                                        cardCount++;
                                    }
                                }
                            }
                        }

                        CardMove cardMove = CardMove.CollectCards(sourceStacks, cardCounts);

                        if (_game.Move(cardMove, false))
                        {
                            // The animation runs only after the move is accepted, using the views
                            // gathered before the move.
                            AnimateMatches(cardViews);

                            if (!IsPowerUpFree(PowerUp.Collect))
                            {
                                Journey.Main.UseItem(PowerUp.Collect);
                                AnalyticsManager.Instance.SpendPowerUp(PowerUp.Collect, LevelName);
                            }

                            if (!HintFlags.HasShownCollectPowerUpHint)
                            {
                                HintFlags.HasShownCollectPowerUpHint.Value = true;

                                // The hint is delayed by 0.5 seconds, slightly longer than the
                                // sink hint, so the match animation can show first.
                                _gameTimer.DelaySeconds(0.5, delegate ()
                                {
                                    ShowHint(LocalizableString.Localize("NICE!")
                                        + "\r\n"
                                        + LocalizableString.Localize("THE COLLECT POWERUP COLLECTS MATCHING CARDS FROM ANYWHERE. TRY IT IF YOU GET STUCK!"),
                                        ClearHintCondition.Timer);
                                });
                            }

                            // Collecting can remove the last matches, so completion is checked
                            // here. A normal card drag does not happen on this path.
                            if (_game.IsComplete)
                            {
                                OnGameOver();
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// On first use, waits for the help instructions to be dismissed before acting. It then
        /// toggles the available-moves animation. If no moves remain, it either clears an existing
        /// help message or points at the hint button with advice suited to its expanded state.
        /// Finally it toggles the notification message.
        /// </summary>
        private async Task HelpButton_Pressed(bool isLongPress)
        {
            if (!HintFlags.HasShownHelpButtonHint)
            {
                await ShowInstructionsAsync(LocalizableString.Localize("THE HELP BUTTON SHOWS YOU AVAILABLE MOVES!"),
                    LocalizableString.Localize("GOT IT"), false, VoiceOverKey.None, null, false);

                HintFlags.HasShownHelpButtonHint.Value = true;
            }

            // A second press while the animation runs stops it instead of restarting it.
            if ((_availableMovesAnimation != null) && (_availableMovesAnimation.IsRunning))
            {
                StopAvailableMovesAnimation();
            }
            else
            {
                if (_hasMovesAvailable)
                {
                    StartAvailableMovesAnimation();
                }
                else
                {
                    if (_isShowingHelp)
                    {
                        ClearHints();
                    }
                    else
                    {
                        // The stuck-help advice is shown only when the hint button is visible.
                        // Otherwise nothing is pointed at and _isShowingHelp stays false.
                        if (_hintButton.Visible)
                        {
                            if (_hintButton.IsExpanded)
                            {
                                PointAtControl(_hintButton, new Vector2(0f, 35f), new Vector2(50f, 0f));
                                ShowFeedbackHint(LocalizableString.Localize("USE A POWERUP OR UNDO.") + "\r\n" + LocalizableString.Localize("OR TRY THE AUTOPLAY BUTTON TO UNCOVER THE NEXT MATCH!"));
                            }
                            else
                            {
                                PointAtControl(_hintButton, new Vector2(0f, 50f));
                                ShowFeedbackHint(LocalizableString.Localize("USE A POWERUP OR UNDO.") + "\r\n" + LocalizableString.Localize("OR TRY THE HINT BUTTON!"));
                            }

                            // The first stuck-help showing also resets both rewind hint flags, so
                            // those tutorials can appear again.
                            if (HintFlags.HasShownStuckHelp == false)
                            {
                                HintFlags.HasShownStuckHelp.Value = true;
                                HintFlags.HasShownRewindHint.Value = false;
                                HintFlags.HasShownRewindRedoHint.Value = false;
                            }

                            _isShowingHelp = true;
                        }
                    }
                }
            }

            // This runs after every branch above. A visible notification is hidden. Otherwise it
            // is shown, unless the pointer is on the hint button, which would mean stuck-help was
            // just displayed.
            if (_notificationMessage.Visible)
            {
                _notificationMessage.Hide();
            }
            else
            {
                if (_pointAtControl != _hintButton)
                {
                    _notificationMessage.Show();
                    ClearHintAfter(ClearHintCondition.Any);
                }
            }
        }

        /// <summary>
        /// Tapping the notification clears hints and, while a power-up is pending, cancels it. This
        /// restores the power-up buttons, re-enables free cells and covered cards, and recomputes
        /// movable cards and highlights.
        /// </summary>
        private void Notification_Tapped()
        {
            ClearHints();

            if (_activePowerUp != null)
            {
                ResetPowerUpButtons();

                _disableFreeCells = false;
                _disableCoveredCards = false;
                UpdateDisabledCards();

                UpdateMovableCards();
                UpdateHighlighter();
            }
        }

        /// <summary>
        /// Handles the back key with a fixed order of priority: the reward view, then the cut
        /// scene, then the game over view, then a visible notification. Only after these does it
        /// fall back to the game menu. It does nothing while the instructions view is waiting for
        /// input.
        /// </summary>
        public void HandleBackPressed()
        {
            if (!_instructionsView.IsWaiting)
            {
                // Cancelling the reward or cut scene also leaves the play view through
                // NavigateBack.
                if (_rewardView.Visible)
                {
                    _rewardView.Cancel();
                    NavigateBack();
                }
                else
                {
                    if (_cutSceneView.Visible)
                    {
                        _cutSceneView.Cancel();
                        NavigateBack();
                    }
                    else
                    {
                        if (_gameOverView.Visible)
                        {
                            SafeAsync.Invoke(_gameOverView.HandleBackPressed());
                        }
                        else
                        {
                            // A visible notification means a power-up or help message is pending.
                            // Back cancels it and restores normal card interaction instead of
                            // opening the menu.
                            if (_notificationMessage.Visible)
                            {
                                _notificationMessage.Hide();

                                StopAvailableMovesAnimation();
                                ResetPowerUpButtons();

                                _disableFreeCells = false;
                                _disableCoveredCards = false;
                                UpdateDisabledCards();

                                UpdateMovableCards();
                                UpdateHighlighter();
                            }
                            else
                            {
                                SafeAsync.Invoke(MenuButton_Pressed());
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Cancels any pending power-up, builds the game menu with options enabled for the current
        /// mode, awaits the user's choice, and dispatches it.
        /// </summary>
        private async Task MenuButton_Pressed()
        {
            ClearHints();

            if (_activePowerUp != PowerUp.None)
            {
                ResetPowerUpButtons();

                _disableFreeCells = false;
                _disableCoveredCards = false;
                UpdateDisabledCards();

                UpdateMovableCards();
                UpdateHighlighter();
            }

            bool isSkipEnabled;

            // Skip is offered if any one of three conditions holds: the level generator allows
            // skipping, the game series can start a new game, or this is free play.
            if (_levelGenerator != null && _levelGenerator.CanSkipGame == true)
            {
                isSkipEnabled = true;
            }
            else if (_gameSeries != null && _gameSeries.CanStartNewGame == true)
            {
                isSkipEnabled = true;
            }
            else if (_isFreePlay == true)
            {
                isSkipEnabled = true;
            }
            else
            {
                isSkipEnabled = false;
            }

            // In a journey, restart is enabled only for level indices above 3. Solve and Hint
            // appear only in developer mode.
            GameMenu gameMenu = new GameMenu(Scene.Game)
            {
                IsRestartEnabled = (!IsJourney || _journeyLevel.LevelIndex > 3),
                IsSkipEnabled = isSkipEnabled,
                IsSolveEnabled = Settings.Instance.IsDeveloperModeEnabled,
                IsHintEnabled = Settings.Instance.IsDeveloperModeEnabled,
                IsDifficultyEnabled = CanChangeDifficultyLevel
            };

            switch (await gameMenu.ShowAsync())
            {
                case GameMenuButton.SkipGame:
                    await GameMenu_OnSkipGameButtonPressed();
                    break;

                case GameMenuButton.Restart:
                    GameMenu_OnRestartButtonPressed();
                    break;

                case GameMenuButton.Quit:
                    NavigateBack();
                    break;

                case GameMenuButton.Solve:
                    // The autoplay task is started without being awaited, so the menu handler
                    // returns immediately.
                    SafeAsync.Invoke(AutoPlayGame(TimeSpan.FromSeconds(1.0)));
                    break;

                case GameMenuButton.Hint:
                    // The solver runs only when no solution exists yet. It runs on a fresh game
                    // built from the same parameters and seed, so the live game's state is left
                    // untouched.
                    if (_solutionBytes == null)
                    {
                        CardGame solverGame = CardGame.Create(_game.Parameters);
                        solverGame.Generate(_game.Seed);

                        if (SolveGame(solverGame))
                        {
                            _solutionBytes = SolutionEncoding.Default.ToBytes(solverGame);

                            // Marking the solution as external makes IsHintFree true, so hints
                            // from this solution cost nothing.
                            _isExternalSolution = true;

                            _hintButton.Visible = true;
                            _discordButton.Visible = false;
                            // Shows the hint button, hides the Discord button, and refreshes the
                            // hint button's images and free state for the new solution.
                            UpdateHintButton();
                        }
                    }
                    break;

                case GameMenuButton.Difficulty:
                    if (CanChangeDifficultyLevel)
                    {
                        NextJourneyLevel();
                    }
                    break;
            }
        }

        /// <summary>
        /// The first press shows a one-time instructions message and waits for it before opening
        /// the external invite in the browser.
        /// </summary>
        private async Task DiscordButton_Pressed()
        {
            if (!HintFlags.HasIntroducedDiscordHints)
            {
                await ShowInstructionsAsync(LocalizableString.Localize("JOIN DISCORD FOR DAILY CHALLENGE HINTS!"),
                    LocalizableString.Localize("GOT IT"), false, VoiceOverKey.None, null, false);

                HintFlags.HasIntroducedDiscordHints.Value = true;
            }

            UriNavigator.NavigateToUrl("https://discord.gg/EXAMPLE0");
        }

        /// <summary>
        /// Hints are free when the solution came from the solver, or in journey levels 1 through 10
        /// inclusive. Outside a journey, only the first condition can apply.
        /// </summary>
        private bool IsHintFree
        {
            get
            {
                return _isExternalSolution || (_journeyLevel != null && _journeyLevel.LevelIndex >= 1 && _journeyLevel.LevelIndex <= 10);
            }
        }

        /// <summary>
        /// Turns hint highlighting on. It does nothing without solution bytes, or if highlighting
        /// is already on. The item is charged only on the first activation in a game, when
        /// HintLevel is still NoHints, and only if hints are not free. The spend analytics event is
        /// recorded even when the hint is free.
        /// </summary>
        private async Task HintPowerUp()
        {
            if (_solutionBytes == null)
            {
                return;
            }

            if (_hintHighlightingEnabled == false)
            {
                if (_game.HintLevel == HintLevel.NoHints)
                {
                    if (IsHintFree == false)
                    {
                        Journey.Main.UseItem(PowerUp.Hint);
                        _hintButton.Count = Journey.Main.GetItemCount(PowerUp.Hint);
                    }

                    AnalyticsManager.Instance.SpendPowerUp(PowerUp.Hint, LevelName);

                    // Raising HintLevel to NextMatch means later activations in this game skip the
                    // charge above.
                    _game.HintLevel = HintLevel.NextMatch;
                }

                // Games outside a journey are treated as level index 0 for the checks below.
                int levelIndex = _journeyLevel != null ? _journeyLevel.LevelIndex : 0;

                // Journey level 5 always shows the full instructions, and every other level shows
                // them until they have been seen once. The autoplay pointer branch below is never
                // used for level 5.
                if (levelIndex == 5 || HintFlags.HasShownHintEnabledHint == false)
                {
                    await ShowInstructionsAsync(LocalizableString.Localize("THE HINT BUTTON HIGHLIGHTS THE NEXT MATCH TO COLLECT!"),
                        LocalizableString.Localize("GOT IT"), false, VoiceOverKey.None, null, false);

                    HintFlags.HasShownHintEnabledHint.Value = true;

                    ExpandHintButton();
                    UpdateHighlighter();

                    if ((_journeyLevel != null) && (_journeyLevel.LevelIndex < 10))
                    {
                        string valueName = _hintGenerator.HighlightedValueName;
                        ShowFeedbackHint(LocalizableString.Formattable($"NOW UNCOVER THE {valueName}'S!"));
                    }
                }
                else if (HintFlags.HasShownHintAutoplayButtonHint == false && levelIndex != 5)
                {
                    ExpandHintButton();
                    PointAtControl(_hintButton, new Vector2(0f, 35f), new Vector2(50f, 0f));
                    ShowHint(LocalizableString.Localize("THE AUTOPLAY BUTTON UNCOVERS THE NEXT MATCH!"));

                    HintFlags.HasShownHintAutoplayButtonHint.Value = true;

                    UpdateHighlighter();
                }
                else
                {
                    ExpandHintButton();

                    UpdateHighlighter();

                    if ((_journeyLevel != null) && (_journeyLevel.LevelIndex < 10))
                    {
                        string valueName = _hintGenerator.HighlightedValueName;
                        ShowFeedbackHint(LocalizableString.Formattable($"UNCOVER THE {valueName}'S!"));
                    }
                }

                // Clears the card selection once the hint has been enabled, whichever message
                // branch ran.
                ClearSelection();
            }
        }

        /// <summary>
        /// Switches the hint button to its active look with a play icon and puts the generator in
        /// play mode. The button is expanded everywhere except journey level 5, then the top bar is
        /// re-laid out to fit it.
        /// </summary>
        private void ExpandHintButton()
        {
            _hintHighlightingEnabled = true;

            _hintButton.Image = Theme.HintButtonActiveTexture;
            _hintButton.SecondaryImage = Theme.HintButtonPlayTexture;

            _hintGenerator.HintMode = HintMode.Play;

            if ((_journeyLevel == null) || (_journeyLevel.LevelIndex != 5))
            {
                _hintButton.Expand();
            }

            ArrangeTopBar();
        }

        /// <summary>
        /// Syncs the hint and Discord buttons with the current state. Without a solution, or in
        /// journey level 4, the hint button is hidden, and the Discord button is shown only for a
        /// daily challenge. Otherwise it picks the images and whether the next hint is free.
        /// </summary>
        private void UpdateHintButton()
        {
            if ((_solutionBytes == null) || (_journeyLevel?.LevelIndex ?? 0) == 4)
            {
                if (_hintButton.Visible == true)
                {
                    _hintButton.Visible = false;
                }

                if (_gameSeries is DailyChallenge)
                {
                    if (_discordButton.Visible == false)
                    {
                        _discordButton.Visible = true;
                    }
                }
                else
                {
                    if (_discordButton.Visible == true)
                    {
                        _discordButton.Visible = false;
                    }
                }

                return;
            }

            if (_hintHighlightingEnabled)
            {
                _hintButton.Image = Theme.HintButtonActiveTexture;
            }
            else
            {
                _hintButton.Image = Theme.HintButtonTexture;
            }

            // A rewind costs nothing, so the button is marked free and the purchase check below is
            // skipped.
            if (_hintGenerator.HintMode == HintMode.Rewind)
            {
                _hintButton.SecondaryImage = Theme.HintButtonRewindTexture;
                _hintButton.IsFree = true;
                return;
            }

            _hintButton.SecondaryImage = Theme.HintButtonPlayTexture;

            if (IsHintFree)
            {
                _hintButton.IsFree = true;
                return;
            }

            // The next hint is free once the game's paid HintLevel already covers it. For example,
            // if the generator reports NextMatch and the game already holds NextMatch, no new
            // charge applies.
            HintLevel hintLevel = _hintGenerator.GetNextHintLevel(_game, _solutionBytes);

            if (hintLevel <= _game.HintLevel)
            {
                _hintButton.IsFree = true;
            }
            else
            {
                _hintButton.IsFree = false;
            }
        }

        /// <summary>
        /// Turns hint highlighting off and puts the generator back in play mode. It refreshes the
        /// count, button, selection and highlights. The "hints are off" message appears the first
        /// time, and on every visit to journey level 5.
        /// </summary>
        private async Task HintPowerDown()
        {
            if (_hintHighlightingEnabled == true)
            {
                _hintHighlightingEnabled = false;

                _hintGenerator.HintMode = HintMode.Play;

                _hintButton.Count = Journey.Main.GetItemCount(PowerUp.Hint);
                UpdateHintButton();
                ClearSelection();
                UpdateHighlighter();

                if (HintFlags.HasShownHintDisableHint == false || (_journeyLevel != null && _journeyLevel.LevelIndex == 5))
                {
                    await ShowInstructionsAsync(LocalizableString.Localize("HINTS ARE NOW OFF!")
                        + "\r\n"
                        + LocalizableString.Localize("TAP THE HINT BUTTON TO TURN THEM ON AGAIN"),
                        LocalizableString.Localize("GOT IT"), false, VoiceOverKey.None, null, false);

                    HintFlags.HasShownHintDisableHint.Value = true;
                }
            }
        }

        /// <summary>
        /// Plays the next hint's moves. If a new hint level would have to be paid for and no item
        /// is owned, it first offers a purchase and stops if that fails. The item is consumed only
        /// after the first-time autoplay instructions are dismissed, and then the moves are played.
        /// </summary>
        private async Task HintPlayback()
        {
            if (_solutionBytes == null)
            {
                return;
            }

            HintLevel hintLevel = _hintGenerator.GetNextHintLevel(_game, _solutionBytes);
            // A purchase is needed only when hints are not free and the next hint level is above
            // what the game has already paid for.
            bool hintRequiresPurchase = IsHintFree == false && (hintLevel > _game.HintLevel);

            // Passing withPurchase: false asks whether an owned item can be used. Only when none
            // is owned does PowerUpPurchase get involved.
            if (hintRequiresPurchase == true && Journey.Main.CanUseItem(PowerUp.Hint, withPurchase: false) == false)
            {
                if (PowerUpPurchase(PowerUp.Hint) == false)
                {
                    return;
                }
            }

            // Turns highlighting on the first time without ExpandHintButton, so the generator's
            // current mode is kept here.
            if (_hintHighlightingEnabled == false)
            {
                _hintHighlightingEnabled = true;

                _hintButton.Expand();
                UpdateHintButton();

                ArrangeTopBar();
            }

            if (HintFlags.HasShownHintAutoplayButtonHint == false)
            {
                PointAtControl(_hintButton, new Vector2(0f, 35f), new Vector2(50f, 0f));

                await ShowInstructionsAsync(LocalizableString.Localize("THE AUTOPLAY BUTTON UNCOVERS THE NEXT MATCH!"),
                    LocalizableString.Localize("GOT IT"), false, VoiceOverKey.None, null, false);

                // Both autoplay flags are set together, so neither the start hint nor the button
                // hint appears again.
                HintFlags.HasShownHintAutoplayStartHint.Value = true;
                HintFlags.HasShownHintAutoplayButtonHint.Value = true;
            }

            if (hintRequiresPurchase)
            {
                Journey.Main.UseItem(PowerUp.Hint);
                AnalyticsManager.Instance.SpendPowerUp(PowerUp.Hint, LevelName);

                _hintButton.Count = Journey.Main.GetItemCount(PowerUp.Hint);
            }

            // HintLevel only rises, so a cheaper hint never lowers a level that has already been
            // paid for.
            if (hintLevel > _game.HintLevel)
            {
                _game.HintLevel = hintLevel;
            }

            await PlayNextHint();
        }

        /// <summary>
        /// Takes one hint step that depends on the generator mode captured before asking for moves.
        /// In Play mode the returned moves are played back and the mode switches to Rewind. In
        /// Rewind mode they are restored as redo moves and the mode switches back to Play. The
        /// button is refreshed at the end either way.
        /// </summary>
        private async Task PlayNextHint()
        {
            HintMode lastHintMode = _hintGenerator.HintMode;

            ClearSelection();
            UpdateHighlighter();

            // The generator receives UndoMoveAndRestorePowerup as its undo callback. The list is
            // copied so later changes to the generator's sequence do not affect it.
            List<CardMove> undoMoves = new List<CardMove>(_hintGenerator.GetMovesToNextMatch(_game, _solutionBytes, UndoMoveAndRestorePowerup));

            ClearHints();
            UpdateTutorialState();

            // The goal display is reset from the game's current remaining match count after the
            // generator's undo steps.
            _goalView.ResetGoalCount(_game.MatchesRemainingCount);

            UpdateDisabledCards();
            UpdateMovableCards();
            UpdateHighlighter();

            if (lastHintMode == HintMode.Play)
            {
                // GetPlaybackSpeed is given the move count and a five-second figure, and its
                // result is the per-move delay for playback.
                double playbackDelay = GetPlaybackSpeed(undoMoves.Count, TimeSpan.FromSeconds(5.0));

                await PlaybackMoves(undoMoves, playbackDelay);

                UpdateDisabledCards();
                UpdateMovableCards();
                UpdateHighlighter();

                _hintGenerator.HintMode = HintMode.Rewind;

                if (_journeyLevel != null)
                {
                    // The rewind tutorial is shown once, and only for journey levels above 6.
                    // Below level 10, a later step names the value of the card to collect.
                    if (HintFlags.HasShownRewindHint == false && _journeyLevel.LevelIndex > 6)
                    {
                        UpdateHintButton();

                        PointAtControl(_hintButton, new Vector2(0f, 35f), new Vector2(50f, 0f));
                        ShowHint(LocalizableString.Localize("THE REWIND BUTTON REWINDS THE HINT.") + "\r\n" + LocalizableString.Localize("TRY IT NOW!"), ClearHintCondition.Timer);

                        HintFlags.HasShownRewindHint.Value = true;
                        HintFlags.HasShownRewindRedoHint.Value = false;
                    }
                    else if (_availableMatchMove != null && _journeyLevel.LevelIndex < 10)
                    {
                        // Names the value of the top card of the first source stack in the
                        // available match move.
                        string cardValueName = Card.GetValueName(_availableMatchMove.Sources[0].TopCard.Value);
                        ShowFeedbackHint(LocalizableString.Formattable($"NOW COLLECT THE {cardValueName}'S!"));
                    }
                }
            }
            else if (lastHintMode == HintMode.Rewind)
            {
                foreach (CardMove move in undoMoves)
                {
                    // Restoring the moves and setting the redo count to their number lets the redo
                    // button replay them one at a time.
                    _game.RestoreMove(move);
                }

                _game.RestoreRedoCount(undoMoves.Count);
                _hintGenerator.HintMode = HintMode.Play;

                UpdateRedoButtonState();

                if (HintFlags.HasShownRewindRedoHint == false)
                {
                    await ShowInstructionsAsync(LocalizableString.Localize("AFTER REWINDING, USE THE REDO BUTTON TO REPLAY THE HINT AT YOUR OWN PACE"),
                        LocalizableString.Localize("GOT IT"), false, VoiceOverKey.None, null, false);

                    // After the instructions close, the pointer moves to the first power-up
                    // button, which is the one that hint text refers to as redo.
                    PointAtControl(_powerUp1Button, new Vector2(25f, -25f), new Vector2(0f, -50f));
                    ShowHint(LocalizableString.Localize("EACH TIME YOU PRESS THE REDO BUTTON, YOU'LL PLAY BACK THE NEXT HINT MOVE.") + "\r\n" + LocalizableString.Localize("TRY IT NOW!"), ClearHintCondition.Timer);

                    HintFlags.HasShownRewindRedoHint.Value = true;
                }
            }

            UpdateHintButton();
        }

        /// <summary>
        /// Skips the current game in one of three ways. A game series starts its next game if it
        /// allows one. A journey completes the level with no result and advances. Any other mode
        /// outside the tutorial asks for confirmation before SkipLevel.
        /// </summary>
        private async Task GameMenu_OnSkipGameButtonPressed()
        {
            if (_gameSeries != null)
            {
                if (_gameSeries.CanStartNewGame == true)
                {
                    Trace.Write(1004760642u, "NewGame");

                    CardGame nextGame = _gameSeries.GetNewGame();
                    _levelInfo = _gameSeries.GetLevelInfo();

                    // The new game does not carry over the solver's solution, so hints are no
                    // longer treated as free on that account.
                    _isExternalSolution = false;

                    // The new game starts without being awaited and reuses the current level theme
                    // and enabled power-ups.
                    SafeAsync.Invoke(StartInternal(nextGame, _levelTheme, _enabledPowerUps));
                }
            }
            else if (IsJourney == true)
            {
                _journeyLevel.Complete(null);

                NextJourneyLevel();
            }
            else
            {
                if (_isInTutorial == false)
                {
                    bool skipGame;

                    // The "every game is winnable" reminder is skipped in free play and after it
                    // has been shown once. The plain quit prompt is used instead.
                    if (_isFreePlay == true || HintFlags.EveryGameIsWinnable.Value == true)
                    {
                        skipGame = (await ShowInstructionsAsync(LocalizableString.Localize("QUIT THIS GAME?"),
                            LocalizableString.Localize("YES, QUIT!"),
                            cancelButton: true)
                            == InstructionsView.ButtonId.Ok);
                    }
                    else
                    {
                        skipGame = (await ShowInstructionsAsync(LocalizableString.Localize("DID YOU KNOW?")
                            + "\r\n"
                            + LocalizableString.Localize("EVERY GAME IS WINNABLE!"),
                            LocalizableString.Localize("QUIT ANYWAY!"),
                            cancelButton: true,
                            voiceOverKey: VoiceOverKey.Hint_Winnable) == InstructionsView.ButtonId.Ok);

                        // Set whether or not the user confirmed, so the reminder is shown only
                        // once.
                        HintFlags.EveryGameIsWinnable.Value = true;
                    }

                    if (skipGame)
                    {
                        SkipLevel();
                    }
                }
            }
        }

        #endregion
    }
}
