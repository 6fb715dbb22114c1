using System;

namespace NorreTo.Game
{
    /// <summary>
    /// Plays one long clip (an intro, a theme, a win jingle) at a time: a new clip cuts off the
    /// one before it, and Stop ends or fades out whichever is playing.
    /// </summary>
    public sealed class SoundPlayerQueue
    {
        public static readonly SoundPlayerQueue Default = new SoundPlayerQueue();

        readonly object _syncObject = new object();
        SoundEffectAsset _current;

        /// <summary>
        /// Does nothing while SoundService is disabled.
        /// </summary>
        public void Play(SoundEffectAsset sound, bool loop = false)
        {
            if (sound == null)
                return;

            lock (_syncObject)
            {
                if (_current != null)
                {
                    _current.Stop(TimeSpan.Zero);
                    _current = null;
                }

                if (!SoundService.Instance.Enabled)
                    return;

                _current = sound;
                sound.Play(SoundEffectAsset.DefaultVolume, loop);
            }
        }

        public void Stop()
        {
            Stop(TimeSpan.Zero);
        }

        public void Stop(TimeSpan fadeOut)
        {
            lock (_syncObject)
            {
                _current?.Stop(fadeOut);
                _current = null;
            }
        }
    }
}
