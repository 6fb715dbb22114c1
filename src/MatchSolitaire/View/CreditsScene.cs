/*
 * Shows the game's credits as a centred, vertically scrolling list inside a popover. Load adds
 * section headers, tappable or plain name entries and small thank-you lines to a stack layout, and
 * each helper adds a fixed estimate to _creditsHeight instead of measuring the controls. Measure
 * uses that running total to size the layout and to cap the scroll view at the scene height minus
 * 60. Each navigation to the scene resets the scroll position and reapplies theme colours. A press
 * outside a narrow central strip that no child handles navigates back.
 */
using System.Collections.Generic;
using NorreTo.Game;
using NorreTo.Game.Controls;
using MatchSolitaire.ViewModel;
using Microsoft.Xna.Framework;
using Rectangle = Microsoft.Xna.Framework.Rectangle;

namespace MatchSolitaire.View
{
    public sealed class CreditsScene
        : PopoverScene
    {
        private ScrollView _scrollView;
        private StackLayout _creditsLayout;
        /// <summary>
        /// Strip 160 px wide, centred horizontally and spanning the full height; unhandled presses
        /// outside it close the scene.
        /// </summary>
        private Rectangle _hitTestBounds;
        /// <summary>
        /// Running content-height estimate, starting with a 10 px top allowance. Sections add 30,
        /// major entries 24 and minor entries 20. Entries added without going through these helpers
        /// would not be counted, and the bottom of the list could not be scrolled into view.
        /// </summary>
        private int _creditsHeight = 10;
        /// <summary>
        /// Kept only so ApplyTheme can recolour every entry after the layout is built.
        /// </summary>
        private readonly List<Label> _sectionHeaders = new List<Label>();
        private readonly List<TextButton> _majorCredits = new List<TextButton>();
        private readonly List<Label> _minorCredits = new List<Label>();

        public CreditsScene(GameBase game)
            : base(game)
        {
        }

        public override void Load()
        {
            base.Load();

            _scrollView = new ScrollView(ScrollOrientation.Vertical)
            {
                Origin = Origin.TopCenter,
                SmallIncrement = PopoverScene.Theme.SmallScrollIncrement,
                ShowScrollbars = false,
                ShowTouchScrollbars = false,
                HitTestVisible = true
            };
            AddChild(_scrollView);

            _creditsLayout = new StackLayout()
            {
                Origin = Origin.TopCenter,
                HitTestVisible = true
            };
            // The layout is placed inside the scroll view's content, so scrolling moves the whole
            // list.
            _scrollView.Content.AddChild(_creditsLayout);

            //
            // Credits
            //
            AddCreditsSection(LocalizableString.Localize("DESIGN & DEVELOPMENT"));
            AddCreditsMajor("ALEX MORGAN", "https://studio.example/presskit/");

            AddCreditsSection(LocalizableString.Localize("ART"));
            AddCreditsMajor("JORDAN PIKE", "https://artist.example/");

            AddCreditsSection(LocalizableString.Localize("MUSIC"));
            AddCreditsMajor("HARBOR TUNES", "https://composer.example/");

            AddCreditsSection(LocalizableString.Localize("VOICEOVERS"));
            AddCreditsMajor("RENEE FOSTER", "https://voice-one.example/");
            AddCreditsMajor("MIRA LANE", "https://social.example/mira_lane/");
            AddCreditsMajor("OWEN PRICE", "https://voice-two.example/");
            AddCreditsMajor("LENA HOLT", "https://voice-three.example/");
            AddCreditsMajor("PETER VOSS", "https://voice-four.example/");
            AddCreditsMajor("HENRY COLE", "https://voice-five.example/");
            AddCreditsMajor("NORA QUINN");

            AddCreditsSection(LocalizableString.Localize("SOUND EFFECTS"));
            AddCreditsMajor("MARCO REYES", "https://sound.example/");

            AddCreditsSection(LocalizableString.Localize("MARKETING CONSULTANT"));
            AddCreditsMajor("LIN CHEN");

            AddCreditsSection(LocalizableString.Localize("IT CONSULTANT"));
            AddCreditsMajor("ERIC MORGAN");

            AddCreditsSection(LocalizableString.Localize("TRANSLATIONS"));
            AddCreditsMajor("МИРА ЛЕЙН", "https://social.example/mira_lane/");
            AddCreditsMajor("TESSA GRANT");
            AddCreditsMajor("KJ DOVER", "https://social.example/kjdover");

            AddCreditsSection(LocalizableString.Localize("SPECIAL THANKS"));
            AddCreditsMinor("MOM, DAD, JUNE");
            AddCreditsMinor("IRIS PARK");

        }

        /// <summary>
        /// The 20 px label height plus the default 10 px top margin gives the 30 px added to the
        /// height estimate.
        /// </summary>
        private void AddCreditsSection(string heading, int padding = 10)
        {
            var creditsLabel = new Label()
            {
                Size = new Size(-1, 20),
                Origin = Origin.TopCenter,
                Font = PopoverScene.Theme.SmallFont,
                TextOrigin = Origin.Center,
                Text = heading
            };
            _creditsLayout.AddChild(creditsLabel, new Thickness(0, padding, 0, 0));
            _sectionHeaders.Add(creditsLabel);

            _creditsHeight += 30;
        }

        /// <summary>
        /// An entry with no url is not hit-testable and has no tap action, so it shows as plain
        /// text. The button is sized to its measured text, but a flat 24 px is still added to the
        /// estimate, and the -2 top margin pulls entries slightly closer together.
        /// </summary>
        private void AddCreditsMajor(string content, string url = null)
        {
            var majorCredit = new TextButton()
            {                
                Origin = Origin.TopCenter,
                Font = PopoverScene.Theme.NormalFont,
                TextOrigin = Origin.Center,
                Text = content,
                HitTestVisible = url != null,
                TappedAction = url == null ? null : new System.Action(() =>
                {
                    UriNavigator.NavigateToUrl(url);
                })
            };

            var size = majorCredit.Font.MeasureString(content);
            majorCredit.Size = new Size((int)size.X, (int)size.Y);

            _creditsLayout.AddChild(majorCredit, new Thickness(0, -2, 0, 0));
            _majorCredits.Add(majorCredit);

            _creditsHeight += 24;
        }

        /// <summary>
        /// The height comes from the small font's measurement of the text, but the estimate always
        /// grows by 20.
        /// </summary>
        private void AddCreditsMinor(string content)
        {
            var minorCredit = new Label()
            {
                Size = new Size(-1, (int)PopoverScene.Theme.SmallFont.MeasureString(content).Y),
                Origin = Origin.TopCenter,
                Font = PopoverScene.Theme.SmallFont,
                TextOrigin = Origin.Center,
                Text = content
            };
            _creditsLayout.AddChild(minorCredit, new Thickness(0, 0, 0, 0));
            _minorCredits.Add(minorCredit);

            _creditsHeight += 20;
        }

        public override void Measure()
        {
            base.Measure();

            // Totals for the current list are 10 + 9 sections × 30 + 16 major × 24 + 2 minor × 20
            // = 704. With a 500 px scene the view is min(704, 440) = 440 tall, which leaves 264 px
            // to scroll.
            int scrollViewHeight = System.Math.Min(_creditsHeight, this.Size.Height - 60);

            _scrollView.Size = new Size(240, scrollViewHeight);
            _creditsLayout.Size = new Size(_scrollView.Size.Width, _creditsHeight);
            // The content is the same size as the layout, so the scroll range is the estimated
            // height minus the viewport height.
            _scrollView.Content.Size = _creditsLayout.Size;

            int centerX = this.Size.Width / 2;
            _hitTestBounds = new Rectangle(centerX - 80, 0, 160, this.Size.Height);
        }

        public override void Arrange()
        {
            base.Arrange();

            Point centerPosition = this.RenderBounds.Center;

            // X uses the render-bounds centre, which matches the TopCenter origin. Y splits the
            // leftover height evenly above and below the view.
            _scrollView.Position = new Vector2(centerPosition.X, (this.Size.Height - _scrollView.Size.Height) / 2);
            // Because the layout's origin is TopCenter, placing it at half the 240 px width
            // centres it within the scroll view.
            _creditsLayout.Position = new Vector2(_scrollView.Size.Width / 2, 0);
        }

        public override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);

            // The scroll position returns to the top on every visit, and colours follow whatever
            // theme is current at that moment.
            _scrollView.Reset();
            this.ApplyTheme();
        }

        private void ApplyTheme()
        {
            foreach (var h in _sectionHeaders)
            {
                h.ForegroundColor = PopoverScene.Theme.AccentColor2;
            }
            foreach (var c in _majorCredits)
            {
                c.ForegroundColor = PopoverScene.Theme.NormalTextColor;
            }
            foreach (var c in _minorCredits)
            {
                c.ForegroundColor = PopoverScene.Theme.NormalTextColor;
            }
        }

        /// <summary>
        /// A press that no child handles is consumed even when it falls inside the strip, so it
        /// never reaches controls behind the popover. Only presses outside the strip close the
        /// scene.
        /// </summary>
        protected override bool HandlePointerEvent(PointerEventArgs e)
        {
            bool handled = base.HandlePointerEvent(e);
            if (!handled && e.State == PointerEventState.Began)
            {
                Vector2 position = e.GetPosition(this);
                if (!_hitTestBounds.Contains(position))
                {
                    Navigation.NavigateBack();
                }

                handled = true;
            }

            return handled;
        }
    }
}
