using System.Collections.Generic;
using System.Threading.Tasks;
using NorreTo.Game;
using NorreTo.Game.Controls;
using Controls = NorreTo.Game.Controls;
using MatchSolitaire.Analytics;
using MatchSolitaire.Client;
using MatchSolitaire.Protocol;
using NorreTo.Library;
using MatchSolitaire.Localization;
using MatchSolitaire.ViewModel;
using NorreTo.Sharing;
using Microsoft.Xna.Framework;
using System;

#if ANDROID
using Android.Content;
#endif

namespace MatchSolitaire.View
{
	public sealed class GiftHistoryScene : PopoverScene
	{
		RoundButton _backButton;
		Controls.ScrollView _scrollView;
		List<GiftTileView> _tileViews;

		public GiftHistoryScene(GameBase game) : base(game)
		{
			_tileViews = new List<GiftTileView>();
		}

		public override void Load()
		{
			base.Load();

			_scrollView = new Controls.ScrollView(ScrollOrientation.Vertical)
			{
				ShowTouchScrollbars = false,
				ShowScrollbars = true,
				SmallIncrement = Theme.SmallScrollIncrement,
				Clip = false,
			};
			AddChild(_scrollView);

			_backButton = new RoundButton()
			{
				Image = PopoverScene.Theme.BackButtonTexture,
				Origin = Origin.Center,
				TappedAction = BackButton_Pressed,
				LongPressAction = BackButton_Pressed,
				HitTestShapeIsRound = false,
			};
			AddChild(_backButton);
		}

		public override void Unload()
		{
			base.Unload();

			_tileViews.Clear();
		}

		public override void Measure()
		{
			base.Measure();

			_backButton.Size = new Size(40);

			int totalHeight = 5;
			foreach (var tile in _tileViews)
			{
				if (tile.Visible)
				{
					tile.Size = new Size(330, 85);
					totalHeight += 85 + 5;
				}
			}
			_scrollView.Size = new Size(Size.Width, Size.Height - 50);
			_scrollView.Content.Size = new Size(Size.Width, totalHeight + 20);
		}

		public override void Arrange()
		{
			base.Arrange();

			var center = this.RenderBounds.Center.ToVector2();
			
			_scrollView.Position = new Vector2(0, 50);

			int y = 20;
			for (int i = 0; i < _tileViews.Count; i++)
			{
				var tile = _tileViews[i];
				if (tile.Visible)
				{
					int height = 85;
					tile.Position = new Vector2(center.X, y + height / 2);
					y += height;
				}
			}

			ArrangeTopBar();
		}

		protected override void OnWindowSizeChanged(Rectangle windowBounds)
		{
			base.OnWindowSizeChanged(windowBounds);

			ArrangeTopBar();
		}

		void ArrangeTopBar()
		{
			var window = this.WindowBounds;
			var safeArea = this.SafeAreaBounds;

			var padding = new Thickness(safeArea.Left - window.Left + 20, 2, window.Right - safeArea.Right + 15, 0);
			float y = safeArea.Top + padding.Top + _backButton.Size.Height / 2 + 10;
			_backButton.Position = new Vector2(window.Left + padding.Left + _backButton.Size.Width / 2, y);
		}

		internal void ApplyThemeMode()
		{
			// Must call this manually...
			_backButton.ForegroundColor = PopoverScene.Theme.NormalTextColor;
		}

		public override void OnNavigatedTo(NavigationEventArgs e)
		{
			base.OnNavigatedTo(e);

			ApplyThemeMode();

			_scrollView.Reset();

			AnalyticsManager.Instance.NavigateTo("GiftHistoryScreen");

			SafeAsync.Invoke(AddTiles());
		}

		async Task AddTiles()
		{
			var layout = _scrollView.Content;
			var promoCodeResult = await GameClient.Instance.TryGetPromoHistoryAsync();
			if (promoCodeResult.ErrorCode == ErrorCode.Success)
			{
				foreach (var promoInfo in promoCodeResult.PromoInfos)
				{
					AddTile(layout, promoInfo);
				}
			}
			foreach (var tileView in _tileViews)
			{
				tileView.ApplyThemeMode();
			}

			InvalidateLayout();
		}

		GiftTileView AddTile(Control layout, PromoInfo promoInfo)
		{
			var tileView = new GiftTileView(promoInfo)
			{
				Origin = Origin.Center,
			};
			tileView.TappedAction = SafeAsync.Action(() => Tile_Tapped(tileView));
			layout.AddChild(tileView);

			_tileViews.Add(tileView);
			return tileView;
		}

		void BackButton_Pressed()
		{
			this.Close();
		}

		void Close()
		{
			if (this.Navigation.CanNavigateBack)
			{
				this.Navigation.NavigateBack();
			}
		}

		async Task Tile_Tapped(GiftTileView tileView)
		{
			if (!tileView.IsComplete)
			{
				var promoCode = tileView.PromoCode;

				// Share
				var url = new Uri(FormattableString.Invariant($"https://gift-redeem.example/redeem?code={promoCode}")).ToString();
				var text = LocalizableString.Localize("Enjoy this Match Solitaire gift!");
				await ShareManager.TryShareUrlAsync(url, text);
			}
		}
	}
}
