using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Media;

namespace NorreTo.Game
{
    /// <summary>
    /// Music playback service that eases in/out the volume and smoothly plays across scene transitions.
    /// </summary>
    public sealed class MusicService
    {
        /// <summary>
        /// Single shared instance; the private constructor keeps others from being created, and
        /// music starts enabled.
        /// </summary>
        public static readonly MusicService Instance = new MusicService();

        private bool _enabled;
        private bool _stopping;
        private bool _ducked;

        private SongAsset _song;

        /// <summary>
        /// One animation drives every fade, so each caller sets the easing mode of this shared
        /// CubicEase before starting it: EaseIn for fade-ins, EaseOut for fade-outs.
        /// </summary>
        private readonly FloatAnimation _volumeAnimation = new FloatAnimation(new CubicEase(EasingMode.EaseOut) { EasingMode = EasingMode.EaseOut });

        private MusicService()
        {
            _enabled = true;
        }

        /// <summary>
        /// Full volume: the target of fade-ins, the start of fade-outs and the base for ducking.
        /// </summary>
        private float Volume
        {
            get { return 1.0f; }
        }

        /// <summary>
        /// Fixed at a tenth of full volume, 0.1.
        /// </summary>
        private float DuckedVolume
        {
            get { return Volume * 0.1f; }
        }

        public bool Enabled
        {
            get { return _enabled; }
            set
            {
                if (value != _enabled)
                {
                    _enabled = value;

                    // Any change of Enabled, turning it on as well as off, fades out music that is
                    // playing; nothing is restarted here.
                    if (State == MusicServiceState.Playing)
                    {
                        /* Give the music a brief chance to fadeout nicely. */
                        Stop(TimeSpan.FromSeconds(3));
                    }
                }
            }
        }

        public bool ShouldPlay
        {
            get
            {
                if (!Enabled)
                {
                    return false;
                }

                // Note: Can add other settings or logic that can enable/disable at runtime here, as needed.

                return true;
            }
        }

        /// <summary>
        /// Determines whether the music service is currently playing music regardless of which song is playing.
        /// </summary>
        /// <returns>true if music is playing; false otherwise.</returns>
        public bool IsPlaying()
        {
            // Tracks the requested song, not the player: true from Play until Stop is called, and
            // already false while a fade-out is still running.
            return null != _song;
        }

        public bool IsPlaying(SongAsset song)
        {
            // With null this is true exactly when no song is held.
            return song == _song;
        }

        public void Play(SongAsset song, TimeSpan? startPosition = null, TimeSpan? fadeInDuration = null, bool loop = false)
        {
            if (null == song)
            {
                throw new ArgumentNullException("song");
            }

            var songInstance = song.Song;
            if (null == songInstance)
            {
                throw new InvalidOperationException("Song not loaded.");
            }

            /* Ignore Play calls when music not enabled. Allows simpler music scene code without enabled configuration checks. */
            if (!Enabled)
            {
                return;
            }

            if (ShouldPlay)
            {
                // Drops a pending fade-out state so State reads the player again.
                _stopping = false;

                /* Specify a fade in to start volume at 0 or else music will start at full volume before the animation starts. */
                if (fadeInDuration.HasValue)
                {
                    _volumeAnimation.EasingFunction.EasingMode = EasingMode.EaseIn;
                    _volumeAnimation.Start(0.0f, Volume, TimeSpan.Zero, fadeInDuration.Value, null, null);
                }
                else
                {
                    _volumeAnimation.Stop();
                    MediaPlayer.Volume = Volume;
                }

                /* Hold the song until it actually finishes playing then release it so its lifetime is managed as tightly as possible. */
                _song = song;
                MediaPlayer.IsRepeating = loop;
                MediaPlayer.Play(songInstance, startPosition);
            }
            else
            {
                /* When disabling, give the music a brief chance to fadeout nicely. */
                Stop(TimeSpan.FromMilliseconds(1500));
            }
        }

        public void PlayOrResume(SongAsset song, TimeSpan? startPosition = null, TimeSpan? fadeInDuration = null, bool loop = false)
        {
            if (null == song)
            {
                throw new ArgumentNullException("song");
            }

            var mediaSong = song.Song;
            if (null == mediaSong)
            {
                throw new InvalidOperationException("Song not loaded.");
            }

            if (ShouldPlay)
            {
                _stopping = false;

                /* Specify a fade in to start volume at 0 or else music will start at full volume before the animation starts. */
                if (fadeInDuration.HasValue)
                {
                    _volumeAnimation.EasingFunction.EasingMode = EasingMode.EaseIn;
                    if (_volumeAnimation.IsRunning)
                    {
                        // If a fade is still running, for example a fade-out from Stop, the
                        // fade-in starts from the current level instead of jumping down to 0.
                        _volumeAnimation.Start(_volumeAnimation.Value, Volume, TimeSpan.Zero, fadeInDuration.Value, null, null);
                    }
                    else
                    {
                        _volumeAnimation.Start(0.0f, Volume, TimeSpan.Zero, fadeInDuration.Value, null, null);
                    }
                }
                else
                {
                    _volumeAnimation.Stop();
                    MediaPlayer.Volume = Volume;
                }

                // _stopping was cleared above, so a song still fading out reads as Playing here; it
                // is kept when it is the song asked for, and any other song is started instead.
                if (State == MusicServiceState.Stopped || MediaPlayer.Queue.ActiveSong != mediaSong)
                {
                    MediaPlayer.IsRepeating = loop;
                    MediaPlayer.Play(mediaSong, startPosition);
                }
                else if (State == MusicServiceState.Paused)
                {
                    MediaPlayer.Resume();
                }

                /* Hold the song until it actually finishes playing then release it so its lifetime is managed as tightly as possible. */
                _song = song;
            }
            else
            {
                /* When disabling, give the music a brief chance to fadeout nicely. */
                Stop(TimeSpan.FromMilliseconds(1500));
            }
        }

        public void Stop(TimeSpan? fadeOutDuration = null)
        {
            // Cleared at once, so IsPlaying() is false even while a fade-out is still audible.
            _song = null;

            if (fadeOutDuration.HasValue)
            {
                _stopping = true;
                _volumeAnimation.EasingFunction.EasingMode = EasingMode.EaseOut;
                // The player stops only when the fade reaches 0; until then State reports
                // Stopping.
                _volumeAnimation.Start(Volume, 0.0f, TimeSpan.Zero, fadeOutDuration.Value, () => { MediaPlayer.Stop(); _stopping = false; }, null);
            }
            else
            {
                _volumeAnimation.Stop();
                MediaPlayer.Stop();
                _stopping = false;
            }
        }

        public void Pause()
        {
            MediaPlayer.Pause();
        }

        public void Resume()
        {
            MediaPlayer.Resume();
        }

        /// <summary>
        /// Ducks the current or future volume of music. This shouldn't be used for playing music in games (non-menus) because of the fixed ducked volume.
        /// </summary>
        /// <remarks>Be sure to call Duck(false) after music should play at normal volume again, else MusicService won't know to switch back to normal volume.</remarks>
        public void Duck(bool duck)
        {
            _volumeAnimation.Stop();
            _ducked = duck;
            if (duck)
            {
                MediaPlayer.Volume = DuckedVolume;
            }
            else
            {
                MediaPlayer.Volume = Volume;
            }
        }

        public MusicServiceState State
        {
            get
            {
                // Stopping takes precedence over whatever the player reports during a fade-out.
                if (_stopping)
                {
                    return MusicServiceState.Stopping;
                }

                if (MediaState.Playing == MediaPlayer.State)
                {
                    return MusicServiceState.Playing;
                }
                else if (MediaState.Paused == MediaPlayer.State)
                {
                    return MusicServiceState.Paused;
                }
                else
                {
                    return MusicServiceState.Stopped;
                }
            }
        }

        public bool IsRepeating
        {
            get { return MediaPlayer.IsRepeating; }
        }

        /// <summary>
        /// Must run every frame for fades to advance; without it the volume stays where the last
        /// frame left it.
        /// </summary>
        internal void Update(GameTime gameTime)
        {
            /* If the volume animation is running, then clobber the volume, else attempt to set the media player volume instead if it accidentally changed. */
            if (_volumeAnimation.IsRunning)
            {
                _volumeAnimation.Update(gameTime);
                MediaPlayer.Volume = _volumeAnimation.Value;
            }
            else
            {
                // With no fade running, the player is set back to full or ducked volume whenever its volume
                // differs.
                var targetVolume = _ducked ? DuckedVolume : Volume;
                if (MediaPlayer.Volume != targetVolume)
                {
                    MediaPlayer.Volume = targetVolume;
                }
            }
        }
    }
}
