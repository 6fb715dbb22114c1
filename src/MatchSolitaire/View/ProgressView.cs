/*
 * Draws a progress bar along the bottom 8 pixels of its bounds, with a centered "current/max"
 * label and an optional image at the right edge. Setting MaxValue or CurrentValue recomputes the
 * fill fraction and label text, which Draw then reads.
 */
using System;
using NorreTo.Game;
using NorreTo.Game.Controls;
using Microsoft.Xna.Framework;

namespace MatchSolitaire.View
{
	public sealed class ProgressView : Control
	{
		private int _minValue;
		private int _maxValue;
		private int _currentValue;
		private float _percentComplete;
		private TextDrawInfo _textDrawInfo;

		public ProgressView()
		{
			_minValue = 0;
		}

		private ThemeManager Theme
		{
			get { return ThemeManager.Instance; }
		}

		public override void Load()
		{
			base.Load();

			_textDrawInfo = new TextDrawInfo(Theme.NormalFont);
		}

		public int MaxValue
		{
			get { return _maxValue; }
			set
			{
				_maxValue = value;
				UpdatePercentComplete();
			}
		}

		public int CurrentValue
		{
			get { return _currentValue; }
			set
			{
				_currentValue = value;
				UpdatePercentComplete();
			}
		}

		public TextureAsset Image { get; set; }

		/// <summary>
		/// The fill fraction is the current value divided by the range, clamped to 0..1; for
		/// example max 20 and current 5 give 0.25, and current 30 clamps to 1. A zero range gives 0
		/// rather than dividing by zero.
		/// </summary>
		private void UpdatePercentComplete()
		{
			int max = _maxValue - _minValue;
			if (max == 0)
				_percentComplete = 0;
			else
				_percentComplete = MathHelper.Clamp((float)_currentValue / (float)max, 0, 1);

			// The text is written into the draw info created in Load, so the values are set after
			// Load.
			_textDrawInfo.Text = FormattableString.Invariant($"{_currentValue}/{_maxValue}");
		}

		public override void Draw(DrawContext context, GameTime gameTime)
		{
			base.Draw(context, gameTime);

			Rectangle actual = RenderBounds;
			Rectangle bar = new Rectangle(actual.X, actual.Bottom - 8, actual.Width, 8);

			// The fill width is the bar width scaled by the fraction: a 200-pixel bar at 0.25
			// fills 50 pixels.
			Rectangle fill = new Rectangle(bar.X, bar.Y, (int)(bar.Width * _percentComplete), bar.Height);

			context.DrawTexture(Theme.ProgressOutlineTexture, bar, Theme.AccentColor);
			context.DrawTexture(Theme.ProgressFillTexture, fill, Theme.NormalTextColor);
			context.DrawText(_textDrawInfo, actual, Theme.NormalTextColor, Origin.Center);

			if (Image != null)
			{
				// The image is as wide as the control is tall and one and a half times that tall,
				// placed against the right edge and raised 4 pixels above the bottom.
				Size imageSize = new Size(actual.Height, actual.Height * 3 / 2);
				Rectangle imgBounds = new Rectangle(actual.Right - imageSize.Width, actual.Bottom - imageSize.Height - 4, imageSize.Width, imageSize.Height);
				context.DrawTexture(Image, imgBounds, Color.White, Origin.Center);
			}
		}
	}
}
