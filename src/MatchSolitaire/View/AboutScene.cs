/*
 * Menu scene that lists the app's about actions as buttons. Help and more-games open web
 * addresses, support composes a feedback email, credits pushes a CreditsScene, and rate opens the
 * app store rating.
 */
using NorreTo.Game;
using MatchSolitaire.ViewModel;
using Microsoft.Xna.Framework;

namespace MatchSolitaire.View
{
    public sealed class AboutScene : MenuScene<bool>
    {
        public AboutScene(GameBase game) : base(game)
        {
        }

        public override void Load()
        {
            base.Load();

            // The address goes through Localize like the labels, so the localized text can supply
            // a language-specific address.
            AddButton(LocalizableString.Localize("HELP"), LocalizableString.Localize("RULES AND TIPS"), Theme.HelpIconTexture, () => UriNavigator.NavigateToUrl(LocalizableString.Localize("https://help.example/help/en/")));
            // A long press sends a differently titled email that carries the trace log, instead of
            // the plain feedback message sent on a tap.
            AddButton(LocalizableString.Localize("SUPPORT"), LocalizableString.Localize("EMAIL SUPPORT"), Theme.EmailIconTexture, () => FeedbackManager.Instance.SendEmail("Feedback", null)).LongPressAction = () => FeedbackManager.Instance.SendEmail("Developer Logs", NorreTo.Diagnostics.Trace.GetTraceLog());
            AddButton(LocalizableString.Localize("CREDITS"), LocalizableString.Localize("VIEW CREDITS"), Theme.CreditsIconTexture, () => ShowCredits());
            AddButton(LocalizableString.Localize("RATE"), LocalizableString.Localize("SHARE THE LOVE"), Theme.RateIconTexture, FeedbackManager.Instance.LaunchAppStoreRating);

            AddButton(LocalizableString.Localize("MORE GAMES"), LocalizableString.Localize("BY ALEX MORGAN"), Theme.GamesIconTexture, () => UriNavigator.NavigateToUrl(LocalizableString.Localize("https://games.example/"))).IconTint = Color.White;
        }

        private void ShowCredits()
        {
            var creditsScene = new CreditsScene(Game);
            Navigation.NavigateTo(creditsScene);
        }
    }
}
