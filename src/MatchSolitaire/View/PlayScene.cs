/*
 * Hosts the PlayView and a background texture scaled to cover the window. Each Start method first
 * tries to resume an unfinished saved game that matches the request, otherwise starts a new one.
 * It then stores the save name, so the active game is saved under it on deactivation or when the
 * scene is left by any navigation other than New. StartUrlPlay parses a game link and checks any
 * embedded solution. It starts the current daily challenge when the link matches that level, and
 * free play otherwise.
 */
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using NorreTo.Diagnostics;
using NorreTo.Game;
using MatchSolitaire.Model;
using MatchSolitaire.ViewModel;
using Microsoft.Xna.Framework;

namespace MatchSolitaire.View
{
    public class PlayScene : Scene
    {
        public PlayScene(GameBase game)
            : base(game)
        {
            Transition = new FadeSceneTransition();
        }

        private ThemeManager Theme { get { return ThemeManager.Instance; } }

        public override void Load()
        {
            base.Load();

            // The view's origin is its center, so Arrange and OnWindowSizeChanged place it at the
            // center of the bounds.
            _playView = new PlayView { Origin = Origin.Center };
            AddChild(_playView);
            // Pairs with the unsubscribe in Unload.
            Settings.Instance.PropertyChanged += Settings_PropertyChanged;
        }

        public override void Unload()
        {
            base.Unload();
            Settings.Instance.PropertyChanged -= Settings_PropertyChanged;
        }

        public override void Measure()
        {
            base.Measure();
            _playView.Size = new Size(SafeAreaBounds.Width, SafeAreaBounds.Height);
        }

        protected override void OnWindowSizeChanged(Rectangle windowBounds)
        {
            base.OnWindowSizeChanged(windowBounds);

            // On a resize the view is re-centred on the safe area and the background is rescaled
            // to the new window.
            _playView.Size = new Size(SafeAreaBounds.Width, SafeAreaBounds.Height);
            _playView.Position = SafeAreaBounds.Center.ToVector2();
            _playView.InvalidateLayout();
            ArrangeBackground();
        }

        public override void Arrange()
        {
            base.Arrange();

            var position = RenderBounds.Center.ToVector2();
            _playView.Position = position;
        }

        public override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);
            _playView.OnNavigatedTo(e);
        }

        public override bool OnNavigatingFrom(NavigationEventArgs e)
        {
            // The view is told first, before the base decides whether navigation goes ahead.
            _playView.OnNavigatingFrom(e);
            return base.OnNavigatingFrom(e);
        }

        public override void OnNavigatedFrom(NavigationEventArgs e)
        {
            _playView.OnNavigatedFrom(e);

            // On any navigation other than New, the game is saved and the save name is cleared, so
            // a later deactivation does not save it again.
            if (e.NavigationMode != NavigationMode.New)
            {
                SaveActiveGame();
                _gameSaveName = null;
            }
        }

        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);
            _gameTimer.Update(gameTime);
        }

        public override void Draw(DrawContext context, GameTime gameTime)
        {
            base.Draw(context, gameTime);

            // Drawn centred at _backgroundPosition, with the scale from ArrangeBackground and the
            // theme tint.
            if (_backgroundTexture != null)
                context.DrawTexture(_backgroundTexture, _backgroundPosition, Theme.BackgroundTint, Angle.Zero, Origin.Center, _backgroundScale);
        }

        protected override void OnBackPressed()
        {
            _playView.HandleBackPressed();
        }

        private void ApplyThemeMode()
        {
            _playView.ApplyThemeMode();
        }

        private void Settings_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "DarkMode")
                ApplyThemeMode();
        }

        public void StartUrlPlay(Uri gameLink)
        {
            Trace.Write(749281699, $"StartUrlPlay: {gameLink}");

            CardGameParameters gameParameters;
            int seed;
            byte[] solutionBytes;
            if (CardGameParameters.TryParse(gameLink, out gameParameters, out seed, out solutionBytes))
            {
                Trace.Write(1262087537, $"Parameters: {gameParameters} Seed: {seed}");

                // A seed of zero or below starts free play with the link's parameters, ignoring
                // any embedded solution.
                if (seed <= 0)
                {
                    StartFreePlay(gameParameters);
                    return;
                }

                bool isLaunched = false;
                // The solution is replayed on a newly generated game. When the decoded moves leave
                // that game unfinished, the solution is dropped.
                if (solutionBytes != null)
                {
                    var game = CardGame.Create(gameParameters);
                    game.Generate(seed);
                    var moves = SolutionEncoding.Default.FromBytes(game, solutionBytes);
                    if (moves != null)
                    {
                        Trace.Write(2181346057);

                        foreach (var move in moves)
                            game.Move(move);
                        if (!game.IsComplete)
                            solutionBytes = null;
                        while (game.CanUndo)
                            game.Undo();
                    }
                }

                // The daily challenge is started only while it is incomplete and only when both
                // the seed and the parameters match its current level; otherwise free play starts.
                if (!DailyChallenge.Instance.IsComplete)
                {
                    var series = DailyChallenge.Instance;
                    var levelInfo = series.GetLevelInfo();
                    if (levelInfo != null)
                    {
                        if (seed == levelInfo.Seed && gameParameters == levelInfo.GameParameters)
                        {
                            StartSeries(series, solutionBytes, isExternalSolution: true);
                            isLaunched = true;
                        }
                    }
                }

                if (!isLaunched)
                    StartFreePlay(gameParameters, seed, solutionBytes, isExternalSolution: true);
            }
        }

        public void StartFreePlay(int seed = 0)
        {
            var gameParameters = Settings.Instance.GetGameParameters();
            StartFreePlay(gameParameters, seed);
        }

        public void StartFreePlay(CardGameParameters gameParameters, int seed = 0, byte[] solutionBytes = null, bool isExternalSolution = false)
        {
            // The save name comes from the parameters, so all games with the same parameters share
            // one save slot.
            var saveName = gameParameters.ToString(CardGameParametersFormat.Identifier);
            var hasStarted = false;
            CardGame savedGame;
            if (saveName != null && SaveManager.Instance.TryReadGame(saveName, out savedGame))
            {
                if (!savedGame.IsComplete && savedGame.Parameters == gameParameters)
                {
                    // A seed of 0 resumes any saved seed. For example, with seed 42 saved, a
                    // request for seed 0 resumes it, while a request for seed 7 starts a new game.
                    if (seed == 0 || seed == savedGame.Seed)
                    {
                        _playView.StartFreePlay(savedGame, solutionBytes, isExternalSolution);
                        hasStarted = true;
                    }
                }
            }
            if (!hasStarted)
                _playView.StartFreePlay(gameParameters, seed, solutionBytes, isExternalSolution);
            _gameSaveName = saveName;
        }

        public void StartSeries(GameSeries series, byte[] solutionBytes = null, bool isExternalSolution = false)
        {
            var saveName = series.SaveName;
            var hasStarted = false;
            CardGame savedGame;
            if (saveName != null && SaveManager.Instance.TryReadGame(saveName, out savedGame))
            {
                var levelInfo = series.GetLevelInfo();
                // A save is resumed only when it is unfinished and matches both the series'
                // current seed and its parameters.
                if (levelInfo != null && levelInfo.Seed == savedGame.Seed && levelInfo.GameParameters == savedGame.Parameters)
                {
                    if (!savedGame.IsComplete)
                    {
                        _playView.StartSeries(series, savedGame, solutionBytes, isExternalSolution);
                        hasStarted = true;
                    }
                }
            }
            if (!hasStarted)
                _playView.StartSeries(series, solutionBytes: solutionBytes, isExternalSolution: isExternalSolution);
            _gameSaveName = saveName;
        }

        public void StartLevel(LevelGenerator levelGenerator)
        {
            var saveName = levelGenerator.SaveName;
            var hasStarted = false;
            CardGame savedGame;
            if (saveName != null && SaveManager.Instance.TryReadGame(saveName, out savedGame))
            {
                if (!savedGame.IsComplete)
                {
                    _playView.StartLevel(levelGenerator, savedGame);
                    hasStarted = true;
                }
            }
            if (!hasStarted)
                _playView.StartLevel(levelGenerator);
            _gameSaveName = saveName;
        }

        public async Task StartJourney()
        {
            // At level index 5 the difficulty menu is shown and awaited before the level starts.
            if (MatchSolitaire.ViewModel.Journey.Main.CurrentLevelIndex == 5)
            {
                await new DifficultyMenu(this.Game){IncludeInstructions = true, IsLightDismissEnabled = false}.ShowAsync();
            }

            var journey = MatchSolitaire.ViewModel.Journey.Main;
            Trace.Write(2910834301, FormattableString.Invariant($"StartJourney {journey.CurrentLevelIndex}/{journey.FurthestLevelIndex}"));

            string saveName;
            // Only the furthest level uses the main save; replays of earlier levels use
            // ReplaySaveName, so they do not overwrite it.
            if(journey.CurrentLevelIndex == journey.FurthestLevelIndex)
                saveName = MatchSolitaire.ViewModel.Journey.Main.SaveName;
            else
                saveName = MatchSolitaire.ViewModel.Journey.Main.ReplaySaveName;

            JourneySection section;
            if (!journey.TryGetCurrentSection(out section))
            {
                throw new Exception(FormattableString.Invariant($"Can't get current section. ({journey.CurrentLevelIndex}/{journey.FurthestLevelIndex})"));
            }
            JourneyLevel level;
            if (!section.TryGetCurrentLevel(out level))
            {
                throw new Exception(FormattableString.Invariant($"Can't get current level. ({journey.CurrentLevelIndex}/{journey.FurthestLevelIndex})"));
            }
            CardGame savedGame = null;
            // Levels with index 3 or below always start new; from index 4 on, a save is read and
            // then dropped if its seed or parameters differ from the level's.
            if (journey.CurrentLevelIndex > 3 && SaveManager.Instance.TryReadGame(saveName, out savedGame))
            {
                // Reset the saved game if it isn't for the current level.
                if (savedGame.Seed != level.Seed || savedGame.Parameters != level.GameParameters)
                    savedGame = null;
            }

            _playView.StartJourney(section, level, savedGame);
            _gameSaveName = saveName;
        }

        public void OnDeactivated()
        {
            SaveActiveGame();
        }

        private void SaveActiveGame()
        {
            // The lock stops two callers from saving at the same time. A null save name means
            // nothing is saved.
            lock (_syncLock)
            {
                if (_gameSaveName != null)
                    _playView.Save(_gameSaveName);
            }
        }

        public void ChangeBackground(string resourcePath)
        {
            // Asking for the current resource path again does nothing. Null always reloads the
            // theme's start texture.
            if (resourcePath != null)
            {
                if (resourcePath == _backgroundResourcePath)
                    return;
            }

            // A texture is unloaded only when it came from a resource path; the theme's start
            // texture, used when the path is null, is never unloaded here.
            if (_backgroundResourcePath != null)
            {
                var lastTexture = _backgroundTexture;
                if (lastTexture != null)
                {
                    _backgroundTexture = null;
                    lastTexture.Unload();
                }
            }

            if (resourcePath == null)
            {
                _backgroundTexture = Theme.StartBackgroundTexture;
                _backgroundResourcePath = null;
            }
            else
            {
                _backgroundTexture = Theme.LoadExternalTextureAsset(resourcePath);
                _backgroundResourcePath = resourcePath;
            }

            ArrangeBackground();
        }

        private void ArrangeBackground()
        {
            if (_backgroundTexture != null)
            {
                var windowBounds = WindowBounds;
                _backgroundPosition = windowBounds.Center.ToVector2();
                // A uniform scale covers the window. For example, a 640x480 window and a 1024x1024
                // texture give max(0.625, 0.469) + 0.01 = 0.635, so the width is filled and the
                // height overflows.
                _backgroundScale = new Vector2(Math.Max((float)windowBounds.Width / _backgroundTexture.Width, (float)windowBounds.Height / _backgroundTexture.Height) + 0.01f);
            }
        }

        private PlayView _playView;
        private string _backgroundResourcePath;
        private TextureAsset _backgroundTexture;
        private Vector2 _backgroundScale;
        private Vector2 _backgroundPosition;
        /// <summary>
        /// Advanced once per frame in Update.
        /// </summary>
        private GameTimer _gameTimer = new GameTimer();
        private string _gameSaveName;
        private readonly object _syncLock = new object();
    }
}
