/*
 * Draws and handles a round image button: an optional background border, an image scaled to fit,
 * and a hit area that is a circle (or square) enlarged by HitTestScale. A TapGestureRecognizer
 * calls the ITapGestureDelegate methods. OnBeginGesture sets a 500 ms long-press deadline, which
 * Update checks each frame. Reaching it ends the gesture, fires LongPressAction and suppresses the
 * next TappedAction. Load must run before Update or Flash, because it creates the GameTimer they
 * use.
 */
using System;
using NorreTo.Game;
using Microsoft.Xna.Framework;

namespace MatchSolitaire.View;

public sealed class RoundButton : Control, ITapGestureDelegate
{
    public RoundButton()
    {
        HitTestVisible = true;

        AnimatePressedAction = true;

        // The recognizer reports its gestures back to this control through the delegate methods.
        _tapRecognizer = new TapGestureRecognizer(this)
        {
            MinimumTapTime = TimeSpan.FromMilliseconds(250),
        };
    }

    private TapGestureRecognizer _tapRecognizer;

    /// <summary>
    /// Created in Load; Flash and Update use it.
    /// </summary>
    private GameTimer _gameTimer;

    public TextureAsset Image { get; set; }
    public Action BeginTapAction { get; set; }

    public Action LongPressAction;

    public bool AnimatePressedAction { get; set; }

    public Action TappedAction { get; set; }

    /// <summary>
    /// 0 draws no background; exactly 2 uses the larger inflate in Draw.
    /// </summary>
    public float BorderWidth = 2;

    DateTime _longPressTriggerTime;
    bool _isPossibleLongPress;
    bool _isLongPress;

    static readonly TimeSpan LongPressDelay = TimeSpan.FromMilliseconds(500);

    private ThemeManager Theme => ThemeManager.Instance;

    //--------------------------------------------------------------------------
    public void Flash(TimeSpan delay = default)
    {
        if (delay == default)
        {
            delay = TimeSpan.Zero;
        }

        // The delay runs on the button's own timer, which only advances in Update.
        _gameTimer.Delay(delay, InternalFlash);
    }

    //--------------------------------------------------------------------------
    void InternalFlash()
    {
        // Fades to 25% opacity and back to full; the finish callback calls InternalFlash again, so
        // the pulse repeats until it is stopped.
        FadeTo(.25f, TimeSpan.FromMilliseconds(1000), TimeSpan.FromMilliseconds(250), finish: () =>
        {
            FadeTo(1, TimeSpan.Zero, TimeSpan.FromMilliseconds(250), finish: InternalFlash, ease: new CubicEase(EasingMode.EaseIn));
        }, ease: new CubicEase(EasingMode.None));
    }

    //--------------------------------------------------------------------------
    public override void StopAnimation()
    {
        base.StopAnimation();

        // Full opacity is restored because a flash can be stopped mid-fade.
        Opacity = 1;
    }

    /// <summary>
    /// The default of 2 doubles the hit radius beyond the visible button.
    /// </summary>
    public float HitTestScale = 2;

    public bool HitTestShapeIsRound = true;

    //--------------------------------------------------------------------------
    public override bool HitTest(Vector2 point)
    {
        bool hit;

        if (HitTestShapeIsRound)
        {
            Rectangle bounds = RenderBounds;

            Vector2 difference = point - bounds.Center.ToVector2();
            float distanceSquared = difference.LengthSquared();

            // For 40-wide bounds and scale 2 the radius is 40, so points up to 40 from the centre
            // hit.
            var radius = bounds.Width * 0.5f * HitTestScale;

            hit = distanceSquared <= (radius * radius);
        }
        else
        {
            // The square is centred on the control's size in coordinates that start at 0,0: width
            // and height 40 with scale 2 give (-20, -20, 80, 80).
            int diameter = (int)(Size.Width * HitTestScale);

            Rectangle bounds = new (((Size.Width - diameter) / 2),
                                        ((Size.Height - diameter) / 2),
                                        diameter,
                                        diameter);

            hit = bounds.Contains(point);
        }
        return hit;
    }

    //--------------------------------------------------------------------------
    public override void Load()
    {
        base.Load();

        _gameTimer = new GameTimer();
    }

    //--------------------------------------------------------------------------
    public override void Update(GameTime gameTime)
    {
        base.Update(gameTime);

        _gameTimer.Update(gameTime);

        if (_isPossibleLongPress)
        {
            // The deadline is measured in wall-clock UTC, not game time.
            if (DateTime.UtcNow >= _longPressTriggerTime)
            {
                // _isLongPress is set before the gesture ends so OnTapped skips TappedAction;
                // OnEndGesture clears _isPossibleLongPress, so this fires once.
                _isLongPress = true;
                ((ITapGestureDelegate)this).OnEndGesture();

                OnLongPress();
            }
        }
    }

    internal bool IsDrawEnabled = true;

    //--------------------------------------------------------------------------
    public override void Draw(DrawContext context, GameTime gameTime)
    {
        if (!IsDrawEnabled)
        {
            return;
        }
        
        base.Draw(context, gameTime);

        // At zero opacity the border and image are skipped, but the base drawing has already run.
        if (Opacity > 0)
        {
            if (BorderWidth > 0)
            {
                var borderBounds = RenderBounds;

                // A width of exactly 2 grows the border by 14/12; any other positive width grows
                // it by 10/6.
                if (BorderWidth == 2.0f)
                {
                    borderBounds.Inflate(14,12);
                }
                else
                {
                    borderBounds.Inflate(10,6);
                }

                context.DrawTexture(Theme.ButtonBackgroundTexture, borderBounds, Color.White);
            }

            TextureAsset image = Image;

            if (image != null)
            {
                Rectangle imageBounds = RenderBounds;

                // Scaled to fit
                Vector2 imageScale = new Vector2(Math.Min((float)imageBounds.Width / image.Width,
                                                          (float)imageBounds.Height / image.Height));

                // Origin splits the space left over: 80×80 bounds and a 160×100 image give scale
                // 0.5 and an 80×50 image; with origin Y 0.5 it sits 15 down.
                Vector2 position = new Vector2(imageBounds.X + Origin.X * (imageBounds.Width - imageScale.X * image.Width),
                                               imageBounds.Y + Origin.Y * (imageBounds.Height - imageScale.Y * image.Height));
                                               
                context.DrawTexture(image, position, ForegroundColor, Angle.Zero, Origin.TopLeft, imageScale, FlipOptions.None);
            }
        }
    }

    #region ITapGestureDelegate
    //--------------------------------------------------------------------------
    public override bool HandlePointerEvent(PointerEventArgs e)
    {
        return _tapRecognizer.HandlePointerEvent(e);
    }

    //--------------------------------------------------------------------------
    void ITapGestureDelegate.CapturePointer(int pointerId)
    {
        CapturePointer(pointerId);
    }

    //--------------------------------------------------------------------------
    void ITapGestureDelegate.ReleasePointer(int pointerId)
    {
        ReleasePointer(pointerId);
    }

    //--------------------------------------------------------------------------
    void ITapGestureDelegate.OnBeginGesture()
    {
        if (AnimatePressedAction)
        {
            // The button shrinks to 0.9 over 100 ms while pressed.
            ScaleFrom(Scale, new Vector2(0.9f), TimeSpan.Zero, TimeSpan.FromMilliseconds(100));
        }

        _isPossibleLongPress = true;
        _isLongPress = false;
        // Arms the long-press deadline 500 ms from now.
        _longPressTriggerTime = DateTime.UtcNow + LongPressDelay;

        BeginTapAction?.Invoke();
    }

    //--------------------------------------------------------------------------
    void ITapGestureDelegate.OnEndGesture()
    {
        if (AnimatePressedAction)
        {
            // The button returns to full scale over 50 ms.
            ScaleFrom(Scale, Vector2.One, TimeSpan.Zero, TimeSpan.FromMilliseconds(50));
        }

        _isPossibleLongPress = false;
    }

    //--------------------------------------------------------------------------
    void ITapGestureDelegate.OnTapped(TappedEventArgs e)
    {
        // After a long press the tap is suppressed.
        if (!_isLongPress)
        {
            TappedAction?.Invoke();
        }
    }
    #endregion

    private void OnLongPress()
    {
        LongPressAction?.Invoke();
    }
}
