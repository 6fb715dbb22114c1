using NorreTo.Game;
using MatchSolitaire.ViewModel;

#if ANDROID
using Android.Content;
#endif

namespace MatchSolitaire.View
{
	public sealed class LinkScene : MenuScene<bool>
	{
		public LinkScene(GameBase game) : base(game)
		{
		}

		public override void Load()
		{
			base.Load();

			AddButton(
				LocalizableString.Localize("OLD DEVICE"),
				LocalizableString.Localize("THIS IS MY OLD DEVICE"),
				null,
				GetLinkCode_Tapped);

			AddButton(
				LocalizableString.Localize("NEW DEVICE"),
				LocalizableString.Localize("THIS IS MY NEW DEVICE"),
				null,
				EnterLinkCodeButton_Tapped);
		}

		void GetLinkCode_Tapped()
		{
			var linkViewCodeScene = new LinkViewCodeScene(Game);
			this.Navigation.NavigateTo(linkViewCodeScene);
		}

		void EnterLinkCodeButton_Tapped()
		{
			var enterLinkCodeScene = new LinkEnterCodeScene(Game);
			this.Navigation.NavigateTo(enterLinkCodeScene);
		}
	}
}
