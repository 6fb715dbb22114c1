/*
 * Base for full-window popover scenes: it applies the theme's scene background colour and a
 * popover transition, and draws by filling the whole window with that colour.
 */
using Microsoft.Xna.Framework;
using NorreTo.Game;
using MatchSolitaire.ViewModel;

namespace MatchSolitaire.View
{
    public class PopoverScene : Scene
    {
        public PopoverScene(GameBase game)
            : base(game)
        {
            BackgroundColor = Theme.SceneBackgroundColor;
            Transition = new PopoverSceneTransition();
        }

        #region Protected Properties

        protected static ThemeManager Theme
        {
            get
            {
                return ThemeManager.Instance;
            }
        }

        #endregion

        #region Scene Overrides

        /// <summary>
        /// Does not call base.Draw; only the window-sized background rectangle is drawn here.
        /// </summary>
        public override void Draw(DrawContext context, GameTime gameTime)
        {
            context.DrawRectangle(WindowBounds, BackgroundColor);
        }

        #endregion
    }
}
