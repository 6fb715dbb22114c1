using Microsoft.Xna.Framework;

namespace NorreTo.Game
{
  /// <summary>
  /// Base of every asset the AssetManager keeps: a named piece of content that loads through the
  /// manager's content manager and may be localized.
  /// </summary>
  public abstract class Asset
  {
    internal Asset(AssetManager assetManager, string name)
      : this(assetManager, name, null)
    {
    }

    /// <summary>
    /// The instance suffix keeps the key unique when several assets share one content name (a
    /// sound and its instances).
    /// </summary>
    internal Asset(AssetManager assetManager, string name, string instance)
    {
      this.AssetManager = assetManager;
      this.Name = name;
      this.Key = instance == null ? name : string.Concat(name, "#", instance);
      this.FallbackToDefaultCulture = true;
    }

    public AssetManager AssetManager { get; private set; }

    internal CustomContentManager ContentManager
    {
      get { return this.AssetManager?.ContentManager; }
    }

    public string Name { get; private set; }

    /// <summary>
    /// The name the manager files the asset under.
    /// </summary>
    internal string Key { get; private set; }

    /// <summary>
    /// A localized asset is loaded as "name.xx" for a language other than the default.
    /// </summary>
    public bool IsLocalized { get; internal set; }

    /// <summary>
    /// Whether a localized asset with no file for the current language loads the default one.
    /// </summary>
    public bool FallbackToDefaultCulture { get; internal set; }

    public virtual bool RegisterForUpdate
    {
      get { return false; }
    }

    internal virtual bool IsLoaded
    {
      get { return this.ContentManager != null && this.ContentManager.IsLoaded(this); }
    }

    public virtual void Load()
    {
      this.Load(this.ContentManager);
    }

    internal virtual void Load(CustomContentManager contentManager)
    {
    }

    public virtual void Unload()
    {
    }

    internal virtual void Update(GameTime gameTime)
    {
    }
  }
}
