/*
 * Shows a modal statistics panel with rank, perfect games, world records, level gaps to the next
 * and previous ranked players, and a histogram. Show makes the panel the scene's modal control,
 * fills in local counts at once, and fetches server stats at most once a minute after a successful
 * call, keeping the last successful values in cached fields. Unload clears the throttle, so the
 * next Show fetches again and shows placeholders. A press that no child handles hides the panel.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using NorreTo.Game;
using NorreTo.Game.Controls;
using MatchSolitaire.Client;
using MatchSolitaire.Protocol;
using MatchSolitaire.ViewModel;
using Microsoft.Xna.Framework;

namespace MatchSolitaire.View
{
	public sealed class StatisticsView : Control
	{
		public StatisticsView()
		{
			HitTestVisible = true;
		}

		private ThemeManager Theme => ThemeManager.Instance;

		private Label _rank;
		private Label _nextRank;
		private Label _previousRank;
		private Label _perfectGames;
		private Label _worldRecords;
		private HistogramView _histogramView;
		/// <summary>
		/// Last values from a successful server call; they stay 0 until the first success.
		/// </summary>
		private int _cachedRank;
		private int _cachedNextLevelId;
		private int _cachedPreviousLevelId;
		private int _cachedTopPercent;

		private StackLayout _layout;
		private List<Label> _headers;
		private List<Label> _labels;

		/// <summary>
		/// MinValue means no fetch has succeeded since Load or the last Unload; Show uses it both
		/// as the throttle deadline and as the signal to show placeholders.
		/// </summary>
		private DateTime _nextUpdateTime = DateTime.MinValue;

		public override void Load()
		{
			base.Load();

			_headers = new List<Label>();
			_labels = new List<Label>();

			_layout = new StackLayout
			{
				Origin = Origin.TopCenter
			};
			AddChild(_layout);

			_histogramView = new HistogramView
			{
				Origin = Origin.TopCenter
			};
			AddChild(_histogramView);

			// Headers and value labels alternate, and the layout stacks them in the order they are
			// added here.
			AddHeader(LocalizableString.Localize("RANK"));
			_rank = AddLabel();

			AddHeader(LocalizableString.Localize("PERFECT GAMES"));
			_perfectGames = AddLabel();

			AddHeader(LocalizableString.Localize("WORLD RECORDS"));
			_worldRecords = AddLabel();

			AddHeader(LocalizableString.Localize("NEXT PLAYER LEVEL"));
			_nextRank = AddLabel();

			AddHeader(LocalizableString.Localize("PREVIOUS PLAYER LEVEL"));
			_previousRank = AddLabel();
		}

		public override void Unload()
		{
			base.Unload();

			_nextUpdateTime = DateTime.MinValue;
		}

		/// <summary>
		/// Headers go in _headers so ApplyTheme can give them the accent colour; the top padding
		/// separates each group.
		/// </summary>
		private void AddHeader(string heading, int padding = 10)
		{
			var label = new Label
			{
				Size = new Size(-1, 20),
				Origin = Origin.TopCenter,
				Font = Theme.SmallFont,
				TextOrigin = Origin.Center,
				Text = heading
			};
			_layout.AddChild(label, new Thickness(top: padding));
			_headers.Add(label);
		}

		private Label AddLabel(string content = null)
		{
			var label = new Label
			{
				Size = new Size(-1, 30),
				Origin = Origin.TopCenter,
				Font = Theme.NormalFont,
				TextOrigin = Origin.Center,
				Text = content
			};
			// A top margin of -2 pulls each value slightly up under its header.
			_layout.AddChild(label, new Thickness(top: -2));

			_labels.Add(label);

			return label;
		}

		public override void Measure()
		{
			base.Measure();

			_histogramView.Size = new Size(260, 60);
			// The layout starts at y = 100 in Arrange, so its height is the remaining space; the
			// 60-high histogram at y = 20 ends at 80.
			_layout.Size = new Size(260, Size.Height - 100);
		}

		public override void Arrange()
		{
			base.Arrange();

			var bounds = RenderBounds;
			var center = bounds.Center;

			_histogramView.Position = new Vector2(center.X, 20);
			_layout.Position = new Vector2(center.X, 100);
		}

		public override void Draw(DrawContext context, GameTime gameTime)
		{
			var bounds = RenderBounds;
			// The background extends 10 above and 10 below the bounds and is tinted with
			// BackgroundColor.
			bounds.Inflate(0, 10);
			context.DrawTexture(Theme.DialogBackgroundTexture, bounds, BackgroundColor);
		}

		public async Task Show()
		{
			ApplyTheme();
			Scene.IsModalBlurEnabled = false;
			Scene.ModalControl = this;

			// Placeholders appear only before the first successful fetch; after that the previous
			// values stay on screen while a refresh runs.
			if (_nextUpdateTime == DateTime.MinValue)
			{
				_rank.Text = "...";
				_nextRank.Text = null;
				_previousRank.Text = null;
			}

			_perfectGames.Text = $"{Journey.Main.PerfectGamesCount}";
			_worldRecords.Text = $"{Journey.Main.WorldRecordsCount}";

			// The panel grows from zero to full scale over 250 ms while the stats request below is
			// still pending.
			ScaleFrom(Vector2.Zero, Vector2.One, TimeSpan.Zero, TimeSpan.FromMilliseconds(250), () => { Visible = true; }, null, new CubicEase());

			// Cached values are copied only when the call succeeds, so a failed result keeps
			// the last known ones; the throttle also waits for Success.
			if (DateTime.UtcNow >= _nextUpdateTime)
			{
				var result = await GameClient.Instance.TryGetStatsAsync(Journey.Main.FurthestLevelIndex, true);
				if (result.Success)
				{
					_cachedRank = result.Rank;
					_cachedTopPercent = result.TopPercent;
					_cachedNextLevelId = result.NextLevelId;
					_cachedPreviousLevelId = result.PreviousLevelId;
				}
				// The histogram is updated whenever data arrives, even when Success is false.
				if (result.HistogramData != null)
				{
					var series = HistogramEncoding.Decode(result.HistogramData);
					_histogramView.SetSeries(series);
				}

				if (result.Success)
				{
					// Update no more than once per minute
					_nextUpdateTime = DateTime.UtcNow.AddMinutes(1);
				}
			}

			var currentLevelId = Journey.Main.FurthestLevelIndex;

			// If no fetch has succeeded yet, this reads "#0".
			_rank.Text = $"#{_cachedRank}";

			// The gap to the next rank is shown only when a next level exists and the player is
			// not first. The format shows a sign for non-zero values, so next level 42 with
			// current level 37 gives "+5".
			if (_cachedNextLevelId > 0 && _cachedRank > 1)
				_nextRank.Text = $"{_cachedNextLevelId - currentLevelId:+0;-0;0}";

			// With previous level 35 and current level 37 the gap is -2; equal levels show the
			// localized tie text. When either condition fails, the label keeps its earlier text.
			if (_cachedPreviousLevelId > 0)
			{
				var delta = _cachedPreviousLevelId - currentLevelId;
				if (delta == 0)
					_previousRank.Text = LocalizableString.Localize("TIED");
				else
					_previousRank.Text = $"{delta:+0;-0;0}";
			}

			_histogramView.SetHighlightValue(currentLevelId);
		}

		public void Hide()
		{
			Visible = false;
			// Releasing the modal control returns input to the rest of the scene.
			Scene.ModalControl = null;
		}

		private void ApplyTheme()
		{
			BackgroundColor = Theme.ControlBackgroundColor;
			var normalTextColor = Theme.NormalTextColor;
			_histogramView.ForegroundColor = normalTextColor;

			foreach (var label in _headers)
			{
				label.ForegroundColor = Theme.AccentColor2;
			}

			foreach (var label in _labels)
			{
				label.ForegroundColor = normalTextColor;
			}
		}

		// Hides the control on tap
		public override bool HandlePointerEvent(PointerEventArgs e)
		{
			// Any press that starts on the panel and is not handled by a child closes it.
			var handled = base.HandlePointerEvent(e);
			if (!handled && e.State == PointerEventState.Began)
			{
				Hide();
				handled = true;
			}
			return handled;
		}
	}
}
