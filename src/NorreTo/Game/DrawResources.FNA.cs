namespace NorreTo.Game;

using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

/// <summary>
/// Holds one lazily created 1x1 white texture shared through Shared; callers tint it and stretch it
/// to draw solid rectangles and lines.
/// </summary>
internal sealed class DrawResources
{
    private Texture2D _singleWhitePixel;

    /// <summary>
    ///   Prevents a default instance of the <see cref="DrawResources"/> class from being created.
    /// </summary>
    private DrawResources()
    {
    }

    /// <summary>
    ///   Shared, global instance of the <see cref="DrawResources" /> class.
    /// </summary>
    internal static readonly DrawResources Shared = new DrawResources();

    /// <summary>
    ///   Gets a single white pixel as a <see cref="Texture2D" />.
    /// </summary>
    internal Texture2D SingleWhitePixel => _singleWhitePixel;

    /// <summary>
    ///   Loads resources.
    /// </summary>
    /// <param name="graphicsDevice">Instance of <see cref="GraphicsDevice" />.</param>
    internal void LoadContent(GraphicsDevice graphicsDevice)
    {
        if (graphicsDevice is null)
        {
            throw new ArgumentNullException(nameof(graphicsDevice));
        }

        // Reloading keeps a live texture and rebuilds one only after UnloadContent or an external
        // Dispose, so calling LoadContent twice is harmless.
        if (_singleWhitePixel is null || _singleWhitePixel.IsDisposed)
        {
            _singleWhitePixel = new Texture2D(graphicsDevice, 1, 1);
            _singleWhitePixel.SetData(new Color[] { Color.White });
        }
    }

    /// <summary>
    ///   Unloads resources.
    /// </summary>
    internal void UnloadContent()
    {
        if (_singleWhitePixel is not null)
        {
            _singleWhitePixel.Dispose();
            // Cleared so SingleWhitePixel returns null after unload instead of a disposed texture,
            // and a later LoadContent recreates it.
            _singleWhitePixel = null;
        }
    }
}
