/*
 * Draws the four team scores as horizontal bars, sorted from highest to lowest, with each bar's
 * width proportional to the highest score. SetSeries caches the series and its maximum and
 * invalidates the layout. Measure then rebuilds the per-bar info, sorts it, and sizes, colours,
 * labels and positions the four bar controls that Load created. Load must therefore run before
 * Measure or ApplyTheme. A tap, detected by the tap recognizer through the ITapGestureDelegate
 * callbacks, switches the labels between absolute scores and each team's gap to the leader.
 */
using System;
using System.Linq;
using NorreTo.Game;
using NorreTo.Game.Controls;
using NorreTo.Library;
using MatchSolitaire.ViewModel;
using Color = Microsoft.Xna.Framework.Color;
using GameTime = Microsoft.Xna.Framework.GameTime;
using MathHelper = Microsoft.Xna.Framework.MathHelper;
using Point = Microsoft.Xna.Framework.Point;
using Rectangle = Microsoft.Xna.Framework.Rectangle;

namespace MatchSolitaire.View
{
    public sealed class EventHistogramView : Control, ITapGestureDelegate
    {
        /// <summary>
        /// Bars are drawn only when the series has exactly this many entries; any other length, or
        /// a null series, hides all four bars.
        /// </summary>
        const int TeamCount = 4;

        int[] _seriesValues;
        /// <summary>
        /// Because SetSeries starts its search at 0, this value is never negative; a series that is
        /// all zero or all negative leaves it at 0.
        /// </summary>
        int _maxSeriesValue;
        HistogramBarInfo[] _barInfos;
        HistogramBarControl[] _barControls;
        bool _showRelativeScores;
        /// <summary>
        /// Every pointer event goes to this recognizer, and each tap it reports toggles the label
        /// mode.
        /// </summary>
        TapGestureRecognizer _tapRecognizer;

        public EventHistogramView()
        {
            _tapRecognizer = new TapGestureRecognizer(this) { MinimumTapTime = TimeSpan.FromMilliseconds(250) };
            HitTestVisible = true;
        }

        ThemeManager Theme => ThemeManager.Instance;

        /// <summary>
        /// Finds the maximum by scanning from 0; for example, {3, 7, 5, 1} gives 7. The array
        /// reference is kept, not copied, and a null series clears both fields.
        /// </summary>
        public void SetSeries(int[] series)
        {
            if (series == null)
            {
                _seriesValues = null;
                _maxSeriesValue = 0;
            }
            else
            {
                int maxValue = 0;
                for (int i = 0; i < series.Length; i++)
                {
                    if (series[i] > maxValue)
                    {
                        maxValue = series[i];
                    }
                }

                _seriesValues = series;
                _maxSeriesValue = maxValue;
            }

            InvalidateLayout();
        }

        public override void Load()
        {
            base.Load();

            // There is one info and one control per row; after Measure sorts the infos, index 0 is
            // the top row.
            _barInfos = new[] { new HistogramBarInfo(), new HistogramBarInfo(), new HistogramBarInfo(), new HistogramBarInfo() };
            _barControls = new[] { new HistogramBarControl(), new HistogramBarControl(), new HistogramBarControl(), new HistogramBarControl() };
            AddChild(_barControls[0]);
            AddChild(_barControls[1]);
            AddChild(_barControls[2]);
            AddChild(_barControls[3]);
        }

        public override void Measure()
        {
            base.Measure();

            int[] series = _seriesValues;
            int maxValue = _maxSeriesValue;
            if (series != null && series.Length == TeamCount)
            {
                // Integer division can leave spare pixels, and centring splits them around the
                // bars; for example, a height of 202 gives 50 pixels per bar, a 200-pixel block
                // and a 1-pixel margin above it.
                int heightPerBar = Size.Height / TeamCount;
                Size size = new Size(Size.Width, heightPerBar * TeamCount);
                Point histCenter = new Point(Size.Width / 2, Size.Height / 2);
                Rectangle clientBounds = new Rectangle(histCenter.X - size.Width / 2, histCenter.Y - size.Height / 2, size.Width, size.Height);

                // TeamId is 1-based, and the TeamColors, series and TeamSuitTextures lookups use
                // TeamId minus 1. The slots are filled as team 4, 2, 3, 1 before the sort reorders
                // them.
                _barInfos[0].TeamId = 4;
                _barInfos[0].Color = Theme.TeamColors[3];
                _barInfos[0].Score = series[3];

                _barInfos[1].TeamId = 2;
                _barInfos[1].Color = Theme.TeamColors[1];
                _barInfos[1].Score = series[1];

                _barInfos[2].TeamId = 3;
                _barInfos[2].Color = Theme.TeamColors[2];
                _barInfos[2].Score = series[2];

                _barInfos[3].TeamId = 1;
                _barInfos[3].Color = Theme.TeamColors[0];
                _barInfos[3].Score = series[0];

                // Sorts in descending order of score, so the leader is the top row.
                Array.Sort(_barInfos, (a, b) => b.Score.CompareTo(a.Score));

                int width = GetBarWidth(clientBounds.Width, _barInfos[0].Score, maxValue);
                // Each bar is inset 2 pixels at the top and bottom of its row; a 50-pixel row
                // gives a bar at offset 2 that is 46 pixels tall.
                _barInfos[0].Bounds = new Rectangle(clientBounds.Left, clientBounds.Top + heightPerBar * 0 + 2, width, heightPerBar - 4);

                width = GetBarWidth(clientBounds.Width, _barInfos[1].Score, maxValue);
                _barInfos[1].Bounds = new Rectangle(clientBounds.Left, clientBounds.Top + heightPerBar * 1 + 2, width, heightPerBar - 4);

                width = GetBarWidth(clientBounds.Width, _barInfos[2].Score, maxValue);
                _barInfos[2].Bounds = new Rectangle(clientBounds.Left, clientBounds.Top + heightPerBar * 2 + 2, width, heightPerBar - 4);

                width = GetBarWidth(clientBounds.Width, _barInfos[3].Score, maxValue);
                _barInfos[3].Bounds = new Rectangle(clientBounds.Left, clientBounds.Top + heightPerBar * 3 + 2, width, heightPerBar - 4);

                for (int i = 0; i < TeamCount; i++)
                {
                    _barControls[i].Size = new Size(_barInfos[i].Bounds.Width, _barInfos[i].Bounds.Height);
                    _barControls[i].Position = new Microsoft.Xna.Framework.Vector2(_barInfos[i].Bounds.Left, _barInfos[i].Bounds.Top);
                    _barControls[i].BackgroundColor = _barInfos[i].Color;
                    _barControls[i].Icon = Theme.TeamSuitTextures[_barInfos[i].TeamId - 1];
                    // In relative mode, the leader keeps its own score and every other team shows
                    // a negative gap; with a maximum of 7, a score of 5 shows as -2. In absolute
                    // mode it shows as 5.
                    int score=!_showRelativeScores||_barInfos[i].Score==maxValue?_barInfos[i].Score:_barInfos[i].Score-maxValue;
                    _barControls[i].Label = string.Format(LocalizableString.CurrentCulture, "{0}", score);
                    _barControls[i].Visible = true;
                }
            }
            else
            {
                // With no valid series, the controls stay in place but are hidden.
                for (int i = 0; i < TeamCount; i++)
                {
                    _barControls[i].Visible = false;
                }
            }
        }

        void ToggleView()
        {
            _showRelativeScores=!_showRelativeScores;
            // Invalidating the layout makes Measure run again, which rewrites every label in the
            // new mode.
            InvalidateLayout();
        }

        /// <summary>
        /// Width is maxWidth times score divided by highScore, truncated and clamped to the range 1
        /// to maxWidth. For example, 300 × 5 / 7 = 214.28 gives 214, and a zero score still gets a
        /// 1-pixel bar. If highScore is 0 or less, every bar gets a width of 1.
        /// </summary>
        int GetBarWidth(int maxWidth, double score, double highScore)
        {
            if (highScore <= 0.0)
            {
                return 1;
            }

            return MathHelper.Clamp((int)(maxWidth * (score / highScore)), 1, maxWidth);
        }

        public void ApplyTheme()
        {
            // Calls into the child controls, so it needs Load to have run first.
            for (int i = 0; i < TeamCount; i++)
            {
                _barControls[i].ApplyTheme();
            }
        }

        public override bool HandlePointerEvent(PointerEventArgs e)
        {
            return _tapRecognizer.HandlePointerEvent(e);
        }

        /// <summary>
        /// Capture and release are passed straight to this control, so the gesture keeps receiving
        /// the pointer while it is tracked.
        /// </summary>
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
        }

        void ITapGestureDelegate.OnEndGesture()
        {
        }

        void ITapGestureDelegate.OnTapped(TappedEventArgs e)
        {
            ToggleView();
        }

        /// <summary>
        /// A single bar: it fills its bounds with a tinted bar texture and shows the team's suit
        /// icon at the left, followed by the score label.
        /// </summary>
        sealed class HistogramBarControl : Control
        {
            Image _icon;
            Label _label;
            string _labelText;

            ThemeManager Theme => ThemeManager.Instance;

            public override void Load()
            {
                base.Load();

                _icon = new Image {Origin = Origin.MiddleLeft, ImageOrigin = Origin.Center};
                AddChild(_icon);

                _label = new Label {Font = Theme.NormalFont, Origin = Origin.MiddleLeft, TextOrigin = Origin.MiddleRight, Text = _labelText};
                AddChild(_label);
            }

            /// <summary>
            /// The getter returns null before Load, but the setter writes straight to the image, so
            /// it needs Load to have run.
            /// </summary>
            public TextureAsset Icon
            {
                get
                {
                    return _icon?.Source;
                }

                set
                {
                    _icon.Source = value;
                }
            }

            /// <summary>
            /// The text is cached, so it can be set before Load; Load then passes the cached text
            /// to the new label.
            /// </summary>
            public string Label
            {
                get
                {
                    return _labelText;
                }

                set
                {
                    _labelText = value;
                    if (_label != null)
                    {
                        _label.Text = value;
                    }
                }
            }

            public override void Measure()
            {
                base.Measure();

                // The icon is a square whose side equals the bar height. The label gets what is
                // left after a 5-pixel left margin, the icon and 20 pixels, with a minimum of 35;
                // a bar 214 wide and 46 tall gives 214 − 5 − 20 − 46 = 143.
                _icon.Size = new Size(Size.Height);
                _label.Size = new Size(Math.Max(Size.Width - 5 - 20 - Size.Height, 35), Size.Height);
            }

            public override void Arrange()
            {
                base.Arrange();
                _icon.Position = new Microsoft.Xna.Framework.Vector2(5, Size.Height / 2);
                // The label starts 10 pixels past the icon's right edge, and both are centred
                // vertically.
                _label.Position = new Microsoft.Xna.Framework.Vector2(5 + _icon.Size.Width + 10, Size.Height / 2);
            }

            public void ApplyTheme()
            {
                _label.ForegroundColor = Theme.NormalTextColor;
                _icon.ForegroundColor = Theme.ImageTintColor;
            }

            public override void Draw(DrawContext context, GameTime gameTime)
            {
                // BackgroundColor is the team colour that the parent's Measure assigns.
                context.DrawTexture(Theme.HorizontalBarTexture, RenderBounds, this.BackgroundColor);
            }
        }

        /// <summary>
        /// A struct, so Measure modifies the array elements in place through their index, and the
        /// sort moves whole values.
        /// </summary>
        struct HistogramBarInfo
        {
            internal int TeamId;
            internal int Score;
            internal Rectangle Bounds;
            internal Color Color;
        }
    }
}
