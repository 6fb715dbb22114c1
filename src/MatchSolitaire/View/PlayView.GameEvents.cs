/*
 * Reacts to play-screen events with hints, dialogs, pointers and button flashes: a rejected drop,
 * the start of a game, a finished deal, a board with no moves, and a tap on the goal view.
 * OnInvalidDrop hands off to OnNoMovesAvailable when `_hasMovesAvailable` is false.
 * OnNoMovesAvailable escalates to ShowStuckHint on its fifth and tenth counted call.
 * OnGameStarting clears `_showObjectiveOnDeal` for games without stock, and OnDealComplete later
 * reads that field. The handlers also share `_clearHintCondition`, `_stuckCount` and the HintFlags
 * entries, which they test as booleans and write through `Value` so that later starts or later
 * events behave differently.
 */
using Android.OS;
using NorreTo;
using NorreTo.Diagnostics;
using NorreTo.Game;
using NorreTo.Library;
using MatchSolitaire.Advertising;
using MatchSolitaire.Analytics;
using MatchSolitaire.Model;
using MatchSolitaire.ViewModel;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using Color = Microsoft.Xna.Framework.Color;
using Point = Microsoft.Xna.Framework.Point;
using Rectangle = Microsoft.Xna.Framework.Rectangle;
using Trace = NorreTo.Diagnostics.Trace;
using Vector2 = Microsoft.Xna.Framework.Vector2;

namespace MatchSolitaire.View
{
    public sealed partial class PlayView : Control
    {
        /// <summary>
        /// Explains a rejected drag by picking a message from the source and target stacks. It
        /// stays silent when a stack is missing or unchanged, in early tutorial steps, and during a
        /// frenzy.
        /// </summary>
        private void OnInvalidDrop(
            CardStackView fromStackView,
            CardStackView toStackView)
        {
            // Runs before every early return, so movable-card state is refreshed even when no
            // message follows.
            UpdateMovableCards(false);

            // A null stack or the same stack on both ends gets no feedback.
            if (fromStackView == null || toStackView == null || fromStackView == toStackView)
                return;

            if (_isInTutorial)
            {
                var activeTutorialStep = TutorialSeries.Instance.ActiveStep;
                // In the tutorial, feedback needs both a journey level index of at least 3 and an
                // active step of at least 4. For example, level 5 at step 2 returns silently.
                if (Journey.Main.CurrentLevelIndex < 3 || activeTutorialStep < 4)
                    return;
            }

            // When the detector reports a frenzy at the current game time, OnFrenzyDetected resets
            // it and no hint is shown.
            if (FrenzyDetector.Instance.IsFrenzy(_gameTimer.TotalGameTime))
            {
                OnFrenzyDetected();
                return;
            }

            // Either top card is null for an empty stack. The suit and value messages below need
            // both cards to be present.
            var fromTopCard = fromStackView.TopCardView?.Card;
            var toTopCard = toStackView.TopCardView?.Card;

            // With no moves left, the no-moves flow replaces the drop message. SafeAsync.Invoke
            // starts that task without awaiting it, so this handler stays synchronous.
            if (!_hasMovesAvailable)
            {
                SafeAsync.Invoke(OnNoMovesAvailable());
                return;
            }

            // A free-cell target is checked before any card comparison, so the message depends
            // only on stack types. Both branches show the free-cells rounded box.
            if (toStackView.Stack.StackType == CardStackType.Freecell)
            {
                // A free cell to free cell move also calls DisableStackedCards before showing the
                // one-card message.
                if (fromStackView.Stack.StackType == CardStackType.Freecell)
                {
                    _roundedBoxState = RoundedBoxState.FreeCells;
                    ArrangeRoundedBox();

                    DisableStackedCards();

                    ShowFeedbackHint(LocalizableString.Localize("FREE CELLS HOLD ONLY ONE CARD EACH"));
                }
                else
                {
                    _roundedBoxState = RoundedBoxState.FreeCells;
                    ArrangeRoundedBox();

                    ShowFeedbackHint(LocalizableString.Localize("FREE CELLS ARE FULL!"));
                }
            }
            else if (fromTopCard != null && toTopCard != null)
            {
                // The planter rule is checked before suits, so a planter card gets the planter
                // message even when the suits differ.
                if (fromTopCard.IsPlanter)
                {
                    ShowFeedbackHint(LocalizableString.Localize("PLANTER CARDS CAN ONLY MOVE TO AN EMPTY STACK"));
                }
                else
                {
                    // On a suit mismatch, the message names the moved card's suit on both sides of
                    // "STACK ON".
                    if (fromTopCard.Suit != toTopCard.Suit)
                    {
                        var fromSuit = CardView.GetSuitName(fromTopCard.Suit);
                        ShowFeedbackHint(LocalizableString.Formattable($"{fromSuit} STACK ON {fromSuit}"));
                    }
                    else
                    {
                        // When the suits match but the drop still fails, the message lists the
                        // card's following value and then its preceding value as the valid
                        // targets.
                        var fromValue = Card.GetValueName(fromTopCard.Value);
                        var left = Card.GetValueName(fromTopCard.GetFollowingValue());
                        var right = Card.GetValueName(fromTopCard.GetPrecedingValue());
                        ShowFeedbackHint(LocalizableString.Formattable($"{fromValue} STACKS ON {left} OR {right}"));
                    }
                }
            }
        }

        /// <summary>
        /// Sets up a freshly started or resumed game in several steps. It builds the analytics
        /// level name, configures the hint, discord and power-up buttons, and lays out the top bar.
        /// Before the first move it awaits any instruction dialogs and shows at most one contextual
        /// hint. It then hides already collected cards and preloads an ad. Tutorial games stop
        /// after the layout steps.
        /// </summary>
        private async Task OnGameStarting()
        {
            Trace.Write(405366233u, "OnGameStarting");
            Trace.WriteIf(3165555805u, _game == null);

            // The level name is taken from the first available source: journey level, game series,
            // level generator, then free play. A journey index is padded to five digits, so index
            // 7 gives "journey:level00007" with its difficulty.
            if (_journeyLevel != null)
            {
                Trace.Write(2036228024u);
                LevelName = new LevelName(FormattableString.Invariant($"journey:level{_journeyLevel.LevelIndex:00000}"), _journeyLevel.DifficultyLevel);
            }
            else
            {
                if (_gameSeries != null)
                {
                    Trace.Write(2671282384u);
                    Trace.WriteIf(4057681668u, _levelInfo == null);

                    // A null level info falls back to level 0 rather than throwing. The trace
                    // above records that case.
                    var level = (_levelInfo?.Level ?? 0);

                    LevelName = new LevelName(FormattableString.Invariant($"{_gameSeries.SaveName}:level{level:0}"));
                }
                else if (_levelGenerator != null)
                {
                    Trace.Write(90311363u);
                    // The seed is padded to seven digits, so seed 42 gives "level0000042". Longer
                    // seeds print in full.
                    LevelName = new LevelName(FormattableString.Invariant($"{_levelGenerator.SaveName}:level{_game.Seed:0000000}"));
                }
                else
                {
                    Trace.Write(1883552325u);
                    LevelName = new LevelName(FormattableString.Invariant($"freeplay:level{_game.Seed:0000000}"));
                }
            }

            Trace.Write(424692281u);

            // Runs after LevelName is assigned, so analytics receives the name chosen above.
            AnalyticsManager.Instance.StartLevel(LevelName);

            var journey = Journey.Main;
            // A value of -1 marks a non-journey game. The ad check below tests for -1 directly,
            // and every ">=" level comparison fails for it.
            var journeyLevelIndex = _journeyLevel?.LevelIndex ?? -1;
            // The hint button needs solution bytes and is hidden in demo mode. The discord button
            // shows exactly when the hint button does not.
            _hintButton.Visible = (_solutionBytes != null) && !Settings.Instance.IsDemoModeEnabled;
            _discordButton.Visible = !_hintButton.Visible;

            _hintGenerator.HintMode = HintMode.Play;

            // An external solution expands the hint button. Otherwise highlighting starts off, and
            // journey level 4 turns it back on further down.
            if (_isExternalSolution)
            {
                ExpandHintButton();
            }
            else
            {
                _hintHighlightingEnabled = false;
            }

            UpdateHintButton();

            UpdateMovableCards(true);

            _roundedBoxState = RoundedBoxState.Hidden;
            ArrangeRoundedBox();

            ArrangeTopBar();

            Trace.Write(502646992u);

            // A hidden modal control is cleared, so Scene no longer holds it.
            if (Scene.ModalControl != null && !Scene.ModalControl.Visible)
                Scene.ModalControl = null;

            // Tutorial games skip power-up pricing, intro hints, hiding of collected cards and ad
            // preloading.
            if (_isInTutorial)
                return;

            // Whether each power-up is free is recomputed on every start.
            _powerUp2Button.IsFree = IsPowerUpFree(PowerUp.Sink);
            _powerUp3Button.IsFree = IsPowerUpFree(PowerUp.Wild);
            _powerUp4Button.IsFree = IsPowerUpFree(PowerUp.Collect);

            Trace.Write(1781190242u);

            // This whole block runs only before the first move, so a resumed game in progress sees
            // none of it.
            if (!_game.HasMadeMoves)
            {
                // Each dialog in this method is awaited, so it closes before the next one opens.
                if (journeyLevelIndex == 5 && !HintFlags.HasIntroducedDifficultySelection1)
                {
                    PointAtControl(_menuButton, new Vector2(0, 35));

                    await ShowInstructionsAsync(LocalizableString.Localize("YOU CAN CHANGE THE DIFFICULTY LEVEL ANYTIME IN THE GAME MENU."), LocalizableString.Localize("GOT IT"), false);

                    HintFlags.HasIntroducedDifficultySelection1.Value = true;
                }

                if (_isFreePlay && _seedStatus != SeedStatus.KnownSolvable)
                {
                    await ShowInstructionsAsync(LocalizableString.Localize("OFF THE RAILS!") + "\r\n" + LocalizableString.Localize("THIS PUZZLE IS NOT KNOWN TO BE SOLVABLE!"), LocalizableString.Localize("PROCEED WITH ABANDON!"));
                }

                // With stock, a closed deal gets the deal hint. Without stock,
                // `_showObjectiveOnDeal` is cleared so OnDealComplete will not show the objective.
                if (_game.HasStock)
                {
                    if (_game.IsClosed)
                    {
                        ShowDealHint();
                    }
                }
                else
                {
                    _showObjectiveOnDeal = false;
                }

                // The half-deal hint is re-armed on every start until a half-deal level has been
                // completed.
                if (_game.HasStock && !HintFlags.HasCompletedHalfDealLevel)
                {
                    HintFlags.HasShownHalfDealHint.Value = false;
                }

                // At most one rule introduction appears per start, in this order: multi-suit,
                // double deck, match 4, match 2, hidden deal. The multi-suit and hidden-deal
                // branches set no flag here, so they repeat while their completion flags stay
                // false.
                if (_game.SuitCount > 1 && !HintFlags.HasCompletedMultiSuitLevel)
                {
                    await ShowInstructionsAsync(LocalizableString.Localize("MULTIPLE SUITS!") + "\r\n" + LocalizableString.Localize("KEEP MATCHING CARDS WITH THE SAME VALUE, BUT SUITS MUST MATCH TO STACK THEM"), LocalizableString.Localize("GOT IT"));
                }
                else if (_game.DeckCount == 26 && !HintFlags.HasShownDoubleDeckHint)
                {
                    // This flag is set before the dialog is awaited, while the match-size hints
                    // below set theirs only after the dialog closes.
                    HintFlags.HasShownDoubleDeckHint.Value = true;
                    await ShowInstructionsAsync(LocalizableString.Localize("DOUBLE DECK!") + "\r\n" + LocalizableString.Formattable($"COLLECT TWO OF EACH {_game.MatchSize}-OF-A-KIND MATCH"), LocalizableString.Localize("GOT IT"));
                }
                else if (_game.MatchSize == 4 && !HintFlags.HasShownMatch4Hint)
                {
                    await ShowInstructionsAsync(LocalizableString.Localize("MATCH 4!") + "\r\n" + LocalizableString.Localize("COLLECT FOUR OF EACH CARD VALUE"), LocalizableString.Localize("GOT IT"));
                    HintFlags.HasShownMatch4Hint.Value = true;
                }
                else if (_game.MatchSize == 2 && !HintFlags.HasShownMatch2Hint)
                {
                    await ShowInstructionsAsync(LocalizableString.Localize("MATCH 2!") + "\r\n" + LocalizableString.Localize("COLLECT TWO OF EACH CARD VALUE"), LocalizableString.Localize("GOT IT"));
                    HintFlags.HasShownMatch2Hint.Value = true;
                }
                else if (_game.IsClosed && !HintFlags.HasCompletedClosedDealLevel)
                {
                    // Unlike the dialogs above, this hint is non-modal and clears once a move
                    // completes.
                    ShowHint(LocalizableString.Localize("HIDDEN DEAL!") + "\r\n" + LocalizableString.Localize("MOVE CARDS TO REVEAL THE CARDS UNDERNEATH"), ClearHintCondition.MoveCompleted);
                }

                // This second ladder shows one contextual hint, and the order decides which one
                // wins. For example, at level 26 the reveal-matching hint takes priority when its
                // flag is unset and the deal is open without stock.
                if (journeyLevelIndex == 4)
                {
                    _hintHighlightingEnabled = true;
                }
                else if (journeyLevelIndex == 0)
                {
                    // Level 0 re-arms the Twyla hint flag and fills the story text with two
                    // collectible theme names.
                    HintFlags.HasShownTwylaHint.Value = false;
                    var theme1 = Theme.CollectibleThemes[CollectibleId.MagicBear];
                    var theme2 = Theme.CollectibleThemes[CollectibleId.TutuPig];
                    ShowHint(LocalizableString.Localize("OH NO!") + "\r\n" + LocalizableString.Formattable($"{theme1.Name} CAN'T FIND HIS FRIEND {theme2.Name} ANYWHERE! CAN YOU FIND HER?"), ClearHintCondition.Timer);
                }
                else if ((journeyLevelIndex == 5) || ((journeyLevelIndex > 5) && !HintFlags.HasShownHintButtonHint))
                {
                    // Level 5 always reaches this branch; later levels reach it only while the
                    // flag is unset. The branch also re-arms the collect-match hint.
                    PointAtControl(_hintButton, new Vector2(0, 50));
                    ShowHint(LocalizableString.Localize("TRY THE HINT BUTTON!"), ClearHintCondition.Manual);
                    HintFlags.HasShownHintButtonHint.Value = true;
                    HintFlags.HasShowCollectMatchHint.Value = false;
                }
                else if (journeyLevelIndex >= 6 && !HintFlags.HasShownHintAutoplayButtonHint)
                {
                    // The button is expanded before the pointer is placed. The extra offset
                    // matches the one ShowStuckHint uses for an expanded hint button.
                    ExpandHintButton();

                    PointAtControl(_hintButton, new Vector2(0, 35), new Vector2(50, 0));
                    ShowHint(LocalizableString.Localize("THE AUTOPLAY BUTTON UNCOVERS THE NEXT MATCH.") + "\r\n" + LocalizableString.Localize("TRY IT NOW!"), ClearHintCondition.Manual);
                    HintFlags.HasShownHintAutoplayButtonHint.Value = true;
                    HintFlags.HasShownRewindHint.Value = false;
                    HintFlags.HasShownRewindRedoHint.Value = false;
                }
                else if (journeyLevelIndex >= 8 && !HintFlags.HasIntroducedDifficultySelection && Journey.Main.CanChangeDifficultyLevel(journeyLevelIndex))
                {
                    // This reminder appears only where the journey allows changing difficulty at
                    // this level index.
                    PointAtControl(_menuButton, new Vector2(0, 35));
                    ShowHint(LocalizableString.Localize("DON'T FORGET YOU CAN CHANGE THE DIFFICULTY LEVEL ANYTIME IN THE GAME MENU!"), ClearHintCondition.Timer);
                    HintFlags.HasIntroducedDifficultySelection.Value = true;
                }
                else if (!_game.IsClosed && !_game.HasStock && !HintFlags.HasRevealMatchingCardsHint)
                {
                    // The finger pointer targets stack 0 and starts tapping after 0.25 seconds of
                    // game time. It stays hidden in demo mode.
                    _tapOnStackIndex = 0;
                    ArrangeFingerPointer(_cardSize);
                    _gameTimer.DelaySeconds(0.25, () =>
                    {
                        _fingerSprite.StartTapAnimation();
                        _fingerSprite.IsVisible = !Settings.Instance.IsDemoModeEnabled;
                    });

                    ShowHint(LocalizableString.Localize("TAP ONCE ON A CARD TO REVEAL THE MATCHING CARDS.") + "\r\n" + LocalizableString.Localize("TRY IT NOW!"), ClearHintCondition.Any);
                    HintFlags.HasRevealMatchingCardsHint.Value = true;
                }
                else if (journeyLevelIndex == 26)
                {
                    // The fixed-level tips set no flag, so each one shows on every fresh start of
                    // its level.
                    await ShowInstructionsAsync(LocalizableString.Localize("HOT TIP!") + "\r\n" + LocalizableString.Localize("IF YOU CAN'T FIND A MATCH, TRY GETTING AS MANY STACKS IN ORDER AS YOU CAN FIRST"), LocalizableString.Localize("GOOD TO KNOW!"));
                }
                else if (journeyLevelIndex == 30)
                {
                    await ShowInstructionsAsync(LocalizableString.Localize("DID YOU KNOW?") + "\r\n" + LocalizableString.Localize("STACKS CAN WRAP, SO YOU CAN STACK A ON K OR VICE-VERSA"), LocalizableString.Localize("GOT IT"));
                }
                else if (journeyLevelIndex == 33)
                {
                    await ShowInstructionsAsync(LocalizableString.Localize("HOT TIP!") + "\r\n" + LocalizableString.Localize("TAP AND HOLD TO HIGHLIGHT CARDS STACKED IN ORDER"), LocalizableString.Localize("GOT IT"));
                }
                else if (journeyLevelIndex == 39)
                {
                    await ShowInstructionsAsync(LocalizableString.Localize("HOT TIP!") + "\r\n" + LocalizableString.Localize("TAP AND HOLD, THEN DRAG TO QUICKLY REVERSE A STACK OF CARDS"), LocalizableString.Localize("GOT IT"));
                }
                else if (journeyLevelIndex == 45)
                {
                    await ShowInstructionsAsync(LocalizableString.Localize("BELIEVE IT OR NOT!") + "\r\n" + LocalizableString.Localize("EVERY GAME IS WINNABLE WITHOUT POWERUPS."), LocalizableString.Localize("BELIEVE IT"));
                }
                else if (journeyLevelIndex == 49)
                {
                    await ShowInstructionsAsync(LocalizableString.Localize("HOT TIP!") + "\r\n" + LocalizableString.Localize("TAP AND HOLD, THEN TAP ANOTHER STACK TO MOVE ONE CARD AT A TIME"), LocalizableString.Localize("GOT IT"));
                }
                else if (_enabledPowerUps.Contains(PowerUp.Collect) && !HintFlags.HasIntroducedCollectPowerUpHint)
                {
                    // The power-up introductions do not set their flags here, so each repeats
                    // while its flag stays false.
                    PointAtControl(_powerUp4Button, new Vector2(0, -50));
                    ShowHint(LocalizableString.Localize("TRY THE COLLECT POWERUP!"), ClearHintCondition.Manual);
                }
                else if (_enabledPowerUps.Contains(PowerUp.Sink) && !HintFlags.HasIntroducedSinkPowerUpHint)
                {
                    PointAtControl(_powerUp2Button, new Vector2(0, -50));
                    ShowHint(LocalizableString.Localize("TRY THE PUSH POWERUP!"), ClearHintCondition.Manual);
                }
                else if (_enabledPowerUps.Contains(PowerUp.Wild) && !HintFlags.HasIntroducedWildPowerUpHint)
                {
                    PointAtControl(_powerUp3Button, new Vector2(0, -50));
                    ShowHint(LocalizableString.Localize("TRY THE WILD POWERUP!"), ClearHintCondition.Manual);
                }
                else if ((journeyLevelIndex >= 5) && !HintFlags.HasShownHintButtonHint && journey.CanUseItem(PowerUp.Hint, true))
                {
                    PointAtControl(_hintButton, new Vector2(0, 50));

                    await ShowInstructionsAsync(LocalizableString.Localize("TRY A HINT IF YOU GET STUCK!"), LocalizableString.Localize("GOT IT"), false);

                    HintFlags.HasShownHintButtonHint.Value = true;
                }
                else if (!HintFlags.HasShownHelpButtonHint && _helpButton.Visible)
                {
                    // The help-button hint also re-arms both rewind hints.
                    PointAtControl(_helpButton, new Vector2(0, -40));
                    ShowHint(LocalizableString.Localize("TRY THE HELP BUTTON!"), ClearHintCondition.Timer);
                    HintFlags.HasShownRewindHint.Value = false;
                    HintFlags.HasShownRewindRedoHint.Value = false;
                }
            }

            Trace.Write(3370461610u);

            // A resumed game hides the views of cards already in the completed stack.
            if (_game.HasMadeMoves)
            {
                foreach (var card in _game.Board.CompletedStack.Cards)
                {
                    card.View.IsVisible = false;
                }
            }

            UpdateMovableCards(false);

            // The highlighter target is cleared first, so UpdateHighlighter starts from no card.
            _highlighterCardView = null;
            UpdateHighlighter();

            if (journeyLevelIndex == 4)
            {
                // This pairs with the highlighting turned on for level 4 above, naming the value
                // the hint generator highlights.
                ShowFeedbackHint(LocalizableString.Formattable($"FIRST UNCOVER THE {_hintGenerator.HighlightedValueName}'S!"));
            }

            // Daily challenge level 3 preloads only a rewarded ad. Other games preload an
            // interstitial when they are non-journey or at or beyond FirstAdLevelIndex.
            if (_gameSeries is DailyChallenge && _levelInfo != null && _levelInfo.Level == 3)
            {
                if (AdManager.Instance.IsRewardedAdEnabled)
                {
                    AdManager.Instance.LoadRewardedAd();
                }
            }
            else
            {
                if ((journeyLevelIndex == -1) || (journeyLevelIndex >= Journey.FirstAdLevelIndex))
                {
                    if (AdManager.Instance.IsInterstitialAdEnabled)
                    {
                        AdManager.Instance.LoadInterstitialAd();
                    }
                }
            }
        }

        private void OnMatchComplete()
        {
        }

        /// <summary>
        /// When an objective hint is pending, this shows it once and stops. Otherwise it clears
        /// manual hints, or hints shown while a half-deal level is still uncompleted, and resets
        /// the clear condition to Any.
        /// </summary>
        private void OnDealComplete()
        {
            if (_isInTutorial)
                return;

            if (_showObjectiveOnDeal)
            {
                ShowObjectiveHint();
                _showObjectiveOnDeal = false;
                return;
            }

            if (_clearHintCondition == ClearHintCondition.Manual || (_game.HasStock && !HintFlags.HasCompletedHalfDealLevel))
            {
                ClearHints(ClearHintCondition.Any);
                _clearHintCondition = ClearHintCondition.Any;
            }
        }

        /// <summary>
        /// Picks one response to a board with no moves. Remaining stock points at the stock and
        /// returns early. The first stuck moment in free play offers a new game. Otherwise a
        /// powerup, undo or plain message appears. The matching buttons then flash and
        /// `_stuckCount` grows.
        /// </summary>
        private async Task OnNoMovesAvailable()
        {
            // This branch returns before the flashing and the counter, so stuck moments with stock
            // left are never counted.
            if (_stockStackView.Stack.Count > 0)
            {
                PointAtSprite(_stockStackView, new Vector2(0, -70));
                ClearHintAfter(ClearHintCondition.Any);
                return;
            }
            else if (_isFreePlay && (_stuckCount == 0))
            {
                // Choosing OK skips the level without counting. Any other answer falls through, so
                // the counter reaches 1 and this dialog is not offered again in that game.
                if (await ShowInstructionsAsync(LocalizableString.Localize("NO MORE MOVES!"), LocalizableString.Localize("NEW GAME"), true) == InstructionsView.ButtonId.Ok)
                {
                    SkipLevel();
                    return;
                }
            }
            else if (AdvancedPowerupsEnabled)
            {
                if (!HintFlags.HasShownPowerupHint)
                {
                    HintFlags.HasShownPowerupHint.Value = true;
                    ShowFeedbackHint(LocalizableString.Localize("NO MORE MOVES!") + "\r\n" + LocalizableString.Localize("USE A POWERUP OR UNDO"));
                }
                else
                {
                    ShowFeedbackHint(LocalizableString.Localize("NO MORE MOVES!"));
                }
            }
            else if (!HintFlags.HasShownUndoHint)
            {
                HintFlags.HasShownUndoHint.Value = true;

                // The pointer prefers the first power-up button, then the alternate undo button
                // when only it is visible, then the main undo button.
                if (_powerUp1Button.Visible)
                {
                    PointAtControl(_powerUp1Button, new Vector2(30f, -30f));
                }
                else if (_undoAltButton.Visible && !_undoButton.Visible)
                {
                    PointAtControl(_undoAltButton, new Vector2(30f, -30f));
                }
                else
                {
                    PointAtControl(_undoButton, new Vector2(30f, -30f));
                }

                ShowFeedbackHint(LocalizableString.Localize("USE THE UNDO BUTTON WHEN THERE AREN'T ANY MORE MOVES"));
            }
            else
            {
                ShowFeedbackHint(LocalizableString.Localize("NO MORE MOVES!"));
            }

            // Power-up buttons flash when power-ups are enabled; otherwise both undo buttons
            // flash, whether or not they are visible.
            if (EnablePowerups)
            {
                FlashPowerUpButtons(true);
            }
            else
            {
                _undoButton.Flash();
                _undoAltButton.Flash();
            }

            // Every counted call increments the counter. The fifth and tenth calls show the stuck
            // hint, and later calls do not.
            ++_stuckCount;
            if (_stuckCount == 5 || _stuckCount == 10)
            {
                ShowStuckHint(stuck: true);
            }
        }

        /// <summary>
        /// Points the player at outside help. Without a hint button it uses the discord button, and
        /// only if that is visible. With a hint button, an expanded one gets the autoplay wording
        /// and two offsets. The flag `stuck` only switches the message wording.
        /// </summary>
        private void ShowStuckHint(bool stuck)
        {
            if (!_hintButton.Visible)
            {
                if (_discordButton.Visible)
                {
                    PointAtControl(_discordButton, new Vector2(0, 50));
                    if (stuck)
                    {
                        ShowHint(LocalizableString.Localize("IF YOU'RE STUCK, TRY THE DISCORD COMMUNITY!"), ClearHintCondition.Timer);
                    }
                    else
                    {
                        ShowHint(LocalizableString.Localize("IF YOU GET STUCK, TRY THE DISCORD COMMUNITY!"), ClearHintCondition.Timer);
                    }
                }
            }
            else
            {
                if (_hintButton.IsExpanded)
                {
                    PointAtControl(_hintButton, new Vector2(0, 35), new Vector2(50, 0));
                    if (stuck)
                    {
                        ShowHint(LocalizableString.Localize("IF YOU'RE STUCK, TRY THE AUTOPLAY BUTTON!"), ClearHintCondition.Timer);
                    }
                    else
                    {
                        ShowHint(LocalizableString.Localize("IF YOU GET STUCK, TRY THE AUTOPLAY BUTTON!"), ClearHintCondition.Timer);
                    }
                }
                else
                {
                    PointAtControl(_hintButton, new Vector2(0, 50));
                    if (stuck)
                    {
                        ShowHint(LocalizableString.Localize("IF YOU'RE STUCK, TRY THE HINT BUTTON!"), ClearHintCondition.Timer);
                    }
                    else
                    {
                        ShowHint(LocalizableString.Localize("IF YOU GET STUCK, TRY THE HINT BUTTON!"), ClearHintCondition.Timer);
                    }

                    // The first stuck hint on a collapsed button re-arms the autoplay
                    // introduction, so a later OnGameStarting may show it.
                    if (!HintFlags.HasShownStuckHint)
                    {
                        HintFlags.HasShownHintAutoplayButtonHint.Value = false;
                    }
                }

                // HasShownStuckHint is set once. The rewind hints are re-armed only when the stuck
                // help has not yet been shown.
                if (!HintFlags.HasShownStuckHint)
                {
                    HintFlags.HasShownStuckHint.Value = true;
                    if (!HintFlags.HasShownStuckHelp)
                    {
                        HintFlags.HasShownRewindHint.Value = false;
                        HintFlags.HasShownRewindRedoHint.Value = false;
                    }
                }

                // Set only on the hint-button path, not when the discord button is used.
                _didShowStuckHint = true;
            }
        }

        private void OnUnmovableCardTouched()
        {
        }

        /// <summary>
        /// The reset makes the next frenzy check start afresh after each detection.
        /// </summary>
        private void OnFrenzyDetected()
        {
            FrenzyDetector.Instance.Reset();
        }

        /// <summary>
        /// A tap on the goal view downgrades a manual clear condition to Any before showing the
        /// objective, except in the tutorial.
        /// </summary>
        private void GoalView_Tapped()
        {
            if (_isInTutorial)
                return;

            if (_clearHintCondition == ClearHintCondition.Manual)
            {
                _clearHintCondition = ClearHintCondition.Any;
            }

            ShowObjectiveHint();
        }

        /// <summary>
        /// Clears every hint first, so the objective is the only message shown. For example, a
        /// match size of 4 gives "COLLECT 4-OF-A-KIND MATCHES TO WIN!".
        /// </summary>
        private void ShowObjectiveHint()
        {
            ClearHints(ClearHintCondition.Any);
            ShowFeedbackHint(LocalizableString.Formattable($"COLLECT {_game.MatchSize}-OF-A-KIND MATCHES TO WIN!"));
        }
    }
}
