/*
 * A dialog that asks the player to rate puzzle difficulty and closes with the chosen
 * DifficultyFeedbackOption. Picking an answer sends the rating and the current journey difficulty
 * to analytics, hides the button layout and shows a centered thank-you text. After one second on
 * the scene's own timer, it closes with that option. The timer only advances in Update, so the
 * delay follows game time. Measure sizes the thank-you text to the layout's width and Arrange
 * centers it.
 */
using System.Threading.Tasks;
using NorreTo.Game;
using NorreTo.Game.Controls;
using NorreTo.Library;
using MatchSolitaire.Analytics;
using MatchSolitaire.ViewModel;

namespace MatchSolitaire.View
{
	public sealed class DifficultyFeedbackMenu : MenuScene<DifficultyFeedbackOption>
	{
		private TextBlock _confirmationTextBlock;
		/// <summary>
		/// Created once in the constructor. It is advanced by Update and awaited by
		/// ChooseFeedbackOption.
		/// </summary>
		private GameTimer _gameTimer;

		public DifficultyFeedbackMenu(GameBase game)
			: base(game)
		{
			_gameTimer = new GameTimer();
		}

		public override void Load()
		{
			base.Load();

			_confirmationTextBlock = new TextBlock
			{
				Font = Theme.LargeFont,
				ForegroundColor = Theme.DialogTextColor,
				Origin = Origin.Center,
				TextOrigin = Origin.Center,
				LineBreakMode = LocalizableString.LineBreakMode,
				Text = LocalizableString.Localize("THANK YOU!"),
				Visible = false,
			};

			// Added to the scene itself rather than to Layout, so it can stay visible after Layout
			// is hidden.
			AddChild(_confirmationTextBlock);

			var promptTextBlock = new TextBlock
			{
				Font = Theme.LargeFont,
				ForegroundColor = Theme.DialogTextColor,
				Origin = Origin.TopCenter,
				TextOrigin = Origin.Center,
				LineBreakMode = LocalizableString.LineBreakMode,
				Text = LocalizableString.Localize("Are you enjoying the puzzles so far?"),
				Size = new Size(-1, -1),
				Padding = new Thickness(60, 20, 60, 20),
			};

			Layout.AddChild(promptTextBlock);

			AddButton(LocalizableString.Localize("I want easier puzzles"), null, null, SafeAsync.Action(() => ChooseFeedbackOption(DifficultyFeedbackOption.WantEasier)));
			Layout.AddPadding(5);
			AddButton(LocalizableString.Localize("I want harder puzzles"), null, null, SafeAsync.Action(() => ChooseFeedbackOption(DifficultyFeedbackOption.WantHarder)));
			Layout.AddPadding(5);
			AddButton(LocalizableString.Localize("They're just right"), null, null, SafeAsync.Action(() => ChooseFeedbackOption(DifficultyFeedbackOption.JustRight)));
			Layout.AddPadding(40);
		}

		public override void Measure()
		{
			base.Measure();
			// Runs after base.Measure so Layout.Size holds this pass's width.
			_confirmationTextBlock.Size = new Size(Layout.Size.Width, -1);
		}

		public override void Arrange()
		{
			base.Arrange();
			// Placed after base.Arrange, at the center of the scene's render bounds.
			_confirmationTextBlock.Position = RenderBounds.Center.ToVector2();
		}

		//-----------------------------------------------------------------------
		// MenuScene<DifficultyFeedbackOption> Members
		//-----------------------------------------------------------------------

		public override void Update(Microsoft.Xna.Framework.GameTime gameTime)
		{
			base.Update(gameTime);

			_gameTimer.Update(gameTime);
		}

		public override void Draw(DrawContext context, Microsoft.Xna.Framework.GameTime gameTime)
		{
			base.Draw(context, gameTime);

			var bounds = LayoutBounds;
			// Inflate(-20, 0) pulls the left and right edges in by 20 each, so a 400-wide layout
			// gets a 360-wide background.
			bounds.Inflate(-20, 0);

			context.DrawTexture(Theme.DialogBackgroundTexture, bounds, Theme.DialogBackgroundColor);
		}

		private string GetRatingText(DifficultyFeedbackOption option)
		{
			// Maps each option to the label sent to analytics. Any other value is reported as
			// "unknown".
			switch (option)
			{
				case DifficultyFeedbackOption.WantEasier:
					return "want-easier";

				case DifficultyFeedbackOption.WantHarder:
					return "want-harder";

				case DifficultyFeedbackOption.JustRight:
					return "just-right";

				default:
					return "unknown";
			}
		}

		private async Task ChooseFeedbackOption(DifficultyFeedbackOption option)
		{
			// The rating is recorded before any UI change or delay, so it is sent even if the
			// close is delayed.
			AnalyticsManager.Instance.RateDifficulty(Journey.Main.DifficultyLevel, GetRatingText(option));

			Layout.Visible = false;
			_confirmationTextBlock.Visible = true;

			// Close(option) hands the chosen option back as the menu's result once one second has
			// passed on the timer.
			await _gameTimer.DelayAsync(System.TimeSpan.FromSeconds(1));
			Close(option);
		}
	}
}
