/*
 * Draws one star whose fill shows a rating and a streak rating, each from 0 to 1. A full star is
 * gold when the streak is complete, silver when the rating is complete, and an empty outline
 * otherwise. A fractional value then overlays a partial fill rising from the bottom. An optional
 * parent shifts everything by its translation.
 */
using NorreTo.Game;
using Microsoft.Xna.Framework;

namespace MatchSolitaire.View
{
    public sealed class StarSprite : Sprite
    {
        public readonly LightRingView Parent;

        public float Rating;
        public float StreakRating;
        public bool IsBackgroundVisible;

        public StarSprite(LightRingView parent = null)
        {
            Parent = parent;
        }

        ThemeManager Theme => ThemeManager.Instance;

        protected override void Draw(DrawContext context, GameTime gameTime)
        {
            Vector2 layoutOffset = (Parent == null) ? Vector2.Zero : Parent.Translation;

            // Draw the background
            var origin = Origin;
            var scale = Scale;

            // The black star is drawn at the unshrunk Scale while the rest use 80 percent of it,
            // so a black border shows around the coloured star.
            if (IsBackgroundVisible)
            {
                scale *= 0.8f;
                context.DrawTexture(Theme.StarCompleteTexture, Position + layoutOffset, Microsoft.Xna.Framework.Color.Black * Opacity, Rotation, origin, Scale);
            }

            var rating = this.Rating;

           var silverColor = Theme.SilverStarColor;
            if (StreakRating >= 1f)
            {
                context.DrawTexture(Theme.StarCompleteTexture, Position + layoutOffset, Theme.GoldStarColor * Opacity, Rotation, origin, scale);
            }
            else if (rating >= 1f)
            {
                context.DrawTexture(Theme.StarCompleteTexture, Position + layoutOffset, silverColor * Opacity, Rotation, origin, scale);
            }
            else
            {
                // Mute it in case it's visible through the smaller star
                float opacity = (rating > 0f) ? 1f : 0.45f;
                context.DrawTexture(Theme.StarEmptyTexture, Position + layoutOffset, silverColor * Opacity * opacity, Rotation, origin, scale);
            }

            // Draw our progress blocks on top, if any
            var textureWidth = Theme.StarCompleteTexture.Width;

            if (rating > 0f && rating < 1f)
            {
                // The fill covers up to 80 texture rows ending at row 87. For rating 0.5 the
                // height is 40, so the source rectangle spans rows 47 to 87.
                int visibleHeigh = (int)(80 * rating);
                var sourceBounds = new Rectangle(0, (87 - visibleHeigh), textureWidth, visibleHeigh);

                // The slice is drawn with a top-left origin, so this offset moves from the
                // sprite's origin point to the slice's top-left corner. The origin components act
                // as fractions of the texture size.
                Vector2 transformedOffset = new Vector2((-textureWidth * origin.X) * scale.X, (sourceBounds.Top - textureWidth * origin.Y) * scale.Y);
                if (Rotation.Radians != 0f)
                {
                    // Translating, then rotating, and transforming the zero vector yields the
                    // offset turned by the sprite's rotation, which keeps the slice aligned with a
                    // rotated star.
                    var matrix = Matrix.CreateTranslation(transformedOffset.X, transformedOffset.Y, 0f) * Matrix.CreateRotationZ(Rotation.Radians);
                    transformedOffset = Vector2.Transform(Vector2.Zero, matrix);
                }

                context.DrawTexture(Theme.StarProgressTexture, Position + layoutOffset + transformedOffset, silverColor * Opacity, Rotation, Origin.TopLeft, scale, sourceBounds: sourceBounds);
            }

            // The streak fill uses the same geometry in gold and is drawn after the rating fill,
            // so it lies on top.
            if (StreakRating > 0f && StreakRating < 1f)
            {
                int visibleHeigh = (int)(80 * StreakRating);
                var sourceBounds = new Rectangle(0, (87 - visibleHeigh), textureWidth, visibleHeigh);

                Vector2 transformedOffset = new Vector2((-textureWidth * origin.X) * scale.X, (sourceBounds.Top - textureWidth * origin.Y) * scale.Y);
                if (Rotation.Radians != 0f)
                {
                    var matrix = Matrix.CreateTranslation(transformedOffset.X, transformedOffset.Y, 0f) * Matrix.CreateRotationZ(Rotation.Radians);
                    transformedOffset = Vector2.Transform(Vector2.Zero, matrix);
                }

                context.DrawTexture(Theme.StarProgressTexture, Position + layoutOffset + transformedOffset, Theme.GoldStarColor * Opacity, Rotation, Origin.TopLeft, scale, sourceBounds: sourceBounds);
            }

        }
    }
}
