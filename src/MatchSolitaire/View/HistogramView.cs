/*
 * Draws a bar chart of an integer series along a baseline, with a pointer texture marking a
 * highlight value just below it. SetSeries records the series and its maximum, and
 * SetHighlightValue stores the marker value. Both invalidate layout so that Measure rebuilds the
 * bar rectangles and marker position, which Draw then renders.
 */
using Microsoft.Xna.Framework;
using NorreTo.Library;
using NorreTo.Game;

namespace MatchSolitaire.View
{
    public sealed class HistogramView : Control
    {
        private int[] _seriesValues;
        private int _maxSeriesValue;
        private Rectangle[] _bars;
        private Rectangle _background;
        private int _barsLeft;
        private int _barsRight;
        private int _highlightValue;
        private Vector2 _highlightPosition;

        public HistogramView()
        {
        }

        /// <summary>
        /// With the series gone, Draw renders only a baseline across the full width and no marker.
        /// </summary>
        public void Clear()
        {
            _seriesValues = null;
            _maxSeriesValue = 0;
            _bars = null;
            _barsLeft = 0;
            _barsRight = Size.Width;
            _highlightValue = 0;
            _highlightPosition = Vector2.Zero;
        }

        public void SetSeries(int[] series)
        {
            if (series == null)
            {
                _seriesValues = null;
                _maxSeriesValue = 0;
            }
            else
            {
                // The maximum starts at 0, so an empty, all-zero or all-negative series leaves it
                // at 0 and Measure then builds no bars.
                int max = 0;
                for (int i = 0; i < series.Length; i++)
                {
                    if (series[i] > max)
                        max = series[i];
                }

                _seriesValues = series;
                _maxSeriesValue = max;
            }

            InvalidateLayout();
        }

        public void SetHighlightValue(int value)
        {
            _highlightValue = value;

            InvalidateLayout();
        }

        public override void Measure()
        {
            base.Measure();

            var series = _seriesValues;
            var maxSeriesValue = _maxSeriesValue;

            if (series != null && series.Length > 0 && maxSeriesValue > 0)
            {
                var bars = new Rectangle[series.Length];
                var scale = Size.Height/(float) maxSeriesValue;
                // Integer division leaves a remainder, which is split on both sides to centre the
                // bars. A width of 100 with 7 values gives bars 14 wide, 98 in total, from x 1 to
                // 99.
                var barWidth = Size.Width/series.Length;
                var barsWidth = barWidth * series.Length;

                _barsLeft = (Size.Width - barsWidth) / 2;
                _barsRight = _barsLeft + barsWidth;

                var barLeft = (float)_barsLeft;
                for (int i = 0; i < series.Length; i++)
                {
                    // Heights scale so that the largest value fills the control. With a height of
                    // 50 and a maximum of 10, a value of 4 gives a bar 20 high, spanning y 30 to
                    // 50.
                    var h = (int) (series[i]*scale);

                    bars[i] = new Rectangle((int) barLeft, Size.Height - h, barWidth, h);
                    barLeft += barWidth;
                }

                _bars = bars;

                _background = new Rectangle(_barsLeft, 0, barsWidth, Size.Height);

                // The marker's x maps the highlight value linearly onto series.Length × 500 across
                // the bars. Seven bars with a value of 1750 give 1 + 98 × 1750 / 3500 = 50; y sits
                // 2 pixels below the baseline.
                var scoreScale = series.Length* 500;
                _highlightPosition = new Vector2(_barsLeft + barsWidth*_highlightValue/(float)scoreScale, Size.Height + 2);                              
            }
            else
            {
                _bars = null;
                _highlightPosition = Vector2.Zero;
                _barsLeft = 0;
                _barsRight = Size.Width;
            }
        }

        public override void Draw(DrawContext context, GameTime gameTime)
        {
            base.Draw(context, gameTime);

            // draw the histogram graph
            var foregroundColor = ForegroundColor;

            // The baseline spans the bars' extent, or the full width when no bars were built.
            context.DrawLine(new Vector2(_barsLeft, Size.Height), new Vector2(_barsRight, Size.Height), foregroundColor, 1.0f);

            var bars = _bars;
            if (bars != null)
            {
                foreach (var bar in bars)
                    context.DrawRectangle(bar, foregroundColor);

                // draw the index marker
                context.DrawTexture(ThemeManager.Instance.HistogramPointerTexture, _highlightPosition,
                    foregroundColor, Angle.Zero, Origin.TopCenter, new Vector2(0.5f), FlipOptions.None);
            }
        } 
    }
}
