/*
 * Presents the share options for a game and closes with the ShareMenuButton the player picked:
 * link, solution, notation, or a difficulty change. The caller sets the public fields before
 * showing it. IsDifficultyEnabled is read in Load, while the identifier and the enable flags are
 * read in UpdateView, which also refreshes the difficulty caption.
 */
using System;
using NorreTo.Game;
using NorreTo.Game.Controls;
using NorreTo.Library;
using MatchSolitaire.ViewModel;
using Microsoft.Xna.Framework;

namespace MatchSolitaire.View
{
	sealed class ShareMenuScene : MenuScene<ShareMenuButton>
	{
		ShadowLabel _gameIdLabel;
		TextButton _difficultyButton;

		public string GameIdentifier;
		public bool IsDifficultyEnabled;

		public bool IsShareSolutionEnabled;
		public bool IsShareNotationEnabled;

		TextButton _shareSolutionButton;
		TextButton _shareNotationButton;

		public ShareMenuScene(GameBase game) : base(game)
		{
		}

		public override void Load()
		{
			base.Load();

			_gameIdLabel = new ShadowLabel()
			{
				Font = Theme.LargeFont,
				Origin = Origin.BottomCenter,
				TextOrigin = Origin.Center,
				ForegroundColor = Theme.NormalTextColor,
			};
			AddChild(_gameIdLabel);

			if (IsDifficultyEnabled)
			{
				// This stays null when difficulty is disabled, and UpdateView checks for that.
				_difficultyButton = AddButton(LocalizableString.Localize("DIFFICULTY"), String.Empty, Theme.DifficultyIconTexture, SafeAsync.Action(DifficultyButton_Pressed));
			}

			AddButton(LocalizableString.Localize("SHARE LINK"), null, null, () => Close(ShareMenuButton.ShareLink));
			_shareSolutionButton = AddButton(LocalizableString.Localize("SHARE SOLUTION"), null, null, () => Close(ShareMenuButton.ShareSolution));
			_shareNotationButton = AddButton(LocalizableString.Localize("SHARE NOTATION"), null, null, () => Close(ShareMenuButton.ShareNotation));
		}

		public override void Measure()
		{
			base.Measure();

			_gameIdLabel.Size = new Size(this.Size.Width, 64);
		}

		public override void Arrange()
		{
			base.Arrange();

			var center = this.RenderBounds.Center.ToVector2();
			
			// The bottom-center origin puts the label's bottom edge 10 units above the top of the
			// button layout.
			_gameIdLabel.Position = new Vector2(center.X, this.LayoutBounds.Top - 10);
		}

		protected override void UpdateView()
		{
			_gameIdLabel.Text = this.GameIdentifier;

			// The solution and notation buttons stay in the list but are disabled when their flags
			// are false.
			_shareSolutionButton.Enabled = this.IsShareSolutionEnabled;
			_shareNotationButton.Enabled = this.IsShareNotationEnabled;
			
			if (_difficultyButton != null)
			{
				_difficultyButton.Caption = DifficultyMenu.GetDifficultyDescription(ViewModel.Journey.Main.DifficultyLevel);
			}
		}

		private async System.Threading.Tasks.Task DifficultyButton_Pressed()
		{
			// Only a true result from the difficulty menu closes this one; otherwise the share
			// menu stays open.
			bool result = await new DifficultyMenu(this.Game).ShowAsync();
			if (result)
			{
				this.Close(ShareMenuButton.ChangeDifficulty);
			}
		}
	}
}
