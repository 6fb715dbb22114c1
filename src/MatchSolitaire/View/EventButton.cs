/*
 * Round button for the team event. UpdateState picks a draw state from Journey.Main and
 * EventManager: none before the journey reaches level 26, a coin background with the event value
 * while the event is open and no tickets are held, a four-bar histogram of team scores while it
 * runs, and the winning team icon with sparkle once it is over. Draw renders what that state
 * stored. Update refreshes the countdown caption and calls Event.Update on the
 * CountdownSynchronizer schedule. Load must run first, since the other methods use the label and
 * overlay it creates.
 */
namespace MatchSolitaire.View
{
    using NorreTo.Game;
    using NorreTo.Game.Controls;
    using Microsoft.Xna.Framework;
    using MatchSolitaire.ViewModel;
    using System;

    public sealed class EventButton : RoundLabelButton
    {
        private Label _valueLabel;
        /// <summary>
        /// True once the furthest level is above 50. It gates both the countdown caption and the
        /// ticket badge.
        /// </summary>
        private bool _hasMetRequirements;

        // DrawState-specific properties.
        private DrawState _drawState;
        /// <summary>
        /// MinValue makes the next Update refresh at once. MaxValue stops refreshes until
        /// UpdateProgress sets MinValue again.
        /// </summary>
        private TimeSpan _nextCountdownUpdate = TimeSpan.MinValue;

        // DrawState.InProgress properties.
        private HistogramBar[] _bars;

        // DrawState.Complete properties.
        private TextureAsset _winningTeamTexture;
        private Color _winningTeamColor;

        // Sparkle.
        private SpriteBatchControl<GleamSprite> _gleamOverlaySpriteBatch;
        private FastRandom _fastRandom;
        private bool _sparkle;

        public EventButton()
        {
        }

        private ThemeManager Theme => ThemeManager.Instance;

        private EventManager Event => EventManager.Instance;

        /// <summary>
        /// The setter has no equality check, so assigning true restarts every gleam. UpdateState
        /// therefore assigns it only when the value changes.
        /// </summary>
        public bool Sparkle
        {
            get => _sparkle;
            set
            {
                if (value)
                {
                    _gleamOverlaySpriteBatch.Enabled = true;
                    _gleamOverlaySpriteBatch.Visible = true;

                    foreach (var gleam in _gleamOverlaySpriteBatch)
                    {
                        gleam.StartSlowSparkle(InitializeGleam);
                    }
                }
                else
                {
                    _gleamOverlaySpriteBatch.Enabled = false;
                    _gleamOverlaySpriteBatch.Visible = false;
                }
                _sparkle = value;
            }
        }

        /// <summary>
        /// An overlay without area, as before the first Measure, leaves the gleam untouched.
        /// Otherwise the gleam gets a random spot inside the overlay and a uniform scale from 1.5
        /// to 2.5.
        /// </summary>
        private void InitializeGleam(GleamSprite gleam)
        {
            var bounds = _gleamOverlaySpriteBatch.Bounds;
            if (bounds.Width > 0 && bounds.Height > 0)
            {
                gleam.Position = new Vector2(
                    _fastRandom.Next(0, bounds.Width),
                    _fastRandom.Next(0, bounds.Height));
                gleam.Scale = new Vector2(_fastRandom.NextSingle(1.5f, 2.5f));
            }
        }

        public override void Load()
        {
            base.Load();

            _fastRandom = new FastRandom();

            _valueLabel = new Label
            {
                Font = Theme.LargeFont,
                Origin = Origin.Center,
                TextOrigin = Origin.Center,
            };
            AddChild(_valueLabel);

            _gleamOverlaySpriteBatch = new SpriteBatchControl<GleamSprite>()
            {
                Origin = Origin.Center,
                Enabled = false,
                Visible = false,
            };
            AddChild(_gleamOverlaySpriteBatch);

            // Both gleams start hidden, and Snapshot follows the loop so both are already added.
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

            // The label and gleam overlay each take two thirds of the button, 60 by 60 for a 90 by
            // 90 button. Arrange then centers both on the button.
            _valueLabel.Size = new Size(
                Size.Width * 2 / 3,
                Size.Height * 2 / 3);

            _gleamOverlaySpriteBatch.Size = new Size(
                Size.Width * 2 / 3,
                Size.Height * 2 / 3);
        }

        public override void Arrange()
        {
            base.Arrange();

            Vector2 position = RenderBounds.Center.ToVector2();
            _valueLabel.Position = position;
            _gleamOverlaySpriteBatch.Position = position;
        }

        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);

            // Runs only once game time passes the scheduled moment. The caption shows time left
            // only while the event is active and the level requirement is met.
            if (gameTime.TotalGameTime > _nextCountdownUpdate)
            {
                if (Event.IsActive && _hasMetRequirements)
                {
                    var remaining = Event.GetTimeRemaining();
                    if (remaining > TimeSpan.Zero)
                    {
                        // Hours are total hours floored, so durations over a day keep counting: 26
                        // h 5 min 9 s shows 26:05:09.
                        Caption = FormattableString.Invariant($"{Math.Floor(remaining.TotalHours):0}:{remaining.Minutes:00}:{remaining.Seconds:00}");
                    }
                    else
                    {
                        Caption = null;
                    }
                }
                else
                {
                    Caption = null;
                }
                Event.Update();

                _nextCountdownUpdate = CountdownSynchronizer.Default.NextUpdateGameTime;
            }
        }

        public override void Draw(DrawContext context, GameTime gameTime)
        {
            base.Draw(context, gameTime);

            // Background.
            if (_drawState == DrawState.Starting)
            {
                // The coin background is drawn only in Starting, behind the label that shows the
                // event value.
                var bounds = RenderBounds;
                var position = bounds.Center.ToVector2();
                context.DrawTexture(
                    Theme.CoinBackgroundTexture,
                    position,
                    Theme.ImageTintColor * Opacity,
                    Angle.Zero,
                    Origin.Center,
                    new Vector2(0.75f),
                    FlipOptions.None);
            }

            // Foreground.
            if (_drawState == DrawState.InProgress)
            {
                // Draws the four rectangles UpdateProgress stored. Nothing is drawn if the array
                // has not been built.
                var bars = _bars;
                if (bars != null)
                {
                    context.DrawRectangle(bars[0].Bounds, bars[0].Color);
                    context.DrawRectangle(bars[1].Bounds, bars[1].Color);
                    context.DrawRectangle(bars[2].Bounds, bars[2].Color);
                    context.DrawRectangle(bars[3].Bounds, bars[3].Color);
                }
            }
            else if (_drawState == DrawState.Starting)
            {
                // The ticket badge sits 12 pixels in from the right and 15 down, only past level
                // 50. Both layers are multiplied by Opacity.
                if (_hasMetRequirements)
                {
                    var bounds = RenderBounds;
                    var badgeCenter = new Vector2(
                        bounds.Right - 12.0f,
                        bounds.Top + 15);

                    // Counter background.
                    context.DrawTexture(
                        Theme.CounterBackgroundTexture,
                        badgeCenter,
                        Theme.CounterBackgroundColor * Opacity,
                        Angle.Zero,
                        Origin.Center,
                        new Vector2(0.75f),
                        FlipOptions.None);

                    // Foreground.
                    context.DrawTexture(
                        Theme.TicketTexture,
                        new Vector2(
                            badgeCenter.X,
                            badgeCenter.Y),
                        Theme.CounterForegroundColor * Opacity,
                        Angle.Zero,
                        Origin.Center,
                        new Vector2(0.5f),
                        FlipOptions.None);
                }
            }
            else if (_drawState == DrawState.Complete)
            {
                // Null when the winning team id was outside 1 to 4, leaving only the base button.
                if (_winningTeamTexture != null)
                {
                    var bounds = RenderBounds;
                    var position = bounds.Center.ToVector2();
                    context.DrawTexture(
                        _winningTeamTexture,
                        position,
                        _winningTeamColor * Opacity,
                        Angle.Zero,
                        Origin.Center,
                        Vector2.One,
                        FlipOptions.None);
                }
            }
        }

        /// <summary>
        /// Branches are tried in order, so an open event with no tickets shows Starting whatever
        /// the other flags say. From level 26 to 50 a state can show while _hasMetRequirements is
        /// false, so there is no caption or ticket badge.
        /// </summary>
        public void UpdateState()
        {
            var journey = Journey.Main;
            _hasMetRequirements = journey.FurthestLevelIndex > 50;

            // Hide if it is not yet as we haven't unlocked it yet.
            if (journey.FurthestLevelIndex < 26)
            {
                _drawState = DrawState.None;
            }
            else if (Event.IsOpen && Event.TicketCount == 0)
            {
                UpdateStarting();
            }
            else if (Event.IsActive)
            {
                UpdateProgress();
            }
            else if (Event.IsComplete)
            {
                UpdateComplete();
            }
            else
            {
                _drawState = DrawState.None;
            }

            // The value label shows only in Starting, and Show reapplies this after base.Show.
            _valueLabel.Visible = _drawState == DrawState.Starting;

            // Sparkle conditionally.
            if (_drawState == DrawState.Complete && _winningTeamTexture != null)
            {
                // The setter runs only on a change, so repeated calls do not restart the gleams.
                if (!Sparkle)
                {
                    Sparkle = true;
                }
            }
            else
            {
                if (Sparkle)
                {
                    Sparkle = false;
                }
            }
        }

        private void UpdateStarting()
        {
            _drawState = DrawState.Starting;
            _valueLabel.Text = EventManager.GetAbbreviatedValue(Event.EventValue);
        }

        private void UpdateProgress()
        {
            _drawState = DrawState.InProgress;

            var eventManager = Event;
            int maxValue = eventManager.GetHighScore();

            // Four bars fill half the button width with integer division. A width of 100 gives
            // bars 12 wide in a 48 by 48 square centered on the button, whose left edge is the
            // center minus 24.
            int barWidth = Size.Width / 2 / 4;
            int barMaxHeight = barWidth * 4;

            var center = RenderBounds.Center;
            var maxBounds = new Rectangle(
                center.X - barMaxHeight / 2, center.Y - barMaxHeight / 2,
                barMaxHeight, barMaxHeight);

            // The array is made once and reused. Because HistogramBar is a struct, writing through
            // bars[i] changes the stored element in place.
            var bars = _bars;
            if (bars == null)
            {
                bars = new HistogramBar[4];
                _bars = bars;
            }

            // From left to right the bars hold teams 4, 2, 3 and 1, each colored from TeamColors
            // at the team number minus one.
            bars[0].Color = Theme.TeamColors[3];
            bars[0].Score = eventManager.Team4Score;
            bars[1].Color = Theme.TeamColors[1];
            bars[1].Score = eventManager.Team2Score;
            bars[2].Color = Theme.TeamColors[2];
            bars[2].Score = eventManager.Team3Score;
            bars[3].Color = Theme.TeamColors[0];
            bars[3].Score = eventManager.Team1Score;

            // Bars share the square's bottom and grow upward, each barWidth to the right of the
            // last. The bounds come from the current Size and RenderBounds, and Measure and
            // Arrange do not recompute them. A later resize therefore keeps the old bars until
            // UpdateState runs.
            int barHeight = GetBarHeight(maxBounds.Height, bars[0].Score, maxValue);
            bars[0].Bounds = new Rectangle(maxBounds.Left, maxBounds.Bottom - barHeight, barWidth, barHeight);

            barHeight = GetBarHeight(maxBounds.Height, bars[1].Score, maxValue);
            bars[1].Bounds = new Rectangle(maxBounds.Left + barWidth, maxBounds.Bottom - barHeight, barWidth, barHeight);

            barHeight = GetBarHeight(maxBounds.Height, bars[2].Score, maxValue);
            bars[2].Bounds = new Rectangle(maxBounds.Left + barWidth * 2, maxBounds.Bottom - barHeight, barWidth, barHeight);

            barHeight = GetBarHeight(maxBounds.Height, bars[3].Score, maxValue);
            bars[3].Bounds = new Rectangle(maxBounds.Left + barWidth * 3, maxBounds.Bottom - barHeight, barWidth, barHeight);

            if (eventManager.IsActive)
            {
                // Update every second.
                _nextCountdownUpdate = TimeSpan.MinValue;
            }
            else
            {
                // No updates after completion.
                _nextCountdownUpdate = TimeSpan.MaxValue;
            }
        }

        /// <summary>
        /// Scales the score against the high score and clamps it to 1 through maxHeight. A zero
        /// score still draws a one-pixel bar, and one above the high score stops at full height.
        /// With maxHeight 48, a score of 30 of 60 gives 24. A score of 1 of 60 gives 0.8, which
        /// truncates to 0 and is raised to 1. Double arguments keep the ratio from integer
        /// truncation.
        /// </summary>
        private int GetBarHeight(int maxHeight, double score, double highScore)
        {
            if (highScore <= 0.0)
            {
                return 1; // Return a default height when there's no high score.
            }

            return MathHelper.Clamp(
                (int)(maxHeight * (score / highScore)),
                1,
                maxHeight);
        }

        private void UpdateComplete()
        {
            _drawState = DrawState.Complete;
            // Team ids 1 to 4 index TeamIconTextures at 0 to 3. The countdown schedule is left
            // unchanged here.
            var teamId = Event.WinningTeamId;

            // HACK [bug]: In one case, the team id is 0 and we can't show anything.
            if (teamId >= 1 && teamId <= 4)
            {
                _winningTeamTexture = Theme.TeamIconTextures[Event.WinningTeamId - 1];
                _winningTeamColor = Color.White;
            }
            else
            {
                _winningTeamTexture = null;
            }
        }

        public override void Show()
        {
            base.Show();
            _valueLabel.Visible = _drawState == DrawState.Starting;
        }

        public override void ApplyThemeMode()
        {
            base.ApplyThemeMode();

            _valueLabel.ForegroundColor = Theme.DialogTextColor;
        }

        /// <summary>
        /// None draws nothing beyond the base button. Each other value matches one branch in Draw.
        /// </summary>
        private enum DrawState
        {
            None = 0,
            Starting,
            InProgress,
            Complete,
        }

        /// <summary>
        /// Holds the score, layout and color of one histogram bar, filled by UpdateProgress for the
        /// InProgress state.
        /// </summary>
        private struct HistogramBar
        {
            internal int Score;
            internal Rectangle Bounds;
            internal Color Color;

            internal HistogramBar(int score, Rectangle bounds, Color color)
            {
                Score = score;
                Bounds = bounds;
                Color = color;
            }
        }
    }
}
