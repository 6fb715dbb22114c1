/*
 * Runs the scripted tutorial for the first three journey levels of PlayView, and shows the
 * instruction popups, voice-overs and covered-card hints used during play. UpdateTutorialState
 * treats the game's move count as the current step. The shared TutorialSeries singleton holds
 * ActiveLevel and ActiveStep, which record which step's one-time setup has already run, so
 * repeated calls only redo light work such as highlighting and reminders. Each step sets gating
 * fields (drag, free cells, tap and drag targets, the enabled card), the finger pointer and the
 * instruction text, and the closing UpdateDisabledCards call applies them to the cards.
 * ResetTutorialState zeroes ActiveLevel and ActiveStep so that the next update replays a level's
 * setup from the start.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using MatchSolitaire.Analytics;
using MatchSolitaire.Model;
using MatchSolitaire.View;
using MatchSolitaire.ViewModel;
using NorreTo.Game;

namespace MatchSolitaire.View
{
    public sealed partial class PlayView : Control
    {
        /// <summary>
        /// Runs one pass of the tutorial script and is meant to be called repeatedly. It compares
        /// the move count with the stored ActiveStep and runs a step's setup only when ActiveStep
        /// has not yet reached that step's number. In level 2, and at step 1 of level 3, a move
        /// that does not land where the step expects is undone and ActiveStep is left unchanged.
        /// The pointer and gating fields set for the previous move then stay in place for the
        /// retry.
        /// </summary>
        private void UpdateTutorialState()
        {
            // Tutorial State Machine

            int level;
            var tutorialSeries = TutorialSeries.Instance;
            // Only a journey whose level index is 3 or lower takes part, and anything else returns
            // before any field changes. Index values other than 1, 2 or 3 match no branch below,
            // so they get only the level reset and the final UpdateDisabledCards call.
            if (_journeySection != null && _journeyLevel.LevelIndex <= 3)
            {
                level = _journeyLevel.LevelIndex;
            }
            else
            {
                return;
            }

            if (!_isInTutorial)
            {
                _isInTutorial = true;
            }

            // The number of moves made so far is the step index. For example, in level 1 the 3's
            // and the 4's have been collected once MoveCount is 2, so the step-2 branch highlights
            // the 5's.
            int step = _game.MoveCount;
            // Runs on entering a new level, and also on the first call after ResetTutorialState,
            // which sets ActiveLevel to 0. It puts every gating field back to its permissive
            // default, except long press, which stays off. It then restarts ActiveStep at 0 so
            // each step's setup runs again.
            if (tutorialSeries.ActiveLevel != level)
            {
                _disableDrag = false;
                _disableLongPress = true;
                _disableFreeCells = false;
                _enabledCardIndex = null;
                _enabledCardValue = null;
                _disableCoveredCards = false;
                _tapOnStackIndex = null;
                _dragFromStackIndex = null;
                _dragToStackIndex = null;
                _hasDisabledCards = false;
                tutorialSeries.ActiveLevel = level;
                tutorialSeries.ActiveStep = 0;
            }

            // Level 1 teaches tapping to collect matches. Drag and free cells stay off, and each
            // step highlights the card value to collect next, in the order 3, 4, 5, 2, A.
            if (level == 1)
            {
                // ActiveStep is 0 only on the first call for this level, because every branch
                // below raises it, so the intro music starts once per level entry.
                if (tutorialSeries.ActiveStep == 0)
                {
                    SoundPlayerQueue.Default.Play(Theme.IntroMusic, false);
                }
                if (step == 0)
                {
                    // The highlight is applied on every call at this step, outside the once-only
                    // setup block.
                    HighlightCardValue(CardValue.Three);
                    // Later calls at the same move count find ActiveStep already at 1 and skip
                    // this setup.
                    if (tutorialSeries.ActiveStep != 1)
                    {
                        _disableDrag = true;
                        _disableFreeCells = true;
                        _enabledCardIndex = null;
                        _enabledCardValue = null;
                        _tapOnStackIndex = null;
                        _dragFromStackIndex = null;
                        _dragToStackIndex = null;
                        _disableCoveredCards = false;
                        // The finger is stopped and hidden first. It is then placed over stack 1
                        // and shown with its tap animation after a 0.25 s delay.
                        _fingerSprite.StopAnimation();
                        _fingerSprite.IsVisible = false;
                        _tapOnStackIndex = 1;
                        ArrangeFingerPointer(_cardSize);
                        _gameTimer.DelaySeconds(0.25, () =>
                        {
                            _fingerSprite.StartTapAnimation();
                            _fingerSprite.IsVisible = true;
                        });
                        // A null control with zero offsets is the form used throughout this file
                        // to stop pointing at a control.
                        PointAtControl(null, default(Vector2), default(Vector2));
                        _roundedBoxState = RoundedBoxState.Hidden;
                        ArrangeRoundedBox();
                        tutorialSeries.ActiveStep = 1;
                        AnalyticsManager.Instance.TutorialStep(tutorialSeries.ActiveLevel, tutorialSeries.ActiveStep);
                    }
                    // Unlike the later steps, this check is not an else branch. The goal text
                    // therefore also appears right after the setup on the first call, as long as
                    // no stack is selected.
                    if (_selectedStackViews.Count == 0)
                    {
                        ShowTutorialInstructions(LocalizableString.Localize("COLLECT ALL THE 3-OF-A-KIND MATCHES TO WIN!"), VoiceOverKey.Tutorial1_Goal);
                    }
                }
                else if (step == 1)
                {
                    HighlightCardValue(CardValue.Four);
                    if (tutorialSeries.ActiveStep != 2)
                    {
                        _disableDrag = true;
                        _disableFreeCells = true;
                        _enabledCardIndex = null;
                        _enabledCardValue = null;
                        _disableCoveredCards = false;
                        _tapOnStackIndex = null;
                        _dragFromStackIndex = null;
                        _dragToStackIndex = null;
                        _fingerSprite.StopAnimation();
                        _fingerSprite.IsVisible = false;
                        _roundedBoxState = RoundedBoxState.Hidden;
                        ArrangeRoundedBox();
                        ClearHints(ClearHintCondition.Any);
                        // Both the instruction and the finger are delayed: the text and pointer
                        // target come after 0.5 s, and the tap animation 0.25 s after that. The
                        // finger therefore appears about 0.75 s after the first match is
                        // collected.
                        _gameTimer.DelaySeconds(0.5, () =>
                        {
                            ShowTutorialInstructions(LocalizableString.Formattable($"NOW COLLECT THE {'4'}'S!"), VoiceOverKey.Tutorial1_CollectFours);
                            _tapOnStackIndex = 1;
                            ArrangeFingerPointer(_cardSize);
                            _gameTimer.DelaySeconds(0.25, () =>
                            {
                                _fingerSprite.StartTapAnimation();
                                _fingerSprite.IsVisible = true;
                            });
                        });
                        tutorialSeries.ActiveStep = 2;
                        AnalyticsManager.Instance.TutorialStep(tutorialSeries.ActiveLevel, tutorialSeries.ActiveStep);
                    }
                    else if (_selectedStackViews.Count == 0)
                    {
                        // Runs on later calls at this step whenever nothing is selected, so the
                        // tap prompt comes back after a partial selection is cleared.
                        ShowTutorialInstructions(LocalizableString.Localize("TAP TO SELECT THE MATCHING 4'S"), VoiceOverKey.Tutorial1_SelectFours);
                    }
                }
                else if (step == 2)
                {
                    HighlightCardValue(CardValue.Five);
                    if (tutorialSeries.ActiveStep != 3)
                    {
                        _disableDrag = true;
                        _disableFreeCells = true;
                        _enabledCardIndex = null;
                        _enabledCardValue = null;
                        _tapOnStackIndex = null;
                        _dragFromStackIndex = null;
                        _dragToStackIndex = null;
                        // Unlike the two earlier steps, the finger is not stopped or hidden first.
                        // It is only re-targeted at stack 2 and its tap animation is restarted
                        // after 0.25 s.
                        _tapOnStackIndex = 2;
                        ArrangeFingerPointer(_cardSize);
                        _gameTimer.DelaySeconds(0.25, () =>
                        {
                            _fingerSprite.StartTapAnimation();
                            _fingerSprite.IsVisible = true;
                        });
                        ShowTutorialInstructions(LocalizableString.Localize("KEEP COLLECTING MATCHES UNTIL THE CARDS ARE GONE"), VoiceOverKey.Tutorial3_KeepCollecting);
                        tutorialSeries.ActiveStep = 3;
                        AnalyticsManager.Instance.TutorialStep(tutorialSeries.ActiveLevel, tutorialSeries.ActiveStep);
                    }
                    else if (_selectedStackViews.Count == 0)
                    {
                        ShowTutorialInstructions(LocalizableString.Localize("COLLECT THE NEXT MATCH!"), VoiceOverKey.Tutorial1_CollectNext);
                    }
                }
                else if (step == 3)
                {
                    HighlightCardValue(CardValue.Two);
                    if (tutorialSeries.ActiveStep != 4)
                    {
                        _disableDrag = true;
                        _disableFreeCells = true;
                        // From the fourth collection onward, the queued instruction, the pointer
                        // and the finger are removed, and only the remaining-match message guides
                        // the learner.
                        _instructionsView.Cancel();
                        PointAtControl(null, default(Vector2), default(Vector2));
                        _fingerSprite.StopAnimation();
                        _fingerSprite.IsVisible = false;
                        ShowTutorialInstructions(LocalizableString.Localize("2 MATCHES TO GO!"), VoiceOverKey.Tutorial1_TwoRemaining);
                        tutorialSeries.ActiveStep = 4;
                        AnalyticsManager.Instance.TutorialStep(tutorialSeries.ActiveLevel, tutorialSeries.ActiveStep);
                    }
                    else if (_selectedStackViews.Count == 0)
                    {
                        ShowTutorialInstructions(LocalizableString.Localize("COLLECT THE NEXT MATCH!"), VoiceOverKey.Tutorial1_CollectNext);
                    }
                }
                else if (step == 4)
                {
                    HighlightCardValue(CardValue.Ace);
                    if (tutorialSeries.ActiveStep != 5)
                    {
                        _disableDrag = true;
                        _disableFreeCells = true;
                        ShowTutorialInstructions(LocalizableString.Localize("1 MATCH TO GO!"), VoiceOverKey.Tutorial1_OneRemaining);
                        tutorialSeries.ActiveStep = 5;
                        AnalyticsManager.Instance.TutorialStep(tutorialSeries.ActiveLevel, tutorialSeries.ActiveStep);
                    }
                    else if (_selectedStackViews.Count == 0)
                    {
                        ShowTutorialInstructions(LocalizableString.Localize("COLLECT THE NEXT MATCH!"), VoiceOverKey.Tutorial1_CollectNext);
                    }
                }
                else if (step >= 5)
                {
                    // Once five or more moves are made, this branch clears the instructions and
                    // the pointer a single time, because ActiveStep moves to 6.
                    if (tutorialSeries.ActiveStep != 6)
                    {
                        _instructionsView.Cancel();
                        PointAtControl(null, default(Vector2), default(Vector2));
                        tutorialSeries.ActiveStep = 6;
                    }
                }
            }
            else if (level == 2)
            {
                // Level 2 teaches stacking. Free cells stay off while the learner drags cards
                // between play stacks to uncover the A's, then the 2's, and collects each pair.
                if (step == 0)
                {
                    HighlightCardValue(CardValue.Ace);
                    if (tutorialSeries.ActiveStep != 1)
                    {
                        _disableDrag = false;
                        _disableFreeCells = true;
                        ShowTutorialInstructions(LocalizableString.Localize("STACK CARDS TO UNCOVER MATCHES"), VoiceOverKey.Tutorial2_DragTwo);
                        _enabledCardIndex = null;
                        _enabledCardValue = null;
                        _tapOnStackIndex = null;
                        // The learner drags from play stack 2 to stack 3. The check at the next
                        // step expects stack 3 to hold exactly 2 cards afterwards.
                        _dragFromStackIndex = 2;
                        _dragToStackIndex = 3;
                        ArrangeFingerPointer(_cardSize);
                        _gameTimer.DelaySeconds(0.25, () =>
                        {
                            _fingerSprite.StartDragAnimation(1.5);
                            _fingerSprite.IsVisible = true;
                        });
                        tutorialSeries.ActiveStep = 1;
                        AnalyticsManager.Instance.TutorialStep(tutorialSeries.ActiveLevel, tutorialSeries.ActiveStep);
                    }
                }
                else if (step == 1)
                {
                    HighlightCardValue(CardValue.Ace);
                    if (tutorialSeries.ActiveStep != 2)
                    {
                        _disableDrag = false;
                        _disableFreeCells = true;
                        // If the drag did not leave exactly 2 cards on stack 3, it is undone.
                        // ActiveStep stays at 1, so the step-0 setup does not run again and its
                        // drag targets and finger remain for the retry.
                        if (_playStackViews[3].Stack.Count != 2)
                        {
                            _game.Undo();
                        }
                        else
                        {
                            ShowTutorialInstructions(LocalizableString.Localize("NOW STACK THE 3 TO UNCOVER THE OTHER A"), VoiceOverKey.Tutorial2_MoveThreeUncoverAce);
                            _enabledCardIndex = null;
                            _enabledCardValue = null;
                            _tapOnStackIndex = null;
                            _dragFromStackIndex = 1;
                            _dragToStackIndex = 3;
                            ArrangeFingerPointer(_cardSize);
                            _gameTimer.DelaySeconds(0.25, () =>
                            {
                                _fingerSprite.StartDragAnimation(2.0);
                                _fingerSprite.IsVisible = true;
                            });
                            tutorialSeries.ActiveStep = 2;
                            AnalyticsManager.Instance.TutorialStep(tutorialSeries.ActiveLevel, tutorialSeries.ActiveStep);
                        }
                    }
                }
                else if (step == 2)
                {
                    HighlightCardValue(CardValue.Ace);
                    if (tutorialSeries.ActiveStep != 3)
                    {
                        // After the second drag, stack 1 must hold exactly 2 cards. Otherwise the
                        // move is undone and ActiveStep stays at 2.
                        if (_playStackViews[1].Stack.Count != 2)
                        {
                            _game.Undo();
                        }
                        else
                        {
                            // Drag is turned off and the drag targets are cleared while the
                            // learner taps stack 1 to collect the A's.
                            _disableDrag = true;
                            _disableFreeCells = true;
                            _enabledCardIndex = null;
                            _enabledCardValue = null;
                            _dragFromStackIndex = null;
                            _dragToStackIndex = null;
                            _fingerSprite.StopAnimation();
                            _fingerSprite.IsVisible = false;
                            ShowTutorialInstructions(LocalizableString.Localize("NICE!") + " " + LocalizableString.Formattable($"NOW COLLECT THE {'A'}'S!"), VoiceOverKey.Tutorial2_CollectAces);
                            _tapOnStackIndex = 1;
                            ArrangeFingerPointer(_cardSize);
                            _gameTimer.DelaySeconds(0.25, () => 
                            {
                                _fingerSprite.StartTapAnimation();
                                _fingerSprite.IsVisible = true;
                            });
                            tutorialSeries.ActiveStep = 3;
                            AnalyticsManager.Instance.TutorialStep(tutorialSeries.ActiveLevel, tutorialSeries.ActiveStep);
                        }
                    }
                }
                else if (step == 3)
                {
                    HighlightCardValue(CardValue.Two);
                    if (tutorialSeries.ActiveStep != 4)
                    {
                        // Drag comes back on for moving the 3 from stack 3 to stack 2. That move
                        // is checked only once the move count reaches 4.
                        _disableDrag = false;
                        _disableFreeCells = true;
                        _fingerSprite.StopAnimation();
                        _fingerSprite.IsVisible = false;
                        _enabledCardIndex = null;
                        _enabledCardValue = null;
                        _tapOnStackIndex = null;
                        _dragFromStackIndex = 3;
                        _dragToStackIndex = 2;
                        ArrangeFingerPointer(_cardSize);
                        _gameTimer.DelaySeconds(0.25, () =>
                            {
                                _fingerSprite.StartDragAnimation(2.0);
                                _fingerSprite.IsVisible = true;
                            });
                        ShowTutorialInstructions(LocalizableString.Localize("MOVE THE 3 TO UNCOVER THE MATCHING 2'S"), VoiceOverKey.Tutorial2_MoveThreeUncoverTwo);
                        tutorialSeries.ActiveStep = 4;
                        AnalyticsManager.Instance.TutorialStep(tutorialSeries.ActiveLevel, tutorialSeries.ActiveStep);
                    }
                }
                else if (step >= 4)
                {
                    // An ActiveStep below 5 means the 3 has just been moved. Stack 2 must then
                    // hold 1 card and stack 3 must hold 2 cards, or the move is undone. The undo
                    // path calls UpdateDisabledCards itself and returns, skipping the match-count
                    // checks below.
                    if (tutorialSeries.ActiveStep < 5)
                    {
                        if (_playStackViews[2].Stack.Count != 1 || _playStackViews[3].Stack.Count != 2)
                        {
                            _game.Undo();
                            UpdateDisabledCards();
                            return;
                        }
                        else
                        {
                            _disableDrag = true;
                            _disableFreeCells = true;
                            _fingerSprite.StopAnimation();
                            _fingerSprite.IsVisible = false;
                            tutorialSeries.ActiveStep = 5;
                            AnalyticsManager.Instance.TutorialStep(tutorialSeries.ActiveLevel, tutorialSeries.ActiveStep);
                            ShowTutorialInstructions(LocalizableString.Formattable($"NOW COLLECT THE {'2'}'S!"), VoiceOverKey.Tutorial2_CollectMatches);
                        }
                    }
                    // These checks run on every call from move 4 on. With no matches left, the
                    // instructions and pointer are cleared. With one match left, the reminder is
                    // shown once, guarded by ActiveStep 6.
                    if (_game.MatchesRemainingCount == 0)
                    {
                        _instructionsView.Cancel();
                        PointAtControl(null, default(Vector2), default(Vector2));
                    }
                    else if (_game.MatchesRemainingCount == 1 && tutorialSeries.ActiveStep != 6)
                    {
                        ShowTutorialInstructions(LocalizableString.Localize("1 MATCH TO GO!"), VoiceOverKey.Tutorial1_OneRemaining);
                        tutorialSeries.ActiveStep = 6;
                        AnalyticsManager.Instance.TutorialStep(tutorialSeries.ActiveLevel, tutorialSeries.ActiveStep);
                    }
                }
            }
            else if (level == 3)
            {
                // Level 3 teaches free cells and the collection area. Long press stays off from
                // the level reset, and several steps limit which cards respond.
                if (step == 0)
                {
                    if (tutorialSeries.ActiveStep != 1)
                    {
                        _disableDrag = false;
                        _disableFreeCells = false;
                        _fingerSprite.StopAnimation();
                        _fingerSprite.IsVisible = false;
                        PointAtControl(null, default(Vector2), default(Vector2));
                        // DisableAllCards and UpdateDisabledCards first apply a fully disabled
                        // board. The final UpdateDisabledCards at the end of the method then
                        // applies the new gating fields, including _enabledCardIndex.
                        DisableAllCards();
                        UpdateDisabledCards();
                        ShowTutorialInstructions(LocalizableString.Localize("YOU CAN ALSO USE FREE CELLS TO UNCOVER MATCHES"), VoiceOverKey.Tutorial3_DragThree);
                        _enabledCardIndex = 6;
                        _enabledCardValue = null;
                        _tapOnStackIndex = null;
                        _dragFromStackIndex = 1;
                        _dragToStackIndex = 5;
                        ArrangeFingerPointer(_cardSize);
                        // The finger waits a full second here, not the 0.25 s used elsewhere,
                        // before showing the drag from stack 1 to target 5.
                        _gameTimer.DelaySeconds(1.0, () =>
                        {
                            _fingerSprite.StartDragAnimation(1.5);
                            _fingerSprite.IsVisible = true;
                        });
                        tutorialSeries.ActiveStep = 1;
                        AnalyticsManager.Instance.TutorialStep(tutorialSeries.ActiveLevel, tutorialSeries.ActiveStep);
                    }
                }
                else if (step == 1)
                {
                    if (tutorialSeries.ActiveStep != 2)
                    {
                        // The drag counts only if free cell view 1 now holds exactly one card.
                        // Otherwise it is undone and ActiveStep stays at 1.
                        if (_freeCellViews[1].Stack.Count != 1)
                        {
                            _game.Undo();
                        }
                        else
                        {
                            _disableDrag = true;
                            _disableFreeCells = false;
                            ShowTutorialInstructions(LocalizableString.Formattable($"NOW COLLECT THE {'4'}'S!"), VoiceOverKey.Tutorial3_Collect);
                            _enabledCardIndex = null;
                            _enabledCardValue = null;
                            _dragFromStackIndex = null;
                            _dragToStackIndex = null;
                            _tapOnStackIndex = 1;
                            ArrangeFingerPointer(_cardSize);
                            _gameTimer.DelaySeconds(0.25, () =>
                            {
                                _fingerSprite.StartTapAnimation();
                                _fingerSprite.IsVisible = true;
                            });
                            tutorialSeries.ActiveStep = 2;
                            AnalyticsManager.Instance.TutorialStep(tutorialSeries.ActiveLevel, tutorialSeries.ActiveStep);
                        }
                    }
                }
                else if (step == 2)
                {
                    if (tutorialSeries.ActiveStep != 3)
                    {
                        _disableDrag = true;
                        _disableFreeCells = false;
                        _enabledCardIndex = null;
                        _enabledCardValue = null;
                        _dragFromStackIndex = null;
                        _dragToStackIndex = null;
                        _disableCoveredCards = false;
                        _fingerSprite.StopAnimation();
                        _fingerSprite.IsVisible = false;
                        ClearHints(ClearHintCondition.Any);
                        // Setup has two phases. Right away, the finger is stopped and hints are
                        // cleared. After 0.5 s, covered cards are disabled, the rounded box frames
                        // the collection area, and the pointer aims at it with offset (0, -120).
                        // Another 0.25 s later, the finger taps stack 5.
                        _gameTimer.DelaySeconds(0.5, () =>
                        {
                            // The delayed callback calls UpdateDisabledCards itself, because the
                            // method's own final call has already run by the time the timer fires.
                            _disableCoveredCards = true;
                            _enabledCardValue = null;
                            UpdateDisabledCards();
                            _roundedBoxState = RoundedBoxState.CollectionArea;
                            ArrangeRoundedBox();
                            PointAtControl(_roundedBox, new Vector2(x: 0, y: -120), default(Vector2));
                            ShowTutorialInstructions(LocalizableString.Localize("COLLECT MATCHES FROM ANYWHERE IN THE BOTTOM TWO ROWS"), VoiceOverKey.Tutorial3_BottomRows);
                            _tapOnStackIndex = 5;
                            ArrangeFingerPointer(_cardSize);
                            _gameTimer.DelaySeconds(0.25, () =>
                            {
                                _fingerSprite.StartTapAnimation();
                                _fingerSprite.IsVisible = true;
                            });
                        });
                        tutorialSeries.ActiveStep = 3;
                        AnalyticsManager.Instance.TutorialStep(tutorialSeries.ActiveLevel, tutorialSeries.ActiveStep);
                    }
                }
                else if (step == 3)
                {
                    if (tutorialSeries.ActiveStep != 4)
                    {
                        _disableDrag = false;
                        _disableFreeCells = false;
                        _enabledCardIndex = null;
                        _enabledCardValue = null;
                        _tapOnStackIndex = null;
                        _dragFromStackIndex = null;
                        _dragToStackIndex = null;
                        _fingerSprite.StopAnimation();
                        _fingerSprite.IsVisible = false;
                        // Step 4 turns drag and covered cards back on and drops all targets, so
                        // the learner finishes the level freely. The collection-area box is left
                        // as it was.
                        ShowTutorialInstructions(LocalizableString.Localize("NICE!") + " " + LocalizableString.Localize("KEEP COLLECTING MATCHES UNTIL THE CARDS ARE GONE"), VoiceOverKey.Tutorial3_KeepCollecting);
                        _disableCoveredCards = false;
                        tutorialSeries.ActiveStep = 4;
                        AnalyticsManager.Instance.TutorialStep(tutorialSeries.ActiveLevel, tutorialSeries.ActiveStep);
                    }
                }
                else if (step >= 4)
                {
                    // ActiveStep 5 marks free play, and the remaining-match count then picks steps
                    // 6 and 7. For example, with 2 matches left the "2 MATCHES TO GO!" prompt
                    // shows once and ActiveStep becomes 6. When 1 match remains, the next prompt
                    // shows once and ActiveStep becomes 7.
                    if (tutorialSeries.ActiveStep < 5)
                    {
                        tutorialSeries.ActiveStep = 5;
                        AnalyticsManager.Instance.TutorialStep(tutorialSeries.ActiveLevel, tutorialSeries.ActiveStep);
                    }
                    if (_game.MatchesRemainingCount == 2)
                    {
                        if (tutorialSeries.ActiveStep != 6)
                        {
                            PointAtControl(null, default(Vector2), default(Vector2));
                            ShowTutorialInstructions(LocalizableString.Localize("2 MATCHES TO GO!"), VoiceOverKey.Tutorial1_TwoRemaining);
                            _disableCoveredCards = false;
                            PointAtControl(null, default(Vector2), default(Vector2));
                            tutorialSeries.ActiveStep = 6;
                            AnalyticsManager.Instance.TutorialStep(tutorialSeries.ActiveLevel, tutorialSeries.ActiveStep);
                        }
                    }
                    else if (_game.MatchesRemainingCount == 1)
                    {
                        if (tutorialSeries.ActiveStep != 7)
                        {
                            ShowTutorialInstructions(LocalizableString.Localize("1 MATCH TO GO!"), VoiceOverKey.Tutorial1_OneRemaining);
                            tutorialSeries.ActiveStep = 7;
                            AnalyticsManager.Instance.TutorialStep(tutorialSeries.ActiveLevel, tutorialSeries.ActiveStep);
                        }
                    }
                    else if (_game.MatchesRemainingCount == 0)
                    {
                        // With no matches left, the instructions, pointer and collection-area box
                        // are removed. This block has no ActiveStep guard, so it repeats on every
                        // call.
                        _instructionsView.Cancel();
                        PointAtControl(null, default(Vector2), default(Vector2));
                        _disableCoveredCards = false;
                        _roundedBoxState = RoundedBoxState.Hidden;
                        ArrangeRoundedBox();
                    }
                }
            }

            // Applies the gating fields set above to the card views. Every path that passed the
            // level check ends here, except the level-2 undo path, which makes this call itself.
            UpdateDisabledCards();
        }

        /// <summary>
        /// Returns the tutorial to a blank slate. It clears the finger, instructions, pointer and
        /// collection box, and zeroes the shared ActiveLevel and ActiveStep. The next
        /// UpdateTutorialState then treats the level as new and reruns its setup from step 0.
        /// </summary>
        private void ResetTutorialState()
        {
            _fingerSprite.StopAnimation();
            _fingerSprite.IsVisible = false;
            _instructionsView.Cancel();
            TutorialSeries.Instance.ActiveLevel = 0;
            TutorialSeries.Instance.ActiveStep = 0;
            // _isInTutorial is recomputed from the journey level here. UpdateTutorialState itself
            // only ever sets it to true.
            if (IsJourney && _journeyLevel.LevelIndex <= 3)
                _isInTutorial = true;
            else
                _isInTutorial = false;
            _hintHighlightingEnabled = false;
            PointAtControl(null, default(Vector2), default(Vector2));
            _disableCoveredCards = false;
            _roundedBoxState = RoundedBoxState.Hidden;
            ArrangeRoundedBox();
            Scene.IsModalBlurEnabled = true;
        }

        /// <summary>
        /// Shows a dialog with a button and returns the button that was pressed. When dialogs are
        /// disabled in settings, it returns Ok at once without playing any voice-over, so callers
        /// carry on as if the dialog were confirmed. Otherwise it clears hints, plays the
        /// voice-over now or after the given delay, passes clearHintCondition to ClearHintAfter,
        /// and clears hints again once the dialog closes.
        /// </summary>
        private async Task<InstructionsView.ButtonId> ShowInstructionsAsync(string text, string buttonText, bool cancelButton = false, VoiceOverKey voiceOverKey = VoiceOverKey.None, TimeSpan? delay = null, bool? blurBackground = null, Vector2 translation = default, ClearHintCondition clearHintCondition = ClearHintCondition.Any)
        {
            if (Settings.Instance.IsDialogDisabled)
                return InstructionsView.ButtonId.Ok;
            ClearHints(ClearHintCondition.Any);
            if (voiceOverKey != VoiceOverKey.None)
            {
                if (delay.HasValue)
                {
                    // A delay postpones only the voice-over, through the game timer. The dialog
                    // itself opens without waiting.
                    _gameTimer.Delay(delay.Value, () =>
                    {
                        PlayVoiceOver(voiceOverKey);
                    });
                }
                else
                {
                    PlayVoiceOver(voiceOverKey);
                }
            }
            ClearHintAfter(clearHintCondition);
            var result = await _instructionsView.ShowAsync(text, buttonText, cancelButton, blurBackground: blurBackground, translation: translation);
            ClearHints();
            return result;
        }

        /// <summary>
        /// Non-blocking variant used by the tutorial steps. It plays the voice-over at once, shows
        /// the text without waiting for a result, and passes Manual to ClearHintAfter rather than
        /// Any. When dialogs are disabled it does nothing, so the voice-over is skipped as well.
        /// </summary>
        private void ShowTutorialInstructions(string text, VoiceOverKey voiceOverKey)
        {
            if (Settings.Instance.IsDialogDisabled)
                return;
            PlayVoiceOver(voiceOverKey);
            ClearHints(ClearHintCondition.Any);
            ClearHintAfter(ClearHintCondition.Manual);
            _instructionsView.Show(text, false);
        }

        /// <summary>
        /// Button-only overload with no voice-over and no result. Like the other overload, it
        /// returns at once when dialogs are disabled.
        /// </summary>
        private async Task ShowInstructionsAsync(string text, string buttonText)
        {
            if (Settings.Instance.IsDialogDisabled)
                return;
            ClearHints(ClearHintCondition.Any);
            ClearHintAfter(ClearHintCondition.Any);
            await _instructionsView.ShowAsync(text, buttonText);
            ClearHints();
        }

        /// <summary>
        /// Plays the clip for a voice-over key and does nothing for VoiceOverKey.None. If
        /// MediaPlayer's queue has an active song, it advances the queue and stops playback first,
        /// so no song keeps playing during the voice-over.
        /// </summary>
        private void PlayVoiceOver(VoiceOverKey voiceOverKey)
        {
            if (voiceOverKey != VoiceOverKey.None)
            {
                if (MediaPlayer.Queue.ActiveSong != null)
                {
                    MediaPlayer.MoveNext();
                    MediaPlayer.Stop();
                }
                Theme.VoiceOverManager.Play(voiceOverKey);
            }
        }

        /// <summary>
        /// Handles a tap on a card covered by others, and ignores null. On the first move of a
        /// closed game that still has stock, it shows the deal hint. Otherwise, if a stack is
        /// selected and the tapped card matches that stack's top card, it disables covered cards,
        /// frames the collection area and explains that matches need uncovered cards.
        /// </summary>
        private void OnCoveredCardTouched(CardView touchedCardView)
        {
            if (touchedCardView == null)
            {
                return;
            }

            if (_game.MoveCount == 0 && _game.HasStock && _game.IsClosed)
            {
                ShowDealHint();
            }
            else if (_selectedStackViews.Count > 0)
            {
                // Only the first selected stack's top card is compared. A selected stack without a
                // top card yields null, and the hint is skipped.
                var firstMatchCard = _selectedStackViews[0].TopCardView?.Card;
                if (firstMatchCard != null && _game.Matches(touchedCardView.Card, firstMatchCard))
                {
                    _disableCoveredCards = true;
                    UpdateDisabledCards();
                    _roundedBoxState = RoundedBoxState.CollectionArea;
                    ArrangeRoundedBox();
                    PointAtControl(_roundedBox, new Vector2(x: 0, y: -120), default(Vector2));
                    ShowFeedbackHint(LocalizableString.Localize("MATCHES CAN ONLY INCLUDE UNCOVERED CARDS"), new Vector2(x: 0, y: -40));
                }
            }

            // Runs after either hint path, including the deal hint. While _isShowingHint is set,
            // the current selection is kept.
            if (!_isShowingHint)
            {
                ClearSelection(true);
            }
        }

        /// <summary>
        /// Handles an attempt to drag a covered card, and ignores null. On the first move of a
        /// closed game with stock left, it shows only the deal hint and returns. Otherwise it
        /// always disables covered cards, frames the collection area with pointer offset (0, -120)
        /// and shows the front-of-stack message. Unlike the tap handler, it leaves the selection
        /// alone.
        /// </summary>
        private void OnCoveredCardDragged(CardView touchedCardView)
        {
            if (touchedCardView == null)
            {
                return;
            }

            if (_game.MoveCount == 0 && _game.HasStock && _game.IsClosed)
            {
                ShowDealHint();
                return;
            }

            _disableCoveredCards = true;
            UpdateDisabledCards();
            _roundedBoxState = RoundedBoxState.CollectionArea;
            ArrangeRoundedBox();
            PointAtControl(_roundedBox, new Vector2(x: 0, y: -120), default(Vector2));
            ShowFeedbackHint(LocalizableString.Localize("MOVE CARDS FROM THE FRONT OF THE STACKS ONLY"), new Vector2(x: 0, y: -40));
        }
    }
}
