/*
 * Tracks a run of consecutive levels, StartLevelIndex through EndLevelIndex, and derives its state
 * from Journey.Main's FurthestLevelIndex and CurrentLevelIndex. Optional subsections, assigned
 * through Subsections, lay consecutive ranges from the start of the run, each with its own
 * collectible. The section's own collectible unlocks only once the furthest level passes all of
 * them. NextSection links sections, so the last level of one can name the next section's first
 * collectible. Power ups are trimmed for early levels and otherwise come from the array given to
 * the constructor.
 */
namespace MatchSolitaire.ViewModel
{
    using System;
    using System.Runtime.CompilerServices;
    using MatchSolitaire.Model;

    /// <summary>
    /// A JourneySection represents segment of the journey where each JourneyLevel is the same, except for the deck seed
    /// </summary>
    public sealed class JourneySection
    {
        private readonly Collectible _collectible;
        private readonly PowerUp[] _powerUps;
        private JourneySubsection[] _subsections;
        /// <summary>
        /// First level at which the section's own collectible counts as unlocked: StartLevelIndex
        /// plus the level counts of all subsections, or StartLevelIndex when there are none.
        /// </summary>
        private int _collectibleUnlockLevelIndex;

        /// <summary>
        /// Set by the caller to link sections; null for the last one.
        /// </summary>
        public JourneySection NextSection;

        public JourneySection(string name, int startLevelIndex, int levelCount, Collectible collectible, PowerUp[] powerUps)
        {
            this.Name = name;
            this.StartLevelIndex = startLevelIndex;
            // Inclusive end; e.g. start 10 with 8 levels ends at 17.
            this.EndLevelIndex = startLevelIndex + levelCount - 1;
            this.LevelCount = levelCount;

            _collectible = collectible;
            _powerUps = powerUps;
            _collectibleUnlockLevelIndex = startLevelIndex;
        }

        private Journey Parent { get { return Journey.Main; } }

        public string Name { get; }

        internal Collectible SectionCollectible { get { return _collectible; } }
        public Collectible Collectible
        {
            get
            {
                // Trace with start 10 and subsections of 3 and 3 levels (starting at 10 and 13,
                // unlock index 16). Furthest 12 gives the first subsection's collectible, furthest
                // 14 the second's, and furthest 16 or more the section's own. A locked section
                // shows the first subsection's. Without subsections the result is always the
                // section's own.
                Collectible collectible = _collectible;
                if (_subsections != null)
                {
                    if (this.IsUnlocked)
                    {
                        if (this.Parent.FurthestLevelIndex < _collectibleUnlockLevelIndex)
                        {
                            JourneySubsection[] subsections = _subsections;
                            if (subsections != null)
                            {
                                // Keeps the collectible of the last unlocked subsection, stopping
                                // at the first locked one.
                                foreach (var subsection in this.Subsections)
                                {
                                    if (!subsection.IsUnlocked)
                                    {
                                        break;
                                    }
                                    collectible = subsection.Collectible;
                                }
                            }
                        }
                    }
                    else
                    {
                        collectible = _subsections[0].Collectible;
                    }
                }

                return collectible;
            }
        }

        public CollectibleId CollectibleId { get { return this.Collectible?.Id ?? CollectibleId.None; } }
        public int StartLevelIndex { get; }
        public int LevelCount { get; }
        public bool TryGetProgress(out CollectibleId nextCollectibleId, out int startLevelIndex, out int levelCount)
        {
            // Reports the range the player is working through and the collectible it leads to.
            // Same layout (start 10, 8 levels, subsections of 3 and 3, unlock index 16): furthest
            // 14 gives range 13 for 3 levels and the section's own collectible. Furthest 16 gives
            // range 16 for 2 levels and the next section's collectible. Without subsections the
            // range is the whole section, and false is returned when there is no next section.
            var level = this.StartLevelIndex;
            var count = this.LevelCount;
            var nextCollectible = CollectibleId.None;
            var found = false;
            if (this.Subsections == null)
            {
                var nextSection = this.NextSection;
                if (nextSection != null)
                {
                    nextCollectible = nextSection.CollectibleId;
                    found = true;
                }
            }
            else
            {
                // Stops at the first locked subsection; until then, each unlocked one overwrites
                // the range.
                foreach (var subsection in this.Subsections)
                {
                    if (subsection.IsUnlocked)
                    {
                        level = subsection.StartLevelIndex;
                        count = subsection.LevelCount;
                    }
                    else
                    {
                        nextCollectible = subsection.Collectible.Id;
                        found = true;
                        break;
                    }
                }
                if (!found)
                {
                    // Past every subsection, the levels left after them make up the range.
                    if (this.Parent.FurthestLevelIndex >= _collectibleUnlockLevelIndex)
                    {
                        level = _collectibleUnlockLevelIndex;
                        count = this.EndLevelIndex - level + 1;
                        nextCollectible = this.NextSection?.CollectibleId ?? CollectibleId.None;
                    }
                    else
                    {
                        nextCollectible = _collectible.Id;
                    }
                    found = true;
                }
            }

            nextCollectibleId = nextCollectible;
            startLevelIndex = level;
            levelCount = count;
            return found;
        }
        public int EndLevelIndex { get; }
        /// <summary>
        /// True once the furthest level is beyond EndLevelIndex; e.g. start 10 with 5 levels is
        /// complete at furthest 15.
        /// </summary>
        public bool IsComplete { get { return (this.Parent.FurthestLevelIndex >= this.StartLevelIndex + this.LevelCount); } }
        public bool IsLocked { get { return (this.Parent.FurthestLevelIndex < this.StartLevelIndex); } }
        public bool IsUnlocked { get { return (this.Parent.FurthestLevelIndex >= this.StartLevelIndex); } }
        public bool IsCollectibleUnlocked { get { return this.Parent.FurthestLevelIndex >= _collectibleUnlockLevelIndex; } }
        /// <summary>
        /// Developer mode enables locked sections too.
        /// </summary>
        public bool IsEnabled { get { return (this.IsUnlocked || Settings.Instance.IsDeveloperModeEnabled); } }
        public bool HasSubsections { get { return (this.Subsections != null); } }
        public JourneySubsection[] Subsections
        {
            get
            {
                return _subsections;
            }
            set
            {
                // Lays the subsections out back to back from StartLevelIndex, links each one to
                // the journey, and moves the collectible unlock index past the last one; assigning
                // null resets that index to StartLevelIndex. E.g. start 10 with counts 3 and 3
                // gives starts 10 and 13 and unlock index 16.
                _subsections = value;
                _collectibleUnlockLevelIndex = this.StartLevelIndex;
                if (value != null)
                {
                    var levelIndex = this.StartLevelIndex;
                    foreach (var subsection in value)
                    {
                        subsection.Journey = this.Parent;
                        subsection.StartLevelIndex = levelIndex;
                        levelIndex += subsection.LevelCount;
                        
                        _collectibleUnlockLevelIndex += subsection.LevelCount;
                    }
                }
            }
        }

        internal CollectibleId GetCollectibleIdForLevel(JourneyLevel level)
        {
            // Stays None unless the level ends the section or a subsection. The section's last
            // level, when a next section exists, gives that section's first collectible, taken
            // from its first subsection if it has any. A subsection's last level gives the
            // following subsection's collectible, or the section's own after the last subsection.
            CollectibleId collectibleId = CollectibleId.None;

            // Checked first, so when the last subsection ends on the section's last level, the
            // next section wins.
            if (level.LevelIndex == this.EndLevelIndex && this.NextSection != null)
            {
                if (this.NextSection.HasSubsections)
                {
                    collectibleId = this.NextSection.Subsections[0].Collectible.Id;
                }
                else
                {
                    collectibleId = this.NextSection.CollectibleId;
                }
            }
            else if (_subsections != null)
            {
                var found = false;
                JourneySubsection foundSubsection = null;
                foreach (var subsection in _subsections)
                {
                    if (found)
                    {
                        foundSubsection = subsection;
                        break;
                    }
                    else if (level.LevelIndex == subsection.EndLevelIndex)
                    {
                        found = true;
                    }
                }

                if (found)
                {
                    if (foundSubsection != null)
                    {
                        collectibleId = foundSubsection.Collectible.Id;
                    }
                    else
                    {
                        collectibleId = this.SectionCollectible.Id;
                    }
                }
            }

            return collectibleId;
        }

        public PowerUp[] GetPowerUps()
        {
            // Only the section holding the current level trims power ups; if the current level
            // lies elsewhere, the full array is returned.
            if (this.TryGetCurrentLevel(out JourneyLevel level) && level.LevelIndex < Journey.FirstFullPowerUpLevelIndex)
            {
                // adjust power ups for limited levels based on level
                var limitedPowerUps = new System.Collections.Generic.List<PowerUp>();
                // Undo comes from level 4 on; the other three each appear only on their single
                // introduction level.
                if (level.LevelIndex > 3)
                {
                    limitedPowerUps.Add(PowerUp.Undo);
                }
                if (level.LevelIndex == Journey.SinkPowerUpLevelIndex)
                {
                    limitedPowerUps.Add(PowerUp.Sink);
                }
                if (level.LevelIndex == Journey.WildPowerUpLevelIndex)
                {
                    limitedPowerUps.Add(PowerUp.Wild);
                }
                if (level.LevelIndex == Journey.CollectPowerUpLevelIndex)
                {
                    limitedPowerUps.Add(PowerUp.Collect);
                }
                return limitedPowerUps.ToArray();
            }

            // The array passed to the constructor is returned as is, not copied.
            return _powerUps;
        }

        public bool ContainsLevel(int levelIndex)
        {
            return (levelIndex >= this.StartLevelIndex && levelIndex <= this.EndLevelIndex);
        }

        public bool TryGetCurrentLevel(out JourneyLevel level)
        {
            int currentIndex = this.Parent.CurrentLevelIndex;
            // Same inclusive range as ContainsLevel, written with LevelCount.
            if (currentIndex >= this.StartLevelIndex && currentIndex < (this.StartLevelIndex + this.LevelCount))
            {
                level = this.GetLevel(currentIndex);
                return true;
            }

            level = null;
            return false;
        }

        internal JourneyLevel GetLevel(int levelIndex)
        {
            // Levels are fetched from the journey, so indexes outside this section are rejected
            // even if the journey has them.
            if (levelIndex < this.StartLevelIndex || levelIndex > this.EndLevelIndex)
            {
                throw new ArgumentOutOfRangeException(nameof(levelIndex));
            }

            return this.Parent.GetLevel(levelIndex);
        }

        public float GetPercentComplete()
        {
            float percentComplete;
            if (!this.IsUnlocked)
            {
                percentComplete = 0;
            }
            else if (this.IsComplete)
            {
                percentComplete = 1.0f;
            }
            else
            {
                // Fraction of levels passed, clamped to 0..1; e.g. start 10 with 5 levels and
                // furthest 12 gives 0.4.
                percentComplete = (float)((this.Parent.FurthestLevelIndex - this.StartLevelIndex)) / (float)(this.LevelCount);
                if (percentComplete < 0)
                {
                    percentComplete = 0;
                }
                else if (percentComplete > 1.0f)
                {
                    percentComplete = 1.0f;
                }
            }

            return percentComplete;
        }

        public bool IsCurrent { get { return (this.ContainsLevel(this.Parent.CurrentLevelIndex)); } }
        public bool IsFurthest { get { return (this.ContainsLevel(this.Parent.FurthestLevelIndex)); } }

        public override string ToString()
        {
            return FormattableString.Invariant($"Name: {this.Name} StartLevelIndex: {this.StartLevelIndex} LevelCount: {this.LevelCount} IsComplete: {this.IsComplete} IsLocked: {this.IsLocked} IsEnabled: {this.IsEnabled}");
        }
    }
}
