/*
 * Wraps a compiled effect as an asset that loads once through the content manager, and on Unload
 * is disposed and dropped from the cache. EffectInstance is a thin handle that reads the asset's
 * current effect on each access, so handles made before a reload see the new effect.
 */
using System;
using Microsoft.Xna.Framework.Graphics;

namespace NorreTo.Game
{
  public class EffectAsset : Asset
  {
    internal EffectAsset(AssetManager assetManager, string name, bool overridesColorParameter)
      : base(assetManager, name, null)
    {
      this.OverridesColorParameter = overridesColorParameter;
    }

    public bool OverridesColorParameter { get; private set; }

    Effect _effect;
    internal Effect InternalEffect
    {
      get { return this._effect; }
    }

    public virtual EffectInstance CreateInstance()
    {
      return new EffectInstance(this);
    }

    internal override void Load(CustomContentManager contentManager)
    {
      // Loads only while nothing is held, so repeated Load calls reuse one effect.
      if (this._effect == null)
      {
        this._effect = contentManager.Load<Effect>(this);
      }
    }

    public override void Unload()
    {
      var effect = this._effect;
      if (effect != null)
      {
        effect.Dispose();
        this._effect = null;
        this.ContentManager.Unload(this.Name);
      }
    }
  }

  public class EffectInstance
  {
    readonly EffectAsset _effect;

    public EffectInstance(EffectAsset effect)
    {
      if (effect == null)
      {
        throw new ArgumentNullException("effect");
      }
      this._effect = effect;
    }

    internal Effect InternalEffect
    {
      get { return this._effect.InternalEffect; }
    }

    public bool OverridesColorParameter
    {
      get { return this._effect.OverridesColorParameter; }
    }

    public virtual void Begin() {}
  }
}
