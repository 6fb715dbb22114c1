using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Xna.Framework;
using MatchSolitaire.Model;
using MatchSolitaire.ViewModel;
using NorreTo.Game;
using NorreTo.Library;
using NorreTo.Diagnostics;

namespace MatchSolitaire.View
{
	/// <summary>
	/// The PlayView class manages the user interface for the running game. This class is best undersood
	/// as describing the state of the game at any given time, and providing hooks for transitions between
	/// states. There is not yet a global finite state machine that controls these transitions.
	/// 
	/// In some ways, this class acts as both a model (deciding what is valid in a given state) and view
	/// (knowing how to display the state, and receiving input from the user that changes state).
	/// </summary>
	public sealed partial class PlayView : Control
	{
		/// <summary>
		/// Starts a new game.
		/// </summary>
		/// <param name="game">Model describing the state of the current game being played.</param>
		private async Task StartInternal(CardGame game, CollectibleTheme levelTheme, IEnumerable<PowerUp> powerUps)
		{
			if (game == null)
				throw new ArgumentNullException("game");

			if (levelTheme == null)
				throw new ArgumentNullException("levelTheme");

			// AnimateResumeDeal reads this flag: while it is set, resumed cards animate over 400
			// ms instead of jumping into place.
			_isStarting = true;
			_game = game;
			_gameOverView.StopAnimation();
			_cardFallView.StopAnimation();
			ResetTutorialState();
			_undoButton.Visible = false;
			_undoAltButton.Visible = false;

			_enabledPowerUps = new List<PowerUp>();

			// Power ups stay empty in tutorial levels up to index 3, so ResetPowerUpButtons below
			// has nothing to enable there.
			if (_isInTutorial && MatchSolitaire.ViewModel.Journey.Main.FurthestLevelIndex <= 3)
			{
				// Show only menu button in early tutorial levels
				_menuButton.Visible = true;
			}
			else
			{
				// Otherwise, show all of the power up buttons and power up button help

				_menuButton.Visible = true;

				if (powerUps != null)
					_enabledPowerUps.AddRange(powerUps);
			}
			ResetPowerUpButtons();

			// Slide in or slide our the hint button based on whether we start with the max
			// available hint level
			if (_game.HintLevel > 0)
			{
				_hintButton.Expand(true);
			}
			else
			{
				_hintButton.Collapse();
			}

			ArrangeTopBar();

			// Show the goal and the seed
			_goalView.Visible = true;
			_seedBackground.Visible = true;
			_seedView.Visible = true;

			ClearSelection(true);
			_highlighterCardView = null;
			SetSeedView(false);
			if (_isFreePlay)
			{
				_seedStatus = SeedGenerator.Instance.GetSeedStatus(_game.Parameters, _game.Seed);
			}
			else
			{
				_seedStatus = SeedStatus.NotInitialized;
			}

			var isJackpotGame = _journeyLevel != null && _journeyLevel.IsJackpot;
			// Only a jackpot level with no moves made yet gets the jackpot intro sound and the
			// slower deal.
			var isInitialJackpotGame = isJackpotGame && _game.HasMadeMoves == false;

			// Start game intro sound on a delay.
			_levelTheme = levelTheme;
			if (levelTheme != null && levelTheme.IntroSound != null)
			{
				// Keep music playing for 3 first games in journey.
				if (_journeyLevel == null || _journeyLevel.LevelIndex > 3)
				{
					NorreTo.Game.MusicService.Instance.Stop(TimeSpan.FromSeconds(1.5));

					// Stop prior intro sound, if it is still playing
					if (_gameIntroSound != null)
					{
						_gameIntroSound.Stop(TimeSpan.FromSeconds(1.5));
					}

					// Sound upcoming intro
					_gameIntroSound = levelTheme.IntroSound;

					// The jackpot intro still plays in demo mode; only the regular intro is
					// suppressed there.
					if (isInitialJackpotGame)
					{
						_gameTimer.DelayMilliseconds(250, () =>
						{
							SoundPlayerQueue.Default.Play(Theme.JackpotIntroSound, false);
						});
					}
					else if (MatchSolitaire.ViewModel.Settings.Instance.IsDemoModeEnabled == false)
					{
						_gameTimer.DelayMilliseconds(500, () =>
						{
							SoundPlayerQueue.Default.Play(levelTheme.IntroSound, false);
						});
					}
				}
			}

			// Game state
			if (MatchSolitaire.ViewModel.Settings.Instance.IsDemoModeEnabled)
			{
				PlayScene.ChangeBackground(null);
			}
			else if (isJackpotGame)
			{
				PlayScene.ChangeBackground("Backgrounds/background_jackpot.png");
			}
			else if (levelTheme != null && levelTheme.BackgroundResourceId != null)
			{
				PlayScene.ChangeBackground(levelTheme.BackgroundResourceId);
			}

			PercentComplete = GetPercentComplete();

			// UI state
			_disableDrag = false;
			_disableLongPress = false;
			_disableFreeCells = false;
			_enabledCardIndex = null;
			_enabledCardValue = null;
			_disableCoveredCards = false;
			_tapOnStackIndex = null;
			_dragFromStackIndex = null;
			_dragToStackIndex = null;
			_hasDisabledCards = false;
			_isShowingHint = false;
			_isShowingHelp = false;
			_didShowStuckHint = false;
			_stuckCount = 0;

			var gameBoard = game.Board;

			// Create clones of all card views. Add these to a flat list.
			_layoutSpriteBatch.Clear();
			_cardSpriteBatch.Clear();

			// Suits are drawn only when the game uses more than one suit.
			bool showSuit = game.SuitCount > 1;

			foreach (var card in gameBoard.AllCards)
			{
				card.View = new CardView(card)
				{
					ShowSuit = showSuit
				};

				_cardSpriteBatch.Add(card.View);
			}

			// Stock Stack
			_stockStackView = new CardStackView(gameBoard.StockStack);
			_stockStackView.IsVisible = game.HasStock;

			_layoutSpriteBatch.Add(_stockStackView);
			_completedStackView = new CardStackView(gameBoard.CompletedStack);

			foreach (var cardView in _completedStackView.CardViews)
			{
				cardView.IsVisible = false;
			}

			_layoutSpriteBatch.Add(_completedStackView);

			// Create views for the stacks from the model.
			var sortedStackViews = new CardStackView[gameBoard.ActiveStacks.Length];

			int sortedStackIndex = 0;

			{
				var cardStackViews = new CardStackView[gameBoard.PlayingStacks.Length];

				int i = 0;

				foreach (var playingStack in gameBoard.PlayingStacks)
				{
					var cardStackView = new CardStackView(playingStack);

					cardStackViews[i++] = cardStackView;
					sortedStackViews[sortedStackIndex++] = cardStackView;

					_layoutSpriteBatch.Add(cardStackView);
				}

				_playStackViews = cardStackViews;
			}

			// Create move indicators
			{
				// Holds one indicator per playing stack, index-aligned with _playStackViews;
				// ArrangeStacks positions them by the same index.
				var indicatorViews = new TextureSprite[_playStackViews.Length];

				int i = 0;

				// Create a move indicator for each stack

				foreach (var playStackView in _playStackViews)
				{
					var indicatorView = new TextureSprite(Theme.MoveIndicatorTexture)
					{
						Origin = Origin.Center,
						Color = Color.White,
						IsVisible = false
					};

					indicatorViews[i++] = indicatorView;

					_layoutSpriteBatch.Add(indicatorView);
				}

				_moveIndicatorViews = indicatorViews;
			}

			{
				var cellViews = new CardStackView[gameBoard.FreeCells.Length];

				int i = 0;

				foreach (var freeCell in gameBoard.FreeCells)
				{
					// Create a stack for this free cell.
					var cardStackView = new CardStackView(freeCell);

					cellViews[i++] = cardStackView;
					sortedStackViews[sortedStackIndex++] = cardStackView;

					_layoutSpriteBatch.Add(cardStackView);
				}

				_freeCellViews = cellViews;
			}

			// ArrangeStacks needs the stack views assigned before it runs, and it also sizes every
			// card in _cardSpriteBatch.
			_activeStackViews = sortedStackViews;

			// Snaps the stack views into place.
			ArrangeStacks();

			// Update _goalView
			_goalView.GoalTexture = null;
			_goalView.MatchSize = game.MatchSize;
			_goalView.SuitCount = game.SuitCount;
			_goalView.SingleSuit = game.SingleSuit;
			_goalView.ResetGoalCount(game.MatchesRemainingCount);

			// Set the available power ups
			if (EnablePowerups)
				ResetPowerUpButtons();

			// Spin all collectibles before starting the deal
			if (!AccessibilitySettings.Instance.PrefersReducedMotion)
			{
				foreach (var card in _game.Board.AllCards)
				{
					// Power-up cards always spin. Coins spin only in jackpot games.
					if (IsPowerUp(card.CollectibleId) ||
						(isJackpotGame && card.CollectibleId == CollectibleId.Coin))
					{
						card.View.SpinCollectible(TimeSpan.FromMilliseconds(800));
					}
				}
			}

			_hintButton.Visible = false;
			_discordButton.Visible = false;

			// Disable menu button when showing demo
			_menuButton.IsDrawEnabled = MatchSolitaire.ViewModel.Settings.Instance.IsDemoModeEnabled == false;

			// Disable help button when showing demo
			_helpButton.Visible = MatchSolitaire.ViewModel.Settings.Instance.IsDemoModeEnabled == false;

			// Disable seed panel when showing demo
			_seedBackground.Visible = MatchSolitaire.ViewModel.Settings.Instance.IsDemoModeEnabled == false;
			_seedView.Visible = MatchSolitaire.ViewModel.Settings.Instance.IsDemoModeEnabled == false;

			// Animate all of the card views into position with some staggering.
			if (_game.HasMadeMoves)
			{
				await AnimateResumeDeal();
			}
			else if (isInitialJackpotGame)
			{
				await AnimateStartingDeal(requestedDurationMs: 2400, maxCardDurationMs: 250);
			}
			else
			{
				await AnimateStartingDeal(requestedDurationMs: 1500, maxCardDurationMs: 30);
			}

			// Runs after the deal, so the tutorial state applies to cards already in their final
			// positions.
			UpdateTutorialState();

			// Hide free cells here (after the animation) if needed
			if (_disableFreeCells)
			{
				foreach (var stackView in _freeCellViews)
				{
					stackView.IsVisible = false;
				}
			}

			await OnGameStarting();

			// Cleared only after OnGameStarting, so any later AnimateResumeDeal call snaps cards
			// into place with zero duration.
			_isStarting = false;

			Enabled = true;

			// Check for game already played or in demo mode
			if (MatchSolitaire.ViewModel.Settings.Instance.IsAutoPlayEnabled)
			{
				SafeAsync.Invoke(AutoPlayGame());
			}
			else if (game.IsComplete)
			{
				OnGameOver();
			}
		}

		/// <summary>
		/// Clears the state for the running game. Cleans up unmanaged resources.
		/// </summary>
		private void Clear()
		{
			_cutSceneView.StopAnimation();
			_gameOverView.StopAnimation();
			_rewardView.StopAnimation();
			_cardFallView.StopAnimation();

			ClearSelection(true);
			ResetTutorialState();
			_highlighterCardView = null;

			_layoutSpriteBatch.Clear();
			_cardSpriteBatch.Clear();
			_game = null;
			PercentComplete = 0;

			_menuButton.Visible = false;
			_hintButton.Visible = false;
			_discordButton.Visible = false;
			_undoButton.Visible = false;
			_undoAltButton.Visible = false;
			_powerUp1Button.Visible = false;
			_powerUp2Button.Visible = false;
			_powerUp3Button.Visible = false;
			_powerUp4Button.Visible = false;
			_helpButton.Visible = false;
			_goalView.Visible = false;
			_seedBackground.Visible = false;
			_seedView.Visible = false;

			// Stop the game sound at the end of the gameplay.
			SoundPlayerQueue.Default.Stop(TimeSpan.FromSeconds(1.5));
		}

		/// <summary>
		/// Saves the game.
		/// </summary>
		/// <param name="saveName"></param>
		public void Save(String saveName)
		{
			// Save the game state for a future load operation
			if (_game != null)
				SaveManager.Instance.SaveGame(saveName, _game);
		}

		/// <summary>
		/// Starts a replay of all of the saved moves.
		/// </summary>
		private async Task ReplayGame(TimeSpan? delay = null)
		{
			// The moves are read before ClearMoves. Playback then re-applies each one through
			// _game.Move, which builds the move list again from empty.
			var moveCount = _game.MoveCount;

			if (moveCount <= 0)
				return;

			var moves = _game.GetMoves();

			Trace.Write(2270634789u, FormattableString.Invariant($"ReplayGame: MoveCount: {moveCount}"));

			int moveIndex = 0;

			foreach (var move in moves)
			{
				moveIndex++;

				Trace.Write(4198766571u, FormattableString.Invariant($"Move({moveIndex}): {move}"));
			}

			_game.ClearMoves();
			UpdateRedoButtonState();

			double speedMultiplier;

			// The multiplier scales durations, so a higher value means slower playback. Games with
			// fewer than 13 decks replay at 1.5x durations, and the rest at 1.25x.
			if (_game.DeckCount < 13)
			{
				speedMultiplier = 1.5;
			}
			else
			{
				speedMultiplier = 1.25;
			}

			if (delay.HasValue)
			{
				await _gameTimer.DelayAsync(delay.Value);
			}

			// Play game moves
			await PlaybackMoves(moves, speedMultiplier, true, false);

			OnGameOver();
		}

		/// <summary>
		/// Returns the duration scale that fits the moves into maxDuration at an assumed 250 ms per
		/// move. For example, 20 moves in 2 s gives 2000 / 5000 = 0.4. The result is capped at 1,
		/// so playback is never slower than the base speed. It returns 0 when there are no moves.
		/// </summary>
		double GetPlaybackSpeed(int moveCount, TimeSpan maxDuration)
		{
			if (moveCount <= 0)
				return 0;

			// Assume 250ms per move.
			const int moveDurationMs = 250;
			double predictedDurationMs = moveCount * moveDurationMs;

			double speedMultiplier = maxDuration.TotalMilliseconds / predictedDurationMs;

			// Cap at 1x
			if (speedMultiplier > 1.0)
				speedMultiplier = 1.0;

			return speedMultiplier;
		}

		async Task PlaybackMoves(IEnumerable<CardMove> moves, double speedMultiplier = 1.0, bool humanize = false, bool randomize = false)
		{
			Enabled = false;

			ClearHints(ClearHintCondition.Any);
			_goalView.ResetGoalCount(_game.MatchesRemainingCount);

			const int cardMoveToTimeMs = 250;
			const int cardDragTimeMs = 500;
			const int cardMatchAnimateToTimeMs = 200;
			// 500 ms × 0.4 = 200 ms. Each drag ends this much early, so the next move starts while
			// the cards settle.
			double moveOverlapTimeMs = (cardDragTimeMs * 0.4);

			// Integer division: 10 stacks give 8 ms between dealt cards, and more than 80 stacks
			// give 0.
			int dealCardDelayMs = 80 / _playStackViews.Length;

			const int dealAnimationDurationMs = 250;

			if (humanize)
			{
				_handSprite.Reset(new Vector2(0, _cardSize.Height * 0.25f));
			}

			var sourceCardViews = new List<CardView>();

			int moveIndex = 0;

			// Force hint update to highlight next card to remove
			if (_hintHighlightingEnabled == true)
			{
				_hintGenerator.HighlightNextMatch(_game, _solutionBytes);
			}
			else
			{
				_hintGenerator.ClearHighlights(_game);
			}

			HighlightAvailableMatches();

			await _gameTimer.DelayAsync(TimeSpan.FromMilliseconds(500));

			foreach (var move in moves)
			{
				moveIndex += 1;
				sourceCardViews.Clear();

				bool isCollectibleMatch = false;
				TimeSpan moveDuration;

				// Set the animation time for this move.
				if (move.MoveType == CardMoveType.Deal)
				{
					CardStackView.SetCardAnimationDuration(MakeTimeSpan(dealAnimationDurationMs, speedMultiplier, false));

					// Get source views for deal
					for (int i = 0; i < _playStackViews.Length; i++)
					{
						// Take the next card from the top of the stock
						if (i < _stockStackView.Stack.Count)
						{
							// Index Count - 1 is the top of the stock, so card i is the i-th card
							// from the top.
							var card = _stockStackView.Stack.GetAt(_stockStackView.Stack.Count - i - 1);
							var sourceCardView = card.View;
							sourceCardViews.Add(sourceCardView);
						}
					}

					if (humanize)
					{
						// Assumes the stock is not empty when a deal move is replayed.
						await _handSprite.MoveToAsync(sourceCardViews[0], MakeTimeSpan(cardMoveToTimeMs, speedMultiplier, randomize));
					}

					// Deal a row of cards, where the stock is being emptied.
					for (int i = 0; i < sourceCardViews.Count; i++)
					{
						sourceCardViews[i].StartDeal(true, MakeTimeSpan(dealCardDelayMs * i, speedMultiplier, false), MakeTimeSpan(100, speedMultiplier, false), null);
					}

					// Calculate time for the deal
					moveDuration = MakeTimeSpan((dealAnimationDurationMs + (dealCardDelayMs * (sourceCardViews.Count - 1))), speedMultiplier, false);
				}
				else
				{
					if (move.MoveType == CardMoveType.Match)
					{
						// Match moves wait a fixed second regardless of the speed multiplier, and
						// they keep the card animation duration set by the previous move.
						moveDuration = TimeSpan.FromMilliseconds(1000);
					}
					else
					{
						// Set animation time to drag speed for simple matches and builds
						moveDuration = MakeTimeSpan(cardDragTimeMs, speedMultiplier, randomize);
						CardStackView.SetCardAnimationDuration(moveDuration);
					}

					// Collect the source card views
					foreach (var source in move.Sources)
					{
						var cardView = source.TopCard.View;
						sourceCardViews.Add(cardView);

						if (humanize && move.MoveType == CardMoveType.Move)
						{
							await _handSprite.MoveToAsync(cardView, MakeTimeSpan(cardMoveToTimeMs, speedMultiplier, randomize));
						}

						if (move.MoveType != CardMoveType.Match)
						{
							// Force the moving cards to the top of the heap.
							cardView.SortOrder = 200 + moveIndex;
							cardView.IsSortOrderLocked = true;
							cardView.IsHighlighted = true;
							cardView.IsSelected = true;
							cardView.ShowShadow = true;
						}
					}
				}

				// Animate
				if (humanize)
				{
					if (move.MoveType == CardMoveType.Match)
					{
						// Sort matched card views left to right, then top to bottom.
						// This avoids the reslting animation being odd.
						sourceCardViews.Sort((first, second) =>
						{
							var result = first.Position.X.CompareTo(second.Position.X);

							if (result == 0)
							{
								result = first.Position.Y.CompareTo(second.Position.Y);
							}

							return result;
						});

						// Match detected, play some animations.
						bool isMatchHighlighted = false;

						foreach (var cardView in sourceCardViews)
						{
							// The first card gets the slower move-to time. Once the match is
							// highlighted, the remaining cards use the shorter 200 ms.
							await _handSprite.MoveToAsync(cardView, MakeTimeSpan((isMatchHighlighted) ? cardMatchAnimateToTimeMs : cardMoveToTimeMs, speedMultiplier, randomize));
							cardView.IsSelected = true;

							if (isMatchHighlighted == false)
							{
								// Vibrate all cards
								foreach (var cardMatchView in sourceCardViews)
								{
									cardMatchView.Vibrate(true);
									cardMatchView.IsHighlighted = true;
								}

								isMatchHighlighted = true;
							}
						}

						foreach (var cardView in sourceCardViews)
						{
							cardView.Vibrate(false);
							cardView.IsSelected = true;

							// Only non-coin collectibles set the flag, which gives them a longer
							// drop pause than coins.
							if (cardView.CollectibleTheme != null &&
								cardView.CollectibleTheme.CollectibleId != CollectibleId.Coin)
							{
								// Skip pause on coin matches
								isCollectibleMatch = true;
							}
						}
					}
					else if (move.MoveType == CardMoveType.Move)
					{
						_handSprite.StartFollowing(sourceCardViews[0]);
					}
				}

				// Play move
				if (!_game.Move(move, false))
				{
					// Couldn't execute this move. Something is wrong.
					throw new Exception(FormattableString.Invariant($"Invalid playback move. Game: {_game}"));
				}

				HighlightAvailableMatches();

				// Animate
				if (humanize && move.MoveType == CardMoveType.Match)
				{
					// Update and drop match
					MatchSelection(sourceCardViews);

					// Force hint update to highlight next card to remove
					if (_hintHighlightingEnabled == true)
					{
						_gameTimer.Delay(MakeTimeSpan(350, speedMultiplier, false), () =>
						{
							_hintGenerator.HighlightNextMatch(_game, _solutionBytes);
						});
					}

					// Wait for drop
					int dropTime = (isCollectibleMatch == true) ? 1500 : 350;
					await _gameTimer.DelayAsync(MakeTimeSpan(dropTime, speedMultiplier, false));
				}
				else if (move.MoveType == CardMoveType.Deal)
				{
					if (humanize)
					{
						// Play a drop sound as each dealt card lands
						for (int i = 0; i < sourceCardViews.Count; i++)
						{
							// Each sound fires 200 ms before its card's deal should land. For card
							// 0 at a 1.25 multiplier, that is 312.5 − 200 = 112.5 ms.
							_gameTimer.Delay(MakeTimeSpan(dealAnimationDurationMs + (dealCardDelayMs * i), speedMultiplier, false) - TimeSpan.FromMilliseconds(200), () =>
							{
								SoundService.Instance.Play(Theme.CardDropSound);
							});
						}
					}

					await _gameTimer.DelayAsync(moveDuration);
				}
				else
				{
					// Wait for move to complete (minus some overlap)
					await _gameTimer.DelayAsync(moveDuration - MakeTimeSpan(moveOverlapTimeMs, speedMultiplier, false));

					// Clean up card views effected by the move.
					foreach (var cardView in sourceCardViews)
					{
						cardView.IsSelected = false;
						cardView.IsHighlighted = false;
						cardView.IsSortOrderLocked = false;
						cardView.ShowShadow = false;
					}

					// Drop card
					SoundService.Instance.Play(Theme.CardDropSound);

					if (humanize)
					{
						_handSprite.StopFollowing();
					}
				}
			}

			// Reset the card animation duration to default.
			CardStackView.ResetCardAnimationDuration();

			if (humanize)
			{
				_handSprite.StopAnimation();
			}

			// Re-enabled touch input on the play view.
			Enabled = true;
		}

		TimeSpan MakeTimeSpan(double milliseconds, double multiplier, bool randomize)
		{
			if (randomize)
				return TimeSpan.FromMilliseconds(milliseconds * _fastRandom.NextSingle(0.9f, 1.1f) * multiplier);
			else
				return TimeSpan.FromMilliseconds(milliseconds * multiplier);
		}

		/// <summary>
		/// Arranges the card stacks on the board.
		/// </summary>
		void ArrangeStacks()
		{
			// Reserves 60 px at the top and 75 px at the bottom, so stacks get the height minus
			// 135.
			var windowBounds = new Rectangle(0, 60, Size.Width, Size.Height - 60 - 75);
			var windowCenter = windowBounds.Center.ToVector2();

			// Hide this vestigial completed stack view
			if (_completedStackView != null)
				_completedStackView.IsVisible = false;

			// Before a game is set up, only the tutorial box and arrow are positioned.
			if (_playStackViews == null)
			{
				ArrangeRoundedBox();
				ArrangeArrowPointer();
				return;
			}

			// Size the cards to fit all of the columns on the screen.
			var columnCount = _playStackViews.Length;
			var cardWidth = windowBounds.Width / columnCount;
			int columnPadding;

			if (cardWidth > LayoutMetrics.Current.MaximumColumnWidth)
			{
				// Clamp to a maximum line width based on the current layout metrics.
				cardWidth = LayoutMetrics.Current.MaximumColumnWidth;

				columnPadding = 8; // Keep a fixed column spacing at higher resolutions = make them easier to decipher.
			}
			else
			{
				// For example, a 100 px column gives 8 px padding and a 92 px card.
				columnPadding = (int)(cardWidth * 0.08);
			}

			// Cards are 80:100 width to height, so a 92 px card is 115 px tall.
			_cardSize = new Size(cardWidth - columnPadding, (cardWidth - columnPadding) * 100 / 80);

			// Stacks should fill the middle of the window.

			int pitch = _cardSize.Width + columnPadding;
			// The padding after the last column is not counted, so the row stays centered. For
			// example, 7 columns at pitch 100 with padding 8 give 692 px.
			int totalWidth = (_playStackViews.Length * pitch) - columnPadding;
			int left = (int)(windowCenter.X - totalWidth / 2);

			// Position the free cells if we have any.
			var freeCellViews = _freeCellViews;

			// Free cells
			if (freeCellViews != null)
			{
				for (int i = 0; i < freeCellViews.Length; i++)
				{
					// Free cells share the column pitch and sit at the bottom of the window area.
					freeCellViews[i].Position = new Vector2(left + (i * pitch), windowBounds.Bottom - _cardSize.Height);
					freeCellViews[i].Size = _cardSize;
				}
			}

			// Playing stacks
			var playStackViews = _playStackViews;

			for (int i = 0; i < playStackViews.Length; i++)
			{
				playStackViews[i].Position = new Vector2(left + (i * pitch), windowBounds.Top);
				// The stack height leaves room for the free cell row plus a 10 px gap.
				playStackViews[i].Size = new Size(_cardSize.Width, windowBounds.Height - _cardSize.Height - 10);

				// Arrange move indicators to match top card
				_moveIndicatorViews[i].Position = new Vector2(playStackViews[i].Position.X + playStackViews[i].Size.Width / 2, playStackViews[i].Position.Y + playStackViews[i].Size.Height + 5);
				_moveIndicatorViews[i].Size = new Size(10);
			}

			// Stock stack view
			var stockSize = new Size(Math.Min(200, Size.Width - 270), _cardSize.Height);
			_stockStackView.Size = stockSize;
			_stockStackView.Position = new Vector2(windowCenter.X - stockSize.Width / 2, windowBounds.Bottom + 10);

			// Size the cards.
			_cardSpriteBatch.Snapshot();

			foreach (var card in _cardSpriteBatch)
			{
				card.Size = _cardSize;
			}

			// Position the finger pointier over the top card of the specified stack.
			// This is used as a tutorial aid.
			ArrangeFingerPointer(_cardSize);

			// Position the instructions
			if (LayoutMetrics.Current.IsLandscape)
			{
				_instructionsView.Position = new Vector2(Size.Width / 2, Size.Height / 4);
			}
			else
			{
				_instructionsView.Position = new Vector2(Size.Width / 2, Size.Height / 3);
			}

			// Drag boundary.
			int dragTop = _playStackViews[0].Bounds.Bottom - _cardSize.Height;
			// Indexes the first playing stack and the first free cell, so at least one of each
			// must exist.
			_dragBoundary = new Rectangle(left, dragTop, totalWidth - _cardSize.Width, _freeCellViews[0].Bounds.Bottom - dragTop - _cardSize.Height);

			// Free cell bounds for free cell dragging.
			int freeCellTop = (int)((_playStackViews[0].Bounds.Bottom + _freeCellViews[0].Bounds.Top) / 2.0);
			_freeCellBounds = new Rectangle(left, freeCellTop, totalWidth, _freeCellViews[0].Bounds.Bottom - freeCellTop + 20);

			ArrangeRoundedBox();
			ArrangeArrowPointer();
		}

		/// <summary>
		/// Slides the cards in place with a short animation. During this animation, card actions are disabled.
		/// </summary>
		/// <param name="requestedDurationMs">The total amount of time to play the animation in milliseconds.</param>
		/// <param name="maxCardDurationMs">The max amount of time for each card to reach its destination.</param>
		async Task AnimateStartingDeal(int requestedDurationMs, int maxCardDurationMs)
		{
			// Animate cards sliding into position

			// Find the maximum number of cards in any stack.
			int maxStackCount = 0;

			foreach (var stackView in _activeStackViews)
			{
				if (stackView.Stack.Count > maxStackCount)
				{
					maxStackCount = stackView.Stack.Count;
				}
			}

			var totalDurationMs = 0;

			if (maxStackCount > 0)
			{
				// Order the cards for animation so we we move them to their intended
				// position in the correct order.
				var cardViews = new List<CardView>();

				// Walks from the deepest card depth up to the top cards, taking one card from each
				// column per depth. The deal then fills every column row by row, bottom first.
				for (int i = maxStackCount; i > 0; i--)
				{
					foreach (var stackView in _playStackViews)
					{
						// Cards from the stock are normally added as cards are removed
						// from the stock, so cards at the bottom of the stock stack
						// are added first, and appear behind.
						if (i <= stackView.Stack.Count)
						{
							var card = stackView.Stack.GetAt(stackView.Stack.Count - i);
							cardViews.Add(card.View);
						}
					}
				}

				// Animate cards into position.
				// Move all cards to the "in hand" position: Directly above the center
				// of the stock.

				foreach (var stackView in _activeStackViews)
				{
					foreach (var cardView in stackView.CardViews)
					{
						// Every active card, including free cell cards, starts from the point
						// above the stock. Only playing stack cards are dealt by StartDeal below.
						cardView.Position = new Vector2(Size.Width / 2 - _cardSize.Width / 2,
							_stockStackView.Position.Y);
					}
				}

				// Animate "dealing" the cards into position.

				// Use the full animation duration, but cap the per-card duration to not
				// look stupid. The result is a shorter animation on smaller stacks.
				int cardDurationMs = requestedDurationMs / cardViews.Count;

				if (cardDurationMs > maxCardDurationMs)
				{
					cardDurationMs = maxCardDurationMs;
				}

				totalDurationMs = cardDurationMs * cardViews.Count;

				int dropTimeMs = 0;

				foreach (var cardView in cardViews)
				{
					cardView.StartDeal(true, TimeSpan.FromMilliseconds(dropTimeMs), TimeSpan.Zero, null);
					dropTimeMs += cardDurationMs;
				}
			}

			await _gameTimer.DelayAsync(TimeSpan.FromMilliseconds(totalDurationMs));
		}

		/// <summary>
		/// Slides the cards in place with a short animation. During this animation, card actions are disabled.
		/// </summary>
		async Task AnimateResumeDeal()
		{
			TimeSpan scaledDuration;

			if (_isStarting)
			{
				scaledDuration = TimeSpan.FromMilliseconds(400);
			}
			else
			{
				scaledDuration = TimeSpan.Zero;
			}

			// Animate cards sliding into position

			// Find the maximum number of cards in any stack.
			int maxStackCount = 0;

			foreach (var stackView in _activeStackViews)
			{
				if (stackView.Stack.Count > maxStackCount)
				{
					maxStackCount = stackView.Stack.Count;
				}
			}

			if (maxStackCount > 0)
			{
				// Calculate the movement delay required to overlap the deal animations.
				// Calculate the delay once per card move and store for later use.
				Rectangle windowBounds = WindowBounds;

				// For example, 400 ms over a deepest stack of 10 gives 40 ms per depth step.
				var startDelayMs = scaledDuration.TotalMilliseconds / maxStackCount;

				// Animate card views into place.
				foreach (var stackView in _activeStackViews)
				{
					int cardIndex = 0;

					foreach (var cardView in stackView.CardViews)
					{
						// Animate to its new position. Start the duration later for playing stacks
						// to reflect the order in which the cards would appear in the stack as
						// cards are moved from the stock.
						var durationMs = TimeSpan.Zero;

						if (stackView.Stack.StackType == CardStackType.Playing ||
							stackView.Stack.StackType == CardStackType.Freecell)
						{
							// Stack all cards to end in row order.
							durationMs = TimeSpan.FromMilliseconds((maxStackCount - cardIndex) * startDelayMs);
						}

						// Stock cards get no delay. Each card starts from just above the window
						// top at its column's X, which the next line sets.
						cardView.StartDeal(false, durationMs, TimeSpan.Zero, new BackEase(EasingMode.EaseOut));
						cardView.Position = new Vector2(stackView.Position.X, windowBounds.Top - cardView.Size.Height);
						cardIndex++;
					}
				}
			}

			await _gameTimer.DelayAsync(scaledDuration);
		}

		void ArrangeFingerPointer(Size cardSize)
		{
			if (_tapOnStackIndex != null)
			{
				// The index counts playing stacks first, then free cells.
				var stackView = _activeStackViews[_tapOnStackIndex.Value];

				// Position it over the bottom of the stack view
				_fingerSprite.Position = new Vector2(stackView.Bounds.Right - cardSize.Width / 2, stackView.Bounds.Bottom - cardSize.Height / 3);
			}
			else if (_dragFromStackIndex != null && _dragToStackIndex != null)
			{
				var fromStackView = _activeStackViews[_dragFromStackIndex.Value];
				var toStackView = _activeStackViews[_dragToStackIndex.Value];

				var movingCardView = fromStackView.TopCardView;

				var topCardPosition = new Vector2(fromStackView.Bounds.Left, fromStackView.Bounds.Bottom - cardSize.Height);
				var fromPosition = new Vector2(fromStackView.Bounds.Right - cardSize.Width / 2, fromStackView.Bounds.Bottom - cardSize.Height / 3);
				var toPosition = new Vector2(toStackView.Bounds.Right - cardSize.Width / 2, toStackView.Bounds.Bottom - cardSize.Height / 3);

				_fingerSprite.Position = fromPosition;
				_fingerSprite.DragToOffset = toPosition - fromPosition;
				// The offsets are relative to the finger, so the drag path and the cloned card
				// follow the finger's position.
				_fingerSprite.CardOffset = topCardPosition - fromPosition;

				if (movingCardView != null)
				{
					_fingerSprite.CloneCardView(movingCardView);
				}
			}
		}

		void PointAtControl(Control control, Vector2 tailOffset = default, Vector2 headOffset = default)
		{
			if (control != null)
			{
				// Hints are cleared only when an arrow is shown, not when the pointer is removed.
				ClearHints(ClearHintCondition.Any);
			}

			_pointAtControl = control;
			_pointAtSprite = null;
			_pointAtTailOffset = tailOffset;
			_pointAtHeadOffset = headOffset;

			if (control == null)
			{
				StopArrowPointer();
				return;
			}

			ArrangeArrowPointer();

			// In demo mode, the arrow animates but stays hidden.
			_arrowSprite.IsVisible = MatchSolitaire.ViewModel.Settings.Instance.IsDemoModeEnabled == false;
			_arrowSprite.StartPointAnimation();
		}

		void PointAtSprite(Sprite sprite, Vector2 offset = default)
		{
			if (sprite != null)
			{
				ClearHints(ClearHintCondition.Any);
			}

			_pointAtControl = null;
			_pointAtSprite = sprite;
			_pointAtTailOffset = offset;
			_pointAtHeadOffset = Vector2.Zero;

			if (sprite == null)
			{
				StopArrowPointer();
				return;
			}

			ArrangeArrowPointer();

			_arrowSprite.IsVisible = MatchSolitaire.ViewModel.Settings.Instance.IsDemoModeEnabled == false;
			_arrowSprite.StartPointAnimation();
		}

		private void ArrangeArrowPointer()
		{
			if (_pointAtControl != null)
			{
				// The head offset moves the target point. The tail offset places the arrow
				// relative to that target.
				Vector2 headPosition = _pointAtControl.Bounds.Center.ToVector2() + _pointAtHeadOffset;
				_arrowSprite.Position = headPosition + _pointAtTailOffset;
				_arrowSprite.PointAt(headPosition);
			}
			else if (_pointAtSprite != null)
			{
				Vector2 headPosition = new Vector2(
					_pointAtSprite.Position.X + _pointAtSprite.Size.Width / 2,
					_pointAtSprite.Position.Y + _pointAtSprite.Size.Height / 2);

				_arrowSprite.Position = headPosition + _pointAtTailOffset;
				_arrowSprite.PointAt(headPosition);
			}
		}

		private void StopArrowPointer()
		{
			_arrowSprite.StopAnimation();
			_arrowSprite.IsVisible = false;
		}

		private void ArrangeRoundedBox()
		{
			if (_roundedBoxState == RoundedBoxState.StacksTopRow)
			{
				Vector2 boundsMin = new Vector2(_playStackViews[0].Position.X, _playStackViews[0].Bounds.Bottom - _cardSize.Height);
				Rectangle lastStackBounds = _playStackViews[_playStackViews.Length - 1].Bounds;

				// The box extends 10 px past the cards on every side, so it is 20 px larger in
				// each dimension.
				_roundedBox.Position = boundsMin - new Vector2(10);
				_roundedBox.Size = new Size((int)(lastStackBounds.Right - boundsMin.X) + 20, (int)(lastStackBounds.Bottom - boundsMin.Y) + 20);
				_roundedBox.Visible = true;
			}
			else if (_roundedBoxState == RoundedBoxState.FreeCells)
			{
				Vector2 boundsMin = new Vector2(_freeCellViews[0].Position.X, _freeCellViews[0].Bounds.Bottom - _cardSize.Height);
				Rectangle lastStackBounds = _freeCellViews[_freeCellViews.Length - 1].Bounds;

				_roundedBox.Position = boundsMin - new Vector2(10);
				_roundedBox.Size = new Size((int)(lastStackBounds.Right - boundsMin.X) + 20, (int)(lastStackBounds.Bottom - boundsMin.Y) + 20);
				_roundedBox.Visible = true;
			}
			else if (_roundedBoxState == RoundedBoxState.CollectionArea)
			{
				// Spans from the top row of the first playing stack to the corner of the last free
				// cell, covering both areas.
				Vector2 boundsMin = new Vector2(_playStackViews[0].Position.X, _playStackViews[0].Bounds.Bottom - _cardSize.Height);
				Rectangle lastStackBounds = _freeCellViews[_freeCellViews.Length - 1].Bounds;

				_roundedBox.Position = boundsMin - new Vector2(10);
				_roundedBox.Size = new Size((int)(lastStackBounds.Right - boundsMin.X) + 20, (int)(lastStackBounds.Bottom - boundsMin.Y) + 20);
				_roundedBox.Visible = true;
			}
			else
			{
				_roundedBox.Visible = false;
			}
		}
	}
}
