using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using NorreTo.Game;
using MatchSolitaire.Model;
using MatchSolitaire.ViewModel;

namespace MatchSolitaire.View
{
    /// <summary>
    /// Presentation data for one character or item: names, quotes, textures, sounds and the
    /// animation. ThemeManager fills one per collectible; the unlock state stays on the collectible.
    /// </summary>
    public sealed class CollectibleTheme
    {
        private int _nextQuoteIndex;
        private int _nextSoundIndex;

        public CollectibleTheme(Collectible collectible)
        {
            Collectible = collectible ?? throw new ArgumentNullException(nameof(collectible));
        }

        public Collectible Collectible { get; }

        public CollectibleId CollectibleId => Collectible.Id;

        public bool IsUnlocked => Collectible.IsUnlocked;

        public string Name { get; set; }
        public string Quote { get; set; }
        public string[] Quotes { get; set; }

        public TextureAsset PrimaryTexture { get; set; }
        public TextureAsset UnlockTexture { get; set; }

        public SoundEffectAsset IntroSound { get; set; }
        public SoundEffectAsset LoopSound { get; set; }
        public SoundEffectAsset UnlockSound { get; set; }
        public SoundEffectAsset WinSound { get; set; }

        /// <summary>
        /// Further voice clips played in turn when the character is tapped.
        /// </summary>
        public List<SoundEffectAsset> ExtraSounds { get; } = new List<SoundEffectAsset>();

        public bool IsLoopedAudio { get; set; }
        public bool IsMythical { get; set; }

        public SpriteSheetAnimation AnimationSpriteSheet { get; set; }
        public string BackgroundResourceId { get; set; }

        /// <summary>
        /// The cut scene shows the unlocked pose, or the static one when there is none.
        /// </summary>
        public TextureAsset CutSceneTexture => UnlockTexture ?? PrimaryTexture;

        /// <summary>
        /// Mythical characters are drawn with the gold accent, the others with the theme accent.
        /// </summary>
        public Color AccentColor => IsMythical ? ThemeManager.Instance.GoldStarColor : ThemeManager.Instance.AccentColor;

        /// <summary>
        /// How long a clip plays before the next music may start: its duration, or 750 ms while
        /// the clip is not loaded.
        /// </summary>
        public TimeSpan GetMusicIntroDelay(SoundEffectAsset sound)
        {
            if (sound == null)
                return TimeSpan.Zero;

            var duration = sound.Duration;
            return duration > TimeSpan.Zero ? duration : TimeSpan.FromMilliseconds(750);
        }

        /// <summary>
        /// The quotes in turn, wrapping round; null when the theme has none.
        /// </summary>
        public string GetNextQuote()
        {
            if (Quotes == null || Quotes.Length == 0)
                return null;

            var quote = Quotes[_nextQuoteIndex % Quotes.Length];
            _nextQuoteIndex = (_nextQuoteIndex + 1) % Quotes.Length;
            return quote;
        }

        /// <summary>
        /// The win sound, then the extra sounds, in turn; null when the theme has none.
        /// </summary>
        public SoundEffectAsset GetNextSound()
        {
            var sounds = GetSounds();
            if (sounds.Count == 0)
                return null;

            var sound = sounds[_nextSoundIndex % sounds.Count];
            _nextSoundIndex = (_nextSoundIndex + 1) % sounds.Count;
            return sound;
        }

        /// <summary>
        /// The win sound has just been played, so the next tap moves on to the following sound.
        /// </summary>
        public void SkipWinSound()
        {
            var sounds = GetSounds();
            if (sounds.Count > 1 && sounds[_nextSoundIndex % sounds.Count] == WinSound)
            {
                _nextSoundIndex = (_nextSoundIndex + 1) % sounds.Count;
            }
        }

        private List<SoundEffectAsset> GetSounds()
        {
            var sounds = new List<SoundEffectAsset>(ExtraSounds.Count + 1);
            if (WinSound != null)
                sounds.Add(WinSound);
            sounds.AddRange(ExtraSounds);
            return sounds;
        }
    }
}
