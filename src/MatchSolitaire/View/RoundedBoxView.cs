/*
 * A control that draws the theme's rounded box texture stretched over its render bounds, tinted
 * with the theme's normal text colour, after the base control draws.
 */
using Microsoft.Xna.Framework;

using NorreTo.Game;

namespace MatchSolitaire.View
{
    public sealed class RoundedBoxView : Control
    {
        public RoundedBoxView()
        {
        }

        public override void Draw(DrawContext context, GameTime gameTime)
        {
            base.Draw(context, gameTime);

            context.DrawTexture(
                    ThemeManager.Instance.RoundedBoxTexture,
                    RenderBounds,
                    ThemeManager.Instance.NormalTextColor);
        }
    }
}
