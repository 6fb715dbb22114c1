using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using NorreTo.Game;
using MatchSolitaire.Model;

namespace MatchSolitaire.View
{
    /// <summary>
    /// The visual for one stack of the board. Every frame it places the views of its cards: a
    /// playing column fans them upward from its bottom edge, where its top card lies, so the top
    /// cards of all columns form one row above the free cells; a free cell holds one card, the stock
    /// spreads its cards a little sideways. The cards themselves are drawn by the play view's card
    /// batch; this sprite draws only the empty place and the drop-target mark.
    /// </summary>
    public sealed class CardStackView : Sprite
    {
        /// <summary>
        /// How long a card takes to slide to a new place, unless a playback or deal changes it.
        /// </summary>
        private static readonly TimeSpan DefaultCardAnimationDuration = TimeSpan.FromMilliseconds(250);

        private static TimeSpan _cardAnimationDuration = DefaultCardAnimationDuration;

        // Offsets between fanned cards as parts of the card height.
        private const float FaceUpOffset = 0.25f;
        private const float FaceDownOffset = 0.1f;

        private bool _isDropTarget;

        public CardStackView(CardStack stack)
        {
            Stack = stack ?? throw new ArgumentNullException(nameof(stack));
        }

        private static ThemeManager Theme => ThemeManager.Instance;

        public CardStack Stack { get; }

        /// <summary>
        /// The view of the top card, or null when the stack is empty.
        /// </summary>
        public CardView TopCardView => Stack.TopCard?.View;

        /// <summary>
        /// The card views from the top of the stack down.
        /// </summary>
        public IEnumerable<CardView> CardViews
        {
            get
            {
                for (int i = Stack.Count - 1; i >= 0; i--)
                {
                    var view = Stack.GetAt(i).View;
                    if (view != null)
                        yield return view;
                }
            }
        }

        /// <summary>
        /// The stack's whole place, at least one card high. A playing column's top card lies at its
        /// bottom, so Bottom minus the card height is where the top card is drawn.
        /// </summary>
        public Rectangle Bounds
        {
            get
            {
                var cardHeight = GetCardSize().Height;
                return new Rectangle((int)Position.X, (int)Position.Y, Size.Width, Math.Max(Size.Height, cardHeight));
            }
        }

        public bool IsDropTarget
        {
            get => _isDropTarget;
            set => _isDropTarget = value;
        }

        public static void SetCardAnimationDuration(TimeSpan duration)
        {
            _cardAnimationDuration = duration;
        }

        public static void ResetCardAnimationDuration()
        {
            _cardAnimationDuration = DefaultCardAnimationDuration;
        }

        /// <summary>
        /// The place of the card at a stack position (0 = bottom) relative to Position.
        /// </summary>
        private Vector2 GetCardOffset(int index)
        {
            var cardSize = GetCardSize();

            switch (Stack.StackType)
            {
                case CardStackType.Playing:
                    {
                        float faceDownStep = cardSize.Height * FaceDownOffset;
                        float faceUpStep = cardSize.Height * FaceUpOffset;

                        // The steps shrink evenly when the column would run out of its height.
                        float total = 0;
                        for (int i = 0; i < Stack.Count - 1; i++)
                        {
                            total += Stack.GetAt(i).IsFaceDown ? faceDownStep : faceUpStep;
                        }

                        float available = Math.Max(0, Size.Height - cardSize.Height);
                        float factor = (total > available && total > 0) ? available / total : 1f;

                        float y = 0;
                        for (int i = 0; i < index && i < Stack.Count; i++)
                        {
                            y += (Stack.GetAt(i).IsFaceDown ? faceDownStep : faceUpStep) * factor;
                        }
                        // The fan ends at the bottom of the column.
                        return new Vector2(0, y + available - total * factor);
                    }

                case CardStackType.Stock:
                    {
                        // The stock shows its cards as a pile spread sideways, the top card at
                        // the right end.
                        if (Stack.Count <= 1)
                            return new Vector2(Math.Max(0, Size.Width - cardSize.Width), 0);

                        float step = Math.Min(cardSize.Width * 0.1f, Math.Max(0, Size.Width - cardSize.Width) / (float)(Stack.Count - 1));
                        float right = Math.Max(0, Size.Width - cardSize.Width);
                        return new Vector2(right - (Stack.Count - 1 - index) * step, 0);
                    }

                default:
                    return Vector2.Zero;
            }
        }

        private Size GetCardSize()
        {
            var top = Stack.TopCard?.View;
            if (top != null && top.Size.Width > 0)
                return top.Size;

            // An empty column is one card wide and keeps the 80:100 card shape.
            return new Size(Size.Width, Size.Width * 100 / 80);
        }

        protected override void Update(GameTime gameTime)
        {
            base.Update(gameTime);

            // The completed pile is never shown: its cards fly to the goal and are removed. They
            // are marked as its own, so a card an undo takes back is shown again.
            if (Stack.StackType == CardStackType.Completed)
            {
                foreach (var card in Stack.Cards)
                {
                    if (card.View != null)
                        card.View.LayoutStack = this;
                }
                return;
            }

            if (!IsVisible)
                return;

            for (int i = 0; i < Stack.Count; i++)
            {
                var cardView = Stack.GetAt(i).View;
                if (cardView == null)
                    continue;

                // A card that comes back to the table, after an undo, is shown again.
                if (cardView.LayoutStack != this)
                {
                    cardView.LayoutStack = this;
                    cardView.IsVisible = true;
                }

                var target = Position + GetCardOffset(i);
                cardView.MoveToLayoutPosition(target, _cardAnimationDuration);

                if (!cardView.IsSortOrderLocked)
                {
                    if (cardView.IsDragging)
                        cardView.SortOrder = 300;
                    else if (cardView.IsAnimating)
                        cardView.SortOrder = 100 + i;
                    else
                        cardView.SortOrder = 1 + i;
                }
            }
        }

        protected override void Draw(DrawContext context, GameTime gameTime)
        {
            if (!IsVisible || Stack.StackType == CardStackType.Stock)
                return;

            // The empty place of a column or cell, and the mark of a drop target.
            var cardSize = GetCardSize();
            var slot = new Rectangle((int)Position.X, Bounds.Bottom - cardSize.Height, cardSize.Width, cardSize.Height);
            var box = Theme.RoundedBoxTexture;

            if (box != null)
            {
                if (Stack.Count == 0)
                {
                    context.DrawTexture(box, slot, Theme.ControlBackgroundColor * Opacity);
                }

                if (_isDropTarget)
                {
                    // The mark covers the fanned cards only: from the stack's first card down.
                    int top = (int)(Position.Y + GetCardOffset(0).Y);
                    var bounds = new Rectangle((int)Position.X, top, Size.Width, Bounds.Bottom - top);
                    bounds.Inflate(4, 4);
                    context.DrawTexture(box, bounds, Theme.AccentColor2 * (0.5f * Opacity));
                }
            }
        }
    }
}
