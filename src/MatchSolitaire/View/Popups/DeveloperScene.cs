using System.Threading.Tasks;
using NorreTo.Game;
using NorreTo.Library;

namespace MatchSolitaire.View.Popups
{
    /// <summary>
    /// The developer hub, opened by the secret tap sequence on the title logo: one button for each
    /// developer menu.
    /// </summary>
    public sealed class DeveloperScene : MenuScene<bool>
    {
        public DeveloperScene(GameBase game)
            : base(game)
        {
        }

        public override void Load()
        {
            base.Load();

            AddButton("DEVELOPER", null, null, SafeAsync.Action(DeveloperMode_Pressed));
            AddButton("DEMO", null, null, SafeAsync.Action(Demo_Pressed));
            AddButton("ADS", null, null, SafeAsync.Action(AdTest_Pressed));
        }

        private async Task DeveloperMode_Pressed()
        {
            await new DeveloperModeScene(Game).ShowAsync();
        }

        private async Task Demo_Pressed()
        {
            await new DeveloperDemoScene(Game).ShowAsync();
        }

        private async Task AdTest_Pressed()
        {
            await new DeveloperAdTestScene(Game).ShowAsync();
        }
    }
}
