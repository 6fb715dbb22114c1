/*
 * Lists share buttons for dailies 1, 2 and 3. Each opens a ShareDailyMenu for that number and
 * waits for it to close, ignoring its result.
 */
using System.Threading.Tasks;
using NorreTo.Game;
using NorreTo.Library;
using MatchSolitaire.ViewModel;

namespace MatchSolitaire.View
{
	internal sealed class ShareDailyScene : MenuScene<bool>
	{
		public ShareDailyScene(GameBase game) : base(game)
		{
			this.ButtonPadding = 10;
		}

		public override void Load()
		{
			base.Load();

			// The singular and plural forms are identical, so the count only fills {0} with the
			// daily number.
			AddButton(LocalizableString.FormatPlural("SHARE DAILY {0}", "SHARE DAILY {0}", 1), null, null, SafeAsync.Action(() => ShareButton_Pressed(1)));
			AddButton(LocalizableString.FormatPlural("SHARE DAILY {0}", "SHARE DAILY {0}", 2), null, null, SafeAsync.Action(() => ShareButton_Pressed(2)));
			AddButton(LocalizableString.FormatPlural("SHARE DAILY {0}", "SHARE DAILY {0}", 3), null, null, SafeAsync.Action(() => ShareButton_Pressed(3)));
		}

		private async Task ShareButton_Pressed(int dailyNumber)
		{
			await new ShareDailyMenu(Game, dailyNumber).ShowAsync();
		}
	}
}
