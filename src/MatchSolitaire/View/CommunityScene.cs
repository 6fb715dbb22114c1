/*
 * Builds the community menu: five buttons that open two external pages, run an invite flow, or
 * move to the gift-send and gift-redeem scenes, plus a hidden instructions panel shared by the
 * invite flow. The invite flow requests a rewarded invitation link, shows an explanation in the
 * panel, and shares the link only once the request has succeeded. Measure and Arrange size the
 * panel and place it horizontally centred.
 */
using System;
using System.Threading.Tasks;
using NorreTo.Game;
using NorreTo.Game.Controls;
using NorreTo.Library;
using NorreTo.Sharing;
using MatchSolitaire.Client;
using MatchSolitaire.Protocol;
using MatchSolitaire.ViewModel;
using Microsoft.Xna.Framework;

namespace MatchSolitaire.View
{
	/// <summary>
	/// Menu scene whose buttons are added in Load, in the order they appear below.
	/// </summary>
	public sealed class CommunityScene : MenuScene<bool>
	{
		public CommunityScene(GameBase game) : base(game)
		{
		}

		/// <summary>
		/// Created hidden in Load and reused for every message, so Measure, Arrange and
		/// ShowInstructionsAsync all need Load to have run first.
		/// </summary>
		private InstructionsView _instructionsView;

		public override void Load()
		{
			base.Load();

			{
				string text = LocalizableString.Localize("CHAT");
				
				string caption = LocalizableString.Localize("CHAT ON DISCORD");

				AddButton(text, caption, Theme.DiscordIconTexture, () => { UriNavigator.NavigateToUrl("https://discord.gg/example"); });
			}

			{
				string text = LocalizableString.Localize("FOLLOW");

				string caption = LocalizableString.Localize("FIND US ON FACEBOOK");

				AddButton(text, caption, Theme.FacebookIconTexture, () => { UriNavigator.NavigateToUrl("https://facebook.com/examplegames"); });
			}

			{
				string text = LocalizableString.Localize("INVITE");

				string caption = LocalizableString.Localize("100 FREE COINS");

				// The async handler is wrapped so that a method returning a Task can serve as the
				// button's tap action.
				AddButton(text, caption, Theme.InviteIconTexture, SafeAsync.Action(InviteButton_Tapped));
			}

			{
				string text = LocalizableString.Localize("GIFT");

				string caption = LocalizableString.Localize("SEND A GIFT");
				
				AddButton(text, caption, Theme.GiftIconTexture, GiftButton_Tapped);
			}

			{
				string text = LocalizableString.Localize("REDEEM");

				string caption = LocalizableString.Localize("REDEEM A GIFT");

				AddButton(text, caption, Theme.RedeemIconTexture, () => { RedeemButton_Tapped(); });
			}

			{
				// Instructions
				_instructionsView = new InstructionsView
				{
					Origin = Origin.Center,
					Visible = false
				};
				// Added after the buttons and left invisible until ShowInstructionsAsync shows it.
				AddChild(_instructionsView);
			}
		}

		private async Task InviteButton_Tapped()
		{
			// The link request starts before the explanation is shown, so it runs while the user
			// reads and is awaited only after the panel is dismissed.
			var urlTask = InvitationManager.Instance.TryGetRewardedInvitationUrlAsync();

			// The count is 100, so the second (plural) form is used, matching the button caption.
			var s = LocalizableString.FormatPlural("INVITE A FRIEND AND EACH OF YOU WILL GET {0} COIN WHEN THEY TRY MATCH SOLITAIRE!", "INVITE A FRIEND AND EACH OF YOU WILL GET {0} COINS WHEN THEY TRY MATCH SOLITAIRE!", 100);
			var gotIt = LocalizableString.Localize("GOT IT");
			await ShowInstructionsAsync(s, new Vector2(), VoiceOverKey.None, gotIt);

			var result = await urlTask;
			// If the link request failed, the flow ends silently after the first message.
			if (result.Success)
			{
				var success = await ShareManager.TryShareUrlAsync(result.Value.ToString(), LocalizableString.Localize("Have you met your match? Check out Match Solitaire!"));
				// The confirmation appears only when the share call reports success; a cancelled
				// or failed share shows nothing more.
				if (success)
				{
					string s2 = LocalizableString.Localize("DONE!\nYOU'LL GET YOUR REWARD WHEN YOUR FRIEND USES YOUR LINK TO PLAY THE GAME. ");
					gotIt = LocalizableString.Localize("GOT IT");
					await ShowInstructionsAsync(s2, new Vector2(), VoiceOverKey.None, gotIt);
				}
			}
		}

		private void GiftButton_Tapped()
		{
			var giftSendScene = new GiftSendScene(Game);
			Navigation.NavigateTo(giftSendScene);
		}

		private void RedeemButton_Tapped()
		{
			var giftRedeemScene = new GiftRedeemScene(Game);
			Navigation.NavigateTo(giftRedeemScene);
		}

		public override void Measure()
		{
			base.Measure();

			// The width is fixed at 320 while the measured height is kept, so the text wraps to
			// that width.
			_instructionsView.Size = new Size(320, _instructionsView.Size.Height);
		}

		public override void Arrange()
		{
			base.Arrange();

			var center = RenderBounds.Center.ToVector2();

			// position instructions
			if (LayoutMetrics.Current.IsLandscape)
			{
				// Landscape places the panel a quarter of the way down and portrait a third, so a
				// height of 800 gives about 200 or about 267.
				_instructionsView.Position = new Vector2(center.X, Size.Height / 4);
			}
			else
			{
				_instructionsView.Position = new Vector2(center.X, Size.Height / 3);
			}
		}

		private async Task ShowInstructionsAsync(string text, Vector2 translation = new Vector2(), VoiceOverKey voiceOverKey = VoiceOverKey.None, string buttonText = null)
		{
			if (voiceOverKey != VoiceOverKey.None)
			{
				Theme.VoiceOverManager.Play(voiceOverKey);
			}

			// A panel that is still open is cancelled first, so a second message replaces it
			// instead of overlapping it.
			if (_instructionsView.Visible)
				_instructionsView.Cancel();

			await _instructionsView.ShowAsync(text, buttonText, false, translation: translation);
		}
	}
}
