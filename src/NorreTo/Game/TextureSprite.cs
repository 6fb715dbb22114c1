/*
 * A sprite that draws one texture fitted inside its Size. It recomputes the draw scale and origin
 * whenever the texture, Size or Origin changes, so Draw only applies the cached values.
 */
using System;
using Microsoft.Xna.Framework;

namespace NorreTo.Game
{
    public class TextureSprite : Sprite
    {
        TextureAsset _texture;

        public TextureSprite()
            : this(null)
        {
        }

        public TextureSprite(TextureAsset texture)
        {
            _texture = texture;
            UpdateDrawParameters();
        }

        public TextureAsset Texture {
            get { return _texture; }
            set {
                _texture = value;
                UpdateDrawParameters();
            }
        }

        public override Size Size {
            get { return base.Size; }
            set {
                base.Size = value;
                UpdateDrawParameters();
            }
        }

        public override Origin Origin {
            get { return base.Origin; }
            set {
                base.Origin = value;
                UpdateDrawParameters();
            }
        }

        protected Vector2 TextureDrawScale { get; private set; }

        protected Vector2 TextureDrawOrigin { get; private set; }

        void UpdateDrawParameters()
        {
            var texture = Texture;
            // With no texture, the previous draw parameters are left as they were, and Draw skips
            // drawing anyway.
            if (texture != null) {
                var originFactors = Origin;
                // Uniform fit that keeps the aspect ratio: a Size of 100 by 50 on a 200 by 200
                // texture gives min(0.5, 0.25) = 0.25.
                TextureDrawScale = new Vector2(Math.Min(Size.Width / (float)texture.Width, Size.Height / (float)texture.Height));
                // The origin is in unscaled texture pixels; for example, factors of 0.5 on a 200
                // by 200 texture give (100, 100).
                TextureDrawOrigin = new Vector2(originFactors.X * texture.Width, originFactors.Y * texture.Height);
            }
        }

        protected override void Draw(DrawContext context, GameTime gameTime)
        {
            if (IsVisible && Texture != null) {
                // The final scale multiplies the sprite's Scale by the fit scale, and the color is
                // multiplied by Opacity.
                context.DrawTexture(Texture, Position + Translation, Color * Opacity, Rotation, TextureDrawOrigin, Scale * TextureDrawScale);
            }
        }
    }
}
