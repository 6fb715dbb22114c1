using NorreTo.Game;
using MatchSolitaire.Client;
using MatchSolitaire.Localization;
using NorreTo.Library;
using MatchSolitaire.ViewModel;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using NorreTo.Store;

#if ANDROID
using Android.Content;
#endif

namespace MatchSolitaire.View
{
	public sealed class SettingsScene : MenuScene<bool>
	{
		TextButton _localeButton;
		LanguageView _languageView;
		TextButton _notificationsButton;

		public SettingsScene(GameBase game) : base(game)
		{
		}

		public override void Load()
		{
			base.Load();

			if (InAppPurchaseManager.Instance.OfferRestorePurchases)
			{
				AddButton(
					LocalizableString.Localize("RESTORE PURCHASES"),
					null,
					null,
					SafeAsync.Action(RestorePurchases));
			}

			if (NotificationService.Instance.IsSupported)
			{
				_notificationsButton = AddButton(
					LocalizableString.Localize("REMINDERS"),
					string.Empty,
					Theme.AlertIconTexture,
					null);
			}

			AddButton(
				LocalizableString.Localize("LINK"),
				LocalizableString.Localize("LINK A DEVICE"),
				Theme.LinkIconTexture,
				SafeAsync.Action(() => LinkButton_Tapped()));

			_localeButton = AddButton(
				LocalizableString.Localize("LANGUAGE"),
				"",
				Theme.LanguageIconTexture,
				LanguageButton_Tapped);

			_languageView = new LanguageView()
			{
				Origin = Origin.Center,
				Visible = false,
			};
			AddChild(_languageView);

			GameBase.Instance.Activated += Game_Activated;
		}

		public override void Unload()
		{
			base.Unload();

			GameBase.Instance.Activated -= Game_Activated;
		}

		public override void Measure()
		{
			base.Measure();

			_languageView.Size = this.Size;
		}

		public override void Arrange()
		{
			base.Arrange();

			var center = this.RenderBounds.Center.ToVector2();
			
			_languageView.Position = center;
		}

		protected override void UpdateView()
		{
			var translationInfo = TranslationInfo.FromCultureName(LocalizableString.CurrentCulture.Name);
			_localeButton.Caption = translationInfo.NativeName;

			SafeAsync.Invoke(UpdateNotificationPermissionsAsync());
		}

		void Game_Activated(object sender, System.EventArgs e)
		{
			this.UpdateView();
		}

		void LanguageButton_Tapped()
		{
			_languageView.Show();
		}

		private async Task LinkButton_Tapped()
		{
			await new LinkScene(Game).ShowAsync();
		}

		async Task RestorePurchases()
		{
			await InAppPurchaseManager.Instance.RestorePurchasesAsync();

		// Always sync regardless of whether the restore operation succeeded or failed. Sometimes even though the operation fails
			// locally, you actually do own the product. We'll let the server figure it out.
			if (await GameClient.Instance.SyncProgressAsync())
			{
				Journey.Main.SyncLevelIndex();
			}
		}

		void ConfigureNotifications()
		{
			NotificationService.Instance.ConfigureSettings();
		}

		async Task RequestNotificationPermissionAsync()
		{
			await NotificationService.Instance.RequestPermissionAsync();
			this.UpdateView();
		}

		async Task UpdateNotificationPermissionsAsync()
		{
			if (_notificationsButton != null)
			{
				if (NotificationService.Instance.IsSupported)
				{
					bool? isEnabled = await NotificationService.Instance.CheckPermissionAsync();
					if (isEnabled.HasValue)
					{
						_notificationsButton.TappedAction = ConfigureNotifications;
					}
					else
					{
						_notificationsButton.TappedAction = SafeAsync.Action(RequestNotificationPermissionAsync);
					}

					if (isEnabled.HasValue && isEnabled.Value)
					{
						_notificationsButton.Caption = LocalizableString.Localize("ENABLED");
					}
					else
					{
						_notificationsButton.Caption = LocalizableString.Localize("DISABLED");
					}
				}
			}
		}
	}
}
