/*
 * Shows the in-app store as a vertical scrolling list of product tiles, laid out in the order
 * AddTile is called. Which tiles are visible follows purchase state and settings, and UpdateTiles
 * reapplies it on navigation and whenever the settings-changed event fires. Prices are fetched
 * asynchronously and attached to tiles by product id. Tapping a tile either shares an invitation
 * link, opens the gift scene, or starts a purchase. Measure sums the slot heights of the visible
 * tiles to size the scroll content, and Arrange walks the same tiles with the same spacing to
 * position them.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using NorreTo.Game;
using NorreTo.Game.Controls;
using NorreTo.Library;
using NorreTo.Sharing;
using NorreTo.Store;
using Microsoft.Xna.Framework;
using MatchSolitaire.Analytics;
using MatchSolitaire.ViewModel;
using FastRandom = MatchSolitaire.ViewModel.FastRandom;

namespace MatchSolitaire.View
{
	public sealed class StoreScene : PopoverScene
	{
		private RoundButton _backButton;
		private ScrollView _scrollView;

		/// <summary>
		/// Every tile in list order. Measure, Arrange, price lookup and theming all iterate over
		/// it.
		/// </summary>
		private List<StoreTileView> _tileViews;
		private StoreTileView _removeAdsTileView;
		private StoreTileView _starterBundleTileView;
		private StoreTileView _relaxBundleTileView;
		private StoreTileView _invitationTileView;
		private StoreTileView _sendCoinsTileView;
		/// <summary>
		/// Tiles hidden unless large purchases are enabled in settings.
		/// </summary>
		private List<StoreTileView> _largePurchaseTileViews;
		private InstructionsView _instructionsView;
		private Image _fadeOverlay;
		/// <summary>
		/// The two flags keep at most one price fetch running and stop further fetches after one
		/// succeeds.
		/// </summary>
		private bool _pricesLoading;
		private bool _pricesLoaded;
		
		private FastRandom _fastRandom;
		private GameTimer _gameTimer;
		private SpriteBatchControl<RewardSprite> _rewardSpriteBatch;
		private CardParticleEmitter _particleEmitter;

		private int _contentMarginTop;
		private int _contentMarginBottom;
		private Rectangle _overlayRectangle;

		public StoreScene(GameBase game)
			: base(game)
		{
			_tileViews = new List<StoreTileView>();
			_largePurchaseTileViews = new List<StoreTileView>();
		}

		public override void Load()
		{
			base.Load();

			_fastRandom = new FastRandom();
			_gameTimer = new GameTimer();

			_scrollView = new ScrollView(ScrollOrientation.Vertical)
			{
				ShowTouchScrollbars = false,
				ShowScrollbars = true,
				SmallIncrement = Theme.SmallScrollIncrement,
				Clip = true
			};
			AddChild(_scrollView);

			Control layout = _scrollView.Content;

			// The order of these calls sets the top-to-bottom order of the list.
			_removeAdsTileView = AddTile(layout, StoreProductInfo.RemoveAds);

			_starterBundleTileView = AddTile(layout, StoreProductInfo.StarterBundle1);
			_starterBundleTileView.IsSale = true;
			_relaxBundleTileView = AddTile(layout, StoreProductInfo.Bundle1);
			AddTile(layout, StoreProductInfo.Bundle2);
			AddTile(layout, StoreProductInfo.Bundle3);
			AddTile(layout, StoreProductInfo.Bundle4, true);
			AddTile(layout, StoreProductInfo.Bundle5, true);
			AddTile(layout, StoreProductInfo.Bundle6, true);

			AddTile(layout, StoreProductInfo.Coins150);
			AddTile(layout, StoreProductInfo.Coins500);
			AddTile(layout, StoreProductInfo.Coins1000);
			AddTile(layout, StoreProductInfo.Coins2000, true);
			AddTile(layout, StoreProductInfo.Coins4000, true);
			AddTile(layout, StoreProductInfo.Coins8000, true);

			_invitationTileView = AddTile(layout, StoreProductInfo.Invitation);
			// Invitation and send-coins are not fetched from the store, so they get local products
			// here. This gives them a price line ("FREE!" or empty) and lets taps reach them.
			_invitationTileView.Product = new InAppPurchaseProduct(StoreProductInfo.Invitation.ProductId, LocalizableString.Localize("FREE!"));

			_sendCoinsTileView = AddTile(layout, StoreProductInfo.SendCoins);
			_sendCoinsTileView.Product = new InAppPurchaseProduct(StoreProductInfo.SendCoins.ProductId, string.Empty);

			_fadeOverlay = new Image
			{
				Source = Theme.FadeOverlayTexture,
				Origin = Origin.BottomLeft,
				ImageOrigin = Origin.BottomLeft,
				ImageStretch = ImageStretch.Fill
			};
			AddChild(_fadeOverlay);

			_backButton = new RoundButton()
			{
				Image = Theme.BackButtonTexture,
				Origin = Origin.Center,
				TappedAction = BackButton_Pressed,
				LongPressAction = BackButton_Pressed,
				HitTestShapeIsRound = false
			};
			AddChild(_backButton);

			_rewardSpriteBatch = new SpriteBatchControl<RewardSprite>();
			AddChild(_rewardSpriteBatch);

			_instructionsView = new InstructionsView { Origin = Origin.Center, Visible = false };
			AddChild(_instructionsView);

			_particleEmitter = new CardParticleEmitter(500);
			AddChild(_particleEmitter);

			UpdateTiles();

			SafeAsync.Invoke(TryLoadPrices());
			// Unsubscribed in Unload so an unloaded scene no longer reacts to settings changes.
			Journey.Main.SettingsChanged += Journey_SettingsChanged;
		}

		public override void Unload()
		{
			base.Unload();

			// Clearing the list and resetting the loaded flag lets the next Load rebuild the tiles
			// and fetch prices again.
			_tileViews.Clear();
			_pricesLoaded = false;
			Journey.Main.SettingsChanged -= Journey_SettingsChanged;
		}

		private StoreTileView AddTile(Control layout, StoreProductInfo productInfo, bool isLargePurchase = false)
		{
			// Artwork 340 pixels tall marks a wide tile. Any other height makes the tile narrow,
			// which changes its size, spacing and text slots.
			TextureAsset image = Theme.StoreTileTextures[productInfo.ProductId];
			StoreTileView tileView = new StoreTileView(productInfo)
			{
				Image = image,
				Origin = Origin.Center,
				IsNarrow = !(image.Height == 340),
			};
			// The async tap handler is wrapped so the tile's synchronous action can start it.
			tileView.TappedAction = SafeAsync.Action(() => StoreTile_Tapped(tileView));
			layout.AddChild(tileView);
			_tileViews.Add(tileView);
			if (isLargePurchase)
			{
				_largePurchaseTileViews.Add(tileView);
			}
			return tileView;
		}

		public override void OnNavigatedTo(NavigationEventArgs e)
		{
			base.OnNavigatedTo(e);

			HintFlags.HasShownStorePage.Value = true;
			_scrollView.Reset();
			ApplyThemeMode();
			UpdateTiles();
			// Safe to call on every visit: TryLoadPrices returns at once if prices are loaded or a
			// fetch is running.
			SafeAsync.Invoke(TryLoadPrices());

			MatchSolitaire.Analytics.AnalyticsManager.Instance.NavigateTo("StoreScreen");
		}

		/// <summary>
		/// Linear search that returns the first tile whose product id matches. Returns false with a
		/// null tile when none matches.
		/// </summary>
		private bool TryGetTileView(string productId, out StoreTileView tileView)
		{
			bool found = false;
			tileView = null;
			foreach (StoreTileView storeTileView in _tileViews)
			{
				if (storeTileView.ProductId == productId)
				{
					found = true;
					tileView = storeTileView;
					break;
				}
			}
			return found;
		}

		private async Task StoreTile_Tapped(StoreTileView tileView)
		{
			if (tileView.ProductId == StoreProductInfo.Invitation.ProductId)
			{
				// The URL request starts before the instructions are shown, so it runs while the
				// user reads them.
				var urlTask = InvitationManager.Instance.TryGetRewardedInvitationUrlAsync();
				await ShowInstructionsAsync(LocalizableString.FormatPlural("INVITE A FRIEND AND EACH OF YOU WILL GET {0} COIN WHEN THEY TRY MATCH SOLITAIRE!",
					"INVITE A FRIEND AND EACH OF YOU WILL GET {0} COINS WHEN THEY TRY MATCH SOLITAIRE!", 100), LocalizableString.Localize("GOT IT"));

				var result = await urlTask;
				if (result.Success)
				{
					if (await ShareManager.TryShareUrlAsync(result.Value.ToString(), LocalizableString.Localize("Have you met your match? Check out Match Solitaire!")))
						await ShowInstructionsAsync(LocalizableString.Localize("DONE!\nYOU'LL GET YOUR REWARD WHEN YOUR FRIEND USES YOUR LINK TO PLAY THE GAME. "), LocalizableString.Localize("GOT IT"));
				}

				// The store closes after the invitation flow whether or not the URL or the share
				// succeeded.
				Close();
			}
			else if (tileView.ProductId == StoreProductInfo.SendCoins.ProductId)
			{
				GiftSendScene giftSendScene = new GiftSendScene(Game);
				Navigation.NavigateTo(giftSendScene);
			}
			else if (tileView.Product != null)
			{
				// The whole scene is disabled during the purchase to block repeated taps. The
				// finally block re-enables it even if the purchase call throws.
				Enabled = false;
				try
				{
					InAppPurchaseResult result = await InAppPurchaseManager.Instance.PurchaseProductAsync(tileView.Product);
					// A purchase still in progress closes the store.
					if (result == InAppPurchaseResult.InProgress)
						Close();
				}
				finally
				{
					Enabled = true;
				}
			}
		}

		public override void Measure()
		{
			base.Measure();

			Rectangle safeArea = SafeAreaBounds;
			_backButton.Size = new Size(40);

			_contentMarginTop = 0;
			_contentMarginBottom = 60;

			// Only visible tiles add to the height. For example, two visible wide tiles give 2 ×
			// TilesSpacing, plus the bottom margin of 60, as the content height.
			int y = _contentMarginTop;
			foreach (StoreTileView tileView in _tileViews)
			{
				if (tileView.Visible)
				{
					if (tileView.IsNarrow)
					{
						tileView.Size = LayoutMetrics.Current.NarrowTileSize;
						y += LayoutMetrics.Current.NarrowTilesSpacing;
					}
					else
					{
						tileView.Size = LayoutMetrics.Current.TileSize;
						y += LayoutMetrics.Current.TilesSpacing;
					}
				}
			}

			_scrollView.Size = new Size(Size.Width, safeArea.Height);
			_scrollView.Content.Size = new Size(Size.Width, y + _contentMarginBottom);
			_fadeOverlay.Size = new Size(Size.Width, 75);

			// Width is fixed at 320 and the existing height is kept.
			_instructionsView.Size = new Size(320, _instructionsView.Size.Height);
		}

		public override void Arrange()
		{
			base.Arrange();

			Vector2 safeCenter = SafeAreaBounds.Center.ToVector2();

			_scrollView.Position = new Vector2(0, SafeAreaBounds.Top);

			int y = _contentMarginTop;
			for (int i = 0; i < _tileViews.Count; i++)
			{
				StoreTileView tileView = _tileViews[i];
				if (tileView.Visible)
				{
					int tilesSpacing;
					if (tileView.IsNarrow)
						tilesSpacing = LayoutMetrics.Current.NarrowTilesSpacing;
					else
						tilesSpacing = LayoutMetrics.Current.TilesSpacing;

					// Tiles use a centered origin, so each one sits at the middle of its slot:
					// with spacing S, the first visible tile is centered at S/2 and the second at
					// 3S/2.
					tileView.Position = new Vector2(safeCenter.X, y + tilesSpacing / 2);
					y += tilesSpacing;
				}
			}

			if (LayoutMetrics.Current.IsLandscape)
				_instructionsView.Position = new Vector2(Size.Width / 2, Size.Height / 4);
			else
				_instructionsView.Position = new Vector2(Size.Width / 2, Size.Height / 3);

			_fadeOverlay.Position = new Vector2(0, _scrollView.Bounds.Bottom);
			_overlayRectangle = new Rectangle(_scrollView.Bounds.Left, _scrollView.Bounds.Bottom, _scrollView.Size.Width, WindowBounds.Bottom - _scrollView.Bounds.Bottom + 2);

			// The button's origin is its center, so half its size is added. A 40-pixel button is
			// centered at Left + 40 and Bottom − 30, leaving gaps of 20 on the left and 10 below.
			_backButton.Position = new Vector2(SafeAreaBounds.Left + 20 + _backButton.Size.Width / 2, SafeAreaBounds.Bottom - 10 - _backButton.Size.Height / 2);
		}

		protected override void OnWindowSizeChanged(Rectangle windowBounds)
		{
			InvalidateLayout();
		}

		public override void Update(GameTime gameTime)
		{
			base.Update(gameTime);

			_gameTimer.Update(gameTime);

			foreach (RewardSprite rewardSprite in _rewardSpriteBatch)
			{
				if (rewardSprite.IsAnimating)
				{
					// A sparkle is emitted only on frames where the random draw is at or below the
					// fixed threshold, offset by −5..5 pixels on each axis.
					if (_fastRandom.Next() <= 1288490188)
						_particleEmitter.EmitSparkle(rewardSprite.Position + new Vector2(_fastRandom.Next(-5, 6), _fastRandom.Next(-5, 6)), Theme.GoldStarColor);
				}
				else
				{
					// Sprites that have finished animating are removed from the batch.
					_rewardSpriteBatch.Remove(rewardSprite);
				}
			}
		}

		private async Task TryLoadPrices()
		{
			if (_pricesLoaded)
				return;
			if (_pricesLoading)
				return;

			_pricesLoading = true;
			try
			{
				// Only returned products whose id matches a tile are attached. That sets the
				// tile's product and its price text.
				IEnumerable<InAppPurchaseProduct> products = await InAppPurchaseManager.Instance.GetProductsAsync();
				foreach (InAppPurchaseProduct product in products)
				{
					if (TryGetTileView(product.ProductId, out var tileView))
						tileView.Product = product;
				}
				_pricesLoaded = true;
			}
			catch
			{
				// Ignore.
			}
			_pricesLoading = false;
		}

		/// <summary>
		/// Each visibility change calls InvalidateLayout only when the value actually flips, so
		/// unchanged state causes no relayout.
		/// </summary>
		private void UpdateTiles()
		{
			bool adsShown = !Journey.Main.IsAdsRemovedPurchased;
			if (_removeAdsTileView.Visible != adsShown)
			{
				_removeAdsTileView.Visible = adsShown;
				InvalidateLayout();
			}

			bool somethingPurchased = Settings.Instance.HasPurchased;
			// The starter bundle is offered only before any purchase; the relax bundle replaces it
			// after one.
			if (somethingPurchased)
			{
				if (_starterBundleTileView.Visible)
				{
					_starterBundleTileView.Visible = false;
					InvalidateLayout();
				}
				if (_relaxBundleTileView.Visible == false)
				{
					_relaxBundleTileView.Visible = true;
					InvalidateLayout();
				}
			}
			else
			{
				if (_starterBundleTileView.Visible == false)
				{
					_starterBundleTileView.Visible = true;
					InvalidateLayout();
				}
				if (_relaxBundleTileView.Visible)
				{
					_relaxBundleTileView.Visible = false;
					InvalidateLayout();
				}
			}

			bool isLargePurchaseAllowed = Settings.Instance.EnableLargePurchases;
			foreach (StoreTileView tileView in _largePurchaseTileViews)
			{
				if (tileView.Visible != isLargePurchaseAllowed)
				{
					tileView.Visible = isLargePurchaseAllowed;
					InvalidateLayout();
				}
			}

			// Re-enables every tile on each refresh.
			foreach (StoreTileView tileView in _tileViews)
				tileView.Enabled = true;
		}

		private void BackButton_Pressed()
		{
			Close();
		}

		private void Close()
		{
			if (Navigation.CanNavigateBack)
				Navigation.NavigateBack();
		}

		internal void ApplyThemeMode()
		{
			_backButton.ForegroundColor = Theme.NormalTextColor;
			// The fade overlay takes the scene's background color, so content scrolling under it
			// fades into the background.
			_fadeOverlay.ForegroundColor = BackgroundColor;
			foreach (StoreTileView tileView in _tileViews)
				tileView.ApplyThemeMode();
		}

		private async Task ShowInstructionsAsync(string text, string buttonText = null, bool cancelButton = false, bool? blurBackground = null)
		{
			// Any instructions already on screen are cancelled before the new ones are shown.
			if (_instructionsView.Visible)
				_instructionsView.Cancel();
			await _instructionsView.ShowAsync(text, buttonText, cancelButton, blurBackground: blurBackground);
		}

		private void Journey_SettingsChanged(object sender, EventArgs e)
		{
			ApplyThemeMode();
			UpdateTiles();
		}
	}

	/// <summary>
	/// A single store tile: it draws the product artwork scaled to fit, with the title, an optional
	/// description, a price once a product is set, and an optional rotated sale label. Pointer
	/// events go to a tap recognizer, which invokes TappedAction.
	/// </summary>
	internal sealed class StoreTileView : Control, ITapGestureDelegate
	{
		private TapGestureRecognizer _tapRecognizer;
		private InAppPurchaseProduct _product;
		private TextDrawInfo _priceTextDrawInfo;
		private TextDrawInfo _titleDrawInfo;
		private StoreProductInfo _productInfo;
		private TextBlock _descriptionBlock;
		private Label _saleLabel;
		private bool _isSale;

		public StoreTileView(StoreProductInfo productInfo)
		{
			if (productInfo == null)
				throw new ArgumentNullException(nameof(productInfo));
			_productInfo = productInfo;

			ProductId = productInfo.ProductId;
			ForegroundColor = Color.White;

			HitTestVisible = true;

			// A touch must last at least 250 ms to count as a tap.
			_tapRecognizer = new TapGestureRecognizer(this)
			{
				MinimumTapTime = TimeSpan.FromMilliseconds(250)
			};
		}

		private ThemeManager Theme
		{
			get { return ThemeManager.Instance; }
		}

		public string ProductId { get; }

		/// <summary>
		/// A null product removes the price text, so Draw skips the price. Otherwise the price
		/// string is drawn in the price font.
		/// </summary>
		public InAppPurchaseProduct Product
		{
			get { return _product; }
			set
			{
				_product = value;
				if (value == null)
				{
					_priceTextDrawInfo = null;
					return;
				}
				_priceTextDrawInfo = new TextDrawInfo(Theme.PriceFont) { Text = value.Price };
			}
		}

		public TextureAsset Image { get; set; }
		public bool IsNarrow { get; set; }

		public bool IsSale
		{
			get
			{
				return _isSale;
			}
			set
			{
				_isSale = value;
				_saleLabel.Visible = value;
			}
		}

		public Action TappedAction { get; set; }

		public override void Load()
		{
			base.Load();

			_titleDrawInfo = new TextDrawInfo(Theme.LargeFont) { Text = _productInfo.ProductName };

			_descriptionBlock = new TextBlock()
			{
				Font = Theme.NormalFont,
				Origin = Origin.Center,
				TextOrigin = Origin.Center,
				LineBreakMode = LocalizableString.LineBreakMode
			};
			string text = _productInfo.ProductDescription;
			if (text != null)
			{
				_descriptionBlock.Text = text;
				// The description block is added as a child only when the product has a
				// description.
				AddChild(_descriptionBlock);
			}

			_saleLabel = new Label()
			{
				Font = Theme.XLargeFont,
				Origin = Origin.Center,
				TextOrigin = Origin.Center,
				Rotation = Angle.FromDegrees(25f),
				Text = LocalizableString.Localize("SALE!"),
				Visible = false
			};
			AddChild(_saleLabel);
		}

		public override void Measure()
		{
			base.Measure();
			_descriptionBlock.Size = new Size(Size.Width - 40, 0);
			_saleLabel.Size = new Size(100);
		}

		public override void Arrange()
		{
			base.Arrange();
			_descriptionBlock.Position = new Vector2(Size.Width / 2, 75);
			_saleLabel.Position = new Vector2(Size.Width - 57, 52);
		}

		public override void Draw(DrawContext context, GameTime gameTime)
		{
			base.Draw(context, gameTime);

			TextureAsset image = Image;
			if (image != null)
			{
				Rectangle imgBounds = RenderBounds;
				// One scale factor, the smaller of the two ratios, keeps the aspect ratio and fits
				// the whole image. For example, 400×200 bounds and 800×340 artwork give min(0.5,
				// 0.588) = 0.5, drawing it at 400×170.
				Vector2 imageScale = new Vector2(Math.Min((float)imgBounds.Width / image.Width, (float)imgBounds.Height / image.Height));
				// The leftover space on each axis (30 pixels of height in the example) is split
				// according to the tile's origin factors.
				Vector2 pos = new Vector2(imgBounds.X + Origin.X * (imgBounds.Width - imageScale.X * image.Width), imgBounds.Y + Origin.Y * (imgBounds.Height - imageScale.Y * image.Height));
				context.DrawTexture(image, pos, ForegroundColor * Opacity, Angle.Zero, Origin.TopLeft, imageScale, FlipOptions.None);

				if (_titleDrawInfo != null)
				{
					Rectangle titleBounds;
					// Narrow and wide artwork put the title and price in different fixed slots.
					if (IsNarrow)
						titleBounds = new Rectangle(65, 26, imgBounds.Width - 130, 26);
					else
						titleBounds = new Rectangle(20, 8, imgBounds.Width - 40, 30);
					context.DrawText(_titleDrawInfo, titleBounds, Theme.NormalTextColor, Origin.Center);
				}

				if (_priceTextDrawInfo != null)
				{
					Rectangle priceBounds;
					if (IsNarrow)
						priceBounds = new Rectangle(202, imgBounds.Height - 65, 110, 35);
					else
						priceBounds = new Rectangle(202, imgBounds.Height - 52, 110, 35);
					context.DrawText(_priceTextDrawInfo, priceBounds, Theme.NormalTextColor, Origin.Center);
				}
			}
		}

		public void ApplyThemeMode()
		{
			_descriptionBlock.ForegroundColor = Theme.AccentColor2;
			_saleLabel.ForegroundColor = Theme.NormalTextColor;
		}

		public override bool HandlePointerEvent(PointerEventArgs e)
		{
			// Every pointer event goes through the tap recognizer. It calls back through the
			// delegate members below to capture and release the pointer and to report the tap.
			return _tapRecognizer.HandlePointerEvent(e);
		}
		void ITapGestureDelegate.CapturePointer(int pointerId) => CapturePointer(pointerId);
		void ITapGestureDelegate.ReleasePointer(int pointerId) => ReleasePointer(pointerId);
		void ITapGestureDelegate.OnBeginGesture() { }
		void ITapGestureDelegate.OnEndGesture() { }

		void ITapGestureDelegate.OnTapped(TappedEventArgs e)
		{
			TappedAction?.Invoke();
		}
	}
}
