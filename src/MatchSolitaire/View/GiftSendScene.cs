using NorreTo.Game;
using NorreTo.Game.Controls;
using Controls = NorreTo.Game.Controls;
using MatchSolitaire.Client;
using MatchSolitaire.ViewModel;
using NorreTo.Library;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using NorreTo.Sharing;
using Microsoft.Xna.Framework;
using System;
using MatchSolitaire.Protocol;

#if ANDROID
using Android.Content;
#endif

namespace MatchSolitaire.View
{
	public sealed class GiftSendScene : PopoverScene
	{
		RoundButton _backButton;
		RoundButton _historyButton;
		Controls.Image _coinIcon;
		Controls.Label _amountLabel;
		TextButton _sendButton;
		NumberKeypad _numberKeypad;
		CoinView _coinView;
		bool _isSending;

		public GiftSendScene(GameBase game) : base(game)
		{
		}

		public override void Load()
		{
			base.Load();

			_backButton = new RoundButton()
			{
				Image = PopoverScene.Theme.BackButtonTexture,
				Origin = Origin.Center,
				TappedAction = BackButton_Pressed,
				LongPressAction = BackButton_Pressed,
				HitTestShapeIsRound = false,
			};
			AddChild(_backButton);

			_historyButton = new RoundButton()
			{
				Image = PopoverScene.Theme.HistoryButtonTexture,
				Origin = Origin.Center,
				TappedAction = HistoryButton_Tapped,
				HitTestShapeIsRound = false,
			};
			AddChild(_historyButton);

			_coinIcon = new Controls.Image()
			{
				Origin = Origin.MiddleRight,
				ImageOrigin = Origin.MiddleRight,
				Source = PopoverScene.Theme.LargeCoinTexture,
			};
			AddChild(_coinIcon);

			_amountLabel = new Controls.Label()
			{
				Font = PopoverScene.Theme.TitleFont,
				Origin = Origin.Center,
				TextOrigin = Origin.Center,
			};
			AddChild(_amountLabel);

			_sendButton = new TextButton()
			{
				Font = PopoverScene.Theme.LargeFont,
				Text = LocalizableString.Localize("SEND"),
				BorderWidth = 1f,
				Origin = Origin.Center,
				TextOrigin = Origin.Center,
				TappedAction = SafeAsync.Action(SendButton_Tapped),
				AutoDisable = false,
			};
			AddChild(_sendButton);

			_numberKeypad = new NumberKeypad()
			{
				Origin = Origin.BottomCenter,
				MaxLength = 5,
			};
			_numberKeypad.TextChanged += NumberKeypad_TextChanged;
			AddChild(_numberKeypad);

			_coinView = new CoinView(false)
			{
				Origin = Origin.MiddleRight,
			};
			AddChild(_coinView);
		}

		public override void Measure()
		{
			base.Measure();

			_backButton.Size = new Size(40);
			_historyButton.Size = new Size(40);
			_coinIcon.Size = new Size(50);
			_amountLabel.Size = new Size(this.Size.Width * 3 / 4, 60);
			_sendButton.Size = new Size(220, 50);
			_numberKeypad.Size = new Size(320, 340);
			_coinView.Size = new Size(160, 40);
		}

		public override void Arrange()
		{
			base.Arrange();

			var center = this.RenderBounds.Center.ToVector2();

			_sendButton.Position = new Vector2(center.X, this.Size.Height - _sendButton.Size.Height / 2 - 25);
			_numberKeypad.Position = new Vector2(center.X, _sendButton.Bounds.Top - 5);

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
			_historyButton.Position = new Vector2(_backButton.Bounds.Right + 25 + _historyButton.Size.Width / 2, y);

			_coinView.Position = new Vector2(window.Right - padding.Right, y);

			if (LayoutMetrics.Current.IsLandscape)
			{
				_amountLabel.Position  = new Vector2(window.Center.X + (_coinIcon.Size.Width + 10) / 2, (_backButton.Bounds.Top + _numberKeypad.Bounds.Top) / 2);
			}
			else
			{
				_amountLabel.Position  = new Vector2(window.Center.X + (_coinIcon.Size.Width + 10) / 2, (_coinView.Bounds.Bottom + _numberKeypad.Bounds.Top) / 2);
			}

			_coinIcon.Position = new Vector2(_amountLabel.Bounds.X + _amountLabel.TextRenderBounds.X - 10, _amountLabel.Position.Y);
		}

		internal void ApplyThemeMode()
		{
			_backButton.ForegroundColor = PopoverScene.Theme.NormalTextColor;
			_historyButton.ForegroundColor = PopoverScene.Theme.NormalTextColor;

			_amountLabel.ForegroundColor = PopoverScene.Theme.NormalTextColor;
			_sendButton.ForegroundColor = PopoverScene.Theme.NormalTextColor;

			_numberKeypad.ApplyThemeMode();
			_numberKeypad.BackgroundColor = Microsoft.Xna.Framework.Color.Transparent;
		}

		public override void OnNavigatedTo(NavigationEventArgs e)
		{
			base.OnNavigatedTo(e);

			_isSending = false;
			_numberKeypad.Clear();
			_coinView.ResetCount(Journey.Main.CoinCount);

			ApplyThemeMode();
		}

		void BackButton_Pressed()
		{
			this.Close();
		}

		private void Close()
		{
			if (Navigation.CanNavigateBack)
			{
				Navigation.NavigateBack();
			}
		}

		async Task SendButton_Tapped()
		{
			if (_isSending)
			{
				return;
			}
			_isSending = true;

			int coinCount = _numberKeypad.Value;
			if (coinCount > 0)
			{
				var result = await GameClient.Instance.TryCreatePromoCodeAsync(coinCount);
				if (result.ErrorCode == ErrorCode.Success)
				{
					var promoCode = result.PromoCode;

					// Share
					var url = new Uri(FormattableString.Invariant($"https://gift-redeem.example/redeem?code={promoCode}")).ToString();
					var text = LocalizableString.Localize("Enjoy this Match Solitaire gift!");
					await ShareManager.TryShareUrlAsync(url, text);
				}
			}

			this.Close();
		}

		void NumberKeypad_TextChanged(object sender, string e)
		{
			if (string.IsNullOrEmpty(e))
			{
				_amountLabel.Text = "0";
			}
			else
			{
				_amountLabel.Text = e;
			}

			_coinIcon.Position = new Vector2(_amountLabel.Bounds.X + _amountLabel.TextRenderBounds.X - 10, _amountLabel.Position.Y);
		}

		void HistoryButton_Tapped()
		{
			var scene = new GiftHistoryScene(Game);
			scene.IsCached = false;
			Navigation.NavigateTo(scene);
		}
	}
}
