/*
 * Shows a menu of three difficulty levels, with a header and footer of instructions on a dialog
 * background when IncludeInstructions is set. Load builds the optional header, the three buttons
 * and the optional footer, in that order. Each button calls SetDifficultyLevel, which writes the
 * level to Journey.Main and closes the menu with true only when the level actually changed.
 * GetDifficultyDescription reuses the same three name fields, so the menu and any other screen
 * showing the level display the same strings.
 */
using System;
using NorreTo.Game;
using NorreTo.Game.Controls;
using NorreTo.Library;
using MatchSolitaire.ViewModel;
using Microsoft.Xna.Framework;
using Color = Microsoft.Xna.Framework.Color;
using GameTime = Microsoft.Xna.Framework.GameTime;
using TimeSpan = System.TimeSpan;
using Rectangle = Microsoft.Xna.Framework.Rectangle;
using Vector2 = Microsoft.Xna.Framework.Vector2;
using NorreTo.Diagnostics;

namespace MatchSolitaire.View
{
    public sealed class DifficultyMenu : MenuScene<bool>
    {
        /// <summary>
        /// The names are stored in their WillLocalize-marked form and passed through DidLocalize
        /// wherever they are shown, both on the buttons and in GetDifficultyDescription.
        /// </summary>
        internal static readonly string Difficulty1Name = LocalizableString.WillLocalize("NORMAL");
        internal static readonly string Difficulty2Name = LocalizableString.WillLocalize("HARD");
        internal static readonly string Difficulty3Name = LocalizableString.WillLocalize("HARDEST");
        /// <summary>
        /// Must be set before Load runs, because Load reads it once to decide whether to add the
        /// header and footer; Draw reads it again on every frame to decide whether to paint the
        /// dialog background.
        /// </summary>
        public bool IncludeInstructions;

        public DifficultyMenu(GameBase game)
            : base(game)
        {
        }

        public override void Load()
        {
            Trace.Write(1365637617u, $"DifficultyMenu IncludeInstructions: {IncludeInstructions}");

            base.Load();

            // The header is added before the buttons and the footer after them, which gives the
            // order of the children in the layout.
            if (IncludeInstructions)
            {
                TextBlock headerText = new TextBlock
                {
                    Font = Theme.LargeFont,
                    ForegroundColor = Theme.DialogTextColor,
                    Origin = Origin.TopCenter,
                    TextOrigin = Origin.Center,
                    LineBreakMode = LocalizableString.LineBreakMode,
                    Text = LocalizableString.Localize("CHOOSE DIFFICULTY") + "\r\n\r\n" + LocalizableString.Localize("Which difficulty level do you prefer?"),
                    Size = new Size(-1, -1),
                    Padding = new Thickness(60, 20, 60, 20)
                };
                Layout.AddChild(headerText);
            }

            // Levels are numbered 1 to 3, matching the cases in GetDifficultyDescription.
            AddButton(LocalizableString.DidLocalize(Difficulty1Name), icon: Theme.EasyIconTexture, action: () => SetDifficultyLevel(1), iconTint: Color.White);
            AddButton(LocalizableString.DidLocalize(Difficulty2Name), icon: Theme.MediumIconTexture, action: () => SetDifficultyLevel(2), iconTint: Color.White);
            AddButton(LocalizableString.DidLocalize(Difficulty3Name), icon: Theme.HardIconTexture, action: () => SetDifficultyLevel(3), iconTint: Color.White);

            if (IncludeInstructions)
            {
                TextBlock footerText = new TextBlock
                {
                    Font = Theme.LargeFont,
                    ForegroundColor = Theme.DialogTextColor,
                    Origin = Origin.TopCenter,
                    TextOrigin = Origin.Center,
                    LineBreakMode = LocalizableString.LineBreakMode,
                    Text = LocalizableString.Localize("You can change this at any time in the game menu."),
                    Size = new Size(-1, -1),
                    Padding = new Thickness(40, 20, 40, 20)
                };
                Layout.AddChild(footerText);
            }
        }

        public override void Draw(DrawContext context, GameTime gameTime)
        {
            base.Draw(context, gameTime);

            if (IncludeInstructions)
            {
                Rectangle bounds = LayoutBounds;
                // The background is inset 20 pixels on the left and right only; for example, a
                // 400-pixel-wide layout gets a 360-pixel-wide background.
                bounds.Inflate(-20, 0);
                context.DrawTexture(Theme.DialogBackgroundTexture, bounds, Theme.DialogBackgroundColor);
            }
        }

        void SetDifficultyLevel(int difficultyLevel)
        {
            // Choosing the level that is already active leaves the setting untouched and closes
            // with false, so the caller can tell whether anything changed.
            if (difficultyLevel != Journey.Main.DifficultyLevel)
            {
                Journey.Main.DifficultyLevel = difficultyLevel;
                Close(true);
            }
            else
            {
                Trace.Write(2971138851u, "No change");
                Close(false);
            }
        }

        /// <summary>
        /// Values 1 to 3 return the localized names; any other value returns the literal "UNKNOWN",
        /// which does not go through localization.
        /// </summary>
        public static string GetDifficultyDescription(int difficultyLevel)
        {
            switch (difficultyLevel)
            {
                case 1:
                    return LocalizableString.DidLocalize(Difficulty1Name);
                case 2:
                    return LocalizableString.DidLocalize(Difficulty2Name);
                case 3:
                    return LocalizableString.DidLocalize(Difficulty3Name);
                default:
                    return "UNKNOWN";
            }
        }
    }
}
