/*
 * Round button for the daily challenge series. It shows the day's image, or a trophy with the
 * streak number once a streak exists, plus a remaining-count badge and a countdown caption.
 * UpdateState reads DailyChallenge, picks the image and texts, and turns on the two-gleam sparkle
 * overlay for a complete series. Update refreshes the caption on the CountdownSynchronizer.Default
 * schedule, and Draw layers the streak, the trophy overlay and the corner badges over the base
 * button. Load must run before UpdateState, which uses the draw infos and overlay that Load
 * creates.
 */
namespace MatchSolitaire.View
{
    using NorreTo.Game;
    using NorreTo.Game.Controls;
    using Microsoft.Xna.Framework;
    using MatchSolitaire.ViewModel;
    using System;

    public sealed class ChallengeButton : RoundLabelButton
    {
        private TextDrawInfo _remainingDrawInfo;
        private TextDrawInfo _streakDrawInfo;
        private SpriteBatchControl<GleamSprite> _gleamOverlaySpriteBatch;
        private FastRandom _fastRandom;
        /// <summary>
        /// When true and the series is not complete, Update writes the time remaining into Caption.
        /// </summary>
        public bool IsActive;

        // Whether the control is sparkling at the current moment.
        private bool _isSparkling;
        /// <summary>
        /// Game time after which Update next refreshes the caption. MinValue makes the next Update
        /// refresh at once. MaxValue stops refreshes until UpdateState runs again.
        /// </summary>
        private TimeSpan _nextCountdownUpdate = TimeSpan.MinValue;

        public ChallengeButton()
        {
        }

        private ThemeManager Theme => ThemeManager.Instance;

        public DailyChallenge Series => DailyChallenge.Instance;

        public override void Load()
        {
            base.Load();

            _fastRandom = new FastRandom();

            _remainingDrawInfo = new TextDrawInfo(Theme.NormalFont);

            // XLargeFont is a little small, but it actually fits when you're on day 999, so never need to wotrry about overflow.
            _streakDrawInfo = new TextDrawInfo(Theme.XLargeFont);

            _gleamOverlaySpriteBatch = new SpriteBatchControl<GleamSprite>()
            {
                Origin = Origin.Center,
                Enabled = false,
                Visible = false,
            };
            AddChild(_gleamOverlaySpriteBatch);

            // Both gleams start hidden until Sparkle turns them on. Snapshot runs after the loop,
            // so both gleams are already added.
            int gleamCount = 2;
            for (int i = 0; i < gleamCount; i++)
            {
                var gleam = new GleamSprite
                {
                    Origin = Origin.Center,
                    IsVisible = false,
                };
                _gleamOverlaySpriteBatch.Add(gleam);
            }
            _gleamOverlaySpriteBatch.Snapshot();
        }

        public override void Measure()
        {
            base.Measure();

            // The gleam area is two thirds of the button each way, with integer division: a 90 by
            // 90 button gives a 60 by 60 overlay.
            _gleamOverlaySpriteBatch.Size = new Size(
                Size.Width * 2 / 3,
                Size.Height * 2 / 3);
        }

        public override void Arrange()
        {
            base.Arrange();

            Vector2 position = RenderBounds.Center.ToVector2();
            _gleamOverlaySpriteBatch.Position = position;
        }

        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);

            // Caption work runs only once game time passes the scheduled moment, not every frame.
            // EventButton takes its next moment from the same synchronizer.
            if (gameTime.TotalGameTime > _nextCountdownUpdate)
            {
                // If it's part of a current quest, update ever second.
                if (IsActive && !Series.IsComplete)
                {
                    var remaining = Series.GetTimeRemaining();
                    Caption = LocalizableString.FormatTimeRemaining(remaining);
                }

                _nextCountdownUpdate = CountdownSynchronizer.Default.NextUpdateGameTime;
            }
        }

        public override void Draw(DrawContext context, GameTime gameTime)
        {
            base.Draw(context, gameTime);

            // The streak text is set only when UpdateState found a streak above zero, so this
            // block draws the trophy form of the button.
            if (_streakDrawInfo.Text != null)
            {
                // Background.
                var external = RenderBounds;
                var internaly = external;
                // Shrinking by 16 on each side makes the text area 32 pixels narrower. Wider
                // streak text is scaled down uniformly: with an inner width of 68 and text 85
                // wide, the scale is 0.8.
                internaly.Inflate(-16, -16);
                var gradeScale = Vector2.One;
                if (_streakDrawInfo.Measure.X > (float)internaly.Width)
                {
                    gradeScale = new Vector2(internaly.Width / _streakDrawInfo.Measure.X);
                }

                context.DrawText(
                    _streakDrawInfo,
                    internaly.Center.ToVector2(),
                    color: Theme.GoldStarColor,
                    origin: Origin.Center,
                    scale: gradeScale * _animationScale);

                external = RenderBounds;

                // Trophy overlay.
                context.DrawTexture(
                    Theme.TrophyButtonOverlayTexture,
                    external.Center.ToVector2(),
                    Color.White,
                    Angle.Zero,
                    Origin.Center,
                    _imageScale,
                    FlipOptions.None);

                // The bottom-right badge shows only when there is no remaining-count text, which
                // UpdateState arranges once the series is complete.
                if (_remainingDrawInfo.Text == null)
                {
                    // Badge.
                    var badgeCenter = new Vector2(
                        external.Right - 12.0f,
                        external.Bottom - 15);

                    context.DrawTexture(
                        Theme.TrophyBadgeTexture,
                        badgeCenter,
                        Color.White,
                        Angle.Zero,
                        Origin.Center,
                        _imageScale * 0.5f,
                        FlipOptions.None);
                }
            }

            // The remaining-count badge sits 12 pixels in from the right edge and 15 down from the
            // top. Its colors are multiplied by Opacity so it fades with the button.
            if (_remainingDrawInfo.Text != null)
            {
                // Background.
                var external = RenderBounds;
                var badgeCenter = new Vector2(
                    external.Right - 12.0f,
                    external.Top + 15);
                context.DrawTexture(
                    Theme.CounterBackgroundTexture,
                    badgeCenter,
                    Theme.CounterBackgroundColor * Opacity,
                    Angle.Zero,
                    Origin.Center,
                    new Vector2(0.75f),
                    FlipOptions.None);

                // Foreground.
                context.DrawText(
                    _remainingDrawInfo,
                    new Vector2(
                        badgeCenter.X,
                        badgeCenter.Y),
                    Theme.CounterForegroundColor * Opacity,
                    Origin.Center,
                    Vector2.One);
            }
        }

        /// <summary>
        /// Recomputes everything shown from DailyChallenge. A series that is no longer current is
        /// reset first, so the streak and counts below come from the fresh state.
        /// </summary>
        public void UpdateState()
        {
            var series = Series;
            if (!series.IsCurrent)
            {
                series.Reset();
            }

            var dow = series.GetCurrentDayOfWeek();
            int streakCount = series.GetStreakCount();
            // A positive streak shows the trophy and the streak in the current culture. Otherwise
            // the image is chosen by the integer value of the current day.
            if (streakCount > 0)
            {
                Image = Theme.TrophyButtonTexture;
                _streakDrawInfo.Text = series.GetStreakCount().ToString(LocalizableString.CurrentCulture);
            }
            else
            {
                Image = Theme.DailyButtonTextures[(int)dow];
                _streakDrawInfo.Text = null;
            }

            // For a complete series the caption is cleared and MaxValue keeps Update from writing
            // it again. Otherwise MinValue fills the countdown on the next Update.
            if (series.IsComplete)
            {
                Caption = null;
                _nextCountdownUpdate = TimeSpan.MaxValue;
            }
            else
            {
                // Update every second.
                _nextCountdownUpdate = TimeSpan.MinValue;
            }

            Sparkle(series.IsComplete);

            // The count uses invariant formatting. Clearing it for a complete series also lets
            // Draw show the bottom badge.
            if (_remainingDrawInfo != null)
            {
                int remainingCount = series.GetRemainingCount();
                if (series.IsComplete)
                {
                    _remainingDrawInfo.Text = null;
                }
                else
                {
                    _remainingDrawInfo.Text = FormattableString.Invariant($"{remainingCount}");
                }
            }
        }

        private void Sparkle(bool sparkle)
        {
            // Repeating the same value does nothing, so a running sparkle is not restarted on
            // every UpdateState.
            if (sparkle == _isSparkling)
            {
                return;
            }
            _isSparkling = sparkle;

            if (sparkle)
            {
                _gleamOverlaySpriteBatch.Enabled = true;
                _gleamOverlaySpriteBatch.Visible = true;

                foreach (var gleam in _gleamOverlaySpriteBatch)
                {
                    // InitializeGleam is passed to each gleam as the callback that sets its
                    // position and scale.
                    gleam.StartSlowSparkle(InitializeGleam);
                }
            }
            else
            {
                _gleamOverlaySpriteBatch.Enabled = false;
                _gleamOverlaySpriteBatch.Visible = false;
            }
        }

        private void InitializeGleam(GleamSprite gleam)
        {
            var bounds = _gleamOverlaySpriteBatch.Bounds;
            // An overlay without area, as before the first Measure, leaves the gleam untouched.
            // Otherwise the gleam gets a random spot inside the overlay and a uniform scale from
            // 1.5 to 2.5.
            if (bounds.Width > 0 && bounds.Height > 0)
            {
                gleam.Position = new Vector2(
                    _fastRandom.Next(0, bounds.Width),
                    _fastRandom.Next(0, bounds.Height));
                gleam.Scale = new Vector2(_fastRandom.NextSingle(1.5f, 2.5f));
            }
        }
    }
}
