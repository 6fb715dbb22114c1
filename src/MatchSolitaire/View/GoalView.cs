/*
 * Draws the goal counter: either a goal texture or a fan of MatchSize small cards colored by suit,
 * then a circle holding the count. ResetGoalCount shows a value at once; QueueGoalCount shows it
 * after a delay, with a vertical pop-in, and values appear one per timer callback. Taps go through
 * a tap recognizer to TappedAction. Load must run before ResetGoalCount or Draw, because it
 * creates the text info both use.
 */
using NorreTo.Game;
using NorreTo.Library;
using MatchSolitaire.Model;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using System;
using System.Collections.Generic;
using System.Globalization;

namespace MatchSolitaire.View
{
    public sealed class GoalView : Control, ITapGestureDelegate
    {
        private TextDrawInfo _goalCountDrawInfo;

        private FloatAnimation _counterScaleAnimation = new FloatAnimation(new CubicEase(EasingMode.EaseIn));
        private Vector2 _counterScale = Vector2.One;
        private GameTimer _gameTimer;
        /// <summary>
        /// Values waiting to be shown; _goalCount already holds the newest value while the
        /// displayed text lags behind.
        /// </summary>
        private Queue<int> _counterQueue;
        private int _goalCount;
        private TapGestureRecognizer _tapRecognizer;

        /// <summary>
        /// Above one, the fanned cards cycle through that many suit colors, starting at SingleSuit.
        /// </summary>
        public int SuitCount = 1;
        public Action TappedAction;
        public int MatchSize;
        public CardSuit SingleSuit;
        public TextureAsset GoalTexture;

        public GoalView()
        {
            _gameTimer = new GameTimer();
            _counterQueue = new Queue<int>();

            this.HitTestVisible = true;
            _tapRecognizer = new TapGestureRecognizer(this);
        }

        public override void Load()
        {
            base.Load();

            _goalCountDrawInfo = new TextDrawInfo(Theme.LargeFont) { Text = "0" };
        }

        private ThemeManager Theme
        {
            get { return ThemeManager.Instance; }
        }

        public void ResetGoalCount(int value)
        {
            // Clears the pending timer and queue so that an older queued value cannot overwrite
            // this one later.
            _gameTimer.Clear();
            _counterQueue.Clear();
            _goalCount = value;
            _goalCountDrawInfo.Text = value.ToString(CultureInfo.InvariantCulture);
            _counterScaleAnimation.Stop();
            _counterScale = Vector2.One;
        }

        public void QueueGoalCount(int value, TimeSpan delay)
        {
            _goalCount = value;
            _counterQueue.Enqueue(value);
            // Each callback dequeues the oldest value, whatever its own delay: queueing 5 with 300
            // ms and then 4 with 100 ms shows 5 at 100 ms and 4 at 300 ms.
            _gameTimer.Delay(delay, DequeueGoalCount);
        }

        private void DequeueGoalCount()
        {
            if (_counterQueue.Count > 0)
            {
                var value = _counterQueue.Dequeue();
                _goalCountDrawInfo.Text = value.ToString(CultureInfo.InvariantCulture);
                // The count grows from 0 to 1 over 200 ms; Update turns that into a scale of (1,
                // value), so only the height animates.
                _counterScaleAnimation.Start(0.0f, 1.0f, TimeSpan.Zero, TimeSpan.FromMilliseconds(200), () =>
                {
                    _counterScale = Vector2.One;
                });
            }
        }

        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);

            _gameTimer.Update(gameTime);

            if (_counterScaleAnimation.IsRunning)
            {
                _counterScaleAnimation.Update(gameTime);
                _counterScale = new Vector2(1, _counterScaleAnimation.Value);
            }
        }
        

        public override void Draw(DrawContext context, GameTime gameTime)
        {
            // A hidden view draws nothing, not even its base.
            if (!this.Visible)
                return;

            base.Draw(context, gameTime);

            // This vector is passed as the scale argument, so the fanned cards and the circle are
            // drawn at half size.
            Vector2 origin = new Vector2(0.5f);
            Color lightColor = Theme.Mode == ThemeMode.Dark ? Theme.CurrentDeckTheme.DarkLightColor : Theme.CurrentDeckTheme.LightLightColor;
            // Goal Card
            if (GoalTexture != null)
            {
                context.DrawTexture(GoalTexture, new Vector2(40.0f, 70.0f), Color.White, Angle.Zero, Origin.BottomCenter, new Vector2(0.3f), FlipOptions.None);
            }
            else if (MatchSize > 0)
            {
                // The fan starts further right as MatchSize grows: a MatchSize of 3 gives x = 20 +
                // 10 = 30.
                Vector2 cardPos = new Vector2(20 + 5 * (MatchSize - 1), 0.0f);
                Angle cardRot = Angle.Zero;
                // Drawn from the last index down, so card 0 ends up on top. For i = 2, the offset
                // is ((-18+4)*2, (6+4)*2) = (-28, 20) with a rotation of -30 degrees.
                for (int i = MatchSize - 1; i >= 0; i--)
                {
                    // The & 3 wraps the index into four suit colors: with SuitCount 2 and
                    // SingleSuit 3, card 0 uses color 3 and card 1 uses (1+3)&3 = 0.
                    SuitColor suitColor = SuitCount > 1 ? Theme.CurrentDeckTheme.SuitColors[((i % SuitCount) + (int)SingleSuit) & 3] : Theme.CurrentDeckTheme.SuitColors[(int)SingleSuit];
                    Color accentColor = Theme.Mode == ThemeMode.Dark ? suitColor.DarkBaseColor : suitColor.LightBaseColor;
                    DrawMatchCard(context, cardPos + new Vector2((-18 + 2 * i) * i, (6 + 2 * i) * i), origin, cardRot + Angle.FromDegrees(-15 * i), accentColor, lightColor);
                }
            }

            context.DrawTexture(Theme.GoalCircleTexture, new Vector2(29.5f, 40.0f), lightColor, Angle.Zero, Origin.MiddleLeft, origin, FlipOptions.None);
            context.DrawText(_goalCountDrawInfo, new Vector2(51.5f, 40.0f), Theme.NormalTextColor, Origin.Center, _counterScale);
        }

        private void DrawMatchCard(DrawContext context, Vector2 position, Vector2 scale, Angle rotation, Color accentColor, Color frameColor)
        {
            // Both card layers are multiplied by Opacity, so the fan fades with the control.
            context.DrawTexture(Theme.GoalCardBackgroundTexture, position, accentColor * this.Opacity, rotation, Origin.TopLeft, scale, FlipOptions.None);
            context.DrawTexture(Theme.GoalCardFrameTexture, position, frameColor * this.Opacity, rotation, Origin.TopLeft, scale, FlipOptions.None);
        }

        #region Handle Touch Events

        public override bool HandlePointerEvent(PointerEventArgs e)
        {
            // Every pointer event goes to the recognizer, which captures and releases the pointer
            // through the delegate methods below.
            return _tapRecognizer.HandlePointerEvent(e);
        }

        void ITapGestureDelegate.CapturePointer(int pointerId)
        {
            this.CapturePointer(pointerId);
        }

        void ITapGestureDelegate.ReleasePointer(int pointerId)
        {
            this.ReleasePointer(pointerId);
        }

        void ITapGestureDelegate.OnBeginGesture()
        {
            // Optional: Provide visual feedback when the user is starting a gesture on this control.
        }

        void ITapGestureDelegate.OnEndGesture()
        {
            // Optional: Provide visual feedback when the user has stopped a gesture on this control.
        }

        void ITapGestureDelegate.OnTapped(TappedEventArgs e)
        {
            // A tap does nothing when no TappedAction is set.
            TappedAction?.Invoke();
        }
        #endregion
    }
}
