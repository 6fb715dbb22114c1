using Microsoft.Xna.Framework;
using NorreTo.Game;

namespace MatchSolitaire.View
{
    /// <summary>
    /// One deck style, cut from a deck sheet. The sheet (Textures/deck_thin, Textures/deck_round)
    /// holds four cells of 240x300 side by side, each a whole card drawn white so it takes the
    /// tint it is drawn with: at x 0 the card face (filled), at 240 the selection outline (a
    /// border only), at 480 the drop shadow (filled, soft edge) and at 720 the card back. A deck
    /// sheet is therefore at least 960x300. Suit colours are the same for every deck.
    /// </summary>
    public sealed class CardDeckTheme
    {
        /// <summary>
        /// Index of the classic deck in ThemeManager.DeckThemes, used by series that do not allow a
        /// custom deck.
        /// </summary>
        public const int Classic = 0;

        private const int CellWidth = 240;
        private const int CellHeight = 300;

        private CardDeckTheme()
        {
        }

        /// <summary>
        /// Indexed by (int)CardSuit: Diamonds, Spades, Hearts, Clubs.
        /// </summary>
        public SuitColor[] SuitColors { get; private set; }

        /// <summary>
        /// The card face colour in light mode.
        /// </summary>
        public Color LightLightColor { get; private set; }

        /// <summary>
        /// The card face colour in dark mode.
        /// </summary>
        public Color DarkLightColor { get; private set; }

        public TextureAsset FaceTexture { get; private set; }
        public TextureAsset OutlineTexture { get; private set; }
        public TextureAsset ShadowTexture { get; private set; }
        public TextureAsset BackTexture { get; private set; }

        public Color GetLightColor(ThemeMode mode)
        {
            return mode == ThemeMode.Dark ? DarkLightColor : LightLightColor;
        }

        /// <summary>
        /// Only cuts sprites from the sheet, so it may run before the sheet is loaded.
        /// </summary>
        public static CardDeckTheme FromTexture(TextureAsset texture)
        {
            return new CardDeckTheme
            {
                FaceTexture = texture.CreateSprite("card_face", new Rectangle(0, 0, CellWidth, CellHeight)),
                OutlineTexture = texture.CreateSprite("card_outline", new Rectangle(CellWidth, 0, CellWidth, CellHeight)),
                ShadowTexture = texture.CreateSprite("card_shadow", new Rectangle(CellWidth * 2, 0, CellWidth, CellHeight)),
                BackTexture = texture.CreateSprite("card_back", new Rectangle(CellWidth * 3, 0, CellWidth, CellHeight)),
                LightLightColor = new Color(255, 248, 240, 255),
                DarkLightColor = new Color(190, 186, 196, 255),
                SuitColors = new[]
                {
                    new SuitColor(new Color(242, 153, 74, 255), new Color(196, 122, 58, 255)),  // Diamonds
                    new SuitColor(new Color(72, 92, 199, 255), new Color(88, 104, 186, 255)),   // Spades
                    new SuitColor(new Color(229, 83, 97, 255), new Color(186, 68, 80, 255)),    // Hearts
                    new SuitColor(new Color(76, 175, 104, 255), new Color(62, 142, 86, 255)),   // Clubs
                },
            };
        }
    }
}
