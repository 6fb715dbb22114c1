/*
 * Shows a small menu for one saved daily challenge: a title with the daily number, a subtitle with
 * its move count, and buttons to share the solution or the notation. The saved game is looked up
 * once in the constructor and reused by Load and both share handlers. Each share closes the menu
 * with the share call's bool result.
 */
using NorreTo.Game;
using NorreTo.Game.Controls;
using NorreTo.Library;
using MatchSolitaire.Model;
using MatchSolitaire.ViewModel;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace MatchSolitaire.View
{
	sealed class ShareDailyMenu : MenuScene<bool>
	{
		private CardGame _game;

		public readonly int GameNumber;

		public ShareDailyMenu(GameBase game, int gameNumber) : base(game)
		{
			this.GameNumber = gameNumber;
			// Fetched once here so Load can read MoveCount and both share actions work on the same
			// game instance.
			_game = DailyChallenge.Instance.GetSavedGame(gameNumber);
			this.ButtonPadding = 10;
		}

		public override void Load()
		{
			base.Load();

			AddTitle(LocalizableString.Formattable($"DAILY {GameNumber}"));
			AddSubtitle(LocalizableString.FormatPlural("{0} MOVE", "{0} MOVES", _game.MoveCount));
			AddButton(
				LocalizableString.Localize("SHARE SOLUTION"),
				null,
				null,
				SafeAsync.Action(ShareSolution));
			AddButton(
				LocalizableString.Localize("SHARE NOTATION"),
				null,
				null,
				SafeAsync.Action(ShareNotation));
		}

		void AddTitle(string text)
		{
			var font = Theme.TitleFont;
			// The height is one line of the title font, measured from a single capital letter.
			var label = new TextBlock()
			{
				Size = new Size(280, (int)font.MeasureString("Q").Y),
				Font = font,
				Origin = Origin.TopCenter,
				TextOrigin = Origin.Center,
				Text = text,
				ForegroundColor = Theme.AccentColor2,
			};
			// The negative top margin of 40 pulls the title up into the space above the layout.
			this.Layout.AddChild(label, new Thickness(0, -40, 0, 5));
		}

		void AddSubtitle(string text)
		{
			var font = Theme.NormalFont;
			var label = new Label()
			{
				Size = new Size(280, (int)font.MeasureString("Q").Y),
				Font = font,
				Origin = Origin.TopCenter,
				TextOrigin = Origin.Center,
				Text = text,
				ForegroundColor = Theme.NormalTextColor,
			};
			this.Layout.AddChild(label, new Thickness(0, 0, 0, 10));
		}

		async Task ShareSolution()
		{
			var result = await GameShareManager.TryShareSolution(_game);
			this.Close(result);
		}

		async Task ShareNotation()
		{
			var result = await GameShareManager.TryShareNotation(_game);
			this.Close(result);
		}
	}
}
