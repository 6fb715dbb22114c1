/*
 * Shows one promo gift as a tappable tile, with its creation date on two lines and a coin count,
 * styled as complete or in progress. The constructor stores the PromoInfo and creates a tap
 * recognizer. Load builds the background, labels and coin icon, then copies the info's values
 * through the Created, Coins and IsComplete setters, which update those children. Update and
 * HandlePointerEvent feed the recognizer, whose callbacks shrink the tile while it is pressed and
 * invoke TappedAction on a tap.
 */
using System;
using System.Globalization;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using NorreTo.Game;
using NorreTo.Game.Controls;
using MatchSolitaire.ViewModel;

namespace MatchSolitaire.View
{
    public sealed class GiftTileView : Control, ITapGestureDelegate
    {
        private Image _background;
        private Label _dateLabel1;
        private Label _dateLabel2;
        private Image _coinIcon;
        private Label _coinsLabel;
        private TapGestureRecognizer _tapRecognizer;
        private MatchSolitaire.Protocol.PromoInfo _promoInfo;
        /// <summary>
        /// Copied from the PromoInfo at the end of Load, so it stays 0 until then.
        /// </summary>
        public ulong PromoCode;
        private bool _isComplete;
        private DateTime _created;
        private int _coins;
        /// <summary>
        /// Invoked from OnTapped only when it is non-null.
        /// </summary>
        public Action TappedAction;

        private ThemeManager Theme
        {
            get
            {
                return ThemeManager.Instance;
            }
        }

        /// <summary>
        /// The setters below write to child controls created in Load, so setting IsComplete,
        /// Created or Coins before Load dereferences null fields.
        /// </summary>
        public bool IsComplete
        {
            get
            {
                return _isComplete;
            }
            set
            {
                _isComplete = value;
                // A complete tile switches to the complete texture and sets Enabled to false;
                // setting it back to false restores the in-progress texture and re-enables the
                // tile.
                if (value)
                {
                    _background.Source = Theme.GiftCompleteTileTexture;
                    Enabled = false;
                }
                else
                {
                    _background.Source = Theme.GiftInProgressTileTexture;
                    Enabled = true;
                }
            }
        }

        public DateTime Created
        {
            get
            {
                return _created;
            }
            set
            {
                _created = value;
                // Both format strings pass through Localize, so a translation can change the
                // weekday and date patterns. The results are formatted with, and upper-cased for,
                // the current localizable culture.
                _dateLabel1.Text = LocalizableString.ToUpper(string.Format(LocalizableString.CurrentCulture, "{0:dddd}".Localize(), value));
                _dateLabel2.Text = LocalizableString.ToUpper(string.Format(LocalizableString.CurrentCulture, "{0:MMMM d, yyyy}".Localize(), value));
            }
        }

        public int Coins
        {
            get
            {
                return _coins;
            }
            set
            {
                _coins = value;
                // The count is formatted with the invariant culture, regardless of the UI
                // language. The coin icon is placed from this label's text bounds in Arrange, so a
                // new value needs a fresh layout.
                _coinsLabel.Text = value.ToString(CultureInfo.InvariantCulture);
                InvalidateLayout();
            }
        }

        public GiftTileView(MatchSolitaire.Protocol.PromoInfo tileInfo)
        {
            _promoInfo = tileInfo;
            HitTestVisible = true;
            _tapRecognizer = new TapGestureRecognizer(this);
        }


        public override void Load()
        {
            base.Load();

            _background = new Image
            {
                Origin = Origin.Center,
                ImageOrigin = Origin.Center,
            };
            AddChild(_background);

            _dateLabel1 = new Label
            {
                Font = Theme.NormalFont,
                Origin = Origin.MiddleLeft,
                TextOrigin = Origin.MiddleLeft,
            };
            AddChild(_dateLabel1);

            _dateLabel2 = new Label
            {
                Font = Theme.SmallFont,
                Origin = Origin.MiddleLeft,
                TextOrigin = Origin.MiddleLeft,
            };
            AddChild(_dateLabel2);

            _coinIcon = new Image
            {
                Origin = Origin.MiddleRight,
                ImageOrigin = Origin.Center,
                Source = Theme.LargeCoinTexture,
            };
            AddChild(_coinIcon);

            _coinsLabel = new Label
            {
                Font = Theme.LargeFont,
                Origin = Origin.MiddleRight,
                TextOrigin = Origin.MiddleRight,
            };
            AddChild(_coinsLabel);

            // These assignments come after every child exists, so the setters have controls to
            // fill.
            Created = _promoInfo.Created;
            Coins = _promoInfo.Coins;
            IsComplete = _promoInfo.IsComplete;
            PromoCode = _promoInfo.PromoCode;
        }

        public override void Measure()
        {
            base.Measure();

            _background.Size = Size;
            _dateLabel1.Size = new Size(130, 40);
            _dateLabel2.Size = new Size(130, 30);
            _coinsLabel.Size = new Size(70, 40);
            _coinIcon.Size = new Size(25);
        }

        public override void Arrange()
        {
            base.Arrange();

            // Child positions use a fixed 320×75 box rather than the control's Size, so the centre
            // is (160, 37) by integer division. Only the background follows Size.
            var bounds = new Rectangle(0,0,320,75);
            var center = bounds.Center.ToVector2();

            _background.Position = new Vector2(Size.Width/2, Size.Height/2);
            var dateX = bounds.Left + 70;
            var coinsX = bounds.Right - 15;
            // With a centre Y of 37, the weekday label sits at y 29 and the full date at y 55,
            // both left-aligned at x 70.
            _dateLabel1.Position = new Vector2(dateX, center.Y + -10 + 2);
            _dateLabel2.Position = new Vector2(dateX, center.Y + 16 + 2);
            _coinsLabel.Position = new Vector2(coinsX, center.Y);
            // The icon's right edge is placed 5 pixels left of where the coin text begins, so it
            // tracks the width of the right-aligned number.
            _coinIcon.Position = new Vector2(_coinsLabel.Bounds.Left + _coinsLabel.TextRenderBounds.Left - 5, center.Y);
        }

        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);

            _tapRecognizer.Update(gameTime);
        }

        public override bool HandlePointerEvent(PointerEventArgs e)
        {
            // All pointer input goes to the recognizer and its result is returned; the base
            // handler is not called.
            return _tapRecognizer.HandlePointerEvent(e);
        }

        void ITapGestureDelegate.CapturePointer(int pointerId)
        {
            CapturePointer(pointerId);
        }

        void ITapGestureDelegate.ReleasePointer(int pointerId)
        {
            ReleasePointer(pointerId);
        }

        void ITapGestureDelegate.OnBeginGesture()
        {
            // Pressing scales the tile to 90% over 100 ms with a cubic ease-out, and OnEndGesture
            // returns it to full size in 50 ms.
            this.ScaleTo(new Vector2(0.9f), TimeSpan.Zero, TimeSpan.FromMilliseconds(100), null, null, new CubicEase(EasingMode.EaseOut), false);
        }

        void ITapGestureDelegate.OnEndGesture()
        {
            this.ScaleTo(Vector2.One, TimeSpan.Zero, TimeSpan.FromMilliseconds(50), null, null, null, false);
        }

        void ITapGestureDelegate.OnTapped(TappedEventArgs e)
        {
            if (TappedAction != null)
                TappedAction();
        }

        #region Private Methods

        /// <summary>
        /// Reads colours from the current theme on each call and needs the children created in
        /// Load.
        /// </summary>
        internal void ApplyThemeMode()
        {
            _background.ForegroundColor = Theme.ImageTintColor;
            _dateLabel1.ForegroundColor = Theme.NormalTextColor;
            _dateLabel2.ForegroundColor = Theme.NormalTextColor;
            _coinIcon.ForegroundColor = Theme.ImageTintColor;
            _coinsLabel.ForegroundColor = Theme.NormalTextColor;
        }

        #endregion
    }
}
