using System;

namespace NorreTo.Game
{
    /// <summary>
    /// Plays sound effects unless sound is switched off; the game's one instance is also
    /// GameBase.Sound.
    /// </summary>
    public sealed class SoundService
    {
        static SoundService _instance;

        bool _enabled = true;

        /// <summary>
        /// The last service created, or a new one if none was.
        /// </summary>
        public static SoundService Instance
        {
            get { return _instance ?? (_instance = new SoundService()); }
        }

        public SoundService()
        {
            _instance = this;
        }

        /// <summary>
        /// While disabled Play does nothing; sounds already playing go on to their end.
        /// </summary>
        public bool Enabled
        {
            get { return _enabled; }
            set { _enabled = value; }
        }

        public void Play(SoundEffectAsset sound, float volume = SoundEffectAsset.DefaultVolume, bool isLooped = false)
        {
            if (!_enabled || sound == null)
                return;

            sound.Play(volume, isLooped);
        }

        /// <summary>
        /// Fades every playing instance of the sound out over the given time, or stops them at once
        /// for a zero time.
        /// </summary>
        public void Stop(SoundEffectAsset sound, TimeSpan fadeOut)
        {
            sound?.Stop(fadeOut);
        }
    }
}
