/*
 * Keeps the game's registry of assets and the content manager that reads them. Assets created by
 * the Add methods go into one of two dictionaries keyed by asset key. LoadContent loads only the
 * preload dictionary, and UnloadContent releases both. Assets that want per-frame work also go
 * into a list that Update walks. Loads by asset name go through CustomContentManager, which can
 * try a culture-specific file first and caches the result under the plain name so later lookups
 * and unloads find it.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;
using IOPath = System.IO.Path;
using XnaTitleContainer = Microsoft.Xna.Framework.TitleContainer;

namespace NorreTo.Game
{
  /// <summary>
  /// Only one instance may exist per process: InternalCreate checks a static flag, and the
  /// constructor is private.
  /// </summary>
  public sealed class AssetManager
  {
    /// <summary>
    /// Set by the first InternalCreate and never reset, so a second call fails even after the first
    /// manager is gone.
    /// </summary>
    static bool WasInstanceCreated;

    GameBase _game;
    /// <summary>
    /// Assets that LoadContent loads in one pass, keyed by Asset.Key.
    /// </summary>
    Dictionary<string, Asset> _preloadAssets;
    /// <summary>
    /// LoadContent skips these, but UnloadContent still releases them.
    /// </summary>
    Dictionary<string, Asset> _onDemandAssets;
    /// <summary>
    /// Holds the assets whose RegisterForUpdate is true, plus sound children registered directly,
    /// kept in the order they were added.
    /// </summary>
    List<Asset> _updatableAssets;

    internal readonly CustomContentManager ContentManager;

    AssetManager(GameBase game)
    {
      if (game == null)
      {
        throw new ArgumentNullException("game");
      }
      this._game = game;

      this._preloadAssets = new Dictionary<string, Asset>();
      this._onDemandAssets = new Dictionary<string, Asset>();
      this._updatableAssets = new List<Asset>();

      // Takes the game's services and content root, so asset names resolve against the same folder
      // as game.Content.
      this.ContentManager = new CustomContentManager(game);
    }

    internal static AssetManager InternalCreate(GameBase game)
    {
      if (WasInstanceCreated)
      {
        throw new NotSupportedException("Multiple asset manager instances are not supported.");
      }
      else
      {
        WasInstanceCreated = true;
        return new AssetManager(game);
      }
    }

    internal GameBase Game
    {
      get { return this._game; }
    }

    /// <summary>
    /// When CultureInfo has this same two-letter language, localized assets load under their plain
    /// name.
    /// </summary>
    internal CultureInfo DefaultCultureInfo
    {
      get { return this.ContentManager.DefaultCultureInfo; }
      set { this.ContentManager.DefaultCultureInfo = value; }
    }

    /// <summary>
    /// When this is set to a different language from the default, localized assets first try a file
    /// with the two-letter code appended.
    /// </summary>
    internal CultureInfo CultureInfo
    {
      get { return this.ContentManager.CultureInfo; }
      set { this.ContentManager.CultureInfo = value; }
    }

    public Stream OpenContentStream(string path)
    {
      // Joins the path to the content root, so "ui/logo.png" is opened as
      // RootDirectory/ui/logo.png through the title container rather than the content pipeline.
      return XnaTitleContainer.OpenStream(IOPath.Combine(this.ContentManager.RootDirectory, path));
    }

    public TextureAsset LoadTexture(string path, string name = null)
    {
      using (var stream = OpenContentStream(path))
      {
        return LoadTexture(stream, name);
      }
    }

    public TextureAsset LoadTexture(Stream stream, string name = null)
    {
      if (stream == null)
      {
        throw new ArgumentNullException("stream");
      }

      // Decodes the image straight onto the graphics device, without the content cache or
      // localization. The asset is registered as on-demand so UnloadContent still reaches it.
      var texture = Texture2D.FromStream(this._game.GraphicsDevice, stream);
      var textureAsset = new TextureAsset(this, texture, TextureOwner.Self, name);
      AddAsset(textureAsset, preload: false);
      return textureAsset;
    }

    /// <summary>
    /// With generateMipmaps, a texture whose file has no mip levels gets them built when it loads.
    /// </summary>
    public TextureAsset AddTexture(string name, bool preload = true, bool generateMipmaps = false)
    {
      if (name == null)
      {
        throw new ArgumentNullException("name");
      }
      // Nothing is read here; a preload texture is read when LoadContent runs.
      var asset = new TextureAsset(this, name);
      asset.GenerateMipmaps = generateMipmaps;
      AddAsset(asset, preload);
      return asset;
    }

    public Scale9TextureAsset AddScale9Texture(string name, Size capSize, bool preload = true)
    {
      if (name == null)
      {
        throw new ArgumentNullException("name");
      }
      var asset = new Scale9TextureAsset(this, name, capSize);
      AddAsset(asset, preload);
      return asset;
    }

    public SpriteFontAsset AddSpriteFont(string name, bool preload = true)
    {
      if (name == null)
      {
        throw new ArgumentNullException("name");
      }
      var asset = new SpriteFontAsset(this, name);
      AddAsset(asset, preload);
      return asset;
    }

    public BitmapFontAsset AddBitmapFont(string name, bool preload = true)
    {
      if (name == null)
      {
        throw new ArgumentNullException("name");
      }
      var asset = new BitmapFontAsset(this, name, null);
      AddAsset(asset, preload);
      return asset;
    }

    /// <summary>
    /// The font's page textures are read by its reader; with generateMipmaps, pages whose files
    /// have no mip levels get them built when the font loads.
    /// </summary>
    public BitmapFontAsset AddBitmapFont(string name, BitmapFontEffectInstance effectInstance, bool preload = true, bool generateMipmaps = false)
    {
      if (name == null)
      {
        throw new ArgumentNullException("name");
      }
      if (effectInstance == null)
      {
        throw new ArgumentNullException("effectInstance");
      }
      var asset = new BitmapFontAsset(this, name, effectInstance);
      asset.GenerateMipmaps = generateMipmaps;
      AddAsset(asset, preload);
      return asset;
    }

    /// <summary>
    /// With dilateFontPercent, the instances' thickness is a percentage of the pixel range (a
    /// thickness of 10 with range 5 widens the glyphs by half a pixel of distance).
    /// </summary>
    public BitmapFontEffectAsset AddBitmapFontEffect(string name, bool preload = true, bool dilateFontPercent = false)
    {
      if (name == null)
      {
        throw new ArgumentNullException("name");
      }
      var asset = new BitmapFontEffectAsset(this, name);
      asset.DilateFontPercent = dilateFontPercent;
      AddAsset(asset, preload);
      return asset;
    }

    /// <summary>
    /// A background sound streams through the looping player over its whole length; a real-time
    /// sound is loaded with the other content at start, so it plays without delay, and any other
    /// loads on demand.
    /// </summary>
    public SoundEffectAsset AddSoundEffect(string name, bool isBackground = false, bool isRealTime = true)
    {
      if (name == null)
      {
        throw new ArgumentNullException("name");
      }
      var asset = new SoundEffectAsset(this, name, isBackground);
      AddAsset(asset, isRealTime);
      return asset;
    }

    /// <summary>
    /// The sound plays once up to the intro marker, then the part up to the loop marker repeats.
    /// </summary>
    public SoundEffectAsset AddSoundEffect(string name, AudioMarker intro, AudioMarker loop, bool isRealTime = true)
    {
      if (name == null)
      {
        throw new ArgumentNullException("name");
      }
      var asset = new SoundEffectAsset(this, name, intro, loop);
      AddAsset(asset, isRealTime);
      return asset;
    }

    public SongAsset AddSong(string name, bool preload = true)
    {
      if (name == null)
      {
        throw new ArgumentNullException("name");
      }
      var asset = new SongAsset(this, name);
      AddAsset(asset, preload);
      return asset;
    }

    public EffectAsset AddEffect(string name, bool overridesColorParameter = false, bool preload = true)
    {
      if (name == null)
      {
        throw new ArgumentNullException("name");
      }
      var asset = new EffectAsset(this, name, overridesColorParameter);
      AddAsset(asset, preload);
      return asset;
    }

    /// <summary>
    /// Returns false when the chosen dictionary already holds the key, and the existing entry is
    /// kept. The same key may sit in both dictionaries.
    /// </summary>
    internal bool AddAsset(Asset asset, bool preload)
    {
      bool added = false;
      if (preload)
      {
        if (!this._preloadAssets.ContainsKey(asset.Key))
        {
          this._preloadAssets.Add(asset.Key, asset);
          added = true;
        }
      }
      else
      {
        if (!this._onDemandAssets.ContainsKey(asset.Key))
        {
          this._onDemandAssets.Add(asset.Key, asset);
          added = true;
        }
      }
      // The asset itself decides whether it needs per-frame updates; sound effects always do.
      if (asset.RegisterForUpdate)
      {
        RegisterAssetForUpdate(asset);
      }
      return added;
    }

    internal void RegisterAssetForUpdate(Asset asset)
    {
      this._updatableAssets.Add(asset);
    }

    public void LoadContent()
    {
      foreach (var asset in this._preloadAssets.Values)
      {
        asset?.Load();
      }
    }

    public void UnloadContent()
    {
      foreach (var asset in this._preloadAssets.Values)
      {
        asset?.Unload();
      }
      foreach (var asset in this._onDemandAssets.Values)
      {
        asset?.Unload();
      }
    }

    /// <summary>
    /// Passes the frame's time to each asset in the update list, in registration order.
    /// </summary>
    internal void Update(GameTime gameTime)
    {
      foreach (var asset in this._updatableAssets)
      {
        asset?.Update(gameTime);
      }
    }
  }

  /// <summary>
  /// Adds culture-aware loading and per-asset cache removal on top of ContentManager. It works
  /// directly on the base LoadedAssets dictionary, using keys with forward slashes.
  /// </summary>
  internal sealed class CustomContentManager : ContentManager
  {
    internal CultureInfo DefaultCultureInfo;
    internal CultureInfo CultureInfo;

    public CustomContentManager(GameBase game)
      : base(game.Services, game.Content.RootDirectory)
    {
    }

    /// <summary>
    /// Compares only language codes, so en-US and en-GB count as the same culture; if either
    /// culture is unset this reports false.
    /// </summary>
    bool IsDefaultCulture
    {
      get
      {
        return this.CultureInfo != null && this.DefaultCultureInfo != null &&
               string.Equals(this.CultureInfo.TwoLetterISOLanguageName,
                             this.DefaultCultureInfo.TwoLetterISOLanguageName);
      }
    }

    /// <summary>
    /// Checks under the plain name, which is also where localized loads are stored.
    /// </summary>
    internal bool IsLoaded(Asset asset)
    {
      var key = GetAssetKey(asset.Name);
      return this.LoadedAssets.ContainsKey(key);
    }

    /// <summary>
    /// Example: with culture fr and default en, the asset "Menu/Title" first tries "Menu/Title.fr".
    /// If that file is missing, the plain file is loaded when FallbackToDefaultCulture is set;
    /// otherwise the default of T is returned. Non-localized assets, and the default language, go
    /// straight to the base loader.
    /// </summary>
    internal T Load<T>(Asset asset)
    {
      T value;
      if (asset.IsLocalized && this.CultureInfo != null && !IsDefaultCulture)
      {
        var originalKey = GetAssetKey(asset.Name);

        var localizedAssetName = string.Concat(asset.Name, ".", CultureInfo.TwoLetterISOLanguageName);
        var localizedKey = GetAssetKey(localizedAssetName);

        if (TryLoad(localizedAssetName, out value))
        {
          // Re-keys the value under the plain name and drops the ".fr" entry, so IsLoaded and
          // Unload work with the name the asset knows.
          this.LoadedAssets[originalKey] = value;
          this.LoadedAssets.Remove(localizedKey);
        }
        else if (asset.FallbackToDefaultCulture)
        {
          value = Load<T>(asset.Name);
        }
      }
      else
      {
        value = Load<T>(asset.Name);
      }
      return value;
    }

    /// <summary>
    /// A cached value of type T is returned without reading anything. Otherwise the base loader
    /// runs, and a ContentLoadException becomes false with default(T); other exceptions propagate.
    /// </summary>
    bool TryLoad<T>(string assetName, out T asset)
    {
      var key = GetAssetKey(assetName);
      {
        object loadedAsset;
        if (this.LoadedAssets.TryGetValue(key, out loadedAsset))
        {
          if (loadedAsset is T)
          {
            asset = ((T) loadedAsset);
            return true;
          }
        }
      }
      bool loaded;
      try
      {
        asset = Load<T>(assetName);
        loaded = true;
      }
      catch (ContentLoadException)
      {
        asset = default(T);
        loaded = false;
      }
      if (!loaded)
      {
        // Leaves no cache entry under the name after a failed load.
        this.LoadedAssets.Remove(key);
      }
      return loaded;
    }

    /// <summary>
    /// Only forgets the cache entry; disposing the object is left to the caller, as EffectAsset and
    /// SoundEffectAsset do first. A later Load reads the file again.
    /// </summary>
    public void Unload(string assetName)
    {
      var assetKey = GetAssetKey(assetName);
      this.LoadedAssets.Remove(assetKey);
    }

    /// <summary>
    /// "ui\font" and "ui/font" share one cache entry.
    /// </summary>
    string GetAssetKey(string assetName)
    {
      return assetName.Replace('\\', '/');
    }
  }
}
