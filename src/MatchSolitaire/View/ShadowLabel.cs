using Microsoft.Xna.Framework;
using NorreTo.Game;
using NorreTo.Game.Controls;

namespace MatchSolitaire.View
{
    /// <summary>
    /// A label whose text casts a soft drop shadow, for titles drawn over pictures.
    /// </summary>
    public class ShadowLabel : Label
    {
        private TextDrawInfo _shadowDrawInfo;

        public ShadowLabel()
        {
        }

        /// <summary>
        /// How far the shadow falls from the text.
        /// </summary>
        private static readonly Point ShadowOffset = new Point(2, 3);

        private static readonly Color ShadowColor = Color.Black * 0.5f;

        public override void Draw(DrawContext context, GameTime gameTime)
        {
            if (Font != null && !string.IsNullOrEmpty(Text))
            {
                if (_shadowDrawInfo == null || _shadowDrawInfo.Font != Font)
                {
                    _shadowDrawInfo = new TextDrawInfo(Font);
                }
                _shadowDrawInfo.Text = Text;

                var shadowBounds = RenderBounds;
                shadowBounds.Offset(ShadowOffset);
                context.DrawText(_shadowDrawInfo, shadowBounds, ShadowColor * Opacity, TextOrigin);
            }

            base.Draw(context, gameTime);
        }
    }
}
