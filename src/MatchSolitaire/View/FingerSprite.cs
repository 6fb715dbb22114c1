/*
 * Shows a looping hint finger that either taps in place with a fading ripple or drags a
 * see-through copy of a card out to DragToOffset and back. Each start method first calls
 * StopAnimation, then builds an Animation whose steps start the three field animations or timer
 * delays and call completionAction when finished; AndThen splits the steps into phases and
 * Loop(true) repeats them. Update advances the timer and each running field animation and copies
 * its value into _translation, _tapScale or _tapOpacity, which Draw reads. Load must run before
 * anything is drawn, since the finger texture is first set there.
 */
using NorreTo.Game;
using MatchSolitaire.Model;
using Microsoft.Xna.Framework;
using System;

namespace MatchSolitaire.View
{
    // Notes: the default finger drag animation is based on affine translation.
    public sealed class FingerSprite : Sprite
    {
        // Animation parameters
        private const double SpeedMultiplier = 1.5d;
        /// <summary>
        /// Length of one tap ripple, covering both its growth and its fade.
        /// </summary>
        private const int TapTimeMS = 500;
        /// <summary>
        /// Used twice in the tap loop: first as the time after the tap starts when the finger
        /// lifts, then as a rest before the loop repeats.
        /// </summary>
        private const double FingerDownUpDelayMS = 312.5d;

        /// <summary>
        /// Drives _translation, the finger's offset from Position; the drag, the tap's slide back
        /// to zero and both public Translate methods share it, so starting one replaces whatever it
        /// was running.
        /// </summary>
        private Vector2Animation _translateDeltaAnimation = new Vector2Animation(new CubicEase(EasingMode.EaseOut));
        private Vector2Animation _tapScaleAnimation = new Vector2Animation(new CubicEase(EasingMode.EaseOut));
        private FloatAnimation _tapOpacityAnimation = new FloatAnimation(new CubicEase(EasingMode.EaseOut));


        /// <summary>
        /// Copied from the animations in Update and read in Draw; _tapScale is multiplied with
        /// Scale for the ripple and _tapOpacity fades its tint.
        /// </summary>
        private Vector2 _translation;
        private Vector2 _tapScale;
        private float _tapOpacity;

        /// <summary>
        /// Runs the tap loop's delays; StopAnimation clears it so a pending callback cannot change
        /// the texture after a stop.
        /// </summary>
        private GameTimer _gameTimer;

        private TextureAsset _fingerTexture;
        /// <summary>
        /// True only between the tap scale animation's start callback and its end callback, while
        /// the ripple is drawn.
        /// </summary>
        private bool _showTapTexture;

        // Related to animation of the dragging card.
        private CardView _draggingCardView;
        /// <summary>
        /// While true, Update keeps the card copy under the finger; it is set when the outward drag
        /// starts and cleared when the return begins.
        /// </summary>
        private bool _isDraggingCard;

        /// <summary>
        /// Read each time a drag step starts, so a new value takes effect on the next pass of the
        /// loop.
        /// </summary>
        public Vector2 DragToOffset;
        public Vector2 CardOffset; // Notes: set this to set the offset of the dragging card view.

        // Members
        private Animation _currentAnimation;

        public FingerSprite()
        {
            _gameTimer = new GameTimer();
            _tapOpacity = 1.0f;
            _tapScale = Vector2.One;
            // A placeholder card keeps _draggingCardView non-null from the start; CloneCardView
            // replaces its content when a different card is given.
            _draggingCardView = new CardView(new Card(CardSuit.Diamonds, CardValue.Ace, CollectibleId.None));
        }

        private ThemeManager Theme
        {
            get { return ThemeManager.Instance; }
        }

        public override void Load()
        {
            base.Load();
            _fingerTexture = Theme.FingerUpTexture;
        }

        protected override void Update(GameTime gameTime)
        {
            base.Update(gameTime);

            _gameTimer.Update(gameTime);

            if (_translateDeltaAnimation.IsRunning)
            {
                _translateDeltaAnimation.Update(gameTime);
                _translation = _translateDeltaAnimation.Value;

                if (_isDraggingCard)
                {
                    // The card only follows while the translation animation runs; once it stops,
                    // the card stays where it was last put.
                    _draggingCardView.Position = this.Position + _translation + CardOffset;
                }
            }

            if (_tapScaleAnimation.IsRunning)
            {
                _tapScaleAnimation.Update(gameTime);
                _tapScale = _tapScaleAnimation.Value;
            }

            if (_tapOpacityAnimation.IsRunning)
            {
                _tapOpacityAnimation.Update(gameTime);
                _tapOpacity = _tapOpacityAnimation.Value;
            }
        }

        protected override void Draw(DrawContext context, GameTime gameTime)
        {
            // Nothing is drawn until Load has set the finger texture.
            if (_fingerTexture == null)
                return;

            // The finger is drawn at its animated offset, but the ripple below uses Position
            // alone, so it stays at the tap point.
            Vector2 position = this.Position + _translation;

            // Notes: draw the dragging card before the finger so the finger is always on top.
            if (_draggingCardView != null && _draggingCardView.IsVisible)
                _draggingCardView.InternalDraw(context, gameTime);

            if (_showTapTexture)
            {
                Vector2 tapOrigin = new Vector2(40.0f);
                context.DrawTexture(Theme.FingerTapTexture, this.Position, Color.White * _tapOpacity, Angle.Zero, tapOrigin, this.Scale * _tapScale, FlipOptions.None);
            }

            Vector2 origin = new Vector2(25.0f, 25.0f);
            context.DrawTexture(_fingerTexture, position, this.Color, Angle.Zero, origin, this.Scale, FlipOptions.None);
        }

        public void CloneCardView(CardView cardView)
        {
            // Cloning happens only when the suit or value differs: passing the same card again
            // keeps the existing copy and only refreshes its size.
            if (_draggingCardView.Card.Suit != cardView.Card.Suit || _draggingCardView.Card.Value != cardView.Card.Value)
            {
                _draggingCardView.Clone(cardView);
            }
            else
            {
                _draggingCardView.Size = cardView.Size; // Always update size to handle resizes
            }
        }


        /// <summary>
        /// Uses the first tap variant; StartTapAnimation2 is an alternative in which the finger
        /// also moves down 50 and back.
        /// </summary>
        public void StartTapAnimation()
        {
            StartTapAnimation1();
        }

        private void StartTapAnimation1()
        {
            StopAnimation();

            var tapTime = TimeSpan.FromMilliseconds(TapTimeMS);

            _draggingCardView.IsVisible = false;

            // If the finger was left offset, for example after a drag, it slides back to zero over
            // 250 ms, because StopAnimation stops the translation without resetting it.
            if (_translation != Vector2.Zero)
            {
                TranslateToDelta(Vector2.Zero, TimeSpan.Zero, TimeSpan.FromMilliseconds(250), null, null, new CubicEase(EasingMode.EaseOut));
            }

            Animation animation = new Animation();

            // First phase: the ripple grows from 0 to 0.7 scale over 500 ms while fading from 1 to
            // 0. Its start callback puts the finger down and shows the ripple, and its end
            // callback hides the ripple again.
            animation.Add((Action completionAction) =>
            {
                _tapScaleAnimation.EasingFunction = new CubicEase(EasingMode.EaseOut);
                _tapScaleAnimation.Start(Vector2.Zero, new Vector2(0.7f), TimeSpan.Zero, tapTime, () =>
                {
                    _showTapTexture = false;
                    completionAction();
                }, () => {
                    _fingerTexture = Theme.FingerDownTexture;
                    _showTapTexture = true;
                });

                _tapOpacityAnimation.EasingFunction = new CubicEase(EasingMode.EaseIn);
                _tapOpacityAnimation.Start(1.0f, 0.0f, TimeSpan.Zero, tapTime);
            });

            // Runs in the same phase as the ripple: after 312.5 ms the finger lifts while the
            // ripple is still fading.
            animation.Add((Action completionAction) =>
            {
                _gameTimer.DelayMilliseconds(FingerDownUpDelayMS, () =>
                {
                    _fingerTexture = Theme.FingerUpTexture;
                    completionAction();
                });
            });

            animation.AndThen();

            // Second phase, a 312.5 ms rest, so one full pass takes about 500 + 312.5 = 812.5 ms.
            animation.Add((Action completionAction) =>
            {
                _gameTimer.DelayMilliseconds(FingerDownUpDelayMS, completionAction);
            });

            animation.Loop(true);
            animation.Start();

            _currentAnimation = animation;
        }

        private void StartTapAnimation2()
        {
            StopAnimation();

            var tapTime = TimeSpan.FromMilliseconds(TapTimeMS);

            _draggingCardView.IsVisible = false;

            if (_translation != Vector2.Zero)
            {
                TranslateToDelta(Vector2.Zero, TimeSpan.Zero, TimeSpan.FromMilliseconds(250), null, null, new CubicEase(EasingMode.EaseOut));
            }

            Animation animation = new Animation();

            animation.Add((Action completionAction) =>
            {
                _tapScaleAnimation.EasingFunction = new CubicEase(EasingMode.EaseOut);
                _tapScaleAnimation.Start(Vector2.Zero, new Vector2(0.7f), TimeSpan.Zero, tapTime, () =>
                {
                    _showTapTexture = false;
                    completionAction();
                }, () => {
                    _fingerTexture = Theme.FingerDownTexture;
                    _showTapTexture = true;
                });

                _tapOpacityAnimation.EasingFunction = new CubicEase(EasingMode.EaseIn);
                _tapOpacityAnimation.Start(1.0f, 0.0f, TimeSpan.Zero, tapTime);
            });

            animation.Add((Action completionAction) =>
            {
                _translateDeltaAnimation.EasingFunction = new CubicEase(EasingMode.None);
                // After a 125 ms delay, the finger moves 50 down over 625 ms; this start callback
                // lifts the finger, while the ripple step puts it down.
                _translateDeltaAnimation.Start(Vector2.Zero, new Vector2(0.0f, 50.0f), TimeSpan.FromMilliseconds(125), TimeSpan.FromMilliseconds(625), completionAction, () => { _fingerTexture = Theme.FingerUpTexture; });
            });

            animation.AndThen();

            animation.Add((Action completionAction) =>
            {
                _translateDeltaAnimation.EasingFunction = new CubicEase(EasingMode.None);
                // Second phase: the finger returns from 50 down to zero in 562.5 ms.
                _translateDeltaAnimation.Start(new Vector2(0.0f, 50.0f), Vector2.Zero, TimeSpan.Zero, TimeSpan.FromMilliseconds(562.5), completionAction);
            });

            animation.Loop(true);
            animation.Start();

            _currentAnimation = animation;
        }

        /// <summary>
        /// The multiplier scales every duration: with the default of 1.5, the outward move takes
        /// 750 ms and the return takes 375 ms.
        /// </summary>
        public void StartDragAnimation(double speedMultiplier = SpeedMultiplier)
        {
            StopAnimation();

            // The card copy is drawn at 0.4 opacity and stays hidden until the outward move's
            // start callback makes it visible.
            _draggingCardView.Opacity = 0.4f;
            _showTapTexture = false;

            Animation animation = new Animation();

            animation.Add((Action completionAction) =>
            {
                _translateDeltaAnimation.EasingFunction = new CubicEase(EasingMode.None);
                // The start callback presses the finger and attaches the card, so nothing appears
                // dragged until motion actually begins.
                _translateDeltaAnimation.Start(Vector2.Zero, DragToOffset, TimeSpan.FromMilliseconds(0 * speedMultiplier), TimeSpan.FromMilliseconds(500 * speedMultiplier), completionAction, () => { _fingerTexture = Theme.FingerDownTexture; _isDraggingCard = true; _draggingCardView.IsVisible = true; });
            });

            animation.AndThen();

            animation.Add((Action completionAction) =>
            {
                // Dragging stops before the return, so the card copy stays at DragToOffset while
                // the finger goes back to zero.
                _fingerTexture = Theme.FingerUpTexture;
                _isDraggingCard = false;
                _translateDeltaAnimation.EasingFunction = new CubicEase(EasingMode.None);
                _translateDeltaAnimation.Start(DragToOffset, Vector2.Zero, TimeSpan.Zero, TimeSpan.FromMilliseconds(250 * speedMultiplier), completionAction);
            });

            animation.Loop(true);
            animation.Start();

            _currentAnimation = animation;
        }

        public void TranslateFromDelta(Vector2 fromDelta, Vector2 toDelta, TimeSpan delay, TimeSpan duration, Action startAction = null, Action endAction = null, IEasingFunction ease = null, bool loop = false)
        {
            _translateDeltaAnimation.EasingFunction = ease ?? new CubicEase(EasingMode.EaseOut);
            _translateDeltaAnimation.Loop = loop;
            // The animation takes the end callback before the start callback, the reverse of this
            // method's parameter order.
            _translateDeltaAnimation.Start(fromDelta, toDelta, delay, duration, endAction, startAction);
        }

        public void TranslateToDelta(Vector2 toDelta, TimeSpan delay, TimeSpan duration, Action startAction = null, Action endAction = null, IEasingFunction ease = null, bool loop = false)
        {
            _translateDeltaAnimation.EasingFunction = ease ?? new CubicEase(EasingMode.EaseOut);
            _translateDeltaAnimation.Loop = loop;
            // Starts from the current _translation, so the finger does not jump; the ease defaults
            // to cubic ease-out.
            _translateDeltaAnimation.Start(_translation, toDelta, delay, duration, endAction, startAction);
        }

        public override void StopAnimation()
        {
            base.StopAnimation();

            if (_currentAnimation != null)
            {
                _currentAnimation.Stop();
                _currentAnimation = null;
            }

            _translateDeltaAnimation.Stop();

            _tapOpacityAnimation.Stop();
            _tapScaleAnimation.Stop();

            // Stops the field animations, the timer and the composed loop, and hides the card;
            // _translation and the finger texture keep their last values.
            _gameTimer.Clear();

            if (_draggingCardView != null)
                _draggingCardView.IsVisible = false;
        }
    }
}
