/*
 * Handles the move side of the play view: it animates card moves, works out which cards may move
 * or be tapped, tracks the selection, runs moves and matches, and shows tutorial hints. A player
 * move goes through Move, which applies a CardMove to _game and then clears the selection. Move
 * then calls UpdateMovableCards, which stores _availableMatchMove and _hasMovesAvailable, and the
 * feedback hints in Move read those stored values. MatchSelection captures the selected top card
 * views, moves them to the completed stack, and then plays their collect animations.
 * AnimateMatches and Deal drive the same animation and refresh steps from a list of matched views
 * or from the stock.
 */
using NorreTo.Game;
using NorreTo.Game.Controls;
using NorreTo.Library;
using MatchSolitaire.Model;
using MatchSolitaire.ViewModel;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;
using System.Collections.Generic;

namespace MatchSolitaire.View
{
	public sealed partial class PlayView : Control
	{
		/// <summary>
		/// Returns a deferred action that reuses the single _animatedCardView. Each position is the
		/// card-sized slot aligned to the bottom-right of a stack's bounds. For example, Right 300,
		/// Bottom 400 and a 100x140 card give (200, 260). The action's completion callback runs
		/// only after the 750 ms eased slide ends and the card is hidden again.
		/// </summary>
		private AnimationAction CreateMoveAnimationAction(CardView sourceCardView, CardStackView sourceStackView, CardStackView destinationStackView)
		{
			return
				new AnimationAction(
					completion =>
					{
						var cardViewSize = _cardSize;

						var sourcePosition =
							new Vector2(sourceStackView.Bounds.Right - cardViewSize.Width, sourceStackView.Bounds.Bottom - cardViewSize.Height);
						var destinationPosition =
							new Vector2(destinationStackView.Bounds.Right - cardViewSize.Width, destinationStackView.Bounds.Bottom - cardViewSize.Height);
						// The card stays hidden until the translation's start callback makes it
						// visible, so it is not drawn at the destination before the slide begins.
						_animatedCardView.IsVisible = false;
						_animatedCardView.Position = destinationPosition;
						_animatedCardView.Clone(sourceCardView);
						// Position is already the destination, so sliding from the offset (source
						// minus destination) down to zero draws the card at the source first and
						// ends at the destination.
						_animatedCardView.TranslateFromDelta(
							sourcePosition - destinationPosition,
							Vector2.Zero,
							TimeSpan.Zero,
							TimeSpan.FromMilliseconds(750.0),
							() => _animatedCardView.IsVisible = true,
							() =>
							{
								_animatedCardView.IsVisible = false;
								completion();
							},
							new CubicEase(EasingMode.EaseInOut));
					});
		}

		/// <summary>
		/// Stops the move-hint animation and fades the shared animated card to transparent over 250
		/// ms, hiding it once the fade ends.
		/// </summary>
		private void StopAvailableMovesAnimation()
		{
			_availableMovesAnimation?.Stop();
			if (_animatedCardView != null)
			{
				_animatedCardView.FadeTo(0.0f, TimeSpan.Zero, TimeSpan.FromMilliseconds(250.0),
					null, () => _animatedCardView.IsVisible = false);
			}
		}

		/// <summary>
		/// Marks every card in the active stacks as movable and skips null cards or views; Move and
		/// Deal call this before changing the model.
		/// </summary>
		private void ResetMovableCards()
		{
			foreach (CardStack cardStack in _game.Board.ActiveStacks)
			{
				foreach (Card card in cardStack.Cards)
				{
					if (card?.View != null)
						card.View.IsMovable = true;
				}
			}
		}

		/// <summary>
		/// Recomputes which top cards may be moved and stores whether any move exists and the first
		/// available match. It starts the no-moves handler when nothing is movable and refreshes
		/// the redo, hint and help buttons. Passing force skips the empty-stack shortcut and always
		/// runs the per-stack check.
		/// </summary>
		private void UpdateMovableCards(bool force = false)
		{
			// The deal hint appears only before the first move, while the stock still has cards
			// and the game reports IsClosed.
			if (_game.MoveCount == 0 && _game.HasStock && _game.IsClosed)
			{
				ShowDealHint();
			}

			// Stays null when no unique move is of Match type; Move later reads its first source
			// to name the card value in a hint.
			CardMove availableMatchMove = null;
			foreach (CardMove availableMove in _game.EnumerateUniqueMoves())
			{
				if (availableMove.MoveType == CardMoveType.Match)
				{
					availableMatchMove = availableMove;
					break;
				}
			}

			bool movableCardsFound = false;
			bool assignedMovableCard = true;

			bool stackWithoutTopCardFound = false;
			// Any active stack without a top card makes every card movable and counts as a move
			// being available, so the per-stack check below is skipped.
			if (!force)
			{
				foreach (CardStack cardStack in _game.Board.ActiveStacks)
				{
					Card topCard = cardStack.TopCard;
					if (topCard == null)
					{
						stackWithoutTopCardFound = true;
						break;
					}
				}
			}

			if (stackWithoutTopCardFound)
			{
				foreach (CardStack cardStack in _game.Board.ActiveStacks)
				{
					foreach (Card card in cardStack.Cards)
					{
						card.View.IsMovable = true;
					}
				}

				movableCardsFound = true;
			}
			else
			{
				movableCardsFound = false;
				foreach (CardStack sourceStack in _game.Board.ActiveStacks)
				{
					// An empty stack still counts as a move being available, even though it has no
					// top card to enable.
					if (sourceStack.Count == 0)
					{
						if (movableCardsFound == false)
							movableCardsFound = true;

						continue;
					}

					foreach (Card card in sourceStack.Cards)
					{
						// assignedMovableCard is always true here, so every card starts movable
						// and only the top card can be turned off below.
						card.View.IsMovable = assignedMovableCard;
					}

					bool foundMatch = false;
					int matchesFound = 0;
					// A source is playable if _game.CanMove to any non-empty stack, or if its top
					// card Matches the top cards of at least MatchSize stacks. With MatchSize 4,
					// four matching tops are enough. The loop also visits the source stack itself.
					foreach (CardStack destinationStack in _game.Board.ActiveStacks)
					{
						if (destinationStack.Count == 0)
						{
							continue;
						}

						// we could check to see if any match is possible but sometimes we get into endgame configurations that are visually
						// really easy to know how to finish but the simple algorithm just doesn't catch it. instead, we check to see that
						// any playable stack (one that is empty or has a top card in the match pool) can be combined with 3 other stacks that
						// also have cards in the match pool so that we are sure there is at least is a way to make a match.
						if (_game.CanMove(sourceStack, destinationStack))
						{
							foundMatch = true;
							break;
						}
						else if (_game.Matches(sourceStack.TopCard, destinationStack.TopCard))
						{
							matchesFound++;
							if (matchesFound >= _game.MatchSize)
							{
								foundMatch = true;
								break;
							}
						}
					}

					if (foundMatch)
					{
						sourceStack.TopCard.View.IsMovable = true;
						if (movableCardsFound == false)
							movableCardsFound = true;
					}
					else if (_journeyLevel == null || _journeyLevel.LevelIndex >= 4)
					{
						sourceStack.TopCard.View.IsMovable = false;
					}
				}
			}

			// Stock cards are always left movable, whatever the result above.
			foreach (Card stockCard in _game.Board.StockStack.Cards)
			{
				if (!stockCard.View.IsMovable)
					stockCard.View.IsMovable = true;
			}

			_hasMovesAvailable = movableCardsFound;
			_availableMatchMove = availableMatchMove;
			if (!movableCardsFound)
			{
				// SafeAsync.Invoke starts the async no-moves handler without awaiting it here.
				SafeAsync.Invoke(OnNoMovesAvailable());
			}

			UpdateRedoButtonState();

			// A Rewind hint mode goes back to Play whenever movability is recomputed.
			if (_hintGenerator.HintMode == HintMode.Rewind)
			{
				_hintGenerator.HintMode = HintMode.Play;
			}

			UpdateHintButton();

			// The help button appears once the stock is empty, outside the tutorial and demo mode.
			// It is hidden while stock remains or during the tutorial; in demo mode with an empty
			// stock its visibility is left unchanged.
			if (_stockStackView.Stack.Count == 0 && !_isInTutorial)
			{
				if (_helpButton.Visible == false && !Settings.Instance.IsDemoModeEnabled)
				{
					_helpButton.Visible = true;
				}
			}
			else if (_helpButton.Visible)
			{
				_helpButton.Visible = false;
			}
		}

		/// <summary>
		/// Applies the enable filters to every card that has a view, counting those cards in
		/// AllStacks order. A card is disabled when a set _enabledCardIndex differs from its count,
		/// when a set _enabledCardValue differs from its value, or when it sits in a free cell
		/// while free cells are disabled. For example, _enabledCardIndex 3 alone leaves only the
		/// fourth counted card enabled.
		/// </summary>
		private void UpdateDisabledCards()
		{
			if (_disableCoveredCards)
			{
				DisableCoveredCards();
				return;
			}


			if (_game?.Board is CardBoard board)
			{
				// Reset first so the flag ends true only if at least one card is disabled in this
				// pass.
				_hasDisabledCards = false;

				int index = 0;
				foreach (CardStack cardStack in board.AllStacks)
				{
					foreach (Card card in cardStack.Cards)
					{
						if (card?.View != null)
						{
							if (_enabledCardIndex.HasValue && _enabledCardIndex != index ||
								(_enabledCardValue.HasValue && card.Value != _enabledCardValue) ||
								(_disableFreeCells && cardStack.StackType == CardStackType.Freecell))
							{
								card.View.IsEnabled = false;
								if (_hasDisabledCards == false)
									_hasDisabledCards = true;
							}
							else
							{
								card.View.IsEnabled = true;
							}

							++index;
						}
					}
				}
			}
		}

		/// <summary>
		/// Disables every card, then re-enables the top card of each active stack except free cells
		/// when those are disabled. The flag is set even if no card ended up disabled.
		/// </summary>
		private void DisableCoveredCards()
		{
			CardBoard board = _game.Board;
			foreach (Card card in board.AllCards)
			{
				card.View.IsEnabled = false;
			}

			foreach (CardStack cardStack in board.ActiveStacks)
			{
				if (_disableFreeCells && cardStack.StackType == CardStackType.Freecell)
				{
					continue;
				}

				Card topCard = cardStack.TopCard;
				if (topCard != null)
				{
					topCard.View.IsEnabled = true;
				}
			}

			_hasDisabledCards = true;
		}

		/// <summary>
		/// Disables every card on the board and records that disabled cards exist.
		/// </summary>
		private void DisableAllCards()
		{
			foreach (Card card in _game.Board.AllCards)
			{
				card.View.IsEnabled = false;
			}

			_hasDisabledCards = true;
		}

		/// <summary>
		/// Disables only cards in the playing stacks; other stacks keep their current state.
		/// </summary>
		private void DisableStackedCards()
		{
			foreach (CardStack cardStack in _game.Board.PlayingStacks)
			{
				foreach (Card card in cardStack.Cards)
				{
					card.View.IsEnabled = false;
				}
			}

			_hasDisabledCards = true;
		}



		/// <summary>
		/// Highlights the run at the start of the stack's CardViews order. Each next card is
		/// highlighted while MoveRule.CanBuild accepts it onto the previous one, and the run stops
		/// at the first failure. If B builds on A but C does not build on B, only A and B are lit.
		/// </summary>
		private void HighlightSequence(CardStackView stackView)
		{
			// clear all card highlights
			foreach (CardView cardView in _cardSpriteBatch)
			{
				cardView.IsHighlighted = false;
			}

			// highlight all cards that can be moved
			CardView lastCardView = null;
			foreach (CardView cardView in stackView.CardViews)
			{
				if (lastCardView != null)
				{
					if (!MoveRule.CanBuild(cardView.Card, lastCardView.Card))
						break;

					cardView.IsHighlighted = true;
				}
				else
				{
					cardView.IsHighlighted = true;
				}

				lastCardView = cardView;
			}
		}

		/// <summary>
		/// Sets the selected state on every card view in the stack, not only the top one.
		/// </summary>
		private void SelectStack(CardStackView stackView, bool isSelected)
		{
			foreach (CardView cardView in stackView.CardViews)
			{
				cardView.IsSelected = isSelected;
			}
		}

		/// <summary>
		/// Stacks without a top card are never added, and Move reads each selected stack's
		/// TopCardView without a null check.
		/// </summary>
		private void AddSelection(CardStackView stackView)
		{
			if (stackView.TopCardView == null)
				return;

			_selectedStackViews.Add(stackView);
			stackView.TopCardView.IsSelected = true;
		}

		/// <summary>
		/// Undoes every kind of selection: the highlighter card, the locked stack, selected and
		/// expanded top cards (selection and vibration), and optionally the move indicators. Both
		/// lists are emptied after their loop, not during it.
		/// </summary>
		private void ClearSelection(bool clearMoveIndicators = true)
		{
			_highlighterCardView = null;

			if (_selectionInfo.LockedStack != null)
			{
				SelectStack(_selectionInfo.LockedStack, false);
				_selectionInfo.LockedStack = null;
			}

			foreach (CardStackView stackView in _selectedStackViews)
			{
				CardView cardView = stackView.TopCardView;
				if (cardView != null)
				{
					cardView.IsSelected = false;
					cardView.Vibrate(false);
				}
			}

			_selectedStackViews.Clear();

			foreach (CardStackView stackView in _expandedStackViews)
			{
				CardView cardView = stackView.TopCardView;
				if (cardView != null)
				{
					cardView.Vibrate(false);
				}
			}

			_expandedStackViews.Clear();

			if (clearMoveIndicators && _moveIndicatorViews != null)
			{
				foreach (TextureSprite textureSprite in _moveIndicatorViews)
				{
					textureSprite.IsVisible = false;
				}
			}
		}

		/// <summary>
		/// Is false when either view is null; otherwise the game's match rule on the two cards
		/// decides.
		/// </summary>
		private bool Matches(CardView cardView1, CardView cardView2)
		{
			return (cardView1 != null && cardView2 != null && _game.Matches(cardView1.Card, cardView2.Card));
		}

		/// <summary>
		/// Applies a move from the given stack views to a target. It first clears the visual
		/// selection on each source's top card, then runs the game move and refreshes hints,
		/// selection and movability. The result reports only whether _game.Move accepted the move;
		/// the refresh steps run either way.
		/// </summary>
		private bool Move(List<CardStackView> fromCardStackViews, CardStackView toCardStackView, bool playSound = true)
		{
			List<CardStack> fromCardStacks = new List<CardStack>();
			foreach (CardStackView fromCardStackView in fromCardStackViews)
			{
				fromCardStacks.Add(fromCardStackView.Stack);

				var card = fromCardStackView.TopCardView;
				card.IsSelected = false;
				card.Vibrate(false);
			}

			ResetMovableCards();

			// The built move may come out as a Match type, so MoveType is checked after building;
			// the drop sound plays only for plain moves.
			CardMove move = CardMove.Move(fromCardStacks, toCardStackView.Stack);
			bool moveSuccessful = _game.Move(move, false);
			if (moveSuccessful)
			{
				if (playSound && move.MoveType == CardMoveType.Move)
					SoundService.Instance.Play(Theme.CardDropSound);
			}

			if (_clearHintCondition == ClearHintCondition.MoveCompleted)
			{
				ClearHints(ClearHintCondition.Any);
			}

			// UpdateMovableCards must run before the hint block below, because it sets the
			// _availableMatchMove that the block reads.
			ClearSelection();
			UpdateMovableCards(false);

			// Feedback hints appear only with hint highlighting on and in journey levels below
			// index 10.
			if (_hintHighlightingEnabled && _journeyLevel != null && _journeyLevel.LevelIndex < 10)
			{
				if (_availableMatchMove != null && (!_isShowingHint || _clearHintCondition == ClearHintCondition.Any))
				{
					// The value named in the hint comes from the top card of the match's first
					// source stack.
					var valueName = Card.GetValueName(_availableMatchMove.Sources[0].TopCard.Value);
					if (!HintFlags.HasShowCollectMatchHint)
					{
						ShowFeedbackHint(
							LocalizableString.Formattable($"YOU UNCOVERED THE {valueName}'S!") + "\r\n" +
							LocalizableString.Localize("NOW TAP TO COLLECT THEM!"));
						HintFlags.HasShowCollectMatchHint.Value = true;
					}
					else
					{
						ShowFeedbackHint(
							LocalizableString.Formattable($"NOW COLLECT THE {valueName}'S!"));
					}
				}
				else if (move.MoveType == CardMoveType.Match)
				{
					// After a match that did not end the game, the highlighter is refreshed first
					// so the prompt can name the newly highlighted value.
					if (!_game.IsComplete)
					{
						UpdateHighlighter();
						ShowFeedbackHint(LocalizableString.Formattable($"UNCOVER THE {_hintGenerator.HighlightedValueName}'S!"));
					}
				}
			}

			if (_journeyLevel != null)
			{
				// On these level indices the stuck hint appears once per session, when the session
				// move count first reaches 50 or more.
				if (_journeyLevel.LevelIndex == 50 ||
					_journeyLevel.LevelIndex == 63 ||
					_journeyLevel.LevelIndex == 76 ||
					_journeyLevel.LevelIndex == 103)
				{
					if (!_didShowStuckHint)
					{
						if (_game.SessionMoveCount >= 50)
						{
							ShowStuckHint(false);
						}
					}
				}
			}

			return moveSuccessful;
		}

		/// <summary>
		/// Deals the next row. It starts one deal animation for each play stack that has a stock
		/// card to take, reading stock cards from the last index backward. Starts are staggered by
		/// 50 / stack count ms per row: with 5 stacks, rows start at 0, 10, 20, 30 and 40 ms, each
		/// lasting 100 ms. With only 3 stock cards, just rows 0 to 2 animate.
		/// </summary>
		private void Deal()
		{
			ClearSelection();
			_highlighterCardView = null;
			UpdateHighlighter();

			ResetMovableCards();

			double delayMilliseconds = 50.0 / _playStackViews.Length;

			int rowCount = _playStackViews.Length;
			for (int row = 0; row < rowCount; row++)
			{
				if (row < _stockStackView.Stack.Count)
				{
					// The card views are chosen before DealNextRow runs, so the indexes refer to
					// the stock as it was before the deal.
					CardView cardView = _stockStackView.Stack.GetAt(_stockStackView.Stack.Count - row - 1).View;
					cardView.StartDeal(true, TimeSpan.FromMilliseconds(delayMilliseconds * row), TimeSpan.FromMilliseconds(100));
				}
			}

			_game.DealNextRow(false, false);
			UpdateMovableCards();
			UpdateHighlighter();

			if (!HintFlags.HasShownHalfDealHint)
			{
				HintFlags.HasShownHalfDealHint.Value = true;
			}

			OnDealComplete();
		}

		/// <summary>
		/// The top card views are captured before Move runs, because the move changes each stack's
		/// top card. Those captured views are then animated and the game-over check runs last.
		/// </summary>
		private void MatchSelection()
		{
			List<CardView> cardViews = new List<CardView>(_selectedStackViews.Count);
			foreach (CardStackView stackView in _selectedStackViews)
			{
				cardViews.Add(stackView.TopCardView);
			}

			Move(_selectedStackViews, _completedStackView);
			MatchSelection(cardViews);

			if (_game.IsComplete)
			{
				OnGameOver();
			}
		}

		/// <summary>
		/// Plays the match sound, then fires the collection handler and a sparkle on each card's
		/// bounds. Collectible cards vibrate in place and plain cards fly to the goal. The goal
		/// count update is queued 550 ms later.
		/// </summary>
		private void MatchSelection(List<CardView> cardViews)
		{
			SoundService.Instance.Play(Theme.MatchSounds[Settings.Instance.MatchSoundEffectInstance]);

			int matchIndex = 0;
			foreach (var cardView in cardViews)
			{
				OnCardCollected(cardView);

				Rectangle cardBounds = new Rectangle(
					(int)cardView.Position.X,
					(int)cardView.Position.Y,
					cardView.Size.Width,
					cardView.Size.Height);
				_cardParticleEmitter.TriggerSparkleEffect(cardBounds, cardView.Color);

				var collectibleTheme = cardView.CollectibleTheme;
				if (collectibleTheme != null)
				{
					cardView.StopAnimation();
					cardView.IsSelected = true;
					cardView.Vibrate(true);

					// The hold is 500 ms plus the unlock sound (or 750 ms) plus any intro sound,
					// kept within 1900 to 2400 ms. For example, a 1000 ms unlock with no intro
					// gives 1500 ms, which is raised to 1900.
					TimeSpan time = TimeSpan.FromMilliseconds(500);
					if (collectibleTheme.UnlockSound != null)
					{
						time += collectibleTheme.UnlockSound.Duration;
					}
					else
					{
						time += TimeSpan.FromMilliseconds(750);
					}

					if (collectibleTheme.IntroSound != null)
					{
						time += collectibleTheme.IntroSound.Duration;
					}

					if (time.TotalMilliseconds < 1900)
					{
						time = TimeSpan.FromMilliseconds(1900);
					}
					else if (time.TotalMilliseconds > 2400)
					{
						time = TimeSpan.FromMilliseconds(2400);
					}

					EnsureAnimationEndTime(time);

					// Coin, Sink, Wildcard, Collect and Hint collectibles use the coin completion
					// handler; every other collectible uses the general one, both after 500 ms.
					if (collectibleTheme.CollectibleId == CollectibleId.Coin ||
						collectibleTheme.CollectibleId == CollectibleId.Sink ||
						collectibleTheme.CollectibleId == CollectibleId.Wildcard ||
						collectibleTheme.CollectibleId == CollectibleId.Collect ||
						collectibleTheme.CollectibleId == CollectibleId.Hint)
					{
						_gameTimer.DelayMilliseconds(500, HandleCoinMatchCompleting);
					}
					else
					{
						_gameTimer.DelayMilliseconds(500, HandleCollectibleMatchCompleting);
					}
				}
				else
				{
					cardView.StopAnimation();
					cardView.IsSelected = true;

					// we're going to give the user 0.5 seconds to bask in the simple pleasure of a match before it whisks away
					EnsureAnimationEndTime(TimeSpan.FromMilliseconds(750));
					// The target is the goal position shifted left by half a card width; the view
					// is removed after 550 ms, while the flight may still be running.
					cardView.FlyTo(_goalView.Position - new Vector2(_cardSize.Width / 2, 0), 1.2f);
					_gameTimer.DelayMilliseconds(550, cardView.Remove);
				}

				matchIndex++;
			}

			_goalView.QueueGoalCount(_game.MatchesRemainingCount, TimeSpan.FromMilliseconds(550));
		}

		/// <summary>
		/// Returns the views of the cards a move collects, or null for other move types. For a
		/// Match, these are the top card of each source. For CollectCards, each source entry reads
		/// its SourceIndexes value plus an offset that grows each time the same stack repeats. So
		/// one stack listed twice with index 2 yields its cards 2 and 3.
		/// </summary>
		private List<CardView> GetMatches(CardMove move)
		{
			List<CardView> matchingCardViews = null;
			if (move.MoveType == CardMoveType.Match)
			{
				matchingCardViews = new List<CardView>(move.Sources.Count);
				foreach (CardStack stack in move.Sources)
				{
					matchingCardViews.Add(stack.TopCard.View);
				}
			}
			else if (move.MoveType == CardMoveType.CollectCards)
			{
				matchingCardViews = new List<CardView>(move.Sources.Count);
				int[] sourceCardIndexOffsets = new int[_game.Board.AllStacks.Length];
				int stackIndex = 0;
				foreach (CardStack stack in move.Sources)
				{
					int sourceStackIndex = Array.IndexOf(_game.Board.AllStacks, stack);
					var card = stack.GetAt(move.SourceIndexes[stackIndex] + sourceCardIndexOffsets[sourceStackIndex]);
					matchingCardViews.Add(card.View);
					stackIndex++;
					sourceCardIndexOffsets[sourceStackIndex] = sourceCardIndexOffsets[sourceStackIndex] + 1;
				}
			}

			return matchingCardViews;
		}

		/// <summary>
		/// Splits the views into consecutive groups of MatchSize and schedules each group's match
		/// animation 250 ms after the previous one; a last group smaller than MatchSize is dropped.
		/// Eight views with MatchSize 4 start at 0 and 250 ms, and the end time becomes 750 + 250 =
		/// 1000 ms.
		/// </summary>
		private void AnimateMatches(List<CardView> matchingCardViews)
		{
			if (matchingCardViews == null)
			{
				return;
			}

			List<CardView> matchCardViews = new List<CardView>();

			int matchIndex = 0;
			var delay = TimeSpan.Zero;
			foreach (var cardView in matchingCardViews)
			{
				matchCardViews.Add(cardView);
				if (matchCardViews.Count == _game.MatchSize)
				{
					// Copied because matchCardViews is cleared and reused before the delayed
					// callback runs.
					var matches = new List<CardView>(matchCardViews);
					_gameTimer.Delay(delay, () => MatchSelection(matches));
					delay = delay.Add(TimeSpan.FromMilliseconds(250));
					matchIndex++;
					matchCardViews.Clear();
				}
			}

			EnsureAnimationEndTime(TimeSpan.FromMilliseconds(750 + (250 * (matchIndex - 1))));
		}

		/// <summary>
		/// Shows one-time and repeat hints for blocker, planter, coin and, on level index 0,
		/// TutuPig cards. Hints are suppressed while an expanded selection equal to MatchSize
		/// exists together with two or more selected stacks. The blocker, planter and TutuPig flags
		/// are set even when the hint is suppressed; the coin flag is set only when its hint shows.
		/// </summary>
		private void OnCardTapped(SelectionInfo selectionInfo)
		{
			int levelIndex = _journeyLevel?.LevelIndex ?? -1;
			int selectionCount = _selectedStackViews?.Count ?? 0;
			bool hasExpandedSelection = (_expandedStackViews?.Count ?? 0) == _game.MatchSize;
			if (selectionInfo.CardView.Card.IsBlocker)
			{
				if (_game.HasBlockers && !HintFlags.HasCompletedBlockerLevel)
				{
					if (!HintFlags.HasShownBlockerHint)
					{
						HintFlags.HasShownBlockerHint.Value = true;
						if (!hasExpandedSelection || selectionCount <= 1)
						{
							ShowHint(
								LocalizableString.Localize("BLOCKER CARD!") + "\r\n" +
								LocalizableString.Localize("COLLECT THE MATCHING CARDS TO CLEAR IT"));
						}
					}
					else if (!hasExpandedSelection || selectionCount <= 1)
					{
						ShowHint(LocalizableString.Localize("COLLECT THE MATCHING CARDS TO CLEAR THE BLOCKER"));
					}
				}
			}

			if (selectionInfo.CardView.Card.IsPlanter)
			{
				if (_game.HasPlanters && !HintFlags.HasCompletedPlanterLevel)
				{
					if (!HintFlags.HasShownPlanterHint)
					{
						HintFlags.HasShownPlanterHint.Value = true;
						if (!hasExpandedSelection || selectionCount <= 1)
						{
							ShowHint(
								LocalizableString.Localize("PLANTER CARD!") + "\r\n" +
								LocalizableString.Localize("PLANTER CARDS CAN ONLY MOVE TO AN EMPTY STACK"));
						}
					}
					else if (!hasExpandedSelection || selectionCount <= 1)
					{
						ShowHint(LocalizableString.Localize("PLANTER CARDS CAN ONLY MOVE TO AN EMPTY STACK"));
					}
				}
			}

			CollectibleTheme collectibleTheme = selectionInfo.CardView.CollectibleTheme;
			if (collectibleTheme != null)
			{
				if (collectibleTheme.CollectibleId == CollectibleId.Coin)
				{
					if (!HintFlags.HasShownCoinHint)
					{
						if (!hasExpandedSelection || selectionCount <= 1)
						{
							HintFlags.HasShownCoinHint.Value = true;
							ShowHint(
								LocalizableString.Localize("YOU FOUND A COIN!") + "\r\n" +
								LocalizableString.Localize("COLLECT THE MATCHING CARDS TO KEEP IT"));
						}
					}
				}
				else if (levelIndex == 0 && collectibleTheme.CollectibleId == CollectibleId.TutuPig)
				{
					if (!HintFlags.HasShownTwylaHint)
					{
						HintFlags.HasShownTwylaHint.Value = true;
						if (!hasExpandedSelection || selectionCount <= 1)
						{
							ShowHint(
								LocalizableString.Localize("HOORAY!") + "\r\n" +
								LocalizableString.Formattable($"YOU FOUND {collectibleTheme.Name}! COLLECT THE MATCHING CARDS TO RESCUE HER!"));
						}
					}
					else if ((_selectedStackViews?.Count ?? 0) <= 1 && !hasExpandedSelection)
					{
						ShowHint(LocalizableString.Formattable($"COLLECT THE MATCHING CARDS TO RESCUE {collectibleTheme.Name}"));
					}
				}
			}
		}

		/// <summary>
		/// Shows the same kind of hints when a card is dragged, without the selection checks.
		/// Planter cards get no hint here, and TutuPig gets only its first-time message.
		/// </summary>
		private void OnCardDragged(SelectionInfo selectionInfo)
		{
			Card card = selectionInfo.CardView.Card;

			CollectibleTheme collectibleTheme = selectionInfo.CardView?.CollectibleTheme;
			int levelIndex = _journeyLevel?.LevelIndex ?? -1;
			if (card.IsBlocker)
			{
				if (!HintFlags.HasShownBlockerHint)
				{
					HintFlags.HasShownBlockerHint.Value = true;
					ShowHint(
						LocalizableString.Localize("BLOCKER CARD!") + "\r\n" +
						LocalizableString.Localize("COLLECT THE MATCHING CARDS TO CLEAR IT"));
				}
				else
				{
					ShowHint(LocalizableString.Localize("COLLECT THE MATCHING CARDS TO CLEAR THE BLOCKER"));
				}
			}

			if (collectibleTheme != null)
			{
				if (collectibleTheme.CollectibleId == CollectibleId.Coin)
				{
					if (!HintFlags.HasShownCoinHint)
					{
						HintFlags.HasShownCoinHint.Value = true;
						ShowHint(
							LocalizableString.Localize("YOU FOUND A COIN!") + "\r\n" +
							LocalizableString.Localize("COLLECT THE MATCHING CARDS TO KEEP IT"));
					}
				}
				else
				{
					if (levelIndex == 0 && collectibleTheme.CollectibleId == CollectibleId.TutuPig)
					{
						if (!HintFlags.HasShownTwylaHint)
						{
							HintFlags.HasShownTwylaHint.Value = true;
							ShowHint(
								LocalizableString.Localize("HOORAY!") + "\r\n" +
								LocalizableString.Formattable($"YOU FOUND {collectibleTheme.Name}! COLLECT THE MATCHING CARDS TO RESCUE HER!"));
						}
					}
				}
			}
		}
	}
}
