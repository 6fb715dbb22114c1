/*
 * Plays a sound through pools of reusable instances and can fade them out. A root asset loads
 * either an ordinary SoundEffect, played through pooled instances, or, when dynamic, decodes the
 * file itself into a LoopingSoundEffect played through looping instances. CreateInstance makes
 * children that share the root's loaded sound but keep their own pools, volume and fade. Stop with
 * a duration marks playing instances as fading; Update then lowers their volume each frame until
 * the fade's callback stops them.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;

namespace NorreTo.Game
{
  public class SoundEffectAsset : Asset
  {
    /// <summary>
    /// Starting value for MaxInstanceCount, which decides when GetInstance stops creating instances
    /// and recycles the oldest one instead.
    /// </summary>
    const int DefaultSoundEffectMaxInstanceCount = 16;


    SoundEffect _soundEffect;
    List<SoundEffectInstance> _instances;

    LoopingSoundEffect _loopingSoundEffect;
    List<LoopingSoundEffectInstance> _loopingInstances;

    /// <summary>
    /// Instances fading out, kept from reuse until the fade ends. Looping instances are tracked by
    /// their underlying dynamic instance.
    /// </summary>
    HashSet<SoundEffectInstance> _fadingInstances;
    /// <summary>
    /// Runs from 1 to 0 over a Stop duration. Its value scales the fading volume, and its
    /// completion callback stops the instances.
    /// </summary>
    FloatAnimation _fadeAnimation;

    internal const float DefaultVolume = 1;
    /// <summary>
    /// Guards the fading set and the volume writes shared by Stop, SetVolume, StopFading, Update
    /// and Unload.
    /// </summary>
    readonly object _syncObject = new object();

    SoundEffectAsset _parent;
    TimeSpan _duration;
    /// <summary>
    /// The last volume given to Play or SetVolume. It is applied to each instance handed out and is
    /// the base of any fade.
    /// </summary>
    float _volume;
    int _maxInstanceCount = DefaultSoundEffectMaxInstanceCount;

    internal SoundEffectAsset(AssetManager assetManager, string name, bool isDynamic)
      : this(assetManager, name, null, null)
    {
      this.IsDynamic = isDynamic;
    }

    internal SoundEffectAsset(AssetManager assetManager, string name, AudioMarker loopStart, AudioMarker loopEnd)
      : this(assetManager, name, null, null)
    {
      this.LoopStart = loopStart;
      this.LoopEnd = loopEnd;
      // Counts as dynamic only when the intro marker has both a nonzero sample and a nonzero
      // sample rate. Otherwise the sound loads as an ordinary effect and the markers go unused.
      this.IsDynamic = loopStart.Sample != 0 && loopStart.SampleRate != 0;
    }

    AudioMarker LoopStart;
    AudioMarker LoopEnd;

    bool IsDynamic;

    SoundEffectAsset(AssetManager assetManager, string name, string instance, SoundEffectAsset parent)
      : base(assetManager, name, instance)
    {
      this._instances = new List<SoundEffectInstance>(10);
      this._loopingInstances = new List<LoopingSoundEffectInstance>(10);
      this._fadingInstances = new HashSet<SoundEffectInstance>();
      this._fadeAnimation = new FloatAnimation(new CubicEase
                                               {
                                                 EasingMode = EasingMode.EaseOut,
                                               });
      this._parent = parent;
    }

    public SoundEffectAsset CreateInstance()
    {
      // Each child gets a random hex GUID as its instance name. It is registered only for updates,
      // not in either dictionary, so LoadContent and UnloadContent do not reach it.
      var instance = new SoundEffectAsset(this.AssetManager, this.Name, Guid.NewGuid().ToString("N"), this);
      this.AssetManager.RegisterAssetForUpdate(instance);
      return instance;
    }

    /// <summary>
    /// Reuses the first stopped instance that is not fading. Failing that, it creates one from the
    /// root's SoundEffect while the pool is within MaxInstanceCount, and beyond that it stops the
    /// oldest instance, moves it to the end and hands it out.
    /// </summary>
    SoundEffectInstance GetInstance()
    {
      SoundEffectInstance instance = null;

      if (this._instances.Count > 0)
      {
        foreach (var soundEffectInstance in this._instances)
        {
          if (soundEffectInstance.State == SoundState.Stopped &&
              !this._fadingInstances.Contains(soundEffectInstance))
          {
            instance = soundEffectInstance;
            break;
          }
        }
      }

      if (instance == null)
      {
        if (this._instances.Count <= this._maxInstanceCount)
        {
          if (this._parent != null)
          {
            instance = this._parent._soundEffect.CreateInstance();
          }
          else
          {
            instance = this._soundEffect.CreateInstance();
          }
          this._instances.Add(instance);

          Diagnostics.Trace.Write(2881591280u,
                                  "Created new sound effect instance [{0} '{1}']", this._instances.Count, this.Name);
        }
        else
        {
          Diagnostics.Trace.Write(2881591281u,
                                  "Forcibly recycling sound effect instance [{0} '{1}']", this._instances.Count,
                                  this.Name);
          instance = this._instances[0];
          this._instances.RemoveAt(0);
          // Taking it out of the fading set keeps a running fade's callback from stopping it after
          // reuse.
          this._fadingInstances.Remove(instance);
          instance.Stop();
          this._instances.Add(instance);
        }
      }

      instance.Volume = this._volume;

      return instance;
    }

    /// <summary>
    /// Follows the same reuse rule as GetInstance, but the looping pool has no size limit.
    /// </summary>
    LoopingSoundEffectInstance GetLoopingInstance()
    {
      LoopingSoundEffectInstance instance = null;

      if (this._loopingInstances.Count > 0)
      {
        foreach (LoopingSoundEffectInstance soundEffectInstance in this._loopingInstances)
        {
          if (soundEffectInstance.State == SoundState.Stopped &&
              !this._fadingInstances.Contains(soundEffectInstance.DynamicSoundEffectInstance))
          {
            instance = soundEffectInstance;
            break;
          }
        }
      }

      if (instance == null)
      {
        if (this._parent != null)
        {
          instance = this._parent._loopingSoundEffect.CreateInstance();
        }
        else
        {
          instance = this._loopingSoundEffect.CreateInstance();
        }
        this._loopingInstances.Add(instance);

        Diagnostics.Trace.Write(2881591281u,
                                "Created new looping sound effect instance [{0}]", this._loopingInstances.Count,
                                this.Name);
      }

      instance.Volume = this._volume;

      return instance;
    }

    public int MaxInstanceCount
    {
      get { return this._maxInstanceCount; }
      set
      {
        if (value < 1)
        {
          throw new ArgumentOutOfRangeException("value");
        }
        this._maxInstanceCount = value;
      }
    }

    public TimeSpan Duration
    {
      get { return this._parent != null ? this._parent.Duration : this._duration; }
    }

    /// <summary>
    /// True if any pooled or looping instance is playing or paused; fading instances count as
    /// playing.
    /// </summary>
    public bool IsPlaying
    {
      get
      {
        var isPlaying = false;

        if (this._instances.Count > 0)
        {
          foreach (var instance in this._instances)
          {
            if (instance.State != SoundState.Stopped)
            {
              isPlaying = true;
              break;
            }
          }
        }

        if (this._loopingInstances.Count > 0)
        {
          foreach (var instance in this._loopingInstances)
          {
            if (instance.State != SoundState.Stopped)
            {
              isPlaying = true;
              break;
            }
          }
        }

        return isPlaying;
      }
    }

    public bool IsFading
    {
      get { return this._fadingInstances.Count > 0; }
    }

    /// <summary>
    /// Only the looping path honours fromPosition; the pooled path throws for any nonzero position.
    /// A play refused by the platform's instance limit is logged with the pool counts and not
    /// rethrown.
    /// </summary>
    internal void Play(float volume = DefaultVolume, bool loop = false, TimeSpan fromPosition = default(TimeSpan))
    {
      this._volume = volume;

      // A child has no SoundEffect of its own, so it takes the pooled path only when its parent
      // has one, and the looping path when the parent is dynamic.
      if (this._soundEffect != null || (this._parent != null && this._parent._soundEffect != null))
      {
        var instance = this.GetInstance();

        if (instance != null)
        {
          if (fromPosition != TimeSpan.Zero)
          {
            throw new NotSupportedException();
          }
          instance.IsLooped = loop;
          instance.Volume = volume;
          try
          {
            instance.Play();
          }
          catch (InstancePlayLimitException ex)
          {
            int logId = 1069661488;
            Diagnostics.Trace.Write(
              (uint) logId,
              $"{this.Name} {this._instances?.Count ?? 0} {this._fadingInstances?.Count ?? 0} {this._loopingInstances?.Count ?? 0}",
              ex);
          }
        }
      }
      else if (this._loopingSoundEffect != null || (this._parent != null && this._parent._loopingSoundEffect != null))
      {
        var loopingInstance = this.GetLoopingInstance();

        if (loopingInstance != null)
        {
          loopingInstance.Volume = volume;
          try
          {
            loopingInstance.Play(fromPosition);
          }
          catch (InstancePlayLimitException ex)
          {
            int logId = 1069661489;
            Diagnostics.Trace.Write(
              (uint) logId,
              $"{this.Name} {this._instances?.Count ?? 0} {this._fadingInstances?.Count ?? 0} {this._loopingInstances?.Count ?? 0}",
              ex);
          }
        }
      }
    }

    /// <summary>
    /// A zero duration stops everything at once and abandons any fade. Otherwise playing instances
    /// join the fade, paused ones stop at once, and stopped ones are left alone.
    /// </summary>
    internal void Stop(TimeSpan duration)
    {
      if (this._instances.Count == 0 && this._loopingInstances.Count == 0)
      {
        return;
      }

      if (duration == TimeSpan.Zero)
      {
        foreach (var instance in this._instances)
        {
          instance.Stop();
        }

        foreach (var instance in this._loopingInstances)
        {
          instance.Stop();
        }

        this._fadingInstances.Clear();
      }
      else
      {
        lock (this._syncObject)
        {
          foreach (var instance in this._instances)
          {
            if (instance.State == SoundState.Playing)
            {
              this._fadingInstances.Add(instance);
            }
            else if (instance.State == SoundState.Paused)
            {
              instance.Stop();
            }
          }

          foreach (var instance in this._loopingInstances)
          {
            if (instance.State == SoundState.Playing)
            {
              this._fadingInstances.Add(instance.DynamicSoundEffectInstance);
            }
            else if (instance.State == SoundState.Paused)
            {
              instance.Stop();
            }
          }

          // A running fade is not restarted: instances added during it end with it, so they may
          // fade for less than the requested duration.
          if (this._fadingInstances.Count > 0 && !this._fadeAnimation.IsRunning)
          {
            this._fadeAnimation.Start(1, 0, TimeSpan.Zero, duration, this.StopFading, null);
          }
        }
      }
    }

    /// <summary>
    /// The value is also stored, so instances handed out later and the base of a running fade use
    /// it.
    /// </summary>
    public void SetVolume(float volume)
    {
      lock (this._syncObject)
      {
        this._volume = volume;
        foreach (var instance in this._instances)
        {
          instance.Volume = volume;
        }

        foreach (var instance in this._loopingInstances)
        {
          instance.Volume = volume;
        }
      }
    }

    /// <summary>
    /// Pitch is not stored, so only instances already in the pools change.
    /// </summary>
    public void SetPitch(float pitch)
    {
      lock (this._syncObject)
      {
        foreach (var instance in this._instances)
        {
          instance.Pitch = pitch;
        }

        foreach (var instance in this._loopingInstances)
        {
          instance.Pitch = pitch;
        }
      }
    }

    /// <summary>
    /// Fade completion callback: stops each faded instance and frees it for reuse.
    /// </summary>
    void StopFading()
    {
      lock (this._syncObject)
      {
        foreach (var instance in this._fadingInstances)
        {
          instance.Stop();
        }
        this._fadingInstances.Clear();
      }
    }

    internal override void Load(CustomContentManager contentManager)
    {
      if (this._parent == null)
      {
        // Reads the compiled .xnb file straight from the content root, outside the cache and
        // localization, converts the audio to 16-bit PCM and builds the looping sound. Unset
        // markers take sample 0 and the loop length the loader returns. Example: 88200 samples at
        // 44100 Hz gives 2 seconds.
        if (this.IsDynamic)
        {
          WaveAudioFormat format;
          byte[] audioData;
          int loopLength;
          SoundEffectLoader.LoadFromXnb(System.IO.Path.Combine(this.ContentManager.RootDirectory, this.Name) + ".xnb",
                                        out format, out audioData, out loopLength);
          WaveAudioFormat convertedFormat;
          byte[] convertedData;
          SoundEffectLoader.ConvertWaveToPcm16(format, audioData, out convertedFormat, out convertedData);
          if (this.LoopStart.SampleRate == 0)
          {
            this.LoopStart = AudioMarker.Create(0, format.SampleRate);
          }
          if (this.LoopEnd.SampleRate == 0)
          {
            this.LoopEnd = AudioMarker.Create(loopLength, format.SampleRate);
          }
          this._loopingSoundEffect = new LoopingSoundEffect(convertedFormat, convertedData, this.LoopStart, this.LoopEnd);

          this._duration = TimeSpan.FromSeconds(loopLength / (double)format.SampleRate);
        }
        else
        {
          if (this._soundEffect == null)
          {
            this._soundEffect = contentManager.Load<SoundEffect>(this);
            this._duration = this._soundEffect.Duration;
          }
        }
      }
    }

    /// <summary>
    /// Clears the fading set first, so a fade that ends later stops nothing. Only a root has a
    /// SoundEffect to dispose and drop from the cache; a child frees just its own instances.
    /// </summary>
    public override void Unload()
    {
      lock (this._syncObject)
      {
        this._fadingInstances.Clear();
      }

      foreach (var instance in this._instances)
      {
        instance.Dispose();
      }
      this._instances.Clear();

      foreach (var instance in this._loopingInstances)
      {
        instance.Dispose();
      }
      this._loopingInstances.Clear();

      var soundEffect = this._soundEffect;
      if (soundEffect != null)
      {
        soundEffect.Dispose();
        this._soundEffect = null;
        this.ContentManager.Unload(this.Name);
      }
    }

    /// <summary>
    /// Always true, so every sound asset added to the manager gets per-frame updates.
    /// </summary>
    public override bool RegisterForUpdate
    {
      get { return true; }
    }

    /// <summary>
    /// While the fade runs, each fading instance plays at the stored volume times the animation
    /// value: a volume of 0.8 and a value of 0.25 give 0.2.
    /// </summary>
    internal override void Update(GameTime gameTime)
    {
      base.Update(gameTime);

      if (this._fadeAnimation.IsRunning)
      {
        this._fadeAnimation.Update(gameTime);
        if (this._fadingInstances.Count > 0)
        {
          lock (this._syncObject)
          {
            foreach (var instance in this._fadingInstances)
            {
              instance.Volume = this._volume*this._fadeAnimation.Value;
            }
          }
        }
      }
    }
  }
}
