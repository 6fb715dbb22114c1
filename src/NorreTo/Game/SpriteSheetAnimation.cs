using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace NorreTo.Game
{
    /// <summary>
    /// One frame of a sprite-sheet animation: its rectangle on its page texture and the offset
    /// that puts the trimmed rectangle where the untrimmed image would be, for adding to the
    /// origin the animation is drawn at.
    /// </summary>
    public struct SpriteSheetAnimationFrame
    {
        internal int PageIndex;

        public Rectangle SourceRectangle;

        /// <summary>
        /// Minus the trimmed rectangle's corner within the untrimmed image: (0, 0) when nothing
        /// was trimmed, (-12, -30) for a frame trimmed 12 px on the left and 30 px on top.
        /// </summary>
        public Vector2 Origin;
    }

    /// <summary>
    /// A flip-book animation over one or more page textures ("Animations/animation_bear" or its
    /// pages "_0", "_1"), each with the frames of its region file (SpriteSheetData, array or hash
    /// form, in file order); the pages' frames follow one another. Loads its pages through the
    /// game's asset manager when Load is called and frees them on Unload.
    /// </summary>
    public sealed class SpriteSheetAnimation
    {
        readonly string[] _pageNames;
        readonly int _frameRate;
        readonly int _frameCount;

        TextureAsset[] _pages;
        List<SpriteSheetAnimationFrame> _frames;
        TimeSpan _elapsed;
        bool _loop;
        int _currentFrameIndex;

        public SpriteSheetAnimation(string name, int frameRate)
            : this(new[] { name }, frameRate)
        {
        }

        public SpriteSheetAnimation(string[] names, int frameRate)
            : this(names, frameRate, 0)
        {
        }

        /// <summary>
        /// frameCount limits the animation to its first frames; 0 plays every frame the pages
        /// hold, and so does a count larger than that.
        /// </summary>
        public SpriteSheetAnimation(string[] names, int frameRate, int frameCount)
        {
            if (names == null || names.Length == 0)
                throw new ArgumentException("An animation needs at least one page.", nameof(names));
            if (frameRate <= 0)
                throw new ArgumentOutOfRangeException(nameof(frameRate));
            if (frameCount < 0)
                throw new ArgumentOutOfRangeException(nameof(frameCount));

            _pageNames = names;
            _frameRate = frameRate;
            _frameCount = frameCount;
        }

        public bool IsLoaded
        {
            get { return _pages != null; }
        }

        public bool IsAnimating { get; private set; }

        public int FrameRate
        {
            get { return _frameRate; }
        }

        public int FrameCount
        {
            get { return _frames == null ? 0 : _frames.Count; }
        }

        public SpriteSheetAnimationFrame CurrentFrame
        {
            get { return _frames == null || _frames.Count == 0 ? default(SpriteSheetAnimationFrame) : _frames[_currentFrameIndex]; }
        }

        /// <summary>
        /// The page texture the current frame is on; null before Load.
        /// </summary>
        public TextureAsset Texture
        {
            get { return _pages == null ? null : _pages[CurrentFrame.PageIndex]; }
        }

        public void Load()
        {
            if (_pages != null)
                return;

            var assetManager = GameBase.Instance.Assets;
            var pages = new TextureAsset[_pageNames.Length];
            var frames = new List<SpriteSheetAnimationFrame>();

            for (int pageIndex = 0; pageIndex < _pageNames.Length; pageIndex++)
            {
                foreach (var region in SpriteSheetData.Read(assetManager, _pageNames[pageIndex]))
                {
                    frames.Add(new SpriteSheetAnimationFrame
                    {
                        PageIndex = pageIndex,
                        SourceRectangle = region.SourceRectangle,
                        Origin = new Vector2(region.UntrimmedRectangle.X - region.SourceRectangle.X,
                                             region.UntrimmedRectangle.Y - region.SourceRectangle.Y),
                    });
                }

                pages[pageIndex] = new TextureAsset(assetManager, _pageNames[pageIndex]);
                pages[pageIndex].Load();
            }

            if (_frameCount > 0 && _frameCount < frames.Count)
                frames.RemoveRange(_frameCount, frames.Count - _frameCount);

            _frames = frames;
            _pages = pages;
            _currentFrameIndex = 0;
        }

        public void Unload()
        {
            IsAnimating = false;

            var pages = _pages;
            _pages = null;
            _frames = null;
            _currentFrameIndex = 0;

            if (pages != null)
            {
                foreach (var page in pages)
                    page?.Unload();
            }
        }

        /// <summary>
        /// Starts from the first frame; a looping animation runs until Unload, another one stops
        /// animating after its last frame.
        /// </summary>
        public void StartAnimation(bool loop)
        {
            _loop = loop;
            _elapsed = TimeSpan.Zero;
            _currentFrameIndex = 0;
            IsAnimating = _frames != null && _frames.Count > 0;
        }

        public void Update(GameTime gameTime)
        {
            if (!IsAnimating || gameTime == null)
                return;

            _elapsed += gameTime.ElapsedGameTime;
            long frame = (long)(_elapsed.TotalSeconds * _frameRate);
            if (frame >= _frames.Count)
            {
                if (_loop)
                {
                    frame %= _frames.Count;
                }
                else
                {
                    frame = _frames.Count - 1;
                    IsAnimating = false;
                }
            }
            _currentFrameIndex = (int)frame;
        }
    }
}
