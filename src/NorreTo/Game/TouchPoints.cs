/*
 * Keeps a set of touch indicators keyed by caller-supplied ints and draws them all with one shared
 * texture while Show has enabled them. Entries are set through the indexer. Remove only starts a
 * shrink animation, and Update drops the entry once that animation marks it dead. Hide turns off
 * both Update and Draw but leaves existing entries in the dictionary.
 */
namespace NorreTo.Game;

using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

public sealed class TouchPoints
{
    private readonly Dictionary<int, TouchPoint> _touchPoints = new();

    // Reuse this to avoid unnecessary garbage collection later on...
    private readonly List<int> _deadTouchPointKeys = [];

    private bool _touchPointsEnabled = false;
    private Texture2D? _touchPointTexture;
    private Vector2 _touchPointTextureOrigin;
    private Rectangle? _touchPointSourceRectangle;
    private Color _touchPointColor;

    public void Show(TextureAsset touchPointTexture)
    {
        Show(touchPointTexture, Color.White, Origin.Center);
    }

    public void Show(TextureAsset touchPointTexture, Color color, Origin origin)
    {
        if (touchPointTexture == null) {
            throw new ArgumentNullException(nameof(touchPointTexture));
        }
        Texture2D? texture = touchPointTexture.Texture2D;
        // An asset without a loaded Texture2D disables touch points instead of throwing.
        if (texture != null) {
            _touchPointsEnabled = true;
            _touchPointTexture = texture;
            _touchPointSourceRectangle = touchPointTexture.SourceRectangle;
            // When the asset is a region of a larger texture, the origin is based on the region's
            // size; otherwise it uses the full texture.
            if (touchPointTexture.SourceRectangle != null) {
                _touchPointTextureOrigin = new Vector2(touchPointTexture.SourceRectangle.Value.Width * origin.X, touchPointTexture.SourceRectangle.Value.Height * origin.Y);
            }
            else {
                _touchPointTextureOrigin = new Vector2(texture.Width * origin.X, texture.Height * origin.Y);
            }
            _touchPointColor = color;
        }
        else {
            _touchPointsEnabled = false;
        }
    }

    public void Hide()
    {
        _touchPointsEnabled = false;
        _touchPointTexture = null;
    }

    internal bool Enabled => _touchPointsEnabled;

    internal int Count => _touchPoints.Count;

    internal TouchPoint? this[int key] {
        get => _touchPoints[key];
        set => _touchPoints[key] = value!;
    }

    internal bool TryGetValue(int key, out TouchPoint? value)
    {
        return _touchPoints.TryGetValue(key, out value);
    }

    internal void Remove(int key)
    {
        if (_touchPoints.TryGetValue(key, out TouchPoint? value)) {
            value!.FadeOut(); // The actual removal will be done when the node is no longer visible.
        }
    }

    internal void Update(GameTime gameTime)
    {
        // While disabled, entries are not animated, so fade-outs pause and dead entries stay until
        // touch points are enabled again.
        if (!_touchPointsEnabled || _touchPoints.Count == 0) {
            return;
        }
        // Remove dead nodes.
        _deadTouchPointKeys.Clear();
        foreach (KeyValuePair<int, TouchPoint?> item in _touchPoints) {
            TouchPoint? node = item.Value;
            if (node!.IsDead) {
                _deadTouchPointKeys.Add(item.Key);
            }
            else {
                node?.Update(gameTime);
            }
        }
        // Dead keys are removed after the loop because a Dictionary cannot be changed while it is
        // being enumerated.
        foreach (int key in _deadTouchPointKeys) {
            _touchPoints.Remove(key);
        }
    }

    internal void Draw(SpriteBatch spriteBatch, Vector2 scale)
    {
        if (!_touchPointsEnabled) {
            return;
        }
        foreach (TouchPoint? touchPoint in _touchPoints.Values) {
            if (touchPoint == null) {
                continue;
            }
            // Each indicator's size is the shared draw scale times its own animated Scale.
            spriteBatch.Draw(_touchPointTexture!, touchPoint.Position, _touchPointSourceRectangle, _touchPointColor, 0f, _touchPointTextureOrigin, scale * touchPoint.Scale, SpriteEffects.None, 0f);
        }
    }
}

/// <summary>
/// The position and animated scale of one indicator; IsDead marks it for removal by
/// TouchPoints.Update.
/// </summary>
internal sealed class TouchPoint
{
    private readonly FloatAnimation _scaleAnimation;

    public TouchPoint()
    {
        Scale = Vector2.One;
        _scaleAnimation = new FloatAnimation(new CubicEase(EasingMode.EaseOut) { EasingMode = EasingMode.EaseIn });
    }

    internal Vector2 Position;
    internal Vector2 Scale;
    internal bool IsDead;

    internal void FadeIn()
    {
        // Grows from 0.5 to full size over 50 ms.
        _scaleAnimation.Start(0.5f, 1f, TimeSpan.Zero, TimeSpan.FromMilliseconds(50), null, null);
    }

    internal void FadeOut()
    {
        // Shrinks from the current scale, so an interrupted fade-in continues from where it
        // stopped, down to 0.5 over 100 ms. Destroy is passed to the animation, and once IsDead is
        // set the owner removes the entry.
        _scaleAnimation.Start(Scale.X, 0.5f, TimeSpan.Zero, TimeSpan.FromMilliseconds(100), Destroy, null);
    }

    void Destroy()
    {
        IsDead = true;
    }

    internal void Update(GameTime gameTime)
    {
        // Scale is written only while the animation runs, so it keeps its last animated value
        // afterwards.
        if (_scaleAnimation.IsRunning) {
            _scaleAnimation.Update(gameTime);
            Scale = new Vector2(_scaleAnimation.Value);
        }
    }
}
