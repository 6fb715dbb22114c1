/*
 * Holds the game's single shared set of palette colors, fonts, textures, sounds, voice-overs and
 * collectible character themes, reached through the static Instance. Initialize must run first: it
 * takes the game's asset manager and registers every font, sprite, sound and theme. It then builds
 * the two card deck themes, applies the deck choice stored in Settings and follows later changes
 * to it. SetMode fills the color fields for light or dark mode and reads suit colors from the
 * first deck theme, so it needs Initialize to have run. LoadContent and UnloadContent pass through
 * to the asset and voice-over managers, and UnloadContent also empties the collectible theme
 * table, which only Initialize refills.
 */
using System;
using System.IO;
using System.ComponentModel;
using System.Collections.Concurrent;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using MatchSolitaire.Model;
using MatchSolitaire.ViewModel;
using NorreTo.Game;

namespace MatchSolitaire.View
{
    /// <summary>
    /// Sealed singleton: the private constructor leaves Instance as the only object, and every
    /// field below stays null or default until Initialize and SetMode fill it. Almost every member
    /// is a public mutable field, so views read them directly, and any caller can also overwrite
    /// them until the next Initialize or SetMode writes them again.
    /// </summary>
    public sealed class ThemeManager
    {
        /// <summary>
        /// Created when the type is first used. The constructor does nothing, so this object holds
        /// no assets and no colors until Initialize(game) and SetMode are called on it.
        /// </summary>
        public static readonly ThemeManager Instance = new ThemeManager();

        /// <summary>
        /// Set by Initialize from game.Assets and kept afterwards, because Initialize only assigns
        /// it while it is still null. Every loading helper below and LoadContent dereference it, so
        /// calling them before Initialize fails with a NullReferenceException rather than a clearer
        /// error. OnLocaleChanged also uses it as its "has Initialize run" check.
        /// </summary>
        private AssetManager _assetManager;

        /// <summary>
        /// InvalidOperationException subtype with a fixed message, so a catch block can target this
        /// case specifically or still handle it as an ordinary InvalidOperationException.
        /// </summary>
        public sealed class ThemeContentNotLoadedException : System.InvalidOperationException
        {
            public ThemeContentNotLoadedException() : base("Theme content not loaded.") { }
        }

        /// <summary>
        /// Private shorthand used by Initialize for its Add* calls; it returns the same reference
        /// as _assetManager, which is null before Initialize.
        /// </summary>
        private AssetManager Assets
        {
            get
            {
                return _assetManager;
            }
        }

        /// <summary>
        /// Returns the asset that AddTexture gives back without calling Load on it, unlike
        /// LoadTextureAsset below, so the caller decides when the texture is actually loaded.
        /// Requires Initialize to have set the asset manager.
        /// </summary>
        public TextureAsset CreateTextureAsset(String name)
        {
            return _assetManager.AddTexture(name);
        }

        /// <summary>
        /// Same registration as CreateTextureAsset, then Load is called straight away so the
        /// texture is ready on return. Requires Initialize to have set the asset manager.
        /// </summary>
        public TextureAsset LoadTextureAsset(String name)
        {
            var texture = _assetManager.AddTexture(name);
            texture.Load();
            return texture;
        }

        /// <summary>
        /// Resolves path under the content manager's RootDirectory with Path.Combine, opens the
        /// result through TitleContainer and hands the stream to LoadTexture. For example a root of
        /// "Content" and a path of "Backgrounds/x.png" open the file at Content/Backgrounds/x.png.
        /// A missing file throws from OpenStream before any texture is created.
        /// </summary>
        public TextureAsset LoadExternalTextureAsset(String path)
        {
            // The using block disposes the stream as soon as LoadTexture returns, so LoadTexture
            // has to read everything it needs from the stream before it returns.
            using (var stream = TitleContainer.OpenStream(Path.Combine(_assetManager.ContentManager.RootDirectory, path)))
            {
                return _assetManager.LoadTexture(stream);
            }
        }

        /// <summary>
        /// Same path resolution as LoadExternalTextureAsset, but the open stream is returned
        /// instead of consumed; the caller owns it and must dispose it.
        /// </summary>
        public Stream OpenAssetStream(String path)
        {
            return TitleContainer.OpenStream(Path.Combine(_assetManager.ContentManager.RootDirectory, path));
        }

        /// <summary>
        /// Overload for a stream the caller already holds. The stream is neither disposed nor
        /// rewound here, so the caller keeps ownership and must have it positioned at the start of
        /// the image data.
        /// </summary>
        public TextureAsset LoadExternalTextureAsset(Stream stream)
        {
            return _assetManager.LoadTexture(stream);
        }

        public readonly Color DefaultLetterboxColor;
        /// <summary>
        /// Last mode passed to SetMode. It is written at the very end of SetMode, after all colors,
        /// and holds default(ThemeMode) until the first call.
        /// </summary>
        public ThemeMode Mode { get; private set; }

        /// <summary>
        /// Rewrites every palette field for the given mode. Light takes the first branch; every
        /// other value, not only Dark, takes the else branch. Both branches read DeckThemes[0],
        /// which only Initialize fills, so calling this first throws a NullReferenceException on
        /// the null array element. Nothing is raised to tell views about the change; they see the
        /// new values on their next read of the fields.
        /// </summary>
        public void SetMode(ThemeMode mode)
        {
            if (mode == ThemeMode.Light)
            {
                // Opaque colors built with new Color need no premultiplying, because with alpha
                // 255 the premultiplied and straight forms are the same.
                NormalTextColor = new Color(255, 248, 240, 255);
                DialogTextColor = new Color(31, 8, 65, 255);
                // FromNonPremultiplied multiplies each RGB channel by alpha/255 with integer
                // division, which suits the premultiplied-alpha blending MonoGame's SpriteBatch
                // uses by default. Worked example: (255,248,240,128) becomes (128,124,120,128),
                // since 255×128/255 = 128, 248×128/255 = 124 and 240×128/255 = 120 after
                // truncation.
                SubtleTextColor = Color.FromNonPremultiplied(255, 248, 240, 128);
                BackgroundTint = Color.White;
                // AccentColor holds the same RGB as the expert difficulty color set below, and
                // AccentColor2 the same as the hard color, but they are separate literals, so an
                // edit to one must be repeated in the other to keep them equal.
                AccentColor = new Color(229, 115, 115, 255);
                AccentColor2 = new Color(255, 215, 93, 255);
                ImageTintColor = new Color(255, 248, 240, 255);
                SilverStarColor = new Color(255, 248, 240, 255);
                GoldStarColor = new Color(255, 215, 93, 255);
                // Worked example of the premultiply: (31,8,65,192) becomes (23,6,48,192), since
                // 31×192/255 = 23, 8×192/255 = 6 and 65×192/255 = 48 after truncation.
                ControlBackgroundColor = Color.FromNonPremultiplied(31, 8, 65, 192);
                // Premultiplies to (208,202,195,208): 255×208/255 = 208, 248×208/255 = 202 and
                // 240×208/255 = 195.
                DialogBackgroundColor = Color.FromNonPremultiplied(255, 248, 240, 208);
                // Color is a struct, so this copies the value just assigned; a later write to
                // ControlBackgroundColor alone does not change MenuBackgroundColor.
                MenuBackgroundColor = ControlBackgroundColor;
                SceneBackgroundColor = new Color(31, 8, 65, 255);

                // Team slots run hearts, spades, clubs, diamonds, the same order as
                // TeamIconTextures and TeamSuitTextures in Initialize, while SuitColors is indexed
                // in a different suit order, hence the shuffled indices. The colors always come
                // from the first deck theme, whichever theme CurrentDeckTheme currently holds.
                TeamColors[0] = DeckThemes[0].SuitColors[2].LightBaseColor; // Hearts
                TeamColors[1] = DeckThemes[0].SuitColors[1].LightBaseColor; // Spades
                TeamColors[2] = DeckThemes[0].SuitColors[3].LightBaseColor; // Clubs
                TeamColors[3] = DeckThemes[0].SuitColors[0].LightBaseColor; // Diamonds

                // Easy and medium copy the normal text color that was assigned a few lines above,
                // so they share its value instead of having their own tint.
                DifficultyColors[0] = NormalTextColor;  // easy
                DifficultyColors[1] = NormalTextColor; // medium
                DifficultyColors[2] = new Color(255, 215, 93, 255); // hard
                DifficultyColors[3] = new Color(229, 115, 115, 255); // expert
            }
            else
            {
                // Dark palette: the same set of fields as the light branch with dimmer values, for
                // example text at (224,224,224) instead of (255,248,240), and a scene background
                // of (18,5,38) instead of (31,8,65).
                NormalTextColor = new Color(224, 224, 224, 255);
                DialogTextColor = new Color(18, 5, 38, 255);
                // Premultiplies to (112,112,112,128), since 224×128/255 = 112 after truncation.
                SubtleTextColor = Color.FromNonPremultiplied(224, 224, 224, 128);
                // Light mode uses white here. As a SpriteBatch draw color, white leaves texels
                // unchanged, while this grey scales each channel by 187/255, roughly 73 percent.
                BackgroundTint = new Color(187, 187, 187, 255);
                AccentColor = new Color(194, 97, 97, 255);
                AccentColor2 = new Color(233, 195, 73, 255);
                ImageTintColor = new Color(224, 224, 224, 255);
                SilverStarColor = new Color(204, 204, 204, 255);
                GoldStarColor = new Color(225, 178, 74, 255);
                // Premultiplies to (13,3,28,192): 18×192/255 = 13, 5×192/255 = 3 and 38×192/255 =
                // 28 after truncation.
                ControlBackgroundColor = Color.FromNonPremultiplied(18, 5, 38, 192);
                // Premultiplies to (182,182,182,208), since 224×208/255 = 182 after truncation.
                DialogBackgroundColor = Color.FromNonPremultiplied(224, 224, 224, 208);
                MenuBackgroundColor = ControlBackgroundColor;
                SceneBackgroundColor = new Color(18, 5, 38, 255);

                // Dark mode takes each suit's DarkBaseColor instead of LightBaseColor, with
                // exactly the same index mapping as the light branch.
                TeamColors[0] = DeckThemes[0].SuitColors[2].DarkBaseColor; // Hearts
                TeamColors[1] = DeckThemes[0].SuitColors[1].DarkBaseColor; // Spades
                TeamColors[2] = DeckThemes[0].SuitColors[3].DarkBaseColor; // Clubs
                TeamColors[3] = DeckThemes[0].SuitColors[0].DarkBaseColor; // Diamonds

                DifficultyColors[0] = NormalTextColor; // easy
                DifficultyColors[1] = NormalTextColor; // medium
                // Hard and expert repeat the dark AccentColor2 and AccentColor values as separate
                // literals, mirroring the light branch.
                DifficultyColors[2] = new Color(233, 195, 73, 255); // hard
                DifficultyColors[3] = new Color(194, 97, 97, 255); // expert
            }

            // The three counter colors sit outside the if/else, so they are identical in both
            // modes; the counter background equals the light-mode AccentColor value even in dark
            // mode.
            CounterForegroundColor = new Color(255, 248, 240, 255);
            CounterBackgroundColor = new Color(229, 115, 115, 255);
            DimmedCounterBackgroundColor = new Color(86, 27, 27, 255);

            // Mode is assigned last, so if anything above throws (for example DeckThemes[0] still
            // null), Mode keeps its previous value even though some colors have already changed.
            Mode = mode;
        }

        /// <summary>
        /// Selects a deck theme by index; out-of-range values fall back to the first theme instead
        /// of throwing. With the two themes Initialize creates, 1 selects DeckThemes[1], while 2 or
        /// -1 select DeckThemes[0]. Called before Initialize, any index ends up storing a null slot
        /// in CurrentDeckTheme.
        /// </summary>
        public void SetDeckTheme(Int32 index)
        {
            if (index >= 0 && index < DeckThemes.Length)
            {
                CurrentDeckTheme = DeckThemes[index];
            }
            else
            {
                CurrentDeckTheme = DeckThemes[0];
            }
        }

        /// <summary>
        /// Written only by SetMode; default(Color), which is transparent black, until the first
        /// call.
        /// </summary>
        public Color BackgroundTint { get; private set; }

        /// <summary>
        /// Exposes the voice-over manager that Initialize creates. It is null before Initialize and
        /// becomes a new object each time Initialize runs, so a reference held from an earlier call
        /// no longer matches.
        /// </summary>
        public VoiceOverManager VoiceOverManager
        {
            get
            {
                return _voiceOverManager;
            }
        }

        /// <summary>
        /// The public setter lets callers bypass SetDeckTheme and its range check; SetDeckTheme and
        /// the DeckTheme settings handler overwrite the value whenever they run.
        /// </summary>
        public CardDeckTheme CurrentDeckTheme { get; set; }

        /// <summary>
        /// Registers every asset this class exposes, in a fixed order: asset manager, font effect
        /// and fonts, standalone textures, sprites from the main sheet, win, tile, journey and
        /// store sheets, deck themes, sounds, voice-overs, collectible themes, and finally the deck
        /// choice from Settings. The method never calls Load itself; LoadContent does that later.
        /// Collectible themes go in through Dictionary.Add, which throws on a repeated id, so a
        /// second call needs UnloadContent, which clears that table, in between.
        /// </summary>
        public void Initialize(GameBase game)
        {
            // Only the first game passed in supplies the asset manager; later calls keep the
            // existing one even if a different game is given.
            if (_assetManager == null)
            {
                _assetManager = game.Assets;
            }

            // The effect must exist before BaseFont, because the font's effect instance is created
            // from it on the next line.
            MsdfEffect = Assets.AddBitmapFontEffect("Effects/msdf", dilateFontPercent: true);
            // BaseFont is private; callers only get the scaled variants made from it below, which
            // all share this one font and effect instance.
            BaseFont = Assets.AddBitmapFont("Fonts/basefont", MsdfEffect.CreateInstance(5, new Size(256)), generateMipmaps: true);

            // Each variant is a fraction or multiple of BaseFont's size: NormalFont draws at 0.75
            // times the base, TitleFont at 1.75 and CardFont at 2.5. PriceFont at 0.7 lies between
            // MediumFont (0.6) and NormalFont (0.75) even though it is created last.
            XSmallFont = BaseFont.CreateScale("x-small", 0.4f);
            SmallFont = BaseFont.CreateScale("small", 0.5f);
            MediumFont = BaseFont.CreateScale("medium", 0.6f);
            NormalFont = BaseFont.CreateScale("normal", 0.75f);
            LargeFont = BaseFont.CreateScale("large", 0.9f);
            XLargeFont = BaseFont.CreateScale("x-large", 1.25f);
            TitleFont = BaseFont.CreateScale("title", 1.75f);
            CardFont = BaseFont.CreateScale("card", 2.5f);
            PriceFont = BaseFont.CreateScale("price", 0.7f);

            // These four textures are separate Add calls rather than sprites cut from a shared
            // sheet; every AddTexture call in this method asks for mipmaps, which keeps downscaled
            // drawing smoother.
            TouchPointTexture = Assets.AddTexture("Textures/touchpoint", generateMipmaps: true);
            StartBackgroundTexture = Assets.AddTexture("Textures/start_background", generateMipmaps: true);
            StartParallaxTexture = Assets.AddTexture("Textures/start_parallax", generateMipmaps: true);
            TitleLogoTexture = Assets.AddTexture("Textures/title_logo", generateMipmaps: true);
            
            // The sheet is created from the asset manager and kept private; the public fields
            // below each hold one sprite cut from it by name.
            SpriteSheet = SpriteSheet.Create(Assets, "Textures/spritesheet");

            // CreateSprite returns a TextureAsset per call, so each field is its own object, even
            // when two calls ask for the same sprite name.
            BackButtonTexture = SpriteSheet.CreateSprite("button_back");
            UndoButtonTexture = SpriteSheet.CreateSprite("button_undo");
            MenuButtonTexture = SpriteSheet.CreateSprite("button_menu");
            ShareButtonTexture = SpriteSheet.CreateSprite("button_share");
            GoalCardBackgroundTexture = SpriteSheet.CreateSprite("goal_card_background");
            GoalCardFrameTexture = SpriteSheet.CreateSprite("goal_card_frame");
            GoalCardShadowTexture = SpriteSheet.CreateSprite("goal_card_shadow");
            GoalCircleTexture = SpriteSheet.CreateSprite("goal_circle");
            MoveIndicatorTexture = SpriteSheet.CreateSprite("move_indicator");
            FlipViewIndicatorTexture = SpriteSheet.CreateSprite("flipview_indicator");
            FlipViewUnselectedIndicatorTexture = SpriteSheet.CreateSprite("flipview_unselectedindicator");
            FlipViewPreviousTexture = SpriteSheet.CreateSprite("flipview_previous");
            FlipViewNextTexture = SpriteSheet.CreateSprite("flipview_next");
            FingerUpTexture = SpriteSheet.CreateSprite("finger_up");
            FingerDownTexture = SpriteSheet.CreateSprite("finger_down");
            FingerTapTexture = SpriteSheet.CreateSprite("finger_tap");
            // Card back comes from the UI sheet, separate from the deck spritesheets registered
            // near the end of this method.
            CardBackTexture = SpriteSheet.CreateSprite("card_back");
            ArrowTexture = SpriteSheet.CreateSprite("tutorial_arrow");
            // Nine-slice draw info with a 20-pixel inset on every side, so the rounded corners
            // keep their size while the edges and centre stretch to the target rectangle.
            RoundedBoxTexture = SpriteSheet.CreateScale9TextureDrawInfo("rounded_box", new Thickness(20));
            HelpButtonTexture = SpriteSheet.CreateSprite("button_help");
            SkipGameIconTexture = SpriteSheet.CreateSprite("icon_skipgame");
            QuitGameIconTexture = SpriteSheet.CreateSprite("icon_quitgame");
            RestartGameIconTexture = SpriteSheet.CreateSprite("icon_restartgame");
            LightModeButtonTexture = SpriteSheet.CreateSprite("button_lightmode");
            DarkModeButtonTexture = SpriteSheet.CreateSprite("button_darkmode");
            SoundOnButtonTexture = SpriteSheet.CreateSprite("button_soundon");
            SoundOffButtonTexture = SpriteSheet.CreateSprite("button_soundoff");
            StoreButtonTexture = SpriteSheet.CreateSprite("button_store");
            // Particle sprites used by effects; like every sprite here they share the main sheet's
            // texture.
            ShardParticleTexture = SpriteSheet.CreateSprite("shard_particle");
            SparkleParticleTexture = SpriteSheet.CreateSprite("sparkle_particle");
            StarParticleTexture = SpriteSheet.CreateSprite("star_particle");
            CircleEdgeTexture = SpriteSheet.CreateSprite("circle_edge");
            StarEmptyTexture = SpriteSheet.CreateSprite("star_empty");
            StarCompleteTexture = SpriteSheet.CreateSprite("star_complete");
            StarProgressTexture = SpriteSheet.CreateSprite("star_progress");
            // One sprite per match size, two, three and four cards.
            Match2Texture = SpriteSheet.CreateSprite("match_2");
            Match3Texture = SpriteSheet.CreateSprite("match_3");
            Match4Texture = SpriteSheet.CreateSprite("match_4");
            // Suit icons by name; TeamSuitTextures further down asks for the same four names again
            // and gets separate objects.
            SuitDiamondsTexture = SpriteSheet.CreateSprite("suit_diamonds");
            SuitSpadesTexture = SpriteSheet.CreateSprite("suit_spades");
            SuitHeartsTexture = SpriteSheet.CreateSprite("suit_hearts");
            SuitClubsTexture = SpriteSheet.CreateSprite("suit_clubs");
            GameTypeBlindTexture = SpriteSheet.CreateSprite("deal_blind");
            DealOpenTexture = SpriteSheet.CreateSprite("deal_open");
            // The section pieces use CreateScale9Texture, which returns a Scale9TextureAsset,
            // rather than the DrawInfo variant used elsewhere; all three keep 25-pixel borders on
            // every side, and their field types differ accordingly.
            SectionTopTexture = SpriteSheet.CreateScale9Texture("section_top", new Thickness(25));
            SectionBottomTexture = SpriteSheet.CreateScale9Texture("section_bottom", new Thickness(25));
            SectionMiddleTexture = SpriteSheet.CreateScale9Texture("section_middle", new Thickness(25));
            // Power-up buttons, one sprite each for collect, swap, shuffle, wild and sink.
            CollectPowerUpButtonTexture = SpriteSheet.CreateSprite("powerup_collect");
            SwapPowerUpButtonTexture = SpriteSheet.CreateSprite("powerup_swap");
            ShufflePowerUpButtonTexture = SpriteSheet.CreateSprite("powerup_shuffle");
            WildPowerUpButtonTexture = SpriteSheet.CreateSprite("powerup_wild");
            SinkPowerUpButtonTexture = SpriteSheet.CreateSprite("powerup_sink");
            CoinTexture = SpriteSheet.CreateSprite("coin");
            LargeCoinTexture = SpriteSheet.CreateSprite("coin_large");
            // Progress bar outline and fill share a 6-pixel inset so they stretch the same way
            // when drawn over each other at one size.
            ProgressOutlineTexture = SpriteSheet.CreateScale9TextureDrawInfo("progress_outline", new Thickness(6));
            ProgressFillTexture = SpriteSheet.CreateScale9TextureDrawInfo("progress_fill", new Thickness(6));
            RoundButtonTexture = SpriteSheet.CreateSprite("button_round");
            CounterBackgroundTexture = SpriteSheet.CreateSprite("powerup_counter_background");
            // Full button background with 64-pixel insets on every side; the block below cuts four
            // halves out of the same sprite region.
            ButtonBackgroundTexture = SpriteSheet.CreateScale9TextureDrawInfo("button_background", new Thickness(64));

            {
                // Reads the sprite's rectangle within the sheet texture; .Value throws if
                // SourceRectangle has no value. The halves below use fixed sizes of 130 and 65
                // instead of region.Width and region.Height, so they assume the region is 130 by
                // 130 pixels.
                var region = SpriteSheet.CreateSprite("button_background").SourceRectangle.Value;
                // Top half: the upper 130×65 pixels. In each half the zero inset lies on the cut
                // side (fourth value here, second for the bottom, third for the left, first for
                // the right), so the cut edge can stretch while the three outer sides keep their
                // 64-pixel borders.
                ButtonBackgroundTopTexture = SpriteSheet.Texture.CreateScale9TextureDrawInfo("button_background_top", new Rectangle(region.X, region.Y, 130, 65), new Thickness(64, 64, 64, 0));
                // The bottom half starts 65 pixels down, so top and bottom together cover rows 0
                // to 129 of the region with no overlap and no gap.
                ButtonBackgroundBottomTexture = SpriteSheet.Texture.CreateScale9TextureDrawInfo("button_background_bottom", new Rectangle(region.X, region.Y + 65, 130, 65), new Thickness(64, 0, 64, 64));
                // Left and right halves split the same 130 pixels across, at X and X + 65, each
                // taking the full 130-pixel height.
                ButtonBackgroundLeftTexture = SpriteSheet.Texture.CreateScale9TextureDrawInfo("button_background_left", new Rectangle(region.X, region.Y, 65, 130), new Thickness(64, 64, 0, 64));
                ButtonBackgroundRightTexture = SpriteSheet.Texture.CreateScale9TextureDrawInfo("button_background_right", new Rectangle(region.X + 65, region.Y, 65, 130), new Thickness(0, 64, 64, 64));
            }
            // Arc sprite for circular progress and an icon for rewarded ads follow the button
            // pieces.
            ProgressArcTexture = SpriteSheet.CreateSprite("progress_arc");
            RewardedAdTexture = SpriteSheet.CreateSprite("rewarded_ad");
            // Slots follow System.DayOfWeek numbering, Sunday = 0 through Saturday = 6, so
            // (int)DayOfWeek can index the array directly. Sunday is assigned last in this list
            // but still lands in slot 0.
            DailyButtonTextures[1] = SpriteSheet.CreateSprite("button_monday");
            DailyButtonTextures[2] = SpriteSheet.CreateSprite("button_tuesday");
            DailyButtonTextures[3] = SpriteSheet.CreateSprite("button_wednesday");
            DailyButtonTextures[4] = SpriteSheet.CreateSprite("button_thursday");
            DailyButtonTextures[5] = SpriteSheet.CreateSprite("button_friday");
            DailyButtonTextures[6] = SpriteSheet.CreateSprite("button_saturday");
            DailyButtonTextures[0] = SpriteSheet.CreateSprite("button_sunday");
            // Icon sprites for outside links and sharing, one field each.
            FacebookIconTexture = SpriteSheet.CreateSprite("icon_facebook");
            EmailIconTexture = SpriteSheet.CreateSprite("icon_email");
            DiscordIconTexture = SpriteSheet.CreateSprite("icon_discord");
            RateIconTexture = SpriteSheet.CreateSprite("icon_rate");
            TwitchIconTexture = SpriteSheet.CreateSprite("icon_twitch");
            YouTubeIconTexture = SpriteSheet.CreateSprite("icon_youtube");
            RedoButtonTexture = SpriteSheet.CreateSprite("button_redo");
            DeleteButtonTexture = SpriteSheet.CreateSprite("button_delete");
            // Four hint button states share the same sheet: normal, active, play and rewind.
            HintButtonTexture = SpriteSheet.CreateSprite("button_hint");
            HintButtonActiveTexture = SpriteSheet.CreateSprite("button_hint_active");
            HintButtonPlayTexture = SpriteSheet.CreateSprite("button_hint_play");
            HintButtonRewindTexture = SpriteSheet.CreateSprite("button_hint_rewind");
            StatisticsButtonTexture = SpriteSheet.CreateSprite("button_stats");
            HistogramPointerTexture = SpriteSheet.CreateSprite("histogram_pointer");
            // Dialog background with a uniform 35-pixel border.
            DialogBackgroundTexture = SpriteSheet.CreateScale9TextureDrawInfo("dialog_background", new Thickness(35));
            // The tail variant uses uneven insets of 30, 30, 100 and 60, so its third and fourth
            // sides keep far wider unstretched borders than the first two.
            DialogBackgroundWithTailTexture = SpriteSheet.CreateScale9TextureDrawInfo("dialog_backgroundwithtail", new Thickness(30, 30, 100, 60));

            // Team arrays share one index order: 0 hearts, 1 spades, 2 clubs, 3 diamonds, matching
            // TeamColors in SetMode.
            TeamIconTextures[0] = SpriteSheet.CreateSprite("team_hearts");
            TeamIconTextures[1] = SpriteSheet.CreateSprite("team_spades");
            TeamIconTextures[2] = SpriteSheet.CreateSprite("team_clubs");
            TeamIconTextures[3] = SpriteSheet.CreateSprite("team_diamonds");

            // These repeat the suit sprite names used for SuitHeartsTexture and its siblings, but
            // each CreateSprite call yields a separate object.
            TeamSuitTextures[0] = SpriteSheet.CreateSprite("suit_hearts");
            TeamSuitTextures[1] = SpriteSheet.CreateSprite("suit_spades");
            TeamSuitTextures[2] = SpriteSheet.CreateSprite("suit_clubs");
            TeamSuitTextures[3] = SpriteSheet.CreateSprite("suit_diamonds");

            TicketTexture = SpriteSheet.CreateSprite("icon_ticket");
            CoinBackgroundTexture = SpriteSheet.CreateSprite("coin_background");
            // Zero inset on the first side, so that edge stretches right up to its border while
            // the other three keep 16 pixels.
            HorizontalBarTexture = SpriteSheet.CreateScale9TextureDrawInfo("horizontal_bar", new Thickness(0, 16, 16, 16));
            CommunityIconTexture = SpriteSheet.CreateSprite("icon_community");
            SettingsIconTexture = SpriteSheet.CreateSprite("icon_settings");
            CreditsIconTexture = SpriteSheet.CreateSprite("icon_credits");
            HistoryButtonTexture = SpriteSheet.CreateSprite("button_history");
            GiftIconTexture = SpriteSheet.CreateSprite("icon_gift");
            RedeemIconTexture = SpriteSheet.CreateSprite("icon_redeem");
            InviteIconTexture = SpriteSheet.CreateSprite("icon_invite");
            HelpIconTexture = SpriteSheet.CreateSprite("icon_help");
            AboutIconTexture = SpriteSheet.CreateSprite("icon_about");
            LanguageIconTexture = SpriteSheet.CreateSprite("icon_language");
            // Asymmetric insets: 199 pixels kept on the first side, none on the third, and 30 on
            // the other two.
            TitleBackgroundTexture = SpriteSheet.CreateScale9Texture("title_background", new Thickness(199, 30, 0, 30));
            PasteIconTexture = SpriteSheet.CreateSprite("icon_paste");
            LinkIconTexture = SpriteSheet.CreateSprite("icon_link");
            GamesIconTexture = SpriteSheet.CreateSprite("icon_games");
            DifficultyIconTexture = SpriteSheet.CreateSprite("icon_difficulty");
            EasyIconTexture = SpriteSheet.CreateSprite("icon_easy");
            MediumIconTexture = SpriteSheet.CreateSprite("icon_medium");
            HardIconTexture = SpriteSheet.CreateSprite("icon_hard");
            LockIconTexture = SpriteSheet.CreateSprite("icon_lock");
            FadeOverlayTexture = SpriteSheet.CreateSprite("overlay_fade");
            
            // The trophy button has a separate overlay sprite, plus a badge and alert icon drawn
            // with it.
            TrophyButtonTexture = SpriteSheet.CreateSprite("button_trophy");
            TrophyButtonOverlayTexture = SpriteSheet.CreateSprite("button_trophy_overlay");
            TrophyBadgeTexture = SpriteSheet.CreateSprite("badge_trophy");
            AlertIconTexture = SpriteSheet.CreateSprite("icon_alert");

            // The win sheet is cut by hard-coded rectangles instead of named sprites, so these
            // numbers must match the texture layout: a 512×512 circle at the top, a 448×72 stage
            // band starting at y 512, and a 34×34 light to the right of the stage at x 448.
            WinSpritesheetTexture = Assets.AddTexture("Textures/win_spritesheet", generateMipmaps: true);
            WinCircleTexture = WinSpritesheetTexture.CreateSprite("win_circle", new Rectangle(0, 0, 512, 512));
            WinStageTexture = WinSpritesheetTexture.CreateSprite("win_stage", new Rectangle(0, 512, 448, 72));
            // A one-pixel-high strip at y 583, which is the last row of the stage band, since 512
            // + 72 − 1 = 583.
            WinStageBaseTexture = WinSpritesheetTexture.CreateSprite("win_stagebase", new Rectangle(0, 583, 448, 1));
            WinLightTexture = WinSpritesheetTexture.CreateSprite("win_light", new Rectangle(448, 512, 34, 34));

            // Tile sheet grid: 660×340 cells in three columns at x 0, 660 and 1320 and rows at y
            // 0, 340, 680, 1020 and 1360. The top-left cell instead holds the 180-high complete
            // overlay and the 60-high progress overlay, which starts one pixel below it at y 181.
            TilesSpritesheetTexture = Assets.AddTexture("Textures/tiles_spritesheet", generateMipmaps: true);
            TileCompleteOverlayTexture = TilesSpritesheetTexture.CreateSprite("tile_complete", new Rectangle(0, 0, 660, 180));
            TileProgressOverlayTexture = TilesSpritesheetTexture.CreateSprite("tile_progress", new Rectangle(0, 181, 660, 60));
            // Tiles do not follow grid order: levels 1 to 4 fill cells left to right starting at
            // (660,0), level 6 is at (1320,340), level 5 sits down at (1320,1020) and level 7 at
            // (0,680).
            Level1TileTexture = TilesSpritesheetTexture.CreateSprite("tile_level1", new Rectangle(660, 0, 660, 340));
            Level2TileTexture = TilesSpritesheetTexture.CreateSprite("tile_level2", new Rectangle(1320, 0, 660, 340));
            Level3TileTexture = TilesSpritesheetTexture.CreateSprite("tile_level3", new Rectangle(0, 340, 660, 340));
            Level4TileTexture = TilesSpritesheetTexture.CreateSprite("tile_level4", new Rectangle(660, 340, 660, 340));
            Level5TileTexture = TilesSpritesheetTexture.CreateSprite("tile_level5", new Rectangle(1320, 1020, 660, 340));
            Level6TileTexture = TilesSpritesheetTexture.CreateSprite("tile_level6", new Rectangle(1320, 340, 660, 340));
            Level7TileTexture = TilesSpritesheetTexture.CreateSprite("tile_level7", new Rectangle(0, 680, 660, 340));
            // The daily variants and the weekly tile take the remaining cells; DailyThrees is
            // alone in the fifth row at (0,1360).
            DailyTileTexture = TilesSpritesheetTexture.CreateSprite("tile_daily", new Rectangle(660, 680, 660, 340));
            DailyBonusTileTexture = TilesSpritesheetTexture.CreateSprite("tile_dailybonus", new Rectangle(1320, 680, 660, 340));
            DailyTwosTileTexture = TilesSpritesheetTexture.CreateSprite("tile_dailytwos", new Rectangle(0, 1020, 660, 340));
            DailyThreesTileTexture = TilesSpritesheetTexture.CreateSprite("tile_dailythrees", new Rectangle(0, 1360, 660, 340));
            WeeklyTileTexture = TilesSpritesheetTexture.CreateSprite("tile_weekly", new Rectangle(660, 1020, 660, 340));

            // The journey sheet repeats the tile sheet's layout, including the two overlay
            // rectangles in the top-left cell, on its own texture.
            JourneyTilesSpritesheetTexture = Assets.AddTexture("Textures/journey_tiles", generateMipmaps: true);
            JourneyTileCompleteOverlayTexture = JourneyTilesSpritesheetTexture.CreateSprite("tile_complete", new Rectangle(0, 0, 660, 180));
            JourneyTileProgressOverlayTexture = JourneyTilesSpritesheetTexture.CreateSprite("tile_progress", new Rectangle(0, 181, 660, 60));

            // Ten journey tiles fill the grid in cell order, skipping the top-left overlay cell
            // and the cell at (1320,340). Sprite names skip 5: slots 0 to 3 hold journey_tile1 to
            // 4 and slots 4 to 9 hold journey_tile6 to 11, so from slot 4 on the number in the
            // name is the index plus two.
            JourneyTileTextures = new TextureAsset[10];
            JourneyTileTextures[0] = JourneyTilesSpritesheetTexture.CreateSprite("journey_tile1", new Rectangle(660, 0, 660, 340));
            JourneyTileTextures[1] = JourneyTilesSpritesheetTexture.CreateSprite("journey_tile2", new Rectangle(1320, 0, 660, 340));
            JourneyTileTextures[2] = JourneyTilesSpritesheetTexture.CreateSprite("journey_tile3", new Rectangle(0, 340, 660, 340));
            JourneyTileTextures[3] = JourneyTilesSpritesheetTexture.CreateSprite("journey_tile4", new Rectangle(660, 340, 660, 340));
            JourneyTileTextures[4] = JourneyTilesSpritesheetTexture.CreateSprite("journey_tile6", new Rectangle(0, 680, 660, 340));
            JourneyTileTextures[5] = JourneyTilesSpritesheetTexture.CreateSprite("journey_tile7", new Rectangle(660, 680, 660, 340));
            JourneyTileTextures[6] = JourneyTilesSpritesheetTexture.CreateSprite("journey_tile8", new Rectangle(1320, 680, 660, 340));
            JourneyTileTextures[7] = JourneyTilesSpritesheetTexture.CreateSprite("journey_tile9", new Rectangle(0, 1020, 660, 340));
            JourneyTileTextures[8] = JourneyTilesSpritesheetTexture.CreateSprite("journey_tile10", new Rectangle(660, 1020, 660, 340));
            JourneyTileTextures[9] = JourneyTilesSpritesheetTexture.CreateSprite("journey_tile11", new Rectangle(1320, 1020, 660, 340));

            // Store tiles are keyed by product id string, so a store view can look up a tile
            // straight from a product. A new dictionary is built on each call, and indexer
            // assignment overwrites silently if two products share an id.
            StoreTilesSpritesheetTexture = Assets.AddTexture("Textures/store_tiles", generateMipmaps: true);
            StoreTileTextures = new Dictionary<string, TextureAsset>();
            // Bundles use full 660×340 cells across the first two rows, three per row.
            StoreTileTextures[StoreProductInfo.Bundle1.ProductId] = StoreTilesSpritesheetTexture.CreateSprite("bundle_1", new Rectangle(0, 0, 660, 340));
            StoreTileTextures[StoreProductInfo.Bundle2.ProductId] = StoreTilesSpritesheetTexture.CreateSprite("bundle_2", new Rectangle(660, 0, 660, 340));
            StoreTileTextures[StoreProductInfo.Bundle3.ProductId] = StoreTilesSpritesheetTexture.CreateSprite("bundle_3", new Rectangle(1320, 0, 660, 340));
            StoreTileTextures[StoreProductInfo.Bundle4.ProductId] = StoreTilesSpritesheetTexture.CreateSprite("bundle_4", new Rectangle(0, 340, 660, 340));
            StoreTileTextures[StoreProductInfo.Bundle5.ProductId] = StoreTilesSpritesheetTexture.CreateSprite("bundle_5", new Rectangle(660, 340, 660, 340));
            StoreTileTextures[StoreProductInfo.Bundle6.ProductId] = StoreTilesSpritesheetTexture.CreateSprite("bundle_6", new Rectangle(1320, 340, 660, 340));

            // Coin packs use half-height 660×170 cells, two rows of three stacked in the 680 to
            // 1020 band: 150, 500 and 1000 at y 680, and 2000, 4000 and 8000 at y 850.
            StoreTileTextures[StoreProductInfo.Coins150.ProductId] = StoreTilesSpritesheetTexture.CreateSprite("coins_150", new Rectangle(0, 680, 660, 170));
            StoreTileTextures[StoreProductInfo.Coins500.ProductId] = StoreTilesSpritesheetTexture.CreateSprite("coins_500", new Rectangle(660, 680, 660, 170));
            StoreTileTextures[StoreProductInfo.Coins1000.ProductId] = StoreTilesSpritesheetTexture.CreateSprite("coins_1000", new Rectangle(1320, 680, 660, 170));

            StoreTileTextures[StoreProductInfo.Coins2000.ProductId] = StoreTilesSpritesheetTexture.CreateSprite("coins_2000", new Rectangle(0, 850, 660, 170));
            StoreTileTextures[StoreProductInfo.Coins4000.ProductId] = StoreTilesSpritesheetTexture.CreateSprite("coins_4000", new Rectangle(660, 850, 660, 170));
            StoreTileTextures[StoreProductInfo.Coins8000.ProductId] = StoreTilesSpritesheetTexture.CreateSprite("coins_8000", new Rectangle(1320, 850, 660, 170));

            // Remove-ads, starter and invitation tiles take full-size cells in the row at y 1020;
            // send-coins and the two gift tiles take half-height cells in the row at y 1360.
            StoreTileTextures[StoreProductInfo.RemoveAds.ProductId] = StoreTilesSpritesheetTexture.CreateSprite("remove_ads", new Rectangle(0, 1020, 660, 340));
            StoreTileTextures[StoreProductInfo.StarterBundle1.ProductId] = StoreTilesSpritesheetTexture.CreateSprite("starter_1", new Rectangle(1320, 1020, 660, 340));
            StoreTileTextures[StoreProductInfo.Invitation.ProductId] = StoreTilesSpritesheetTexture.CreateSprite("invitation", new Rectangle(660, 1020, 660, 340));
            StoreTileTextures[StoreProductInfo.SendCoins.ProductId] = StoreTilesSpritesheetTexture.CreateSprite("send_coins", new Rectangle(0, 1360, 660, 170));

            // The two gift tiles are not tied to a product, so they live in their own fields
            // rather than in StoreTileTextures.
            GiftInProgressTileTexture = StoreTilesSpritesheetTexture.CreateSprite("gift_accepted", new Rectangle(660, 1360, 660, 170));
            GiftCompleteTileTexture = StoreTilesSpritesheetTexture.CreateSprite("gift_pending", new Rectangle(1320, 1360, 660, 170));

            // Two deck sheets; their order in DeckThemes defines the index stored in
            // Settings.DeckTheme, 0 for thin and 1 for round. DeckThemes[0] is also the fallback
            // in SetDeckTheme and the color source in SetMode, so it has to stay filled.
            ThinDeckSpritesheetTexture = Assets.AddTexture("Textures/deck_thin", generateMipmaps: true);
            RoundDeckSpritesheetTexture = Assets.AddTexture("Textures/deck_round", generateMipmaps: true);
            DeckThemes[0] = CardDeckTheme.FromTexture(ThinDeckSpritesheetTexture);
            DeckThemes[1] = CardDeckTheme.FromTexture(RoundDeckSpritesheetTexture);

            // Every sound effect in this method is added with isBackground false and isRealTime
            // true, except the collectible loops that take intro and loop markers, which use an
            // overload without isBackground.
            IntroMusic = Assets.AddSoundEffect("Audio/intro", isBackground: false, isRealTime: true);
            ChallengeWinMusic = Assets.AddSoundEffect("Audio/challenge_win", isBackground: false, isRealTime: true);
            // Clearing first means a repeated Initialize leaves exactly five match sounds instead
            // of appending a second set; callers index the list by position, so the add order
            // below is its index order.
            MatchSounds.Clear();
            MatchSounds.Add(Assets.AddSoundEffect("Audio/sfx_match", isBackground: false, isRealTime: true));
            MatchSounds.Add(Assets.AddSoundEffect("Audio/match_longer", isBackground: false, isRealTime: true));
            MatchSounds.Add(Assets.AddSoundEffect("Audio/match_original", isBackground: false, isRealTime: true));
            MatchSounds.Add(Assets.AddSoundEffect("Audio/match_faster_2", isBackground: false, isRealTime: true));
            MatchSounds.Add(Assets.AddSoundEffect("Audio/match_higher_pitch", isBackground: false, isRealTime: true));
            ShatterSound = Assets.AddSoundEffect("Audio/shatter", isBackground: false, isRealTime: true);
            MenuSwipeSound = Assets.AddSoundEffect("Audio/menu_swipe", isBackground: false, isRealTime: true);
            CardDropSound = Assets.AddSoundEffect("Audio/card_drop", isBackground: false, isRealTime: true);
            CardsFallingSound = Assets.AddSoundEffect("Audio/cards_falling", isBackground: false, isRealTime: true);
            CollectItemSound = Assets.AddSoundEffect("Audio/collect", isBackground: false, isRealTime: true);
            CollectCoinSound = Assets.AddSoundEffect("Audio/coin", isBackground: false, isRealTime: true);
            JackpotIntroSound = Assets.AddSoundEffect("Audio/jackpot_intro", isBackground: false, isRealTime: true);
            PoofSound = Assets.AddSoundEffect("Audio/poof", isBackground: false, isRealTime: true);

            // A fresh voice-over manager on every call, built on the same asset manager; each key
            // below maps to one clip path under Audio/Tutorial, seventeen in all.
            _voiceOverManager = new VoiceOverManager(_assetManager);
            _voiceOverManager.Add(VoiceOverKey.Tutorial1_Goal, "Audio/Tutorial/Tutorial1_Goal");
            _voiceOverManager.Add(VoiceOverKey.Tutorial1_CollectFours, "Audio/Tutorial/Tutorial1_CollectFours");
            _voiceOverManager.Add(VoiceOverKey.Tutorial1_SelectFours, "Audio/Tutorial/Tutorial1_SelectFours");
            _voiceOverManager.Add(VoiceOverKey.Tutorial1_CollectNext, "Audio/Tutorial/Tutorial1_CollectNext");
            _voiceOverManager.Add(VoiceOverKey.Tutorial1_TwoRemaining, "Audio/Tutorial/Tutorial1_TwoRemaining");
            _voiceOverManager.Add(VoiceOverKey.Tutorial1_OneRemaining, "Audio/Tutorial/Tutorial1_OneRemaining");
            _voiceOverManager.Add(VoiceOverKey.Tutorial2_DragTwo, "Audio/Tutorial/Tutorial2_DragTwo");
            _voiceOverManager.Add(VoiceOverKey.Tutorial2_MoveThreeUncoverAce, "Audio/Tutorial/Tutorial2_MoveThreeUncoverAce");
            _voiceOverManager.Add(VoiceOverKey.Tutorial2_CollectAces, "Audio/Tutorial/Tutorial2_CollectAces");
            _voiceOverManager.Add(VoiceOverKey.Tutorial2_MoveThreeUncoverTwo, "Audio/Tutorial/Tutorial2_MoveThreeUncoverTwo");
            _voiceOverManager.Add(VoiceOverKey.Tutorial2_CollectMatches, "Audio/Tutorial/Tutorial2_CollectMatches");
            _voiceOverManager.Add(VoiceOverKey.Tutorial3_DragThree, "Audio/Tutorial/Tutorial3_DragThree");
            _voiceOverManager.Add(VoiceOverKey.Tutorial3_Collect, "Audio/Tutorial/Tutorial3_Collect");
            _voiceOverManager.Add(VoiceOverKey.Tutorial3_KeepCollecting, "Audio/Tutorial/Tutorial3_KeepCollecting");
            _voiceOverManager.Add(VoiceOverKey.Levels_Description, "Audio/Tutorial/Levels_Description");
            _voiceOverManager.Add(VoiceOverKey.Hint_Winnable, "Audio/Tutorial/Hint_Winnable");
            _voiceOverManager.Add(VoiceOverKey.Tutorial3_BottomRows, "Audio/Tutorial/Tutorial3_BottomRows");

            // Built from its content path alone; unlike the Add* results, no asset manager is
            // passed to it here.
            SmokeAnimationTexture = new SpriteSheetAnimationTexture("Animations/animation_smoke");

            // Second sprite sheet for collectible and board items; the item sprites below and
            // every character theme's textures are cut from it.
            CollectiblesSpriteSheet = SpriteSheet.Create(Assets, "Textures/collectibles_spritesheet");
            BlockerTexture = CollectiblesSpriteSheet.CreateSprite("item_blocker");
            PlanterTexture = CollectiblesSpriteSheet.CreateSprite("item_planter");
            HintItemTexture = CollectiblesSpriteSheet.CreateSprite("item_hint");
            TrophyTexture = CollectiblesSpriteSheet.CreateSprite("item_trophy");

            {
                // Each character block follows one pattern: create the theme for its collectible,
                // set the display name and win quote, two sprites, intro, loop, unlock and win
                // sounds, an animation, a background path and fun-fact lines, then pass it to
                // AddCollectibleTheme. Background ids end in .png, unlike the extension-less
                // content paths used for the other assets.
                var theme = new CollectibleTheme(Collectible.MagicBear);
                theme.Name = "HUGO";
                theme.Quote = "VOILÀ!";
                theme.PrimaryTexture = CollectiblesSpriteSheet.CreateSprite("bear_static");
                theme.UnlockTexture = CollectiblesSpriteSheet.CreateSprite("bear_unlocked");
                theme.IntroSound = Assets.AddSoundEffect("Audio/Characters/bear_theme", isBackground: false, isRealTime: true);
                theme.LoopSound = Assets.AddSoundEffect("Audio/Characters/bear_loop", isBackground: false, isRealTime: true);
                theme.UnlockSound = Assets.AddSoundEffect("Audio/Characters/bear_unlock", isBackground: false, isRealTime: true);
                theme.WinSound = Assets.AddSoundEffect("Audio/Characters/bear_win", isBackground: false, isRealTime: true);
                // Single-sheet animation at 30 frames per second; a few characters use 25, and
                // some pass an array of sheets instead of one path.
                theme.AnimationSpriteSheet = new SpriteSheetAnimation("Animations/animation_bear", frameRate: 30);
                theme.BackgroundResourceId = "Backgrounds/background_bear.png";
                // Quotes are written in mixed case; AddCollectibleTheme rewrites them to upper
                // case in place, so the first one is stored as "HUGO IS THE WORLD'S BEST MAGICIAN.
                // ..." and so on.
                theme.Quotes = new[]
                {
                    "Hugo is the world's best magician. The world's best magician who is also a bear.",
                    "Hugo has sold more tickets to his Las Vegas residency than any other performer in history.",
                    "Hugo's paw prints can be found in front of Grauman's Chinese Theatre.",
                };

                // Adds under the theme's CollectibleId; a second theme with the same id would
                // throw here.
                AddCollectibleTheme(theme);
            }

            {
                // Same structure as the bear block, with four quotes instead of three.
                var theme = new CollectibleTheme(Collectible.TutuPig);
                theme.Name = "TWYLA";
                theme.Quote = "BRAVO!";
                theme.PrimaryTexture = CollectiblesSpriteSheet.CreateSprite("pig_static");
                theme.UnlockTexture = CollectiblesSpriteSheet.CreateSprite("pig_unlocked");
                theme.IntroSound = Assets.AddSoundEffect("Audio/Characters/pig_theme", isBackground: false, isRealTime: true);
                theme.LoopSound = Assets.AddSoundEffect("Audio/Characters/pig_loop", isBackground: false, isRealTime: true);
                theme.UnlockSound = Assets.AddSoundEffect("Audio/Characters/pig_unlock", isBackground: false, isRealTime: true);
                theme.WinSound = Assets.AddSoundEffect("Audio/Characters/pig_win", isBackground: false, isRealTime: true);
                theme.AnimationSpriteSheet = new SpriteSheetAnimation("Animations/animation_pig", frameRate: 30);
                theme.BackgroundResourceId = "Backgrounds/background_pig.png";
                theme.Quotes = new[]
                {
                    "Twyla is a renowned prima ballerina. She has starred as Odette, Giselle and Juliet on the world's most famous stages.",
                    "Twyla once received a 129-minute standing ovation. The ovation was 8 minutes longer than the ballet.",
                    "Twyla's tutus are all hand-made by the finest Parisian ateliers.",
                    "The recent world-wide shortage of red roses has been attributed to the bouquets from Twyla's admirers.",
                };

                AddCollectibleTheme(theme);
            }

            {
                // Same pattern as the blocks above, except that the animation is split across two
                // sheets.
                var theme = new CollectibleTheme(Collectible.PartyPlatypus);
                theme.Name = "PIP";
                theme.Quote = "CHEERS!";
                theme.PrimaryTexture = CollectiblesSpriteSheet.CreateSprite("platypus_static");
                theme.UnlockTexture = CollectiblesSpriteSheet.CreateSprite("platypus_unlocked");
                theme.IntroSound = Assets.AddSoundEffect("Audio/Characters/platypus_theme", isBackground: false, isRealTime: true);
                theme.LoopSound = Assets.AddSoundEffect("Audio/Characters/platypus_loop", isBackground: false, isRealTime: true);
                theme.UnlockSound = Assets.AddSoundEffect("Audio/Characters/platypus_unlock", isBackground: false, isRealTime: true);
                theme.WinSound = Assets.AddSoundEffect("Audio/Characters/platypus_win", isBackground: false, isRealTime: true);
                // The array overload spreads the animation over two sheets, passed in index order;
                // the frame rate still applies across both.
                theme.AnimationSpriteSheet = new SpriteSheetAnimation(new string[]
                {
                    "Animations/animation_platypus_0",
                    "Animations/animation_platypus_1",
                }, frameRate: 30);
                theme.BackgroundResourceId = "Backgrounds/background_platypus.png";
                theme.Quotes = new[]
                {
                    "Pip is a party animal! Wait! Is a platypus even a real animal?",
                    "Pip invented the toga party even though the toga doesn't flatter his figure.",
                    "Every wish Pip has ever made on a birthday cake has come true.",
                    "Pip's favorite party game is \"pin the tail on kangaroo\".",
                };

                AddCollectibleTheme(theme);
            }

            {
                // Same pattern with a single animation sheet and only two quotes.
                var theme = new CollectibleTheme(Collectible.SoccerElephant);
                theme.Name = "BLOSSOM";
                theme.Quote = "GOOOAAAL!";
                theme.PrimaryTexture = CollectiblesSpriteSheet.CreateSprite("elephant_static");
                theme.UnlockTexture = CollectiblesSpriteSheet.CreateSprite("elephant_unlocked");
                theme.IntroSound = Assets.AddSoundEffect("Audio/Characters/elephant_theme", isBackground: false, isRealTime: true);
                theme.LoopSound = Assets.AddSoundEffect("Audio/Characters/elephant_loop", isBackground: false, isRealTime: true);
                theme.UnlockSound = Assets.AddSoundEffect("Audio/Characters/elephant_unlock", isBackground: false, isRealTime: true);
                theme.WinSound = Assets.AddSoundEffect("Audio/Characters/elephant_win", isBackground: false, isRealTime: true);
                theme.AnimationSpriteSheet = new SpriteSheetAnimation("Animations/animation_elephant", frameRate: 30);
                theme.BackgroundResourceId = "Backgrounds/background_elephant.png";
                theme.Quotes = new[]
                {
                    "Blossom is the world's best soccer player. She is also the best futbol player.",
                    "Blossom scored a hat trick in the World Cup! One goal was with her trunk!",
                };

                AddCollectibleTheme(theme);
            }

            {
                // Same pattern: single sheet at 30 frames per second and three quotes.
                var theme = new CollectibleTheme(Collectible.JugglingSloth);
                theme.Name = "RINGO";
                theme.Quote = "STELLAR!";
                theme.PrimaryTexture = CollectiblesSpriteSheet.CreateSprite("sloth_static");
                theme.UnlockTexture = CollectiblesSpriteSheet.CreateSprite("sloth_unlocked");
                theme.IntroSound = Assets.AddSoundEffect("Audio/Characters/sloth_theme", isBackground: false, isRealTime: true);
                theme.LoopSound = Assets.AddSoundEffect("Audio/Characters/sloth_loop", isBackground: false, isRealTime: true);
                theme.UnlockSound = Assets.AddSoundEffect("Audio/Characters/sloth_unlock", isBackground: false, isRealTime: true);
                theme.WinSound = Assets.AddSoundEffect("Audio/Characters/sloth_win", isBackground: false, isRealTime: true);
                theme.AnimationSpriteSheet = new SpriteSheetAnimation("Animations/animation_sloth", frameRate: 30);
                theme.BackgroundResourceId = "Backgrounds/background_sloth.png";
                theme.Quotes = new[]
                {
                    "Ringo believes in three things: peace, love and gravity.",
                    "Ringo once juggled flaming chainsaws. Just the once.",
                    "Ringo once juggled eggs for so long the chicks hatched.",
                };

                AddCollectibleTheme(theme);
            }

            {
                // The background id is set before the animation here, and the animation runs at 25
                // frames per second instead of 30.
                var theme = new CollectibleTheme(Collectible.BusinessDeer);
                theme.Name = "CARL";
                theme.Quote = "GREAT WORK!";
                theme.PrimaryTexture = CollectiblesSpriteSheet.CreateSprite("deer_static");
                theme.UnlockTexture = CollectiblesSpriteSheet.CreateSprite("deer_unlocked");
                theme.IntroSound = Assets.AddSoundEffect("Audio/Characters/deer_theme", isBackground: false, isRealTime: true);
                theme.LoopSound = Assets.AddSoundEffect("Audio/Characters/deer_loop", isBackground: false, isRealTime: true);
                theme.UnlockSound = Assets.AddSoundEffect("Audio/Characters/deer_unlock", isBackground: false, isRealTime: true);
                theme.WinSound = Assets.AddSoundEffect("Audio/Characters/deer_win", isBackground: false, isRealTime: true);
                theme.BackgroundResourceId = "Backgrounds/background_deer.png";
                theme.AnimationSpriteSheet = new SpriteSheetAnimation("Animations/animation_reindeer", frameRate: 25);
                theme.Quotes = new[]
                {
                    "Carl isn't one of those reindeer. He cannot get your name onto the nice list.",
                    "Carl does not need another desk calendar. He has 17 desk calendars and at least some of them are for the current year.",
                    "Carl recently achieved diamond medallion status with his frequent flyer miles.",
                };

                AddCollectibleTheme(theme);
            }

            {
                // Two-sheet animation like the platypus; the unlock sound is assigned before the
                // loop sound, the other way round from most blocks.
                var theme = new CollectibleTheme(Collectible.UnicycleHippo);
                theme.Name = "FIONA";
                theme.Quote = "STUNNING!";
                theme.PrimaryTexture = CollectiblesSpriteSheet.CreateSprite("hippo_static");
                theme.UnlockTexture = CollectiblesSpriteSheet.CreateSprite("hippo_unlocked");
                theme.IntroSound = Assets.AddSoundEffect("Audio/Characters/hippo_theme", isBackground: false, isRealTime: true);
                theme.UnlockSound = Assets.AddSoundEffect("Audio/Characters/hippo_unlock", isBackground: false, isRealTime: true);
                theme.LoopSound = Assets.AddSoundEffect("Audio/Characters/hippo_loop", isBackground: false, isRealTime: true);
                theme.WinSound = Assets.AddSoundEffect("Audio/Characters/hippo_win", isBackground: false, isRealTime: true);
                theme.AnimationSpriteSheet = new SpriteSheetAnimation(new string[]
                {
                    "Animations/animation_hippo_0",
                    "Animations/animation_hippo_1",
                }, frameRate: 30);
                theme.BackgroundResourceId = "Backgrounds/background_hippo.png";
                theme.Quotes = new[]
                {
                    "Often imitated! Never duplicated! The one! The only! Fiona!",
                    "Seriously, have you seen another hippo riding a unicycle?",
                    "A hippo! On a unicycle! Do you need more?",
                };

                AddCollectibleTheme(theme);
            }

            {
                // Same pattern with a single sheet and three quotes.
                var theme = new CollectibleTheme(Collectible.SkateboardDog);
                theme.Name = "OLLIE";
                theme.Quote = "GNARLY!";
                theme.PrimaryTexture = CollectiblesSpriteSheet.CreateSprite("dog_static");
                theme.UnlockTexture = CollectiblesSpriteSheet.CreateSprite("dog_unlocked");
                theme.IntroSound = Assets.AddSoundEffect("Audio/Characters/dog_theme", isBackground: false, isRealTime: true);
                theme.LoopSound = Assets.AddSoundEffect("Audio/Characters/dog_loop", isBackground: false, isRealTime: true);
                theme.UnlockSound = Assets.AddSoundEffect("Audio/Characters/dog_unlock", isBackground: false, isRealTime: true);
                theme.WinSound = Assets.AddSoundEffect("Audio/Characters/dog_win", isBackground: false, isRealTime: true);
                theme.AnimationSpriteSheet = new SpriteSheetAnimation("Animations/animation_dog", frameRate: 30);
                theme.BackgroundResourceId = "Backgrounds/background_dog.png";
                theme.Quotes = new[]
                {
                    "Ollie has a famous trick named after him. It's called \"Skateboard Dog\".",
                    "Ollie has won 17 X-game medals.",
                    "Ollie coined the term tubular. Totally."
                };

                AddCollectibleTheme(theme);
            }

            {
                // Same pattern with a single sheet and three quotes.
                var theme = new CollectibleTheme(Collectible.BasketballGiraffe);
                theme.Name = "DUNCAN";
                theme.Quote = "SLAM DUNK!";
                theme.PrimaryTexture = CollectiblesSpriteSheet.CreateSprite("giraffe_static");
                theme.UnlockTexture = CollectiblesSpriteSheet.CreateSprite("giraffe_unlocked");
                theme.IntroSound = Assets.AddSoundEffect("Audio/Characters/giraffe_theme", isBackground: false, isRealTime: true);
                theme.LoopSound = Assets.AddSoundEffect("Audio/Characters/giraffe_loop", isBackground: false, isRealTime: true);
                theme.UnlockSound = Assets.AddSoundEffect("Audio/Characters/giraffe_unlock", isBackground: false, isRealTime: true);
                theme.WinSound = Assets.AddSoundEffect("Audio/Characters/giraffe_win", isBackground: false, isRealTime: true);
                theme.AnimationSpriteSheet = new SpriteSheetAnimation("Animations/animation_giraffe", frameRate: 30);
                theme.BackgroundResourceId = "Backgrounds/background_giraffe.png";
                theme.Quotes = new[]
                {
                    "Duncan's grace, athleticism, and leadership make him a champion on the court.",
                    "Duncan shoots all of his free throws under-handed. 3-pointers too.",
                    "Duncan can spin 6 basketballs at once. 7 when he uses his tail."
                };

                AddCollectibleTheme(theme);
            }

            {
                // Same pattern with two quotes; background set before animation.
                var theme = new CollectibleTheme(Collectible.KaraokeChicken);
                theme.Name = "GLADYS";
                theme.Quote = "ROCK ON!";
                theme.PrimaryTexture = CollectiblesSpriteSheet.CreateSprite("chicken_static");
                theme.UnlockTexture = CollectiblesSpriteSheet.CreateSprite("chicken_unlocked");
                theme.IntroSound = Assets.AddSoundEffect("Audio/Characters/chicken_theme", isBackground: false, isRealTime: true);
                theme.LoopSound = Assets.AddSoundEffect("Audio/Characters/chicken_loop", isBackground: false, isRealTime: true);
                theme.UnlockSound = Assets.AddSoundEffect("Audio/Characters/chicken_unlock", isBackground: false, isRealTime: true);
                theme.WinSound = Assets.AddSoundEffect("Audio/Characters/chicken_win", isBackground: false, isRealTime: true);
                theme.BackgroundResourceId = "Backgrounds/background_chicken.png";
                theme.AnimationSpriteSheet = new SpriteSheetAnimation("Animations/animation_chicken", frameRate: 30);
                theme.Quotes = new[]
                {
                    "Gladys' musical inspirations are Dolly Parton, Gloria Gaynor and Chanticleer from the film \"Rock-A-Doodle\".",
                    "Gladys is always up for karaoke. But you probably guessed that.",
                };

                AddCollectibleTheme(theme);
            }

            {
                // Same pattern; the background id is assigned before the animation.
                var theme = new CollectibleTheme(Collectible.Penguin);
                theme.Name = "DAVE";
                theme.Quote = "SUPER!";
                theme.PrimaryTexture = CollectiblesSpriteSheet.CreateSprite("penguin_static");
                theme.UnlockTexture = CollectiblesSpriteSheet.CreateSprite("penguin_unlocked");
                theme.IntroSound = Assets.AddSoundEffect("Audio/Characters/penguin_theme", isBackground: false, isRealTime: true);
                theme.LoopSound = Assets.AddSoundEffect("Audio/Characters/penguin_loop", isBackground: false, isRealTime: true);
                theme.UnlockSound = Assets.AddSoundEffect("Audio/Characters/penguin_unlock", isBackground: false, isRealTime: true);
                theme.WinSound = Assets.AddSoundEffect("Audio/Characters/penguin_win", isBackground: false, isRealTime: true);
                theme.BackgroundResourceId = "Backgrounds/background_penguin.png";
                theme.AnimationSpriteSheet = new SpriteSheetAnimation("Animations/animation_penguin", frameRate: 30);
                theme.Quotes = new[]
                {
                    "Some say penguins can't fly. Tell that to Dave!",
                    "Dave has never met an obstacle he can't jump.",
                    "Dave appeared as an egg in March of the Penguins.",
                };

                AddCollectibleTheme(theme);
            }

            {
                // Same pattern; the background id is assigned before the animation.
                var theme = new CollectibleTheme(Collectible.Pigeon);
                theme.Name = "SALLY";
                theme.Quote = "LIFTOFF!";
                theme.PrimaryTexture = CollectiblesSpriteSheet.CreateSprite("pigeon_static");
                theme.UnlockTexture = CollectiblesSpriteSheet.CreateSprite("pigeon_unlocked");
                theme.IntroSound = Assets.AddSoundEffect("Audio/Characters/pigeon_theme", isBackground: false, isRealTime: true);
                theme.LoopSound = Assets.AddSoundEffect("Audio/Characters/pigeon_loop", isBackground: false, isRealTime: true);
                theme.UnlockSound = Assets.AddSoundEffect("Audio/Characters/pigeon_unlock", isBackground: false, isRealTime: true);
                theme.WinSound = Assets.AddSoundEffect("Audio/Characters/pigeon_win", isBackground: false, isRealTime: true);
                theme.BackgroundResourceId = "Backgrounds/background_pigeon.png";
                theme.AnimationSpriteSheet = new SpriteSheetAnimation("Animations/animation_pigeon", frameRate: 30);
                theme.Quotes = new[]
                {
                    "Sally was the first pigeon to fly in space.",
                    "Houston, we have a national hero!",
                    "Sally still enjoys the occasional sidewalk breadcrumb.",
                };

                AddCollectibleTheme(theme);
            }

            {
                // Two-sheet animation and four quotes.
                var theme = new CollectibleTheme(Collectible.Owl);
                theme.Name = "HOOT";
                theme.Quote = "SPLENDID!";
                theme.PrimaryTexture = CollectiblesSpriteSheet.CreateSprite("owl_static");
                theme.UnlockTexture = CollectiblesSpriteSheet.CreateSprite("owl_unlocked");
                theme.IntroSound = Assets.AddSoundEffect("Audio/Characters/owl_theme", isBackground: false, isRealTime: true);
                theme.LoopSound = Assets.AddSoundEffect("Audio/Characters/owl_loop", isBackground: false, isRealTime: true);
                theme.UnlockSound = Assets.AddSoundEffect("Audio/Characters/owl_unlock", isBackground: false, isRealTime: true);
                theme.WinSound = Assets.AddSoundEffect("Audio/Characters/owl_win", isBackground: false, isRealTime: true);
                theme.BackgroundResourceId = "Backgrounds/background_owl.png";
                theme.AnimationSpriteSheet = new SpriteSheetAnimation(new string[]
                {
                    "Animations/animation_owl_0",
                    "Animations/animation_owl_1",
                }, frameRate: 30);
                theme.Quotes = new[]
                {
                    "Hoot discovered our 10th planet but kept it to himself.",
                    "Hoot is still searching for signs of intelligent life on this planet.",
                    "Hoot's telescope is named Trubble.",
                    "Hoot's Comet will be visible in our sky in 2027.",
                };

                AddCollectibleTheme(theme);
            }

            {
                // This loop sound carries intro and loop markers instead of isBackground; it is
                // the first theme here to use that overload.
                var theme = new CollectibleTheme(Collectible.Crane);
                theme.Name = "SANDY";
                theme.Quote = "NICE PLAY!";
                theme.PrimaryTexture = CollectiblesSpriteSheet.CreateSprite("crane_static");
                theme.UnlockTexture = CollectiblesSpriteSheet.CreateSprite("crane_unlocked");
                theme.IntroSound = Assets.AddSoundEffect("Audio/Characters/crane_theme", isBackground: false, isRealTime: true);
                // The markers are sample positions at 44100 samples per second: the intro marker
                // is about 18.5 seconds in (817855 / 44100) and the loop marker exactly 36 seconds
                // (1587600 / 44100).
                theme.LoopSound = Assets.AddSoundEffect("Audio/Characters/crane_loop", intro: new AudioMarker { Sample = 817855, SampleRate = 44100 }, loop: new AudioMarker { Sample = 1587600, SampleRate = 44100 }, isRealTime: true);
                theme.UnlockSound = Assets.AddSoundEffect("Audio/Characters/crane_unlock", isBackground: false, isRealTime: true);
                theme.WinSound = Assets.AddSoundEffect("Audio/Characters/crane_win", isBackground: false, isRealTime: true);
                theme.BackgroundResourceId = "Backgrounds/background_crane.png";
                theme.AnimationSpriteSheet = new SpriteSheetAnimation("Animations/animation_crane", frameRate: 30);
                theme.Quotes = new[]
                {
                    "The term \"birdie\" is named after Sandy.",
                    "If Sandy calls you subpar, it's a good thing.",
                    "Sandy won the Triple Crown thrice before retiring to give other players a chance.",
                };

                AddCollectibleTheme(theme);
            }

            {
                // Runs at 25 frames per second and has four quotes.
                var theme = new CollectibleTheme(Collectible.Camel);
                theme.Name = "MULDER";
                theme.Quote = "CASE CLOSED!";
                theme.PrimaryTexture = CollectiblesSpriteSheet.CreateSprite("camel_static");
                theme.UnlockTexture = CollectiblesSpriteSheet.CreateSprite("camel_unlocked");
                theme.IntroSound = Assets.AddSoundEffect("Audio/Characters/camel_theme", isBackground: false, isRealTime: true);
                theme.LoopSound = Assets.AddSoundEffect("Audio/Characters/camel_loop", isBackground: false, isRealTime: true);
                theme.UnlockSound = Assets.AddSoundEffect("Audio/Characters/camel_unlock", isBackground: false, isRealTime: true);
                theme.WinSound = Assets.AddSoundEffect("Audio/Characters/camel_win", isBackground: false, isRealTime: true);
                theme.BackgroundResourceId = "Backgrounds/background_camel.png";
                theme.AnimationSpriteSheet = new SpriteSheetAnimation("Animations/animation_camel", frameRate: 25);
                theme.Quotes = new[]
                {
                    "The truth is out there and only Mulder knows where.",
                    "When convention and science offer us no answers, Mulder does.",
                    "Mulder always gets his man. Or being.",
                    "Mulder once saw Elvis in a potato chip."
                };

                AddCollectibleTheme(theme);
            }

            {
                // Same pattern with a single sheet and three quotes.
                var theme = new CollectibleTheme(Collectible.Rhino);
                theme.Name = "DUKE";
                theme.Quote = "JAZZY!";
                theme.PrimaryTexture = CollectiblesSpriteSheet.CreateSprite("rhino_static");
                theme.UnlockTexture = CollectiblesSpriteSheet.CreateSprite("rhino_unlocked");
                theme.IntroSound = Assets.AddSoundEffect("Audio/Characters/rhino_theme", isBackground: false, isRealTime: true);
                theme.LoopSound = Assets.AddSoundEffect("Audio/Characters/rhino_loop", isBackground: false, isRealTime: true);
                theme.UnlockSound = Assets.AddSoundEffect("Audio/Characters/rhino_unlock", isBackground: false, isRealTime: true);
                theme.WinSound = Assets.AddSoundEffect("Audio/Characters/rhino_win", isBackground: false, isRealTime: true);
                theme.BackgroundResourceId = "Backgrounds/background_rhino.png";
                theme.AnimationSpriteSheet = new SpriteSheetAnimation("Animations/animation_rhino", frameRate: 30);
                theme.Quotes = new[]
                {
                    "You can find Duke performing at Cozy's Bar in Eagleton.",
                    "Duke never plays anything the same way twice.",
                    "Duke's motto is \"Blow that horn!\"",
                };

                AddCollectibleTheme(theme);
            }

            {
                // Same pattern with a single sheet and three quotes.
                var theme = new CollectibleTheme(Collectible.Goat);
                theme.Name = "VERNON";
                theme.Quote = "GRAND!";
                theme.PrimaryTexture = CollectiblesSpriteSheet.CreateSprite("goat_static");
                theme.UnlockTexture = CollectiblesSpriteSheet.CreateSprite("goat_unlocked");
                theme.IntroSound = Assets.AddSoundEffect("Audio/Characters/goat_theme", isBackground: false, isRealTime: true);
                theme.LoopSound = Assets.AddSoundEffect("Audio/Characters/goat_loop", isBackground: false, isRealTime: true);
                theme.UnlockSound = Assets.AddSoundEffect("Audio/Characters/goat_unlock", isBackground: false, isRealTime: true);
                theme.WinSound = Assets.AddSoundEffect("Audio/Characters/goat_win", isBackground: false, isRealTime: true);
                theme.BackgroundResourceId = "Backgrounds/background_goat.png";
                theme.AnimationSpriteSheet = new SpriteSheetAnimation("Animations/animation_goat", frameRate: 30);
                theme.Quotes = new[]
                {
                    "Vernon's climbing nickname is El Capitan.",
                    "Vernon climbed K2 so fast he calls it K1.5.",
                    "The mountains are calling and Vernon must go!",
                };

                AddCollectibleTheme(theme);
            }

            {
                // Same pattern with a single sheet and three quotes.
                var theme = new CollectibleTheme(Collectible.Rabbit);
                theme.Name = "JACK";
                theme.Quote = "ROCKIN'!";
                theme.PrimaryTexture = CollectiblesSpriteSheet.CreateSprite("rabbit_static");
                theme.UnlockTexture = CollectiblesSpriteSheet.CreateSprite("rabbit_unlocked");
                theme.IntroSound = Assets.AddSoundEffect("Audio/Characters/rabbit_theme", isBackground: false, isRealTime: true);
                theme.LoopSound = Assets.AddSoundEffect("Audio/Characters/rabbit_loop", isBackground: false, isRealTime: true);
                theme.UnlockSound = Assets.AddSoundEffect("Audio/Characters/rabbit_unlock", isBackground: false, isRealTime: true);
                theme.WinSound = Assets.AddSoundEffect("Audio/Characters/rabbit_win", isBackground: false, isRealTime: true);
                theme.BackgroundResourceId = "Backgrounds/background_rabbit.png";
                theme.AnimationSpriteSheet = new SpriteSheetAnimation("Animations/animation_rabbit", frameRate: 30);
                theme.Quotes = new[]
                {
                    "Jack's fans are totally rabid.",
                    "Jack smashes at least 3 guitars per concert.",
                    "Jack's band is called The Headliner. They're always the headliner.",
                };

                AddCollectibleTheme(theme);
            }

            {
                // Same pattern with a single sheet and three quotes.
                var theme = new CollectibleTheme(Collectible.Beaver);
                theme.Name = "NIKOLA";
                theme.Quote = "ELECTRIC!";
                theme.PrimaryTexture = CollectiblesSpriteSheet.CreateSprite("beaver_static");
                theme.UnlockTexture = CollectiblesSpriteSheet.CreateSprite("beaver_unlocked");
                theme.IntroSound = Assets.AddSoundEffect("Audio/Characters/beaver_theme", isBackground: false, isRealTime: true);
                theme.LoopSound = Assets.AddSoundEffect("Audio/Characters/beaver_loop", isBackground: false, isRealTime: true);
                theme.UnlockSound = Assets.AddSoundEffect("Audio/Characters/beaver_unlock", isBackground: false, isRealTime: true);
                theme.WinSound = Assets.AddSoundEffect("Audio/Characters/beaver_win", isBackground: false, isRealTime: true);
                theme.BackgroundResourceId = "Backgrounds/background_beaver.png";
                theme.AnimationSpriteSheet = new SpriteSheetAnimation("Animations/animation_beaver", frameRate: 30);
                theme.Quotes = new[]
                {
                    "Nikola's specialty is hydroelectic power.",
                    "40th & 6th is Nikola's corner in New York City.",
                    "Nikola is a dam good scientist.",
                };

                AddCollectibleTheme(theme);
            }

            {
                // Same pattern with a single sheet and three quotes.
                var theme = new CollectibleTheme(Collectible.Bison);
                theme.Name = "GORDON";
                theme.Quote = "MARVELOUS!";
                theme.PrimaryTexture = CollectiblesSpriteSheet.CreateSprite("bison_static");
                theme.UnlockTexture = CollectiblesSpriteSheet.CreateSprite("bison_unlocked");
                theme.IntroSound = Assets.AddSoundEffect("Audio/Characters/bison_theme", isBackground: false, isRealTime: true);
                theme.LoopSound = Assets.AddSoundEffect("Audio/Characters/bison_loop", isBackground: false, isRealTime: true);
                theme.UnlockSound = Assets.AddSoundEffect("Audio/Characters/bison_unlock", isBackground: false, isRealTime: true);
                theme.WinSound = Assets.AddSoundEffect("Audio/Characters/bison_win", isBackground: false, isRealTime: true);
                theme.BackgroundResourceId = "Backgrounds/background_bison.png";
                theme.AnimationSpriteSheet = new SpriteSheetAnimation("Animations/animation_bison", frameRate: 30);
                theme.Quotes = new[]
                {
                    "Gordon holds the record for the highest pancake flip at 10.24 meters.",
                    "Gordon purchased a maple grove in Vermont where he plans to retire.",
                    "Gordon's family tree includes Babe the Blue Ox.",
                };

                AddCollectibleTheme(theme);
            }

            {
                // Adds extra sounds on top of the usual four, and uses a two-sheet animation.
                var theme = new CollectibleTheme(Collectible.Lion);
                theme.Name = "MAC";
                theme.Quote = "GAME. SET. MATCH!";
                theme.PrimaryTexture = CollectiblesSpriteSheet.CreateSprite("lion_static");
                theme.UnlockTexture = CollectiblesSpriteSheet.CreateSprite("lion_unlocked");
                theme.IntroSound = Assets.AddSoundEffect("Audio/Characters/lion_theme", isBackground: false, isRealTime: true);
                theme.LoopSound = Assets.AddSoundEffect("Audio/Characters/lion_loop", isBackground: false, isRealTime: true);
                theme.UnlockSound = Assets.AddSoundEffect("Audio/Characters/lion_unlock", isBackground: false, isRealTime: true);
                theme.WinSound = Assets.AddSoundEffect("Audio/Characters/lion_win", isBackground: false, isRealTime: true);
                // Extra sounds are appended in order, so lion_1 ends at index 0 and lion_7 at
                // index 6; seven is the largest extra-sound set of any theme here.
                theme.ExtraSounds.Add(Assets.AddSoundEffect("Audio/Characters/lion_1", isBackground: false, isRealTime: true));
                theme.ExtraSounds.Add(Assets.AddSoundEffect("Audio/Characters/lion_2", isBackground: false, isRealTime: true));
                theme.ExtraSounds.Add(Assets.AddSoundEffect("Audio/Characters/lion_3", isBackground: false, isRealTime: true));
                theme.ExtraSounds.Add(Assets.AddSoundEffect("Audio/Characters/lion_4", isBackground: false, isRealTime: true));
                theme.ExtraSounds.Add(Assets.AddSoundEffect("Audio/Characters/lion_5", isBackground: false, isRealTime: true));
                theme.ExtraSounds.Add(Assets.AddSoundEffect("Audio/Characters/lion_6", isBackground: false, isRealTime: true));
                theme.ExtraSounds.Add(Assets.AddSoundEffect("Audio/Characters/lion_7", isBackground: false, isRealTime: true));
                theme.BackgroundResourceId = "Backgrounds/background_lion.png";
                theme.AnimationSpriteSheet = new SpriteSheetAnimation(new string[]
                {
                    "Animations/animation_lion_0",
                    "Animations/animation_lion_1",
                }, frameRate: 30);
                theme.Quotes = new[]
                {
                    "Mac recorded the fastest ever serve at Wimbledon at 265.2 km/h.",
                    "Mac's legions of fans are known as the mane-iacs.",
                    "Mac's forepaw is considered the best shot in tennis.",
                };

                AddCollectibleTheme(theme);
            }

            {
                // Marked loop sound plus one extra sound.
                var theme = new CollectibleTheme(Collectible.Turtle);
                theme.Name = "AMELIA";
                theme.Quote = "YOU'RE AN ACE!";
                theme.PrimaryTexture = CollectiblesSpriteSheet.CreateSprite("turtle_static");
                theme.UnlockTexture = CollectiblesSpriteSheet.CreateSprite("turtle_unlocked");
                theme.IntroSound = Assets.AddSoundEffect("Audio/Characters/turtle_theme", isBackground: false, isRealTime: true);
                // Markers at 641455 samples, about 14.5 seconds, and 1282910, about 29.1 seconds,
                // which is exactly twice the intro marker.
                theme.LoopSound = Assets.AddSoundEffect("Audio/Characters/turtle_loop", intro: new AudioMarker { Sample = 641455, SampleRate = 44100 }, loop: new AudioMarker { Sample = 1282910, SampleRate = 44100 }, isRealTime: true);
                theme.UnlockSound = Assets.AddSoundEffect("Audio/Characters/turtle_unlock", isBackground: false, isRealTime: true);
                theme.WinSound = Assets.AddSoundEffect("Audio/Characters/turtle_win", isBackground: false, isRealTime: true);
                theme.ExtraSounds.Add(Assets.AddSoundEffect("Audio/Characters/turtle_1", isBackground: false, isRealTime: true));
                theme.BackgroundResourceId = "Backgrounds/background_turtle.png";
                theme.AnimationSpriteSheet = new SpriteSheetAnimation("Animations/animation_turtle", frameRate: 30);
                theme.Quotes = new[]
                {
                    "Amelia is such a graceful flyer her nickname is The Turtle Dove.",
                    "Amelia's aircraft is known as the Spirit of the Galápagos.",
                    "Amelia is Match Solitaire's flying Ace."
                };

                AddCollectibleTheme(theme);
            }

            {
                // Three extra sounds, appended as dragon_1 to dragon_3 at indexes 0 to 2.
                var theme = new CollectibleTheme(Collectible.Dragon);
                theme.Name = "GEORGE";
                theme.Quote = "HUZZAH!";
                theme.PrimaryTexture = CollectiblesSpriteSheet.CreateSprite("dragon_static");
                theme.UnlockTexture = CollectiblesSpriteSheet.CreateSprite("dragon_unlocked");
                theme.IntroSound = Assets.AddSoundEffect("Audio/Characters/dragon_theme", isBackground: false, isRealTime: true);
                theme.LoopSound = Assets.AddSoundEffect("Audio/Characters/dragon_loop", isBackground: false, isRealTime: true);
                theme.UnlockSound = Assets.AddSoundEffect("Audio/Characters/dragon_unlock", isBackground: false, isRealTime: true);
                theme.WinSound = Assets.AddSoundEffect("Audio/Characters/dragon_win", isBackground: false, isRealTime: true);
                theme.ExtraSounds.Add(Assets.AddSoundEffect("Audio/Characters/dragon_1", isBackground: false, isRealTime: true));
                theme.ExtraSounds.Add(Assets.AddSoundEffect("Audio/Characters/dragon_2", isBackground: false, isRealTime: true));
                theme.ExtraSounds.Add(Assets.AddSoundEffect("Audio/Characters/dragon_3", isBackground: false, isRealTime: true));
                theme.BackgroundResourceId = "Backgrounds/background_dragon.png";
                theme.AnimationSpriteSheet = new SpriteSheetAnimation("Animations/animation_dragon", frameRate: 30);
                theme.Quotes = new[]
                {
                    "George's favorite subject is a loyal royal subject.",
                    "As the world's largest lizard, George hardly needs a fully armed battalion.",
                    "You'll be back! Well probably not... George's bite is venomous after all.",
                };

                AddCollectibleTheme(theme);
            }

            {
                // Three extra sounds and a single animation sheet.
                var theme = new CollectibleTheme(Collectible.Dolphin);
                theme.Name = "ELVIN";
                theme.Quote = "I'M ALL SHOOK UP!";
                theme.PrimaryTexture = CollectiblesSpriteSheet.CreateSprite("dolphin_static");
                theme.UnlockTexture = CollectiblesSpriteSheet.CreateSprite("dolphin_unlocked");
                theme.IntroSound = Assets.AddSoundEffect("Audio/Characters/dolphin_theme", isBackground: false, isRealTime: true);
                theme.LoopSound = Assets.AddSoundEffect("Audio/Characters/dolphin_loop", isBackground: false, isRealTime: true);
                theme.UnlockSound = Assets.AddSoundEffect("Audio/Characters/dolphin_unlock", isBackground: false, isRealTime: true);
                theme.WinSound = Assets.AddSoundEffect("Audio/Characters/dolphin_win", isBackground: false, isRealTime: true);
                theme.ExtraSounds.Add(Assets.AddSoundEffect("Audio/Characters/dolphin_1", isBackground: false, isRealTime: true));
                theme.ExtraSounds.Add(Assets.AddSoundEffect("Audio/Characters/dolphin_2", isBackground: false, isRealTime: true));
                theme.ExtraSounds.Add(Assets.AddSoundEffect("Audio/Characters/dolphin_3", isBackground: false, isRealTime: true));
                theme.BackgroundResourceId = "Backgrounds/background_dolphin.png";
                theme.AnimationSpriteSheet = new SpriteSheetAnimation("Animations/animation_dolphin", frameRate: 30);
                theme.Quotes = new[]
                {
                    "Elvin was the first performer to have a Las Vegas residency in the Bellagio fountain.",
                    "Elvin calls his ocean residence 'Gracewater'.",
                    "'Blue Suede Fins' has been Elvin's biggest hit to date.",
                };

                AddCollectibleTheme(theme);
            }

            {
                // Marked loop sound, two extra sounds and a two-sheet animation at 25 frames per
                // second.
                var theme = new CollectibleTheme(Collectible.Kangaroo);
                theme.Name = "INIGO";
                theme.Quote = "INCONCEIVABLE!";
                theme.PrimaryTexture = CollectiblesSpriteSheet.CreateSprite("kangaroo_static");
                theme.UnlockTexture = CollectiblesSpriteSheet.CreateSprite("kangaroo_unlocked");
                theme.IntroSound = Assets.AddSoundEffect("Audio/Characters/kangaroo_theme", isBackground: false, isRealTime: true);
                // Markers at 37800 samples, about 0.86 seconds, and 642600, about 14.6 seconds.
                theme.LoopSound = Assets.AddSoundEffect("Audio/Characters/kangaroo_loop", intro: new AudioMarker { Sample = 37800, SampleRate = 44100 }, loop: new AudioMarker { Sample = 642600, SampleRate = 44100 }, isRealTime: true);
                theme.UnlockSound = Assets.AddSoundEffect("Audio/Characters/kangaroo_unlock", isBackground: false, isRealTime: true);
                theme.WinSound = Assets.AddSoundEffect("Audio/Characters/kangaroo_win", isBackground: false, isRealTime: true);
                theme.ExtraSounds.Add(Assets.AddSoundEffect("Audio/Characters/kangaroo_1", isBackground: false, isRealTime: true));
                theme.ExtraSounds.Add(Assets.AddSoundEffect("Audio/Characters/kangaroo_2", isBackground: false, isRealTime: true));
                theme.BackgroundResourceId = "Backgrounds/background_kangaroo.png";
                theme.AnimationSpriteSheet = new SpriteSheetAnimation(new string[]
                {
                    "Animations/animation_kangaroo_0",
                    "Animations/animation_kangaroo_1",
                }, frameRate: 25);
                theme.Quotes = new[]
                {
                    "What Inigo lacks in thrust, he makes up for in lunge. En garde!",
                    "Inigo is an expert in foil, epee, and sabre with both the left and right hands.",
                    "Inigo doesn't think inconceivable means what you think it does.",
                };

                AddCollectibleTheme(theme);
            }

            {
                // Marked loop sound, one extra sound and four quotes.
                var theme = new CollectibleTheme(Collectible.Snail);
                theme.Name = "TINY";
                theme.Quote = "NICE LANDING!";
                theme.PrimaryTexture = CollectiblesSpriteSheet.CreateSprite("snail_static");
                theme.UnlockTexture = CollectiblesSpriteSheet.CreateSprite("snail_unlocked");
                theme.IntroSound = Assets.AddSoundEffect("Audio/Characters/snail_theme", isBackground: false, isRealTime: true);
                // Markers at 8820 samples, exactly 0.2 seconds, and 502740, exactly 11.4 seconds.
                theme.LoopSound = Assets.AddSoundEffect("Audio/Characters/snail_loop", intro: new AudioMarker { Sample = 8820, SampleRate = 44100 }, loop: new AudioMarker { Sample = 502740, SampleRate = 44100 }, isRealTime: true);
                theme.UnlockSound = Assets.AddSoundEffect("Audio/Characters/snail_unlock", isBackground: false, isRealTime: true);
                theme.WinSound = Assets.AddSoundEffect("Audio/Characters/snail_win", isBackground: false, isRealTime: true);
                theme.ExtraSounds.Add(Assets.AddSoundEffect("Audio/Characters/snail_1", isBackground: false, isRealTime: true));
                theme.BackgroundResourceId = "Backgrounds/background_snail.png";
                theme.AnimationSpriteSheet = new SpriteSheetAnimation("Animations/animation_snail", frameRate: 30);
                theme.Quotes = new[]
                {
                    "Tiny pioneered the sport of parashelling.",
                    "Tiny's lucky parachute uses the same pattern as her shell.",
                    "On her jumps Tiny can reach a terminal velocity of 436 km/h.",
                    "Both her parachute and her snail filtrate always ensure a soft landing.",
                };

                AddCollectibleTheme(theme);
            }

            {
                // Marked loop sound, four extra sounds and a two-sheet animation.
                var theme = new CollectibleTheme(Collectible.Octopus);
                theme.Name = "ALICE";
                theme.Quote = "COOL BEANS!";
                theme.PrimaryTexture = CollectiblesSpriteSheet.CreateSprite("octopus_static");
                theme.UnlockTexture = CollectiblesSpriteSheet.CreateSprite("octopus_unlocked");
                theme.IntroSound = Assets.AddSoundEffect("Audio/Characters/octopus_theme", isBackground: false, isRealTime: true);
                // Markers at 588000 samples, about 13.3 seconds, and 1058400, exactly 24 seconds.
                theme.LoopSound = Assets.AddSoundEffect("Audio/Characters/octopus_loop", intro: new AudioMarker { Sample = 588000, SampleRate = 44100 }, loop: new AudioMarker { Sample = 1058400, SampleRate = 44100 }, isRealTime: true);
                theme.UnlockSound = Assets.AddSoundEffect("Audio/Characters/octopus_unlock", isBackground: false, isRealTime: true);
                theme.WinSound = Assets.AddSoundEffect("Audio/Characters/octopus_win", isBackground: false, isRealTime: true);
                theme.ExtraSounds.Add(Assets.AddSoundEffect("Audio/Characters/octopus_1", isBackground: false, isRealTime: true));
                theme.ExtraSounds.Add(Assets.AddSoundEffect("Audio/Characters/octopus_2", isBackground: false, isRealTime: true));
                theme.ExtraSounds.Add(Assets.AddSoundEffect("Audio/Characters/octopus_3", isBackground: false, isRealTime: true));
                theme.ExtraSounds.Add(Assets.AddSoundEffect("Audio/Characters/octopus_4", isBackground: false, isRealTime: true));
                theme.BackgroundResourceId = "Backgrounds/background_octopus.png";
                theme.AnimationSpriteSheet = new SpriteSheetAnimation(new string[]
                {
                    "Animations/animation_octopus_0",
                    "Animations/animation_octopus_1",
                }, frameRate: 30);
                theme.Quotes = new[]
                {
                    "Alice can pull 16 espresso shots at once.",
                    "Brazil produces about one-third of the world's coffee and Alice produces about 90% of Rowan's mocha breves.",
                    "Alice can pull a shot, steam the milk, and write your name on your cup all at the same time.",
                };

                AddCollectibleTheme(theme);
            }

            {
                // One extra sound and a single animation sheet.
                var theme = new CollectibleTheme(Collectible.Chameleon);
                theme.Name = "PABLO";
                theme.Quote = "WHAT A MASTERPIECE!";
                theme.PrimaryTexture = CollectiblesSpriteSheet.CreateSprite("chameleon_static");
                theme.UnlockTexture = CollectiblesSpriteSheet.CreateSprite("chameleon_unlocked");
                theme.IntroSound = Assets.AddSoundEffect("Audio/Characters/chameleon_theme", isBackground: false, isRealTime: true);
                theme.LoopSound = Assets.AddSoundEffect("Audio/Characters/chameleon_loop", isBackground: false, isRealTime: true);
                theme.UnlockSound = Assets.AddSoundEffect("Audio/Characters/chameleon_unlock", isBackground: false, isRealTime: true);
                theme.WinSound = Assets.AddSoundEffect("Audio/Characters/chameleon_win", isBackground: false, isRealTime: true);
                theme.ExtraSounds.Add(Assets.AddSoundEffect("Audio/Characters/chameleon_1", isBackground: false, isRealTime: true));
                theme.BackgroundResourceId = "Backgrounds/background_chameleon.png";
                theme.AnimationSpriteSheet = new SpriteSheetAnimation("Animations/animation_chameleon", frameRate: 30);
                theme.Quotes = new[]
                {
                    "Pablo considers the entire world to be his canvas.",
                    "Pablo's Abstract No. 18 recently sold at auction for $18.7 million.",
                    "As a chameleon, Pablo can swivel his eyes in two different directions simultaneously. A unique perspective indeed!",
                };

                AddCollectibleTheme(theme);
            }

            {
                // One extra sound and a single animation sheet.
                var theme = new CollectibleTheme(Collectible.Hedgehog);
                theme.Name = "PENNY";
                theme.Quote = "HOOP ON!";
                theme.PrimaryTexture = CollectiblesSpriteSheet.CreateSprite("hedgehog_static");
                theme.UnlockTexture = CollectiblesSpriteSheet.CreateSprite("hedgehog_unlocked");
                theme.IntroSound = Assets.AddSoundEffect("Audio/Characters/hedgehog_theme", isBackground: false, isRealTime: true);
                theme.LoopSound = Assets.AddSoundEffect("Audio/Characters/hedgehog_loop", isBackground: false, isRealTime: true);
                theme.UnlockSound = Assets.AddSoundEffect("Audio/Characters/hedgehog_unlock", isBackground: false, isRealTime: true);
                theme.WinSound = Assets.AddSoundEffect("Audio/Characters/hedgehog_win", isBackground: false, isRealTime: true);
                theme.ExtraSounds.Add(Assets.AddSoundEffect("Audio/Characters/hedgehog_1", isBackground: false, isRealTime: true));
                theme.BackgroundResourceId = "Backgrounds/background_hedgehog.png";
                theme.AnimationSpriteSheet = new SpriteSheetAnimation("Animations/animation_hedgehog", frameRate: 30);
                theme.Quotes = new[]
                {
                    "Penny can spin her hoop 185 times per minute without breaking a spine.",
                    "The Ancient Greeks had a saying: 'The fox knows many tricks, the hedgehog, one good one.' Presumably, hooping.",
                    "Penny has 'no comment' regarding any alleged romantic relationship with Sonic.",
                };

                AddCollectibleTheme(theme);
            }

            {
                // One extra sound; the animation runs at 25 frames per second.
                var theme = new CollectibleTheme(Collectible.Husky);
                theme.Name = "REX";
                theme.Quote = "RIPPIN' GOOD GAME!";
                theme.PrimaryTexture = CollectiblesSpriteSheet.CreateSprite("husky_static");
                theme.UnlockTexture = CollectiblesSpriteSheet.CreateSprite("husky_unlocked");
                theme.IntroSound = Assets.AddSoundEffect("Audio/Characters/husky_theme", isBackground: false, isRealTime: true);
                theme.LoopSound = Assets.AddSoundEffect("Audio/Characters/husky_loop", isBackground: false, isRealTime: true);
                theme.UnlockSound = Assets.AddSoundEffect("Audio/Characters/husky_unlock", isBackground: false, isRealTime: true);
                theme.WinSound = Assets.AddSoundEffect("Audio/Characters/husky_win", isBackground: false, isRealTime: true);
                theme.ExtraSounds.Add(Assets.AddSoundEffect("Audio/Characters/husky_1", isBackground: false, isRealTime: true));
                theme.BackgroundResourceId = "Backgrounds/background_husky.png";
                theme.AnimationSpriteSheet = new SpriteSheetAnimation("Animations/animation_husky", frameRate: 25);
                theme.Quotes = new[]
                {
                    "Rex set a new big wave world record when he rode a 24-meter wave face.",
                    "Rex invented the Hang Ten + Tail.",
                    "Billabong has named this swim trunk print the Radical Rex.",
                };

                AddCollectibleTheme(theme);
            }

            {
                // One extra sound; the name holds two characters joined by an ampersand, which the
                // upper-casing leaves unchanged.
                var theme = new CollectibleTheme(Collectible.Otters);
                theme.Name = "JUNE & THELMA";
                theme.Quote = "A PERFECT 10!";
                theme.PrimaryTexture = CollectiblesSpriteSheet.CreateSprite("otters_static");
                theme.UnlockTexture = CollectiblesSpriteSheet.CreateSprite("otters_unlocked");
                theme.IntroSound = Assets.AddSoundEffect("Audio/Characters/otters_theme", isBackground: false, isRealTime: true);
                theme.LoopSound = Assets.AddSoundEffect("Audio/Characters/otters_loop", isBackground: false, isRealTime: true);
                theme.UnlockSound = Assets.AddSoundEffect("Audio/Characters/otters_unlock", isBackground: false, isRealTime: true);
                theme.WinSound = Assets.AddSoundEffect("Audio/Characters/otters_win", isBackground: false, isRealTime: true);
                theme.ExtraSounds.Add(Assets.AddSoundEffect("Audio/Characters/otters_1", isBackground: false, isRealTime: true));
                theme.BackgroundResourceId = "Backgrounds/background_otters.png";
                theme.AnimationSpriteSheet = new SpriteSheetAnimation("Animations/animation_otters", frameRate: 30);
                theme.Quotes = new[]
                {
                    "June and Thelma hold hands while sleeping so they don't drift apart.",
                    "June  and Thelma can perform choreograph routines underwater for up to 8 minutes.",
                    "While June and Thelma do not need the swimming caps, they do consider style a necessity.",
                };

                AddCollectibleTheme(theme);
            }

            {
                // One extra sound and a two-sheet animation.
                var theme = new CollectibleTheme(Collectible.Orangutan);
                theme.Name = "MARCEL";
                theme.Quote = "MAGNIFIQUE!";
                theme.PrimaryTexture = CollectiblesSpriteSheet.CreateSprite("orangutan_static");
                theme.UnlockTexture = CollectiblesSpriteSheet.CreateSprite("orangutan_unlocked");
                theme.IntroSound = Assets.AddSoundEffect("Audio/Characters/orangutan_theme", isBackground: false, isRealTime: true);
                theme.LoopSound = Assets.AddSoundEffect("Audio/Characters/orangutan_loop", isBackground: false, isRealTime: true);
                theme.UnlockSound = Assets.AddSoundEffect("Audio/Characters/orangutan_unlock", isBackground: false, isRealTime: true);
                theme.WinSound = Assets.AddSoundEffect("Audio/Characters/orangutan_win", isBackground: false, isRealTime: true);
                theme.ExtraSounds.Add(Assets.AddSoundEffect("Audio/Characters/orangutan_1", isBackground: false, isRealTime: true));
                theme.BackgroundResourceId = "Backgrounds/background_orangutan.png";
                theme.AnimationSpriteSheet = new SpriteSheetAnimation(new string[]
                {
                    "Animations/animation_orangutan_0",
                    "Animations/animation_orangutan_1",
                }, frameRate: 30);
                theme.Quotes = new[]
                {
                    "Marcel graduated from the prestigious balloon craft program at the Sorbonne.",
                    "Marcel once recreated the Arc de Triomphe entirely of balloons.",
                    "The sculptures of Jeff Koons were based on the balloons of Marcel.",
                };

                AddCollectibleTheme(theme);
            }

            {
                // Mythical stage: flagged IsMythical, uses the same sprite name for both primary
                // and unlock textures, and has no win sound and no quotes, so AddCollectibleTheme
                // skips its upper-casing loop for this theme.
                var theme = new CollectibleTheme(Collectible.Nessie1);
                theme.IsMythical = true;
                theme.Name = "A SMALL SHIP";
                theme.Quote = "LEGENDARY!";
                theme.PrimaryTexture = CollectiblesSpriteSheet.CreateSprite("nessie1");
                theme.UnlockTexture = CollectiblesSpriteSheet.CreateSprite("nessie1");
                theme.IntroSound = Assets.AddSoundEffect("Audio/Characters/nessie1_theme", isBackground: false, isRealTime: true);
                // Nessie stages 1 to 3 share these markers: 96218 samples, about 2.18 seconds, and
                // 865964, about 19.64 seconds.
                theme.LoopSound = Assets.AddSoundEffect("Audio/Characters/nessie1_loop", intro: new AudioMarker { Sample = 96218, SampleRate = 44100 }, loop: new AudioMarker { Sample = 865964, SampleRate = 44100 }, isRealTime: true);
                theme.UnlockSound = Assets.AddSoundEffect("Audio/Characters/nessie1_unlock", isBackground: false, isRealTime: true);
                // All four Nessie themes point at the same background id.
                theme.BackgroundResourceId = "Backgrounds/background_nessie.png";
                theme.AnimationSpriteSheet = new SpriteSheetAnimation("Animations/animation_nessie1", frameRate: 30);

                AddCollectibleTheme(theme);
            }

            {
                var theme = new CollectibleTheme(Collectible.Nessie2);
                theme.IsMythical = true;
                theme.Name = "A LOCH BAIRN";
                theme.Quote = "LEGENDARY!";
                theme.PrimaryTexture = CollectiblesSpriteSheet.CreateSprite("nessie2");
                theme.UnlockTexture = CollectiblesSpriteSheet.CreateSprite("nessie2");
                theme.IntroSound = Assets.AddSoundEffect("Audio/Characters/nessie2_theme", isBackground: false, isRealTime: true);
                theme.LoopSound = Assets.AddSoundEffect("Audio/Characters/nessie2_loop", intro: new AudioMarker { Sample = 96218, SampleRate = 44100 }, loop: new AudioMarker { Sample = 865964, SampleRate = 44100 }, isRealTime: true);
                theme.UnlockSound = Assets.AddSoundEffect("Audio/Characters/nessie2_unlock", isBackground: false, isRealTime: true);
                theme.BackgroundResourceId = "Backgrounds/background_nessie.png";
                theme.AnimationSpriteSheet = new SpriteSheetAnimation("Animations/animation_nessie2", frameRate: 30);

                AddCollectibleTheme(theme);
            }

            {
                var theme = new CollectibleTheme(Collectible.Nessie3);
                theme.IsMythical = true;
                theme.Name = "A LOCH LASS";
                theme.Quote = "LEGENDARY!";
                theme.PrimaryTexture = CollectiblesSpriteSheet.CreateSprite("nessie3");
                theme.UnlockTexture = CollectiblesSpriteSheet.CreateSprite("nessie3");
                theme.IntroSound = Assets.AddSoundEffect("Audio/Characters/nessie3_theme", isBackground: false, isRealTime: true);
                theme.LoopSound = Assets.AddSoundEffect("Audio/Characters/nessie3_loop", intro: new AudioMarker { Sample = 96218, SampleRate = 44100 }, loop: new AudioMarker { Sample = 865964, SampleRate = 44100 }, isRealTime: true);
                theme.UnlockSound = Assets.AddSoundEffect("Audio/Characters/nessie3_unlock", isBackground: false, isRealTime: true);
                theme.BackgroundResourceId = "Backgrounds/background_nessie.png";
                theme.AnimationSpriteSheet = new SpriteSheetAnimation("Animations/animation_nessie3", frameRate: 30);

                AddCollectibleTheme(theme);
            }

            {
                // Final form of the series: unlike the three stages it has a win sound,
                // IsLoopedAudio set to false and a two-sheet animation, but still no quotes.
                var theme = new CollectibleTheme(Collectible.Nessie);
                theme.IsMythical = true;
                theme.Name = "NESSIE";
                theme.Quote = "LEGENDARY!";
                theme.PrimaryTexture = CollectiblesSpriteSheet.CreateSprite("nessie");
                theme.UnlockTexture = CollectiblesSpriteSheet.CreateSprite("nessie");
                theme.IntroSound = Assets.AddSoundEffect("Audio/Characters/nessie_theme", isBackground: false, isRealTime: true);
                theme.LoopSound = Assets.AddSoundEffect("Audio/Characters/nessie_loop", isBackground: false, isRealTime: true);
                // IsLoopedAudio is set to false only on the final mythical forms and the trophy;
                // every other theme keeps the CollectibleTheme default.
                theme.IsLoopedAudio = false;
                theme.UnlockSound = Assets.AddSoundEffect("Audio/Characters/nessie_unlock", isBackground: false, isRealTime: true);
                theme.WinSound = Assets.AddSoundEffect("Audio/Characters/nessie_win", isBackground: false, isRealTime: true);
                theme.BackgroundResourceId = "Backgrounds/background_nessie.png";
                theme.AnimationSpriteSheet = new SpriteSheetAnimation(new string[]
                {
                    "Animations/animation_nessie_0",
                    "Animations/animation_nessie_1",
                }, frameRate: 30);

                AddCollectibleTheme(theme);
            }

            // Object-initializer form: the constructor runs first, then each property is assigned,
            // the same effect as the statement blocks used elsewhere.
            AddCollectibleTheme(new CollectibleTheme(Collectible.MythicDragon1)
            {
                IsMythical = true,
                Name = "A LARGE EGG",
                Quote = "MYTHIC!",
                PrimaryTexture = CollectiblesSpriteSheet.CreateSprite("mythicdragon1"),
                UnlockTexture = CollectiblesSpriteSheet.CreateSprite("mythicdragon1"),
                IntroSound = Assets.AddSoundEffect("Audio/Characters/mythicdragon1_theme", isBackground: false, isRealTime: true),
                LoopSound = Assets.AddSoundEffect("Audio/Characters/mythicdragon1_loop", isBackground: false, isRealTime: true),
                UnlockSound = Assets.AddSoundEffect("Audio/Characters/mythicdragon1_unlock", isBackground: false, isRealTime: true),
                BackgroundResourceId = "Backgrounds/background_mythicdragon.png",
                AnimationSpriteSheet = new SpriteSheetAnimation("Animations/animation_mythicdragon1", frameRate: 30)
            });

            // Second dragon stage in the same initializer form; no win sound and no quotes.
            AddCollectibleTheme(new CollectibleTheme(Collectible.MythicDragon2)
            {
                IsMythical = true,
                Name = "A DRAGON HATCHLING",
                Quote = "MYTHIC!",
                PrimaryTexture = CollectiblesSpriteSheet.CreateSprite("mythicdragon2"),
                UnlockTexture = CollectiblesSpriteSheet.CreateSprite("mythicdragon2"),
                IntroSound = Assets.AddSoundEffect("Audio/Characters/mythicdragon2_theme", isBackground: false, isRealTime: true),
                LoopSound = Assets.AddSoundEffect("Audio/Characters/mythicdragon2_loop", isBackground: false, isRealTime: true),
                UnlockSound = Assets.AddSoundEffect("Audio/Characters/mythicdragon2_unlock", isBackground: false, isRealTime: true),
                BackgroundResourceId = "Backgrounds/background_mythicdragon.png",
                AnimationSpriteSheet = new SpriteSheetAnimation("Animations/animation_mythicdragon2", frameRate: 30)
            });

            // Third dragon stage; its animation runs at 25 frames per second, unlike the first two
            // stages.
            AddCollectibleTheme(new CollectibleTheme(Collectible.MythicDragon3)
            {
                IsMythical = true,
                Name = "A FLETCHLING DRAGON",
                Quote = "MYTHIC!",
                PrimaryTexture = CollectiblesSpriteSheet.CreateSprite("mythicdragon3"),
                UnlockTexture = CollectiblesSpriteSheet.CreateSprite("mythicdragon3"),
                IntroSound = Assets.AddSoundEffect("Audio/Characters/mythicdragon3_theme", isBackground: false, isRealTime: true),
                LoopSound = Assets.AddSoundEffect("Audio/Characters/mythicdragon3_loop", isBackground: false, isRealTime: true),
                UnlockSound = Assets.AddSoundEffect("Audio/Characters/mythicdragon3_unlock", isBackground: false, isRealTime: true),
                BackgroundResourceId = "Backgrounds/background_mythicdragon.png",
                AnimationSpriteSheet = new SpriteSheetAnimation("Animations/animation_mythicdragon3", frameRate: 25)
            });

            {
                // Final dragon form, back in statement form, with a win sound, IsLoopedAudio false
                // and a two-sheet animation.
                var theme = new CollectibleTheme(Collectible.MythicDragon);
                theme.IsMythical = true;
                theme.Name = "ROSALIND";
                theme.Quote = "MYTHIC!";
                theme.PrimaryTexture = CollectiblesSpriteSheet.CreateSprite("mythicdragon");
                theme.UnlockTexture = CollectiblesSpriteSheet.CreateSprite("mythicdragon");
                theme.IntroSound = Assets.AddSoundEffect("Audio/Characters/mythicdragon_theme", isBackground: false, isRealTime: true);
                theme.LoopSound = Assets.AddSoundEffect("Audio/Characters/mythicdragon_loop", isBackground: false, isRealTime: true);
                theme.IsLoopedAudio = false;
                theme.UnlockSound = Assets.AddSoundEffect("Audio/Characters/mythicdragon_unlock", isBackground: false, isRealTime: true);
                theme.WinSound = Assets.AddSoundEffect("Audio/Characters/mythicdragon_win", isBackground: false, isRealTime: true);
                theme.BackgroundResourceId = "Backgrounds/background_mythicdragon.png";
                theme.AnimationSpriteSheet = new SpriteSheetAnimation(new string[]
                {
                    "Animations/animation_mythicdragon_0",
                    "Animations/animation_mythicdragon_1",
                }, frameRate: 30);

                AddCollectibleTheme(theme);
            }

            {
                // First pegasus stage: mythical, no win sound, no quotes, and a marked loop.
                var theme = new CollectibleTheme(Collectible.Pegasus1);
                theme.IsMythical = true;
                theme.Name = "A FOUNTAIN";
                theme.Quote = "GLORIOUS!";
                theme.PrimaryTexture = CollectiblesSpriteSheet.CreateSprite("pegasus1");
                theme.UnlockTexture = CollectiblesSpriteSheet.CreateSprite("pegasus1");
                theme.IntroSound = Assets.AddSoundEffect("Audio/Characters/pegasus1_theme", isBackground: false, isRealTime: true);
                // Pegasus stages 1 to 3 share these markers: 88200 samples, exactly 2 seconds, and
                // 793800, exactly 18 seconds.
                theme.LoopSound = Assets.AddSoundEffect("Audio/Characters/pegasus1_loop", intro: new AudioMarker { Sample = 88200, SampleRate = 44100 }, loop: new AudioMarker { Sample = 793800, SampleRate = 44100 }, isRealTime: true);
                theme.UnlockSound = Assets.AddSoundEffect("Audio/Characters/pegasus1_unlock", isBackground: false, isRealTime: true);
                theme.BackgroundResourceId = "Backgrounds/background_pegasus.png";
                theme.AnimationSpriteSheet = new SpriteSheetAnimation("Animations/animation_pegasus1", frameRate: 30);

                AddCollectibleTheme(theme);
            }

            {
                // Second pegasus stage, identical in shape to the first apart from its own sprite,
                // sounds and animation.
                var theme = new CollectibleTheme(Collectible.Pegasus2);
                theme.IsMythical = true;
                theme.Name = "A PEGASUS FOAL";
                theme.Quote = "GLORIOUS!";
                theme.PrimaryTexture = CollectiblesSpriteSheet.CreateSprite("pegasus2");
                theme.UnlockTexture = CollectiblesSpriteSheet.CreateSprite("pegasus2");
                theme.IntroSound = Assets.AddSoundEffect("Audio/Characters/pegasus2_theme", isBackground: false, isRealTime: true);
                theme.LoopSound = Assets.AddSoundEffect("Audio/Characters/pegasus2_loop", intro: new AudioMarker { Sample = 88200, SampleRate = 44100 }, loop: new AudioMarker { Sample = 793800, SampleRate = 44100 }, isRealTime: true);
                theme.UnlockSound = Assets.AddSoundEffect("Audio/Characters/pegasus2_unlock", isBackground: false, isRealTime: true);
                theme.BackgroundResourceId = "Backgrounds/background_pegasus.png";
                theme.AnimationSpriteSheet = new SpriteSheetAnimation("Animations/animation_pegasus2", frameRate: 30);

                AddCollectibleTheme(theme);
            }

            {
                // Third pegasus stage, same shape and markers as the first two.
                var theme = new CollectibleTheme(Collectible.Pegasus3);
                theme.IsMythical = true;
                theme.Name = "A PEGASUS FILLY";
                theme.Quote = "GLORIOUS!";
                theme.PrimaryTexture = CollectiblesSpriteSheet.CreateSprite("pegasus3");
                theme.UnlockTexture = CollectiblesSpriteSheet.CreateSprite("pegasus3");
                theme.IntroSound = Assets.AddSoundEffect("Audio/Characters/pegasus3_theme", isBackground: false, isRealTime: true);
                theme.LoopSound = Assets.AddSoundEffect("Audio/Characters/pegasus3_loop", intro: new AudioMarker { Sample = 88200, SampleRate = 44100 }, loop: new AudioMarker { Sample = 793800, SampleRate = 44100 }, isRealTime: true);
                theme.UnlockSound = Assets.AddSoundEffect("Audio/Characters/pegasus3_unlock", isBackground: false, isRealTime: true);
                theme.BackgroundResourceId = "Backgrounds/background_pegasus.png";
                theme.AnimationSpriteSheet = new SpriteSheetAnimation("Animations/animation_pegasus3", frameRate: 30);

                AddCollectibleTheme(theme);
            }

            {
                // Final pegasus form with a win sound, IsLoopedAudio false and a two-sheet
                // animation.
                var theme = new CollectibleTheme(Collectible.Pegasus);
                theme.IsMythical = true;
                theme.Name = "GLORIEL";
                theme.Quote = "GLORIOUS!";
                theme.PrimaryTexture = CollectiblesSpriteSheet.CreateSprite("pegasus");
                theme.UnlockTexture = CollectiblesSpriteSheet.CreateSprite("pegasus");
                theme.IntroSound = Assets.AddSoundEffect("Audio/Characters/pegasus_theme", isBackground: false, isRealTime: true);
                theme.LoopSound = Assets.AddSoundEffect("Audio/Characters/pegasus_loop", isBackground: false, isRealTime: true);
                theme.IsLoopedAudio = false;
                theme.UnlockSound = Assets.AddSoundEffect("Audio/Characters/pegasus_unlock", isBackground: false, isRealTime: true);
                theme.WinSound = Assets.AddSoundEffect("Audio/Characters/pegasus_win", isBackground: false, isRealTime: true);
                theme.BackgroundResourceId = "Backgrounds/background_pegasus.png";
                theme.AnimationSpriteSheet = new SpriteSheetAnimation(new string[]
                {
                    "Animations/animation_pegasus_0",
                    "Animations/animation_pegasus_1",
                }, frameRate: 30);

                AddCollectibleTheme(theme);
            }

            {
                // First lloodle stage; the unlock sound is assigned before the intro sound here.
                var theme = new CollectibleTheme(Collectible.Lloodle1);
                theme.IsMythical = true;
                theme.Name = "A FLUFFY CLOUD";
                theme.Quote = "IDYLLIC!";
                theme.PrimaryTexture = CollectiblesSpriteSheet.CreateSprite("lloodle1");
                theme.UnlockTexture = CollectiblesSpriteSheet.CreateSprite("lloodle1");
                theme.UnlockSound = Assets.AddSoundEffect("Audio/Characters/lloodle1_unlock", isBackground: false, isRealTime: true);
                theme.IntroSound = Assets.AddSoundEffect("Audio/Characters/lloodle1_theme", isBackground: false, isRealTime: true);
                // Lloodle stages 1 to 3 share these markers: 100800 samples, about 2.29 seconds,
                // and 907200, about 20.57 seconds.
                theme.LoopSound = Assets.AddSoundEffect("Audio/Characters/lloodle1_loop", intro: new AudioMarker { Sample = 100800, SampleRate = 44100 }, loop: new AudioMarker { Sample = 907200, SampleRate = 44100 }, isRealTime: true);
                theme.BackgroundResourceId = "Backgrounds/background_lloodle.png";
                theme.AnimationSpriteSheet = new SpriteSheetAnimation("Animations/animation_lloodle1", frameRate: 30);

                AddCollectibleTheme(theme);
            }

            {
                // Second lloodle stage, same shape and markers as the first.
                var theme = new CollectibleTheme(Collectible.Lloodle2);
                theme.IsMythical = true;
                theme.Name = "A LLOODLE KIT";
                theme.Quote = "IDYLLIC!";
                theme.PrimaryTexture = CollectiblesSpriteSheet.CreateSprite("lloodle2");
                theme.UnlockTexture = CollectiblesSpriteSheet.CreateSprite("lloodle2");
                theme.UnlockSound = Assets.AddSoundEffect("Audio/Characters/lloodle2_unlock", isBackground: false, isRealTime: true);
                theme.IntroSound = Assets.AddSoundEffect("Audio/Characters/lloodle2_theme", isBackground: false, isRealTime: true);
                theme.LoopSound = Assets.AddSoundEffect("Audio/Characters/lloodle2_loop", intro: new AudioMarker { Sample = 100800, SampleRate = 44100 }, loop: new AudioMarker { Sample = 907200, SampleRate = 44100 }, isRealTime: true);
                theme.BackgroundResourceId = "Backgrounds/background_lloodle.png";
                theme.AnimationSpriteSheet = new SpriteSheetAnimation("Animations/animation_lloodle2", frameRate: 30);

                AddCollectibleTheme(theme);
            }

            {
                // Third lloodle stage, same shape and markers as the first two.
                var theme = new CollectibleTheme(Collectible.Lloodle3);
                theme.IsMythical = true;
                theme.Name = "A LLOODLE YEARLING";
                theme.Quote = "IDYLLIC!";
                theme.PrimaryTexture = CollectiblesSpriteSheet.CreateSprite("lloodle3");
                theme.UnlockTexture = CollectiblesSpriteSheet.CreateSprite("lloodle3");
                theme.UnlockSound = Assets.AddSoundEffect("Audio/Characters/lloodle3_unlock", isBackground: false, isRealTime: true);
                theme.IntroSound = Assets.AddSoundEffect("Audio/Characters/lloodle3_theme", isBackground: false, isRealTime: true);
                theme.LoopSound = Assets.AddSoundEffect("Audio/Characters/lloodle3_loop", intro: new AudioMarker { Sample = 100800, SampleRate = 44100 }, loop: new AudioMarker { Sample = 907200, SampleRate = 44100 }, isRealTime: true);
                theme.BackgroundResourceId = "Backgrounds/background_lloodle.png";
                theme.AnimationSpriteSheet = new SpriteSheetAnimation("Animations/animation_lloodle3", frameRate: 30);

                AddCollectibleTheme(theme);
            }

            // Final lloodle form in initializer form; like the other final forms it sets
            // IsLoopedAudio to false and has a win sound, but its animation uses one sheet.
            AddCollectibleTheme(new CollectibleTheme(Collectible.Lloodle)
            {
                IsMythical = true,
                Name = "LLEWYN",
                Quote = "IDYLLIC!",
                PrimaryTexture = CollectiblesSpriteSheet.CreateSprite("lloodle"),
                UnlockTexture = CollectiblesSpriteSheet.CreateSprite("lloodle"),
                IntroSound = Assets.AddSoundEffect("Audio/Characters/lloodle_theme", isBackground: false, isRealTime: true),
                LoopSound = Assets.AddSoundEffect("Audio/Characters/lloodle_loop", isBackground: false, isRealTime: true),
                IsLoopedAudio = false,
                UnlockSound = Assets.AddSoundEffect("Audio/Characters/lloodle_unlock", isBackground: false, isRealTime: true),
                WinSound = Assets.AddSoundEffect("Audio/Characters/lloodle_win", isBackground: false, isRealTime: true),
                BackgroundResourceId = "Backgrounds/background_lloodle.png",
                AnimationSpriteSheet = new SpriteSheetAnimation("Animations/animation_lloodle", frameRate: 30)
            });

            {
                // First phoenix stage: mythical, no win sound, no quotes, marked loop.
                var theme = new CollectibleTheme(Collectible.Phoenix1);
                theme.IsMythical = true;
                theme.Name = "FLAMING ASHES";
                theme.Quote = "EPIC!";
                theme.PrimaryTexture = CollectiblesSpriteSheet.CreateSprite("phoenix1");
                theme.UnlockTexture = CollectiblesSpriteSheet.CreateSprite("phoenix1");
                theme.IntroSound = Assets.AddSoundEffect("Audio/Characters/phoenix1_theme", isBackground: false, isRealTime: true);
                // Phoenix stages 1 to 3 share these markers: 151200 samples, about 3.43 seconds,
                // and 756000, about 17.14 seconds.
                theme.LoopSound = Assets.AddSoundEffect("Audio/Characters/phoenix1_loop", intro: new AudioMarker { Sample = 151200, SampleRate = 44100 }, loop: new AudioMarker { Sample = 756000, SampleRate = 44100 }, isRealTime: true);
                theme.UnlockSound = Assets.AddSoundEffect("Audio/Characters/phoenix1_unlock", isBackground: false, isRealTime: true);
                theme.BackgroundResourceId = "Backgrounds/background_phoenix.png";
                theme.AnimationSpriteSheet = new SpriteSheetAnimation("Animations/animation_phoenix1", frameRate: 30);

                AddCollectibleTheme(theme);
            }

            {
                // Second phoenix stage, same shape and markers as the first.
                var theme = new CollectibleTheme(Collectible.Phoenix2);
                theme.IsMythical = true;
                theme.Name = "A PHOENIX NESTLING";
                theme.Quote = "EPIC!";
                theme.PrimaryTexture = CollectiblesSpriteSheet.CreateSprite("phoenix2");
                theme.UnlockTexture = CollectiblesSpriteSheet.CreateSprite("phoenix2");
                theme.IntroSound = Assets.AddSoundEffect("Audio/Characters/phoenix2_theme", isBackground: false, isRealTime: true);
                theme.LoopSound = Assets.AddSoundEffect("Audio/Characters/phoenix2_loop", intro: new AudioMarker { Sample = 151200, SampleRate = 44100 }, loop: new AudioMarker { Sample = 756000, SampleRate = 44100 }, isRealTime: true);
                theme.UnlockSound = Assets.AddSoundEffect("Audio/Characters/phoenix2_unlock", isBackground: false, isRealTime: true);
                theme.BackgroundResourceId = "Backgrounds/background_phoenix.png";
                theme.AnimationSpriteSheet = new SpriteSheetAnimation("Animations/animation_phoenix2", frameRate: 30);

                AddCollectibleTheme(theme);
            }

            {
                // Third phoenix stage, same shape and markers as the first two.
                var theme = new CollectibleTheme(Collectible.Phoenix3);
                theme.IsMythical = true;
                theme.Name = "A FLEDGLING PHOENIX";
                theme.Quote = "EPIC!";
                theme.PrimaryTexture = CollectiblesSpriteSheet.CreateSprite("phoenix3");
                theme.UnlockTexture = CollectiblesSpriteSheet.CreateSprite("phoenix3");
                theme.IntroSound = Assets.AddSoundEffect("Audio/Characters/phoenix3_theme", isBackground: false, isRealTime: true);
                theme.LoopSound = Assets.AddSoundEffect("Audio/Characters/phoenix3_loop", intro: new AudioMarker { Sample = 151200, SampleRate = 44100 }, loop: new AudioMarker { Sample = 756000, SampleRate = 44100 }, isRealTime: true);
                theme.UnlockSound = Assets.AddSoundEffect("Audio/Characters/phoenix3_unlock", isBackground: false, isRealTime: true);
                theme.BackgroundResourceId = "Backgrounds/background_phoenix.png";
                theme.AnimationSpriteSheet = new SpriteSheetAnimation("Animations/animation_phoenix3", frameRate: 30);

                AddCollectibleTheme(theme);
            }

            {
                // Final phoenix form with a win sound, IsLoopedAudio false and a two-sheet
                // animation.
                var theme = new CollectibleTheme(Collectible.Phoenix);
                theme.IsMythical = true;
                theme.Name = "RUBICON";
                theme.Quote = "EPIC!";
                theme.PrimaryTexture = CollectiblesSpriteSheet.CreateSprite("phoenix");
                theme.UnlockTexture = CollectiblesSpriteSheet.CreateSprite("phoenix");
                theme.IntroSound = Assets.AddSoundEffect("Audio/Characters/phoenix_theme", isBackground: false, isRealTime: true);
                theme.LoopSound = Assets.AddSoundEffect("Audio/Characters/phoenix_loop", isBackground: false, isRealTime: true);
                theme.IsLoopedAudio = false;
                theme.UnlockSound = Assets.AddSoundEffect("Audio/Characters/phoenix_unlock", isBackground: false, isRealTime: true);
                theme.WinSound = Assets.AddSoundEffect("Audio/Characters/phoenix_win", isBackground: false, isRealTime: true);
                theme.BackgroundResourceId = "Backgrounds/background_phoenix.png";
                theme.AnimationSpriteSheet = new SpriteSheetAnimation(new string[]
                {
                    "Animations/animation_phoenix_0",
                    "Animations/animation_phoenix_1",
                }, frameRate: 30);

                AddCollectibleTheme(theme);
            }

            {
                // Not marked mythical, has no unlock or win sound, and reuses the phoenix
                // background. Its animation spans three sheets and uses the positional overload
                // with a third argument, 254, which is passed only here.
                var theme = new CollectibleTheme(Collectible.FinalTrophy);
                theme.Name = "TROPHY";
                theme.Quote = "GAME OVER";
                theme.PrimaryTexture = CollectiblesSpriteSheet.CreateSprite("final_trophy");
                theme.UnlockTexture = CollectiblesSpriteSheet.CreateSprite("final_trophy");
                theme.IntroSound = Assets.AddSoundEffect("Audio/Characters/final_theme", isBackground: false, isRealTime: true);
                theme.LoopSound = Assets.AddSoundEffect("Audio/Characters/final_loop", isBackground: false, isRealTime: true);
                theme.IsLoopedAudio = false;
                theme.BackgroundResourceId = "Backgrounds/background_phoenix.png";
                theme.AnimationSpriteSheet = new SpriteSheetAnimation(new string[]
                {
                    "Animations/animation_trophy_0",
                    "Animations/animation_trophy_1",
                    "Animations/animation_trophy_2"
                }, 30, 254);

                AddCollectibleTheme(theme);
            }

            // Board-item themes carry only the two textures: no name, quote, sounds, animation or
            // background, so reading those properties for these ids returns whatever
            // CollectibleTheme leaves unset.
            AddCollectibleTheme(new CollectibleTheme(Collectible.Coin)
            {
                PrimaryTexture = CollectiblesSpriteSheet.CreateSprite("item_coin"),
                UnlockTexture = CollectiblesSpriteSheet.CreateSprite("item_coin"),
            });

            AddCollectibleTheme(new CollectibleTheme(Collectible.Sink)
            {
                PrimaryTexture = CollectiblesSpriteSheet.CreateSprite("item_sink"),
                UnlockTexture = CollectiblesSpriteSheet.CreateSprite("item_sink"),
            });

            AddCollectibleTheme(new CollectibleTheme(Collectible.Wildcard)
            {
                PrimaryTexture = CollectiblesSpriteSheet.CreateSprite("item_wild"),
                UnlockTexture = CollectiblesSpriteSheet.CreateSprite("item_wild"),
            });

            AddCollectibleTheme(new CollectibleTheme(Collectible.Collect)
            {
                PrimaryTexture = CollectiblesSpriteSheet.CreateSprite("item_collect"),
                UnlockTexture = CollectiblesSpriteSheet.CreateSprite("item_collect"),
            });

            // Uses the same item_hint sprite name as HintItemTexture above, but as a separate
            // sprite object.
            AddCollectibleTheme(new CollectibleTheme(Collectible.Hint)
            {
                PrimaryTexture = CollectiblesSpriteSheet.CreateSprite("item_hint"),
                UnlockTexture = CollectiblesSpriteSheet.CreateSprite("item_hint"),
            });

            // Must follow the DeckThemes assignments above: applies the stored deck index, with
            // SetDeckTheme's fallback for out-of-range values.
            SetDeckTheme(Settings.Instance.DeckTheme);
            // From here on, changes to Settings.Instance.DeckTheme re-select the deck theme
            // through Settings_PropertyChanged.
            Settings.Instance.PropertyChanged += Settings_PropertyChanged;
        }

        /// <summary>
        /// Upper-cases each quote with invariant culture rules, so the result does not depend on
        /// the device language (a Turkish culture, for instance, would turn i into dotted İ), then
        /// stores the theme under its id. Themes with null Quotes skip the loop, and an empty array
        /// loops zero times. Quote and Name are not touched, so their literals already carry the
        /// casing they are shown with.
        /// </summary>
        private void AddCollectibleTheme(CollectibleTheme collectibleTheme)
        {
            if (collectibleTheme.Quotes != null)
            {
                for (Int32 i = 0; i < collectibleTheme.Quotes.Length; i++)
                {
                    // Writes back into the array the theme holds, so the array passed in is
                    // changed too and no mixed-case copy remains.
                    collectibleTheme.Quotes[i] = collectibleTheme.Quotes[i].ToUpperInvariant();
                }
            }
            // Dictionary.Add throws ArgumentException for an id already present, so each
            // collectible can be added only once per fill of the table.
            CollectibleThemes.Add(collectibleTheme.CollectibleId, collectibleTheme);
        }

        /// <summary>
        /// Reacts only to a change notification whose PropertyName is exactly "DeckTheme"; the new
        /// index is read back from Settings.Instance rather than from the event, and SetDeckTheme
        /// sends out-of-range values to the first theme.
        /// </summary>
        private void Settings_PropertyChanged(Object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "DeckTheme")
            {
                SetDeckTheme(Settings.Instance.DeckTheme);
            }
        }

        /// <summary>
        /// Vertical-only step of 40 units; x is zero, and the field is readonly, so callers cannot
        /// replace it.
        /// </summary>
        public readonly Vector2 SmallScrollIncrement = new Vector2(0, 40);

        /// <summary>
        /// Palette fields written by SetMode; until it first runs they hold default(Color), which
        /// is transparent black (0,0,0,0). They are public and writable, so a caller's change
        /// survives only until the next SetMode.
        /// </summary>
        public Color NormalTextColor;
        public Color DialogTextColor;
        public Color SubtleTextColor;
        public Color AccentColor;
        public Color AccentColor2;
        public Color ImageTintColor;
        public Color SilverStarColor;
        public Color GoldStarColor;
        public Color ControlBackgroundColor;
        public Color DialogBackgroundColor;
        public Color MenuBackgroundColor;
        public Color SceneBackgroundColor;
        /// <summary>
        /// The three counter colors are set to the same values in both modes.
        /// </summary>
        public Color CounterForegroundColor;
        public Color CounterBackgroundColor;
        public Color DimmedCounterBackgroundColor;

        /// <summary>
        /// Shared font effect; BaseFont and every scaled font depend on the instance created from
        /// it in Initialize.
        /// </summary>
        public BitmapFontEffectAsset MsdfEffect;
        /// <summary>
        /// Private base font; only the scaled copies below are exposed.
        /// </summary>
        private BitmapFontAsset BaseFont;
        public BitmapFontAsset XSmallFont;
        public BitmapFontAsset SmallFont;
        public BitmapFontAsset MediumFont;
        public BitmapFontAsset NormalFont;
        public BitmapFontAsset LargeFont;
        public BitmapFontAsset XLargeFont;
        public BitmapFontAsset TitleFont;
        public BitmapFontAsset CardFont;
        public BitmapFontAsset PriceFont;

        public TextureAsset TouchPointTexture;
        public TextureAsset StartBackgroundTexture;
        public TextureAsset StartParallaxTexture;
        public TextureAsset TitleLogoTexture;

        /// <summary>
        /// Main UI sprite sheet, private because only the sprites cut from it are handed out.
        /// </summary>
        private SpriteSheet SpriteSheet;

        public TextureAsset BackButtonTexture;
        public TextureAsset UndoButtonTexture;
        public TextureAsset MenuButtonTexture;
        public TextureAsset ShareButtonTexture;

        public TextureAsset GoalCardShadowTexture;
        public TextureAsset GoalCardBackgroundTexture;
        public TextureAsset GoalCardFrameTexture;

        public TextureAsset MoveIndicatorTexture;
        public TextureAsset FlipViewIndicatorTexture;
        public TextureAsset FlipViewUnselectedIndicatorTexture;
        public TextureAsset FlipViewPreviousTexture;
        public TextureAsset FlipViewNextTexture;

        public TextureAsset ShardParticleTexture;
        public TextureAsset SparkleParticleTexture;
        public TextureAsset StarParticleTexture;

        public TextureAsset CircleEdgeTexture;

        public TextureAsset FingerUpTexture;
        public TextureAsset FingerDownTexture;
        public TextureAsset FingerTapTexture;
        public TextureAsset GoalCircleTexture;
        public TextureAsset CardBackTexture;
        public TextureAsset ArrowTexture;

        /// <summary>
        /// Nine-slice draw info rather than a plain texture; its 20-pixel insets are chosen in
        /// Initialize.
        /// </summary>
        public Scale9TextureDrawInfo RoundedBoxTexture;

        public TextureAsset HelpButtonTexture;
        public TextureAsset SkipGameIconTexture;
        public TextureAsset RestartGameIconTexture;
        public TextureAsset QuitGameIconTexture;
        public TextureAsset LightModeButtonTexture;
        public TextureAsset DarkModeButtonTexture;
        public TextureAsset SoundOnButtonTexture;
        public TextureAsset SoundOffButtonTexture;
        public TextureAsset StoreButtonTexture;
        public TextureAsset StarEmptyTexture;
        public TextureAsset StarCompleteTexture;
        public TextureAsset StarProgressTexture;

        public TextureAsset Match2Texture;
        public TextureAsset Match3Texture;
        public TextureAsset Match4Texture;

        public TextureAsset SuitDiamondsTexture;
        public TextureAsset SuitSpadesTexture;
        public TextureAsset SuitHeartsTexture;
        public TextureAsset SuitClubsTexture;

        public TextureAsset GameTypeBlindTexture;
        public TextureAsset DealOpenTexture;

        /// <summary>
        /// Scale9TextureAsset, the type CreateScale9Texture returns, unlike the
        /// Scale9TextureDrawInfo fields around it.
        /// </summary>
        public Scale9TextureAsset SectionTopTexture;
        public Scale9TextureAsset SectionBottomTexture;
        public Scale9TextureAsset SectionMiddleTexture;

        public TextureAsset CollectPowerUpButtonTexture;
        public TextureAsset SwapPowerUpButtonTexture;
        public TextureAsset ShufflePowerUpButtonTexture;
        public TextureAsset WildPowerUpButtonTexture;
        public TextureAsset SinkPowerUpButtonTexture;
        public TextureAsset CoinTexture;
        public TextureAsset LargeCoinTexture;

        public Scale9TextureDrawInfo ProgressOutlineTexture;
        public Scale9TextureDrawInfo ProgressFillTexture;

        public TextureAsset RoundButtonTexture;
        public TextureAsset CounterBackgroundTexture;

        /// <summary>
        /// Full button background and its four halves; the halves are cut from the full sprite's
        /// rectangle with fixed 130 and 65 pixel sizes in Initialize.
        /// </summary>
        public Scale9TextureDrawInfo ButtonBackgroundTexture;
        public Scale9TextureDrawInfo ButtonBackgroundTopTexture;
        public Scale9TextureDrawInfo ButtonBackgroundBottomTexture;
        public Scale9TextureDrawInfo ButtonBackgroundLeftTexture;
        public Scale9TextureDrawInfo ButtonBackgroundRightTexture;

        public TextureAsset ProgressArcTexture;
        public TextureAsset RewardedAdTexture;

        /// <summary>
        /// Seven slots indexed like System.DayOfWeek, Sunday at 0; all seven are filled by
        /// Initialize.
        /// </summary>
        public TextureAsset[] DailyButtonTextures = new TextureAsset[7];
        public TextureAsset FacebookIconTexture;
        public TextureAsset EmailIconTexture;
        public TextureAsset DiscordIconTexture;
        public TextureAsset RateIconTexture;
        public TextureAsset TwitchIconTexture;
        public TextureAsset YouTubeIconTexture;
        public TextureAsset RedoButtonTexture;
        public TextureAsset DeleteButtonTexture;
        public TextureAsset HintButtonTexture;
        public TextureAsset HintButtonActiveTexture;
        public TextureAsset HintButtonPlayTexture;
        public TextureAsset HintButtonRewindTexture;
        public TextureAsset StatisticsButtonTexture;
        public TextureAsset HistogramPointerTexture;

        public Scale9TextureDrawInfo DialogBackgroundTexture;
        public Scale9TextureDrawInfo DialogBackgroundWithTailTexture;

        /// <summary>
        /// Four slots each, sharing the order 0 hearts, 1 spades, 2 clubs, 3 diamonds; TeamColors
        /// is filled by SetMode, the two texture arrays by Initialize.
        /// </summary>
        public TextureAsset[] TeamIconTextures = new TextureAsset[4];
        public TextureAsset[] TeamSuitTextures = new TextureAsset[4];
        public Color[] TeamColors = new Color[4];

        /// <summary>
        /// Index 0 easy, 1 medium, 2 hard, 3 expert, filled by SetMode.
        /// </summary>
        public Color[] DifficultyColors = new Color[4];

        public TextureAsset TicketTexture;
        public TextureAsset CoinBackgroundTexture;
        public Scale9TextureDrawInfo HorizontalBarTexture;
        public TextureAsset CommunityIconTexture;
        public TextureAsset SettingsIconTexture;
        public TextureAsset CreditsIconTexture;
        public TextureAsset HistoryButtonTexture;
        public TextureAsset GiftIconTexture;
        public TextureAsset RedeemIconTexture;
        public TextureAsset InviteIconTexture;
        public TextureAsset HelpIconTexture;
        public TextureAsset AboutIconTexture;
        public TextureAsset LanguageIconTexture;
        public Scale9TextureAsset TitleBackgroundTexture;
        public TextureAsset PasteIconTexture;
        public TextureAsset LinkIconTexture;
        public TextureAsset GamesIconTexture;
        public TextureAsset DifficultyIconTexture;
        public TextureAsset EasyIconTexture;
        public TextureAsset MediumIconTexture;
        public TextureAsset HardIconTexture;
        public TextureAsset LockIconTexture;
        public TextureAsset FadeOverlayTexture;

        public TextureAsset TrophyButtonTexture;
        public TextureAsset TrophyButtonOverlayTexture;
        public TextureAsset TrophyBadgeTexture;
        public TextureAsset AlertIconTexture;

        /// <summary>
        /// The win sheet is private; only the four sprites cut from it are public.
        /// </summary>
        private TextureAsset WinSpritesheetTexture;
        public TextureAsset WinCircleTexture;
        public TextureAsset WinStageTexture;
        public TextureAsset WinStageBaseTexture;
        public TextureAsset WinLightTexture;

        /// <summary>
        /// This tile sheet is public, unlike the win and store sheets, so callers can reach the
        /// whole texture as well as its sprites.
        /// </summary>
        public TextureAsset TilesSpritesheetTexture;
        public TextureAsset TileCompleteOverlayTexture;
        public TextureAsset TileProgressOverlayTexture;

        public TextureAsset Level1TileTexture;
        public TextureAsset Level2TileTexture;
        public TextureAsset Level3TileTexture;
        public TextureAsset Level4TileTexture;
        public TextureAsset Level5TileTexture;
        public TextureAsset Level6TileTexture;
        public TextureAsset Level7TileTexture;

        public TextureAsset DailyTileTexture;
        public TextureAsset DailyBonusTileTexture;
        public TextureAsset DailyTwosTileTexture;
        public TextureAsset DailyThreesTileTexture;

        public TextureAsset WeeklyTileTexture;

        public TextureAsset JourneyTilesSpritesheetTexture;
        public TextureAsset JourneyTileCompleteOverlayTexture;
        public TextureAsset JourneyTileProgressOverlayTexture;
        /// <summary>
        /// Allocated with ten slots in Initialize and null before that.
        /// </summary>
        public TextureAsset[] JourneyTileTextures;
        private TextureAsset StoreTilesSpritesheetTexture;

        /// <summary>
        /// Keyed by store product id; rebuilt as a new dictionary on each Initialize, so a
        /// reference held from an earlier call stops matching.
        /// </summary>
        public Dictionary<String, TextureAsset> StoreTileTextures;
        public TextureAsset GiftInProgressTileTexture;
        public TextureAsset GiftCompleteTileTexture;

        public SoundEffectAsset IntroMusic;
        public SoundEffectAsset ChallengeWinMusic;
        public SoundEffectAsset ShatterSound;
        public SoundEffectAsset MenuSwipeSound;
        public SoundEffectAsset CardDropSound;
        public SoundEffectAsset CardsFallingSound;
        public SoundEffectAsset CollectItemSound;
        public SoundEffectAsset CollectCoinSound;
        public SoundEffectAsset JackpotIntroSound;
        public SoundEffectAsset PoofSound;

        /// <summary>
        /// Holds five match sounds after Initialize; it is cleared and refilled on each call, so
        /// index positions stay the same.
        /// </summary>
        public List<SoundEffectAsset> MatchSounds = new List<SoundEffectAsset>();

        /// <summary>
        /// Created in Initialize; LoadContent, UnloadContent and OnLocaleChanged all dereference
        /// it.
        /// </summary>
        private VoiceOverManager _voiceOverManager;

        public SpriteSheetAnimationTexture SmokeAnimationTexture;

        /// <summary>
        /// Private sheet for collectible and board items; only sprites cut from it are stored in
        /// public fields and themes.
        /// </summary>
        private SpriteSheet CollectiblesSpriteSheet;

        /// <summary>
        /// The reference is readonly, but the dictionary's contents are filled by Initialize and
        /// emptied by UnloadContent. An indexer lookup of an id not added throws
        /// KeyNotFoundException, while TryGetValue returns false.
        /// </summary>
        public readonly Dictionary<CollectibleId, CollectibleTheme> CollectibleThemes = new Dictionary<CollectibleId, CollectibleTheme>();
        public TextureAsset BlockerTexture;
        public TextureAsset PlanterTexture;
        public TextureAsset HintItemTexture;
        public TextureAsset TrophyTexture;

        private TextureAsset ThinDeckSpritesheetTexture;
        private TextureAsset RoundDeckSpritesheetTexture;
        /// <summary>
        /// Two slots, 0 for the thin deck and 1 for the round deck, filled in Initialize. Slot 0
        /// matters beyond selection: SetDeckTheme falls back to it and SetMode reads team colors
        /// from it.
        /// </summary>
        public CardDeckTheme[] DeckThemes = new CardDeckTheme[2];

        /// <summary>
        /// Private so Instance stays the only object; it does no work and leaves all setup to
        /// Initialize.
        /// </summary>
        private ThemeManager()
        {
        }

        /// <summary>
        /// Loads what Initialize registered: the asset manager first, then the voice-over clips.
        /// Call only after Initialize, since both managers are null before it.
        /// </summary>
        public void LoadContent()
        {
            _assetManager.LoadContent();
            _voiceOverManager.LoadContent();
        }

        /// <summary>
        /// Unloads both managers and empties CollectibleThemes. Since only Initialize fills that
        /// table, LoadContent alone will not bring the themes back; Initialize must run again.
        /// </summary>
        public void UnloadContent()
        {
            _assetManager.UnloadContent();
            _voiceOverManager.UnloadContent();
            // Clearing here is what lets a later Initialize re-add every theme without a
            // duplicate-key exception from Dictionary.Add.
            CollectibleThemes.Clear(); 
        }

        /// <summary>
        /// Reloads only the voice-over clips; textures, fonts and other sounds stay as they are.
        /// Does nothing before Initialize has run.
        /// </summary>
        public void OnLocaleChanged()
        {
            // _assetManager serves as the "Initialize has run" flag; _voiceOverManager is set
            // later in the same Initialize call, so after a completed Initialize both are
            // non-null.
            if (_assetManager == null)
            {
                return;
            }
            // The unload and load pair makes the manager load its clips again after a locale
            // change instead of leaving the earlier ones in place.
            _voiceOverManager.UnloadContent();
            _voiceOverManager.LoadContent();
        }
    }
}
