/*
 * Holds a media Song loaded once through the content manager. Unload drops the reference and the
 * cache entry without disposing the song. Duration reads the loaded song, so Load must have run
 * first.
 */
using System;
using Microsoft.Xna.Framework.Media;

namespace NorreTo.Game
{
  public class SongAsset : Asset
  {
    Song _song;

    internal SongAsset(AssetManager assetManager, string name)
      : base(assetManager, name, null)
    {
    }

    internal Song Song
    {
      get { return this._song; }
    }

    public TimeSpan Duration
    {
      get { return this._song.Duration; }
    }

    internal override void Load(CustomContentManager contentManager)
    {
      if(null==this._song)
      {
        this._song = contentManager.Load<Song>(this);
      }
    }

    public override void Unload()
    {
      var song = this._song;
      if(null!=song)
      {
        this._song = null;
        this.ContentManager.Unload(this.Name);
      }
    }
  }
}
