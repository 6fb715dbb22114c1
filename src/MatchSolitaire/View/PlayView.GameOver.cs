using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using NorreTo.Diagnostics;
using NorreTo.Game;
using NorreTo.Library;
using Microsoft.Xna.Framework;
using MatchSolitaire.Model;
using MatchSolitaire.ViewModel;
using MatchSolitaire.Analytics;

namespace MatchSolitaire.View
{
	/// <summary>
	/// The end of a game and the ways out of one: game over (recording the win, the card fall, the
	/// game-over, reward and cut scene views), auto-play and the solver, restart and skip, the
	/// collectible match endings, and the calls the hosting PlayScene forwards.
	/// </summary>
	public sealed partial class PlayView : Control
	{
		/// <summary>
		/// The game whose end flow is running, so a second call for the same game (a redo loop, a
		/// collect power-up after a match) does not start it twice.
		/// </summary>
		private CardGame _gameOverGame;

		/// <summary>
		/// The game whose win has been recorded, so a replayed game is not completed again.
		/// </summary>
		private CardGame _recordedGame;

		#region Game over

		/// <summary>
		/// Starts the end-of-game flow for the running game once; it waits for the match and
		/// collectible animations before anything is recorded or shown.
		/// </summary>
		private void OnGameOver()
		{
			var game = _game;
			if (game == null || !game.IsComplete || _gameOverGame == game)
				return;

			Trace.Write(3518047261u, "OnGameOver");

			_gameOverGame = game;
			SafeAsync.Invoke(ShowGameOverAsync(game));
		}

		private async Task ShowGameOverAsync(CardGame game)
		{
			Enabled = false;
			ClearHints(ClearHintCondition.Any);
			ClearSelection(true);

			// Input, hints and the end of the game wait until the last match and collectible
			// animations have played.
			var wait = _animationEndTime - _gameTimer.TotalGameTime;
			if (wait > TimeSpan.Zero)
				await _gameTimer.DelayAsync(wait);

			// Another game was started while waiting.
			if (_game != game)
				return;

			bool isFirstCompletion = _recordedGame != game;
			_recordedGame = game;
			if (isFirstCompletion && LevelName != null)
				AnalyticsManager.Instance.EndLevel(LevelName, true);

			// A kind of level's tips are shown until a level of that kind has been won.
			if (game.SuitCount > 1) HintFlags.HasCompletedMultiSuitLevel.Value = true;
			if (game.HasStock) HintFlags.HasCompletedHalfDealLevel.Value = true;
			if (game.IsClosed) HintFlags.HasCompletedClosedDealLevel.Value = true;
			if (game.HasBlockers) HintFlags.HasCompletedBlockerLevel.Value = true;
			if (game.HasPlanters) HintFlags.HasCompletedPlanterLevel.Value = true;

			// The cards still on the table (games that end when the collectibles are out) fall
			// off it.
			_cardFallView.Start(_cardSpriteBatch.ToList(), WindowBounds);

			// Replay plays the player's own moves back, so it is offered only for a game with moves.
			_gameOverView.IsReplayEnabled = game.MoveCount > 0 && !Settings.Instance.IsDemoModeEnabled;

			Task nextStep;
			if (_journeyLevel != null)
			{
				nextStep = ShowJourneyGameOverAsync(game, isFirstCompletion);
			}
			else if (_gameSeries != null)
			{
				nextStep = ShowSeriesGameOverAsync(game, isFirstCompletion);
			}
			else if (_levelGenerator != null)
			{
				if (isFirstCompletion)
					_levelGenerator.CompleteGame(game);

				var statistics = _levelGenerator.GetStatistics();
				nextStep = ShowGameOverViewAsync(_gameOverView.ShowAsync(_levelTheme, statistics.Rating, _levelGenerator.CalculateStreakRating(statistics.StreakCount), game));
			}
			else
			{
				nextStep = ShowGameOverViewAsync(_gameOverView.ShowAsync(_levelTheme, 0f, 0f, game));
			}

			await nextStep;
		}

		/// <summary>
		/// Completes the journey level (the next level becomes current) and shows the game-over
		/// view with the progress toward the next character; level 8 then asks how hard the
		/// puzzles feel.
		/// </summary>
		private async Task ShowJourneyGameOverAsync(CardGame game, bool isFirstCompletion)
		{
			var journey = Journey.Main;
			var level = _journeyLevel;
			var section = _journeySection;
			bool isFurthestLevel = level.LevelIndex == journey.FurthestLevelIndex;

			// The span of levels that leads to the next character, read before the level moves on.
			bool hasProgress = false;
			CollectibleId nextCollectibleId = CollectibleId.None;
			int startLevelIndex = 0;
			int levelCount = 0;
			if (section != null)
				hasProgress = section.TryGetProgress(out nextCollectibleId, out startLevelIndex, out levelCount);

			if (isFirstCompletion)
				level.Complete(game);

			int nextLevel = journey.CurrentLevelIndex;

			// Progress counts the levels of the span done with this one, as the home screen does.
			int currentProgress = 0;
			JourneySection nextSection = null;
			if (hasProgress && levelCount > 0)
			{
				currentProgress = Math.Min(levelCount, Math.Max(0, level.LevelIndex + 1 - startLevelIndex));
				nextSection = journey.Sections.FirstOrDefault(s => s.CollectibleId == nextCollectibleId);
			}
			bool showProgress = hasProgress && levelCount > 0 && isFurthestLevel && level.LevelIndex >= Journey.IntroduceProgressLevelIndex;

			// The coin reward for watching an ad is offered once coins have been introduced.
			bool showRewardedAd = level.LevelIndex >= Journey.FirstCoinLevelIndex;

			_gameOverView.IsReplayEnabled = _gameOverView.IsReplayEnabled && level.LevelIndex > Journey.LastTutorialLevel;

			var button = await ShowGameOverViewAndWaitAsync(_gameOverView.ShowAsync(_levelTheme, currentProgress, levelCount, nextSection, nextLevel, showProgress, showRewardedAd, LevelName, game, level));
			if (button == GameOverButton.Replay || button == GameOverButton.Quit)
			{
				await OnGameOverButtonPressed(button);
				return;
			}

			if (isFirstCompletion && isFurthestLevel && level.LevelIndex == Journey.DifficultyFeedbackLevelIndex && !Settings.Instance.IsDemoModeEnabled)
			{
				await new DifficultyFeedbackMenu(Scene.Game).ShowAsync();
			}

			if (_game == game)
			{
				// Level 5 asks for the difficulty first, as a start from home does.
				if (journey.CurrentLevelIndex == 5)
					await SceneManager.PlayScene.StartJourney();
				else
					NextJourneyLevel();
			}
		}

		/// <summary>
		/// Records the series game; the game that completes the series also shows its reward,
		/// worked out before the win counts, as the series gives the multiplier today's win brings.
		/// </summary>
		private async Task ShowSeriesGameOverAsync(CardGame game, bool isFirstCompletion)
		{
			var series = _gameSeries;

			RewardInfo rewardInfo = null;
			if (isFirstCompletion)
			{
				bool wasComplete = series.IsComplete;
				if (!wasComplete)
					rewardInfo = series.GetRewardInfo();

				series.CompleteLevel(game);

				if (wasComplete || !series.IsComplete)
					rewardInfo = null;
			}

			var button = await ShowGameOverViewAndWaitAsync(_gameOverView.ShowAsync(_levelTheme, series.GetRating(), series.GetStreakRating(), game));

			if (rewardInfo != null && LevelName != null)
			{
				await _rewardView.ShowAsync(rewardInfo, LevelName, series.GetCompletedCount(), series.GetStreakCount(), series.GetStreakMultiplier());
			}

			if (button == GameOverButton.Replay || button == GameOverButton.Quit)
			{
				await OnGameOverButtonPressed(button);
				return;
			}

			// The next game of the series; a complete series shows its cut scene instead.
			if (_game == game)
				StartSeries(series);
		}

		/// <summary>
		/// The level generator and free play: Continue starts the next level or a new game with the
		/// same parameters.
		/// </summary>
		private async Task ShowGameOverViewAsync(Task showTask)
		{
			var game = _game;
			var button = await ShowGameOverViewAndWaitAsync(showTask);
			if (button == GameOverButton.Replay || button == GameOverButton.Quit)
			{
				await OnGameOverButtonPressed(button);
				return;
			}

			if (_game != game)
				return;

			if (_levelGenerator != null)
				NextLevel();
			else
				StartFreePlay(game.Parameters);
		}

		/// <summary>
		/// Waits for the game-over view to close and returns the button that closed it. In
		/// auto-play (the demo) nobody is there to press Continue, so it continues by itself.
		/// </summary>
		private async Task<GameOverButton> ShowGameOverViewAndWaitAsync(Task showTask)
		{
			if (Settings.Instance.IsAutoPlayEnabled)
			{
				_gameTimer.DelaySeconds(5.0, () =>
				{
					if (_gameOverView.Visible)
						SafeAsync.Invoke(_gameOverView.HandleBackPressed());
				});
			}

			await showTask;
			return _gameOverView.ButtonPressed;
		}

		private async Task OnGameOverButtonPressed(GameOverButton button)
		{
			if (button == GameOverButton.Replay)
			{
				// The replay ends in game over again, which records nothing a second time.
				_gameOverGame = null;
				await ReplayGame(TimeSpan.FromMilliseconds(500));
			}
			else if (button == GameOverButton.Quit)
			{
				NavigateBack();
			}
		}

		/// <summary>
		/// Shows the series' cut scene (the daily challenge is complete), then leaves the play scene.
		/// </summary>
		private async Task ShowSeriesCompleteScene()
		{
			var series = _gameSeries;
			if (series == null)
				return;

			Trace.Write(1240387619u, "ShowSeriesCompleteScene");

			await _cutSceneView.ShowAsync(series.CutSceneInfo);
			NavigateBack();
		}

		/// <summary>
		/// After the last journey level there is no level to start: the table is cleared and the
		/// player goes back to the home scene, which shows the journey as over.
		/// </summary>
		private Task OnJourneyComplete()
		{
			Trace.Write(2853906817u, "OnJourneyComplete");

			Clear();
			_journeySection = null;
			_journeyLevel = null;
			NavigateBack();
			return Task.CompletedTask;
		}

		/// <summary>
		/// Pushes the end of the running animations out to at least now plus the duration.
		/// </summary>
		private void EnsureAnimationEndTime(TimeSpan duration)
		{
			var endTime = _gameTimer.TotalGameTime + duration;
			if (endTime > _animationEndTime)
				_animationEndTime = endTime;
		}

		#endregion Game over

		#region Collectible matches

		/// <summary>
		/// A coin or power-up card of a match has been shown long enough: it shatters and its sprite
		/// goes to its power-up button or off the top. It was already credited when collected.
		/// </summary>
		private void HandleCoinMatchCompleting()
		{
			var cardView = TakeCompletingCollectible(coinLike: true);
			if (cardView == null)
				return;

			PlayCollectSound();
			ShatterCollectible(cardView, cardView.CollectibleTheme);
		}

		/// <summary>
		/// A character card of a match has been shown long enough: it shatters, the character takes
		/// the stage (background, unlock and intro sounds) and is unlocked on its first collection.
		/// </summary>
		private void HandleCollectibleMatchCompleting()
		{
			var cardView = TakeCompletingCollectible(coinLike: false);
			if (cardView == null)
				return;

			PlayShatterSound();
			PlayUnlockEffect(cardView);
			ShatterCollectible(cardView, cardView.CollectibleTheme);
		}

		/// <summary>
		/// Each collectible card of a match schedules one handler, so each call takes the oldest
		/// matched collectible of its kind that is still waiting: collected, shown and selected.
		/// Taking it deselects it, so the next call takes the next one.
		/// </summary>
		private CardView TakeCompletingCollectible(bool coinLike)
		{
			if (_game == null)
				return null;

			foreach (var card in _game.Board.CompletedStack.Cards)
			{
				var cardView = card.View;
				var collectibleTheme = cardView?.CollectibleTheme;
				if (collectibleTheme == null || !cardView.IsVisible || !cardView.IsSelected)
					continue;

				var collectibleId = collectibleTheme.CollectibleId;
				bool isCoinLike = collectibleId == CollectibleId.Coin || IsPowerUp(collectibleId);
				if (isCoinLike == coinLike)
				{
					cardView.IsSelected = false;
					return cardView;
				}
			}

			return null;
		}

		#endregion Collectible matches

		#region Auto-play, solve, restart and skip

		/// <summary>
		/// Plays the game from its deal to its end: the known solution when it fits the game,
		/// otherwise the solver's; then the game is over.
		/// </summary>
		private async Task AutoPlayGame(TimeSpan? delay = null)
		{
			var game = _game;
			if (game == null || game.IsComplete)
				return;

			Trace.Write(2203187465u, "AutoPlayGame");

			Enabled = false;
			ClearHints(ClearHintCondition.Any);
			ClearSelection(true);

			if (delay.HasValue)
			{
				await _gameTimer.DelayAsync(delay.Value);
				if (_game != game)
					return;
			}

			// The solution runs from the deal, so the moves made so far are taken back first.
			game.ClearMoves();
			UpdateRedoButtonState();

			var moves = GetSolutionMoves(game);
			if (moves == null)
			{
				Trace.Write(3962712549u, "AutoPlayGame: no solution");
				Enabled = true;
				UpdateMovableCards(false);
				UpdateHighlighter();
				return;
			}

			// The same pace as a replay: slower for small games.
			double speedMultiplier = game.DeckCount < 13 ? 1.5 : 1.25;
			await PlaybackMoves(moves, speedMultiplier, true, false);

			if (_game == game)
				OnGameOver();
		}

		/// <summary>
		/// Gets moves that play the game, at its deal, to its end: the stored solution, or else one
		/// found by the solver on a freshly dealt copy. Each is tried on the game and taken back, so
		/// a solution that does not fit is never played. Null when there is none.
		/// </summary>
		private List<CardMove> GetSolutionMoves(CardGame game)
		{
			if (_solutionBytes != null && TrySolution(game, () => SolutionEncoding.Default.FromBytes(game, _solutionBytes)))
				return SolutionEncoding.Default.FromBytes(game, _solutionBytes).ToList();

			var solverGame = CardGame.Create(game.Parameters);
			solverGame.Generate(game.Seed);
			if (!SolveGame(solverGame))
				return null;

			// The solver's moves name its own stacks; the same stacks of this game take their place.
			var solverMoves = solverGame.GetMoves();
			IEnumerable<CardMove> MapMoves()
			{
				foreach (var move in solverMoves)
				{
					if (move.MoveType == CardMoveType.Deal)
					{
						yield return CardMove.Deal(move.CardCount);
					}
					else
					{
						var sources = move.Sources.Select(stack => game.Board.AllStacks[Array.IndexOf(solverGame.Board.AllStacks, stack)]).ToList();
						var destination = game.Board.AllStacks[Array.IndexOf(solverGame.Board.AllStacks, move.Destination)];
						yield return CardMove.Move(sources, destination);
					}
				}
			}

			if (!TrySolution(game, MapMoves))
				return null;
			return MapMoves().ToList();
		}

		/// <summary>
		/// Plays the moves on the game and takes them all back; true when they were all valid and
		/// completed it.
		/// </summary>
		private static bool TrySolution(CardGame game, Func<IEnumerable<CardMove>> getMoves)
		{
			bool isComplete = false;
			try
			{
				foreach (var move in getMoves())
				{
					if (!game.Move(move, false))
						break;
				}
				isComplete = game.IsComplete;
			}
			catch (Exception e) when (e is NotSupportedException || e is ArgumentException || e is IndexOutOfRangeException || e is KeyNotFoundException)
			{
				Trace.Write(1656203543u, e);
			}

			game.ClearMoves();
			return isComplete;
		}

		/// <summary>
		/// Runs the solver on the game; on success the solution has been played on it.
		/// </summary>
		private bool SolveGame(CardGame game)
		{
			// The solver runs on the game thread; the limit keeps a hard deal from freezing the game.
			var solver = new GameSolver { Timeout = TimeSpan.FromSeconds(30) };
			solver.SetSolverParameters(game.Parameters);

			bool isSolved = solver.Solve(game) && game.IsComplete;
			Trace.Write(4021885139u, FormattableString.Invariant($"SolveGame: {isSolved} {solver.LastResult}"));
			return isSolved;
		}

		/// <summary>
		/// Takes back every move, refunding the power-ups they used, so the game is at its deal
		/// again at no cost.
		/// </summary>
		private void RestartGame()
		{
			var game = _game;
			if (game == null)
				return;

			Trace.Write(1973640857u, "RestartGame");

			ClearHints(ClearHintCondition.Any);
			ClearSelection(true);
			ResetPowerUpButtons();

			while (game.CanUndo)
				UndoMoveAndRestorePowerup();

			// Nothing is left to redo after a restart.
			game.ClearMoves();

			_highlighterCardView = null;
			UpdateTutorialState();
			_goalView.ResetGoalCount(game.MatchesRemainingCount);
			ResetMovableCards();
			UpdateMovableCards(false);
			UpdateHighlighter();
			UpdateRedoButtonState();
		}

		private void GameMenu_OnRestartButtonPressed()
		{
			AnalyticsManager.Instance.RestartLevel(LevelName);
			RestartGame();
		}

		/// <summary>
		/// Drops the running game for the next one: the level generator's next level (the skip
		/// costs its streak), or in free play a new game with the same parameters.
		/// </summary>
		private void SkipLevel()
		{
			var game = _game;
			if (game == null)
				return;

			Trace.Write(3090167223u, "SkipLevel");

			if (LevelName != null)
				AnalyticsManager.Instance.EndLevel(LevelName, false);

			if (_levelGenerator != null)
			{
				_levelGenerator.SkipGame(game);
				NextLevel();
			}
			else if (_isFreePlay)
			{
				StartFreePlay(game.Parameters);
			}
		}

		#endregion Auto-play, solve, restart and skip

		#region Scene and settings

		private void NavigateBack()
		{
			Scene?.Navigation.NavigateBack();
		}

		public void OnNavigatedTo(NavigationEventArgs e)
		{
			ApplyThemeMode();
		}

		/// <summary>
		/// Leaving the play scene backward closes whatever is open over the table; a forward
		/// navigation (a menu or the store over the game) leaves it as it is.
		/// </summary>
		public void OnNavigatingFrom(NavigationEventArgs e)
		{
			if (e.NavigationMode != NavigationMode.Back || !IsLoaded)
				return;

			Enabled = false;
			ClearHints(ClearHintCondition.Any);

			if (_instructionsView.Visible)
				_instructionsView.Cancel();
			if (_rewardView.Visible)
				_rewardView.Cancel();
			if (_cutSceneView.Visible)
				_cutSceneView.Cancel();
			if (_gameOverView.Visible)
				_gameOverView.Cancel();
		}

		/// <summary>
		/// After leaving backward, pending delays and sounds are dropped so nothing of this game
		/// runs when the scene is shown again; the game itself stays for PlayScene to save.
		/// </summary>
		public void OnNavigatedFrom(NavigationEventArgs e)
		{
			if (e.NavigationMode != NavigationMode.Back || !IsLoaded)
				return;

			_gameTimer.Clear();
			_gameOverView.StopAnimation();
			_rewardView.StopAnimation();
			_cutSceneView.StopAnimation();
			_cardFallView.StopAnimation();
			_handSprite.StopAnimation();
			_gameIntroSound?.Stop(TimeSpan.FromSeconds(1.5));
		}

		/// <summary>
		/// Recolours the views of the play view for the current light or dark mode.
		/// </summary>
		public void ApplyThemeMode()
		{
			if (!IsLoaded)
				return;

			_gameOverView.ApplyThemeMode();
			_rewardView.ApplyThemeMode();
			_cutSceneView.ApplyThemeMode();
			_seedView.ForegroundColor = Theme.NormalTextColor;
		}

		/// <summary>
		/// A series that does not allow custom decks keeps the classic deck when the deck setting
		/// changes (the theme manager follows the setting).
		/// </summary>
		private void Settings_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName == nameof(Settings.DeckTheme))
			{
				if (_gameSeries != null && !_gameSeries.AllowCustomDeckTheme)
					Theme.SetDeckTheme(CardDeckTheme.Classic);
			}
		}

		/// <summary>
		/// The window's bounds in this view's coordinates.
		/// </summary>
		private Rectangle GetWindowBounds()
		{
			var min = UnprojectFromScreen(new Vector2(Scene.Game.WindowBounds.Left, Scene.Game.WindowBounds.Top));
			var max = UnprojectFromScreen(new Vector2(Scene.Game.WindowBounds.Right, Scene.Game.WindowBounds.Bottom));
			return new Rectangle((int)(Math.Floor(min.X)), (int)(Math.Floor(min.Y)), (int)Math.Ceiling(max.X - min.X), (int)(Math.Ceiling(max.Y - min.Y)));
		}

		#endregion Scene and settings
	}
}
