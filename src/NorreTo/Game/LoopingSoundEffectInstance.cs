/*
 * Plays a looping section of a LoopingSoundEffect by streaming its sample data into a
 * DynamicSoundEffectInstance. The constructor subscribes to BufferNeeded. Play sets the start
 * offset from a time. Each BufferNeeded call then submits chunks from that offset up to LoopEnd
 * and wraps back to LoopStart, so playback keeps going until Stop or Dispose.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;

using NorreTo.Diagnostics;

namespace NorreTo.Game
{
    /// <summary>
    /// Simulates a <see cref="SoundEffectInstance"/> that loops over a portion of a sound effect.
    /// For the Android platform it is dynamic instead of static in nature to create the looping effect. 
    /// </summary>
    internal sealed class LoopingSoundEffectInstance : IDisposable
    {
        private LoopingSoundEffect _soundEffect;
        private DynamicSoundEffectInstance _instance;
        /// <summary>
        /// Offset into the sound effect's Data for the next submitted chunk; it moves from the Play
        /// start point toward LoopEnd, then cycles between LoopStart and LoopEnd.
        /// </summary>
        private int _bufferPosition;

        internal LoopingSoundEffectInstance(LoopingSoundEffect soundEffect)
        {
            _soundEffect = soundEffect;
            _instance = new DynamicSoundEffectInstance(_soundEffect.SampleRate, _soundEffect.Channels);
            _bufferPosition = 0;
            _instance.BufferNeeded += Instance_BufferNeeded;
        }

        public SoundState State
        {
            get { return _instance.State; }
        }

        public float Volume
        {
            get { return _instance.Volume; }
            set { _instance.Volume = value; }
        }

        public float Pitch
        {
            get { return _instance.Pitch; }
            set { _instance.Pitch = value; }
        }

        internal DynamicSoundEffectInstance DynamicSoundEffectInstance
        {
            get { return _instance; }
        }

        public void Play(TimeSpan fromTime)
        {
            _bufferPosition = _soundEffect.GetBufferPosition(fromTime);
            try
            {
                _instance.Play();
            }
            catch (InstancePlayLimitException ex)
            {
                // A play-limit failure is traced and swallowed, so Play returns normally instead
                // of throwing.
                Trace.Write(0x3FC1BD31, ex);
            }
        }

        public void Stop()
        {
            _instance.Stop();
        }

        public void Dispose()
        {
            _instance.Dispose();
        }

        private void Instance_BufferNeeded(object sender, EventArgs e)
        {
            // Tops the queue up to three pending buffers each time the event fires.
            while (_instance.PendingBufferCount < 3)
            {
                // Chunks are capped at BufferSize; with LoopEnd 10000, position 9000 and
                // BufferSize 4096, 1000 samples are submitted and the position then wraps.
                int count = _soundEffect.LoopEnd - _bufferPosition;
                if (count > _soundEffect.BufferSize)
                {
                    count = _soundEffect.BufferSize;
                }

                _instance.SubmitBuffer(_soundEffect.Data, _bufferPosition, count);
                _bufferPosition += count;
                if (_bufferPosition >= _soundEffect.LoopEnd)
                {
                    _bufferPosition = _soundEffect.LoopStart;
                }
            }
        }
    }
}
