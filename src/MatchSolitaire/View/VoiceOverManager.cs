using System;
using System.Collections.Generic;
using NorreTo.Diagnostics;
using NorreTo.Game;

namespace MatchSolitaire.View
{
    /// <summary>
    /// The tutorial voice-over clips, one per key. Clips are localized: each loads the current
    /// culture's recording, or the default one when there is none, and LoadContent after a locale
    /// change picks up the new language. Only one clip plays at a time.
    /// </summary>
    public sealed class VoiceOverManager
    {
        private readonly AssetManager _assetManager;
        private readonly Dictionary<VoiceOverKey, SoundEffectAsset> _clips = new Dictionary<VoiceOverKey, SoundEffectAsset>();
        private SoundEffectAsset _playingClip;

        public VoiceOverManager(AssetManager assetManager)
        {
            _assetManager = assetManager ?? throw new ArgumentNullException(nameof(assetManager));
        }

        /// <summary>
        /// Registers the clip without loading it; LoadContent loads it.
        /// </summary>
        public void Add(VoiceOverKey key, string assetPath)
        {
            var clip = _assetManager.AddSoundEffect(assetPath, isBackground: false, isRealTime: false);
            clip.IsLocalized = true;
            clip.FallbackToDefaultCulture = true;
            _clips[key] = clip;
        }

        public void LoadContent()
        {
            foreach (var clip in _clips.Values)
            {
                try
                {
                    clip.Load();
                }
                catch (Exception ex)
                {
                    // A missing recording only silences its own line of the tutorial.
                    Trace.Write(2917365301u, "Voice-over {0} not loaded: {1}", clip.Name, ex.Message);
                }
            }
        }

        public void UnloadContent()
        {
            _playingClip = null;

            foreach (var clip in _clips.Values)
            {
                clip.Unload();
            }
        }

        /// <summary>
        /// Stops the clip still playing, then plays the one for the key.
        /// </summary>
        public void Play(VoiceOverKey key)
        {
            if (_playingClip != null && _playingClip.IsPlaying)
            {
                SoundService.Instance.Stop(_playingClip, TimeSpan.Zero);
            }

            _playingClip = null;

            if (key == VoiceOverKey.None || !_clips.TryGetValue(key, out var clip))
                return;

            _playingClip = clip;
            SoundService.Instance.Play(clip);
        }
    }
}
