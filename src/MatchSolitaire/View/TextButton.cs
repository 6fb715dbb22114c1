/*
 * A pressable button control that draws a label, an optional second caption line, an optional icon
 * and an optional background through a child InnerButton, and reports taps and long presses.
 * Pointer events go to a TapGestureRecognizer, which calls back into OnBeginGesture, OnEndGesture,
 * OnTapped and pointer capture through ITapGestureDelegate. OnBeginGesture shrinks the inner
 * button and sets a long-press deadline that Update checks each frame; when it passes, the press
 * animation is undone, LongPressAction runs and the later tap is ignored. Load must run before
 * Opacity, Measure, Arrange or the gesture callbacks, because they all use the inner button it
 * creates.
 */
namespace MatchSolitaire.View;

using System;
using NorreTo.Game;
using Microsoft.Xna.Framework;

public sealed class TextButton : Control, ITapGestureDelegate
{
    private static readonly TimeSpan LongPressDelay = TimeSpan.FromMilliseconds(500);

    private InnerButton _innerButton;

    private FontAsset _font;
    private string _text;
    private string _caption;
    /// <summary>
    /// Created only when Font is set; until then the Text setter just stores the string and nothing
    /// is measured.
    /// </summary>
    private TextDrawInfo _textDrawInfo;
    private TextDrawInfo _captionDrawInfo;


    private TapGestureRecognizer _tapRecognizer;

    public Action TappedAction;
    public Action LongPressAction;

    /// <summary>
    /// When true, Enabled is set to false before TappedAction or LongPressAction runs, so a press
    /// fires once until the control is enabled again.
    /// </summary>
    public bool AutoDisable;
    /// <summary>
    /// Only compared with zero: any nonzero value draws the theme background texture and adds 15 px
    /// of padding on each side of single-line text.
    /// </summary>
    public float BorderWidth;

    public bool AutoSize;
    public Size  MaxSize;

    private Color? _captionColor;

    /// <summary>
    /// When false, InnerButton.Draw returns before drawing anything.
    /// </summary>
    internal bool IsDrawEnabled = true;

    public TextButton()
    {
        this.HitTestVisible = true;

        this._tapRecognizer = new TapGestureRecognizer(this);
        this.IconTint       = Theme.AccentColor2;
    }

    private ThemeManager Theme => ThemeManager.Instance;

    public FontAsset Font
    {
        get => this._font;
        set
        {
            // The same font instance is ignored; a new font gets a fresh TextDrawInfo that carries
            // over the current text, but the width is not recomputed for AutoSize.
            if (ReferenceEquals(value, this._font))
            {
                return;
            }

            this._font = value;

            TextDrawInfo textDrawInfo = new(value);
            textDrawInfo.Text = this._text;

            this._textDrawInfo = textDrawInfo;
        }
    }

    public string Text
    {
        get => this._text;
        set
        {
            if (value == this._text)
            {
                return;
            }

            this._text = value;

            TextDrawInfo textDrawInfo = this._textDrawInfo;
            if (textDrawInfo is not null)
            {
                textDrawInfo.Text = value;

                if (this.AutoSize)
                {
                    // Width is the measured text width plus 80 px of padding, capped by
                    // MaxSize.Width; text measuring 150 gives 230 if MaxSize.Width is at least
                    // 230.
                    int width = Math.Min((int)textDrawInfo.Measure.X + 80, this.MaxSize.Width);
                    this.Size = new Size(width, this.Size.Height);
                }
            }
        }
    }
    public Origin TextOrigin { get; set; }

    public string Caption
    {
        get => this._caption;
        set
        {
            if (value == this._caption)
            {
                return;
            }
            this._caption = value;

            // The caption draw info is built on the first caption with the theme's small font and
            // reused afterwards; a null caption keeps it, but Draw then uses the single-line
            // layout.
            if (this._captionDrawInfo is { } drawInfo)
            {
                drawInfo.Text = value;
            }
            else
            {
                this._captionDrawInfo = new TextDrawInfo(this.Theme.SmallFont) { Text = value };
            }
        }
    }
    public Color CaptionColor
    {
        // Follows ForegroundColor until a caption color is assigned.
        get => this._captionColor ?? this.ForegroundColor;
        set => this._captionColor = value;
    }

    public TextureAsset Icon { get; set; }

    public Color IconTint { get; set; }

    public override float Opacity
    {
        get => base.Opacity;
        set
        {
            base.Opacity               = value;
            this._innerButton.Opacity = value;
        }
    }

    public override void Load()
    {
        base.Load();

        // Centered origin means the position set in Arrange is the button's middle, so the press
        // scaling shrinks it around its center.
        this._innerButton = new InnerButton(this)
                            {
                                Origin = Origin.Center,
                            };
        this.AddChild(this._innerButton);
    }

    public override void Measure()
    {
        base.Measure();

        this._innerButton.Size = this.Size;
    }

    public override void Arrange()
    {
        base.Arrange();

        this._innerButton.Position = new Vector2(this.Size.Width / 2, this.Size.Height / 2);
    }

    protected internal override void OnSizeChanged()
    {
        // Invalidating layout makes Measure and Arrange run again, so the inner button keeps the
        // outer size and stays centered.
        this.InvalidateLayout();
        base.OnSizeChanged();
    }

    public override bool HandlePointerEvent(PointerEventArgs e)
    {
        return this._tapRecognizer.HandlePointerEvent(e);
    }

    public void OnBeginGesture()
    {
        // Press feedback scales to 90% over 100 ms; OnEndGesture restores full size over 50 ms.
        this._innerButton.ScaleTo(new Vector2(0.9f), TimeSpan.Zero, TimeSpan.FromMilliseconds(100), null, null, new CubicEase(EasingMode.EaseOut));

        // long press
        this._isPossibleLongPress  = true;
        this._isLongPress          = false;
        // The deadline uses wall-clock UTC time, not the GameTime passed to Update.
        this._longPressTriggerTime = DateTime.UtcNow + LongPressDelay;
    }
    public void OnEndGesture()
    {
        this._innerButton.ScaleTo(Vector2.One, TimeSpan.Zero, TimeSpan.FromMilliseconds(50));

        // Releasing before the deadline disarms the Update check, so a short press never becomes a
        // long press.
        this._isPossibleLongPress = false;
    }
    public void OnTapped(TappedEventArgs e)
    {
        // _isLongPress stays true until the next OnBeginGesture, so the tap ending a long press is
        // dropped.
        if (!this._isLongPress)
        {
            if (this.AutoDisable)
            {
                this.Enabled = false;
            }

            this.TappedAction?.Invoke();
        }
    }

    // NOTE: LongPressActionだけOnTapped()の前に呼ばれる
    private void OnLongPress()
    {
        if (this.LongPressAction is not null)
        {
            if (this.AutoDisable)
            {
                this.Enabled = false;
            }

            this.LongPressAction?.Invoke();
        }
    }

    void ITapGestureDelegate.CapturePointer(int pointerId)
    {
        this.CapturePointer(pointerId);
    }
    void ITapGestureDelegate.ReleasePointer(int pointerId)
    {
        this.ReleasePointer(pointerId);
    }

    #region long press

    private DateTime _longPressTriggerTime;

    private bool _isPossibleLongPress;
    private bool _isLongPress;

    public override void Update(GameTime gameTime)
    {
        base.Update(gameTime);

        // Without a LongPressAction no long press is ever marked, so holding the button still ends
        // in a normal tap.
        if (this._isPossibleLongPress && this.LongPressAction is not null && DateTime.UtcNow >= this._longPressTriggerTime)
        {
            this._isLongPress = true;

            // OnEndGesture also clears _isPossibleLongPress, so the long press fires only once per
            // gesture.
            this.OnEndGesture(); // cancel button animation
            this.OnLongPress();
        }
    }

    #endregion long press

    private sealed class InnerButton : Control
    {
        private TextButton _parent;

        internal InnerButton(TextButton parent)
        {
            this._parent = parent;
        }

        private ThemeManager Theme => ThemeManager.Instance;

        public override void Draw(DrawContext context, GameTime gameTime)
        {
            if (!this._parent.Visible || !this._parent.IsDrawEnabled)
            {
                return;
            }

            base.Draw(context, gameTime);

            // captionColor holds ForegroundColor and is used for the main text, while color holds
            // CaptionColor for the caption line; a disabled button multiplies both by 0.5.
            Color captionColor = this._parent.ForegroundColor;
            Color color        = this._parent.CaptionColor;
            if (!this._parent.Enabled)
            {
                captionColor *= 0.5f;
                color        *= 0.5f;
            }

            Rectangle bounds = this._parent.RenderBounds;

            // border
            if (this._parent.BorderWidth != 0)
            {
                Rectangle innerBounds = bounds;
                // Inflate grows the rectangle by 10 px on the left and right and 6 px on the top
                // and bottom, so the background reaches past the control bounds.
                innerBounds.Inflate(10, 6);

                context.DrawTexture(this.Theme.ButtonBackgroundTexture, innerBounds, Color.White);
            }

            // icon
            if (this._parent.Icon is not null)
            {
                // The icon is half the button height and centered vertically; a height of 100
                // gives a 50 px icon at y 25, with x fixed at 20 and no bounds.X added.
                int iconWidth = (int)(bounds.Height * 0.5f);
                Rectangle iconBounds = new(20,
                                           (bounds.Height - iconWidth) / 2,
                                           bounds.Width,
                                           iconWidth);

                Color tint = this._parent.IconTint;
                if (!this._parent.Enabled)
                {
                    tint *= 0.5f;
                }

                context.DrawTexture(this._parent.Icon, iconBounds, tint, Origin.MiddleLeft);
            }

            // text
            if (this._parent.Caption == null)
            {
                // Single-line insets: 15 px per side with a border, plus 70 px on the left when
                // there is an icon and the text is left-aligned; width 300 with both gives left
                // 85, right 15, text width 200.
                int left  = 0;
                int right = 0;

                if (this._parent.BorderWidth != 0)
                {
                    left  += 15;
                    right += 15;
                }
                if (this._parent.Icon != null)
                {
                    if (this._parent.TextOrigin.X == 0)
                    {
                        left += 70;
                    }
                }

                Rectangle textBounds = new(bounds.X + left, bounds.Y + 3, bounds.Width - left - right, bounds.Height - 6);
                context.DrawText(this._parent._textDrawInfo, textBounds, captionColor, this._parent.TextOrigin);
                return;
            }

            // Two-line layout: the area is inset 8 px top and bottom, the label takes the upper
            // 60% and the caption the rest; height 100 gives 84, split into 50 and 34.
            Rectangle textOuterBounds;
            if (this._parent.Icon != null)
            {
                if (this._parent.TextOrigin.X == 0)
                {
                    textOuterBounds = new(bounds.X + 75, bounds.Y + 8, bounds.Width - 75 - 25, bounds.Height - 16);
                }
                else
                {
                    // For text that is not left-aligned, equal 70 px insets keep the text centered
                    // even though the icon sits only on the left.
                    textOuterBounds = new(bounds.X + 70, bounds.Y + 8, bounds.Width - 70 - 70, bounds.Height - 16);
                }
            }
            else
            {
                textOuterBounds = new(bounds.X + 20, bounds.Y + 8, bounds.Width - 40, bounds.Height - 16);
            }

            Rectangle captionTextBounds = new(textOuterBounds.X,
                                              textOuterBounds.Y,
                                              textOuterBounds.Width,
                                              (textOuterBounds.Height * 6) / 10);
            Rectangle captionBounds = new(textOuterBounds.X,
                                          captionTextBounds.Bottom,
                                          textOuterBounds.Width,
                                          textOuterBounds.Bottom - captionTextBounds.Bottom);

            context.DrawText(this._parent._textDrawInfo, captionTextBounds, captionColor, this._parent.TextOrigin);
            context.DrawText(this._parent._captionDrawInfo, captionBounds, color, this._parent.TextOrigin);
        }
    }
}
