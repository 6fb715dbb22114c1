/*
 * Renders a tile that draws an image scaled to fit its bounds, then a completion or
 * partial-progress overlay, a row of five star sprites, a level label and a title, and turns taps
 * into callbacks. Setting StarRating or StreakRating converts both values and spreads them across
 * the five sprites. The setters only reach sprites and labels that Load has created, so values set
 * before Load appear only once a setter runs again. Load must run before Measure, Arrange and
 * Draw, which use the sprites and text infos it creates without null checks. Pointer input goes to
 * a tap recognizer, which calls back through the explicit ITapGestureDelegate members.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using NorreTo.Diagnostics;
using NorreTo.Game;
using MatchSolitaire.ViewModel;

namespace MatchSolitaire.View
{
    public sealed class AdventureTileView : Control, ITapGestureDelegate
    {
        /// <summary>
        /// Built in the constructor with this view as its delegate; HandlePointerEvent forwards
        /// every pointer event to it.
        /// </summary>
        TapGestureRecognizer _tapRecognizer;
        /// <summary>
        /// Raw values that PlayerStatistics converts into star fill, gold fill and the star and
        /// gold counts.
        /// </summary>
        float _starRating;
        float _streakRating;
        int _streakCount;
        TextDrawInfo _titleTextInfo;
        TextDrawInfo _statisticsLine1TextInfo;
        TextDrawInfo _statisticsLine2TextInfo;
        TextDrawInfo _levelTextInfo;
        TextDrawInfo _debugTextInfo;
        SpriteBatch<Sprite> _spriteBatch;
        /// <summary>
        /// The same five sprites are also added to _spriteBatch, which updates and draws them; this
        /// array is kept so UpdateRating, Measure and Arrange can reach each star by index.
        /// </summary>
        StarSprite[] _starSprites;

        public readonly string Title;

        float _percentComplete;
        int _completedCount;
        int _skippedCount;
        int _levelIndex;

        public AdventureTileView(string title)
        {
            Title = title;
            ForegroundColor = Color.White;
            HitTestVisible = true;
            _tapRecognizer = new TapGestureRecognizer(this)
            {
                MinimumTapTime = TimeSpan.FromMilliseconds(250),
            };

            // Both are sized for exactly five stars, matching the fixed five-step loops in
            // UpdateRating, Load, Measure and Arrange.
            _starSprites = new StarSprite[5];
            _spriteBatch = new SpriteBatch<Sprite>(5);
        }

        ThemeManager Theme => ThemeManager.Instance;

        public bool IsComplete { get; set; }

        public float PercentComplete
        {
            get
            {
                return _percentComplete;
            }
            set
            {
                _percentComplete = value;
            }
        }

        public float StarRating
        {
            get
            {
                return _starRating;
            }
            set
            {
                // The gold conversion takes both ratings, so a change to either one recomputes
                // both the sprite fill and the debug text.
                _starRating = value;
                UpdateRating();
                UpdateDebugTextInfo();
            }
        }

        public float StreakRating
        {
            get
            {
                return _streakRating;
            }
            set
            {
                _streakRating = value;
                UpdateRating();
                UpdateDebugTextInfo();
            }
        }

        public int StreakCount
        {
            get
            {
                return _streakCount;
            }
            set
            {
                _streakCount = value;
                // UpdateStatisticsTextInfo only refreshes the level label from LevelIndex, so this
                // setter and the other count setters have no visible effect beyond that label.
                UpdateStatisticsTextInfo();
            }
        }

        public int CompletedCount
        {
            get
            {
                return _completedCount;
            }
            set
            {
                _completedCount = value;
                UpdateStatisticsTextInfo();
            }
        }

        public int SkippedCount
        {
            get
            {
                return _skippedCount;
            }
            set
            {
                _skippedCount = value;
                UpdateStatisticsTextInfo();
            }
        }

        public int LevelIndex
        {
            get
            {
                return _levelIndex;
            }
            set
            {
                _levelIndex = value;
                UpdateStatisticsTextInfo();
            }
        }

        void UpdateDebugTextInfo()
        {
            // The text is the gold count, a slash and the star count, formatted with the invariant
            // culture and group separators, for example "2/3".
            int stars = MatchSolitaire.ViewModel.PlayerStatistics.RatingToStarCount(_starRating);
            int gold = MatchSolitaire.ViewModel.PlayerStatistics.RatingToGoldCount(_starRating, _streakRating);
            _debugTextInfo = new TextDrawInfo(Theme.NormalFont)
            {
                Text = FormattableString.Invariant($"{gold:n0}/{stars:n0}"),
            };
        }

        void UpdateStatisticsTextInfo()
        {
            if (_levelTextInfo != null)
            {
                // Levels 0 and 1 get no label because Draw skips text that is null; LevelIndex 2
                // gives "LEVEL 2".
                if (LevelIndex > 1)
                {
                    _levelTextInfo.Text = LocalizableString.Formattable($"LEVEL {LevelIndex}");
                }
                else
                {
                    _levelTextInfo.Text = null;
                }
            }
        }

        public TextureAsset Image { get; set; }

        public Action BeginTapAction { get; set; }

        public Action TappedAction { get; set; }

        void UpdateRating()
        {
            // The loop fills stars left to right: a sprite takes a whole unit while at least 1
            // remains, then gets the fractional remainder, and every later sprite gets 0. For
            // example, 2.5 gives 1, 1, 0.5, 0, 0. Any amount above 5 goes unused, and a negative
            // value goes unchanged to the first sprite.
            var starRating = MatchSolitaire.ViewModel.PlayerStatistics.RatingToStarRating(_starRating);
            var goldRating = MatchSolitaire.ViewModel.PlayerStatistics.RatingToGoldRating(_starRating, _streakRating);

            for (var i = 0; i < 5; i++)
            {
                var sprite = _starSprites[i];
                if (sprite != null)
                {
                    if (starRating >= 1)
                    {
                        sprite.Rating = 1;
                        starRating--;
                    }
                    else
                    {
                        sprite.Rating = starRating;
                        starRating = 0;
                    }

                    // The gold rating is spread over StreakRating the same way, independently of
                    // the star fill.
                    if (goldRating >= 1)
                    {
                        sprite.StreakRating = 1;
                        goldRating--;
                    }
                    else
                    {
                        sprite.StreakRating = goldRating;
                        goldRating = 0;
                    }
                }
            }
        }

        public override void Load()
        {
            // Create the stars
            for (var i = 0; i < 5; i++)
            {
                // Centre origin makes the Arrange positions the centres of the stars.
                var sprite = new StarSprite(null)
                {
                    Origin = Origin.Center,
                    IsVisible = true,
                };
                _starSprites[i] = sprite;
                _spriteBatch.Add(sprite);
            }

            _titleTextInfo = new TextDrawInfo(Theme.LargeFont)
            {
                Text = Title,
            };
            _statisticsLine1TextInfo = new TextDrawInfo(Theme.NormalFont);
            _statisticsLine2TextInfo = new TextDrawInfo(Theme.NormalFont);
            // Its Text stays unset until a LevelIndex or count setter runs after this point.
            _levelTextInfo = new TextDrawInfo(Theme.NormalFont);
        }

        public override void Measure()
        {
            foreach (var sprite in _starSprites)
            {
                // Reapplied on every measure pass.
                sprite.Scale = new Vector2(0.33f);
            }
        }

        public override void Arrange()
        {
            // Stars are spaced 33 apart horizontally, giving centres at x = 30, 63, 96, 129 and
            // 162, all at y = 30.
            var pos = new Vector2(30, 30);
            var inc = new Vector2(33, 0);
            for (int i = 0; i < 5; i++)
            {
                _starSprites[i].Position = pos;
                pos += inc;
            }
        }

        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);
            // Advances the star sprites each frame, alongside the base control.
            _spriteBatch.Update(gameTime);
        }

        public override void Draw(DrawContext context, GameTime gameTime)
        {
            base.Draw(context, gameTime);

            var image = Image;
            // Nothing is drawn without an image, including the stars and text.
            if (image != null)
            {
                var tintColor = Theme.ImageTintColor;

                var bounds = RenderBounds;
                // The uniform scale is the smaller of the width and height ratios, so the whole
                // image fits without distortion. For example, 200x100 bounds and a 400x100 image
                // give ratios 0.5 and 1, so the scale is 0.5 and the image is drawn 200x50.
                var scale = new Vector2(Math.Min(
                    (float)bounds.Width / image.Width,
                    (float)bounds.Height / image.Height
                ));
                // The control's Origin fractions share out the space the image leaves unused.
                // Continuing the example, 50 spare pixels of height with Origin.Y at 0.5 shift the
                // image down by 25.
                var translation = new Vector2(
                    bounds.X + Origin.X * (bounds.Width - (scale.X * image.Width)),
                    bounds.Y + Origin.Y * (bounds.Height - (scale.Y * image.Height))
                );

                context.DrawTexture(
                    image,
                    translation,
                    tintColor * Opacity,
                    Angle.Zero,
                    Origin.TopLeft,
                    scale);

                // The complete overlay takes precedence over the progress overlay, and both are
                // drawn with the image's translation and scale.
                if (IsComplete)
                {
                    context.DrawTexture(
                        Theme.TileCompleteOverlayTexture,
                        translation,
                        tintColor * Opacity,
                        Angle.Zero,
                        Origin.TopLeft,
                        scale);
                }
                else if (PercentComplete > 0)
                {
                    // The source is cropped to the left part of the overlay texture, in proportion
                    // to PercentComplete, rounded by adding 0.5 before truncating. A 300-wide
                    // texture at 0.42 gives 126.5, which becomes 126.
                    var overlaySourceArea = new Rectangle(
                        0, 0,
                        (int)((Theme.TileProgressOverlayTexture.Width * PercentComplete) + 0.5f),
                        Theme.TileProgressOverlayTexture.Height);
                    context.DrawTexture(
                        Theme.TileProgressOverlayTexture,
                        translation,
                        tintColor * Opacity,
                        Angle.Zero,
                        Origin.TopLeft,
                        scale,
                        sourceBounds: overlaySourceArea);
                }

                _spriteBatch.Draw(context, gameTime);

                // The two statistics lines sit at fixed offsets, with the second 27 below the
                // first.
                if (_statisticsLine1TextInfo.Text != null)
                {
                    context.DrawText(
                    _statisticsLine1TextInfo,
                    new Vector2(18, 50),
                    Theme.AccentColor,
                    Origin.TopLeft,
                    Vector2.One);
                }

                if (_statisticsLine2TextInfo.Text != null)
                {
                    context.DrawText(
                    _statisticsLine2TextInfo,
                    new Vector2(18, 50+27),
                    Theme.AccentColor,
                    Origin.TopLeft,
                    Vector2.One);
                }

                if (_levelTextInfo.Text != null)
                {
                    context.DrawText(
                        _levelTextInfo,
                        new Vector2(20, 20),
                        Theme.AccentColor2,
                        Origin.TopLeft,
                        Vector2.One);
                }

                // Anchored bottom-left, 18 above the bottom edge of Size.
                context.DrawText(
                    _titleTextInfo,
                    new Vector2(20, Size.Height - 18),
                    Theme.NormalTextColor,
                    Origin.BottomLeft,
                    Vector2.One);
            }
        }

        public override bool HandlePointerEvent(PointerEventArgs e)
        {
            // The recognizer's result is passed through as this control's answer.
            return _tapRecognizer.HandlePointerEvent(e);
        }

        void ITapGestureDelegate.CapturePointer(int pointerId)
        {
            CapturePointer(pointerId);
        }

        void ITapGestureDelegate.ReleasePointer(int pointerId)
        {
            ReleasePointer(pointerId);
        }

        void ITapGestureDelegate.OnBeginGesture()
        {
            // Runs when a gesture begins, before it is known whether it ends as a tap.
            BeginTapAction?.Invoke();
        }

        void ITapGestureDelegate.OnEndGesture()
        {
        }

        void ITapGestureDelegate.OnTapped(TappedEventArgs e)
        {
            // The tile disables itself before running TappedAction, and nothing in this class sets
            // Enabled back to true.
            Enabled = false;
            TappedAction?.Invoke();
        }
    }
}
