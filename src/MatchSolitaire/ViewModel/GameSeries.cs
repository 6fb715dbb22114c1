/*
 * Runs a numbered series of card game levels whose progress is one integer, LevelSetting, which
 * subclasses store. The level list is built lazily: GetLevelInfos creates an empty list and then
 * calls CreateLevelInfos, which subclasses fill through AddLevelInfo, numbering levels from 1.
 * LevelSetting names the current level. Values below 1 act as level 1, and values past the end of
 * the list mean the series is complete. CompleteLevel advances the setting, while GetNewGame and
 * Reset drop the cached list so it is rebuilt on next use.
 */
namespace MatchSolitaire.ViewModel;

using System;
using System.Collections.Generic;

using NorreTo.Diagnostics;
using NorreTo.Game;
using Microsoft.Xna.Framework;
using Model;

public abstract class GameSeries
{
    #region Fields

    private List<GameSeriesLevelInfo> _levelInfos;

    #endregion

    #region Public Members

    public SoundEffectAsset IntroSound { get; protected set; }

    public abstract string SaveName { get; }

    public bool AllowCustomDeckTheme { get; protected set; }

    public virtual int UnlockDeckThemeId => 0;

    public virtual PowerUp[] PowerUps => PowerUpCollection.UndoOnly;

    public virtual bool IsComplete
    {
        get
        {
            List<GameSeriesLevelInfo> levelInfos = GetLevelInfos();
            // Complete once the setting passes the last level, e.g. setting 6 with 5 levels.
            return LevelSetting > levelInfos.Count;
        }
    }

    public virtual float GetPercentComplete()
    {
        List<GameSeriesLevelInfo> levelInfos = GetLevelInfos();

        int levelSetting = LevelSetting;
        // A setting of 0 or 1 means no level has been finished yet.
        if (levelSetting <= 1 || levelInfos.Count <= 0)
            return 0f;

        if (levelSetting - 1 >= levelInfos.Count)
            return 1f;

        // Counts the levels before the current one, e.g. setting 3 with 10 levels gives 2 / 10 =
        // 0.2.
        return MathHelper.Clamp((levelSetting - 1) / (float)levelInfos.Count, 0f, 1f);
    }

    public virtual int GetRemainingCount()
    {
        List<GameSeriesLevelInfo> levelInfos = GetLevelInfos();

        int levelSetting = LevelSetting;
        if (levelSetting <= 1 || levelInfos.Count <= 0)
            return levelInfos.Count;

        if (levelSetting - 1 >= levelInfos.Count)
            return 0;

        // Setting 3 with 10 levels leaves 10 - 2 = 8, counting the current level.
        return Math.Max(levelInfos.Count - (levelSetting - 1), 0);
    }

    public virtual int GetStreakMultiplier() => GetStreakMultiplier(GetStreakCount());

    public virtual int GetNextStreakMultiplier() => GetStreakMultiplier(GetStreakCount() + 1);

    private int GetStreakMultiplier(int streakCount)
    {
        // Caps the multiplier at 3 and raises it to at least 1, so streaks of 0, 2 and 5 give 1, 2
        // and 3.
        int streakMultiplier = Math.Min(3, streakCount);
        if (streakMultiplier < 1)
            streakMultiplier = 1;

        return streakMultiplier;
    }

    public GameSeriesLevelInfo GetLevelInfo()
    {
        List<GameSeriesLevelInfo> levelInfos = GetLevelInfos();

        int levelSetting = LevelSetting;
        // Null here means the series is complete, and GetGame passes that null on to CreateGame.
        if (levelSetting > levelInfos.Count)
            return null;

        if (levelSetting < 1)
            levelSetting = 1;

        return levelInfos[levelSetting - 1];
    }

    public CardGame GetGame()
    {
        GameSeriesLevelInfo levelInfo = GetLevelInfo();
        return CreateGame(levelInfo);
    }

    public virtual CardGame GetNewGame()
    {
        // Clearing the cache makes GetLevelInfo rebuild the levels through CreateLevelInfos before
        // the game is created.
        _levelInfos = null;
        return GetGame();
    }

    public abstract CutSceneInfo CutSceneInfo { get; }

    public abstract RewardInfo GetRewardInfo();

    public abstract bool CanStartNewGame { get; }

    #endregion

    #region Protected Members

    protected void AddLevelInfo(GameSeriesLevelInfo levelInfo)
    {
        // Relies on GetLevelInfos having created the list before calling CreateLevelInfos. The
        // level number is the new count, so the first level added is level 1.
        _levelInfos.Add(levelInfo);
        levelInfo.Level = _levelInfos.Count;
    }

    public virtual void CompleteLevel(CardGame game)
    {
        GameSeriesLevelInfo levelInfo = GetLevelInfo();
        if (levelInfo != null)
            LevelSetting = levelInfo.Level + 1;
    }

    protected List<GameSeriesLevelInfo> GetLevelInfos()
    {
        if (_levelInfos == null)
        {
            _levelInfos = new List<GameSeriesLevelInfo>();
            CreateLevelInfos();
        }

        return _levelInfos;
    }

    protected abstract void CreateLevelInfos();

    protected abstract int LevelSetting { get; set; }

    protected abstract CardGame CreateGame(GameSeriesLevelInfo levelInfo);

    public virtual void Reset()
    {
        // A setting of 0 is treated as level 1 by GetLevelInfo.
        LevelSetting = 0;
        _levelInfos = null;
    }

    #endregion

    #region Private Members

    protected string GetLevelDescription(string levelName, GameSeriesLevelInfo levelInfo)
    {
        // Returns levelName unchanged; levelInfo is not read.
        return levelName;
    }

    protected CardGame GenerateGame(GameSeriesLevelInfo levelInfo)
    {
        int seed = levelInfo.Seed;

        CardGame game = CardGame.Create(levelInfo.GameParameters);
        game.Generate(seed, levelInfo.CollectibleIds);

        return game;
    }

    public abstract float GetRating();

    public abstract float GetPredictedWinRating();

    public abstract float GetStreakRating();

    public abstract int GetStreakCount();

    public abstract int GetCompletedCount();

    public abstract string GetLevelDescription(GameSeriesLevelInfo levelInfo);

    #endregion
}
