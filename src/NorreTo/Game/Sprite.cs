using System;
using Microsoft.Xna.Framework;

namespace NorreTo.Game
{
	/// <summary>
	/// Base class for Sprite
	/// </summary>
	public abstract class Sprite
	{
		/// <summary>
		/// Starts fully opaque, untinted, unscaled and visible, so a new sprite draws as-is before
		/// any animation runs.
		/// </summary>
		protected Sprite ()
		{
			Color = Color.White;
			Scale = Vector2.One;
			Opacity = 1f;
			IsVisible = true;
		}

		/// <summary>
		/// Gets or sets a value indicating whether this <see cref="NorreTo.Game.Sprite"/> is visible.
		/// </summary>
		/// <value><c>true</c> if is visible; otherwise, <c>false</c>.</value>
		public virtual bool IsVisible {
			get;
			set;
		}

		/// <summary>
		/// True while any of the five property animations is still running; a looping animation
		/// keeps this true until StopAnimation is called.
		/// </summary>
		public virtual bool IsAnimating {
			get { return _translateAnimation.IsRunning || _scaleAnimation.IsRunning || _opacityAnimation.IsRunning || _rotationAnimation.IsRunning || _translateDeltaAnimation.IsRunning; }
		}

		/// <summary>
		/// Gets or sets the size of sprite.
		/// </summary>
		/// <value>The size.</value>
		public virtual Size Size {
			get;
			set;
		}

		/// <summary>
		/// Gets or sets the position in screen coordinate.
		/// </summary>
		/// <value>The position.</value>
		public virtual Vector2 Position {
			get;
			set;
		}

		/// <summary>
		/// Gets or sets a translation to offset position of sprite.
		/// </summary>
		/// <value>The translation.</value>
		public virtual Vector2 Translation {
			get;
			set;
		}

		/// <summary>
		/// Gets or sets the scale of the sprite.
		/// </summary>
		/// <value>The scale.</value>
		public virtual Vector2 Scale {
			get;
			set;
		}

		/// <summary>
		/// Gets or sets the rotation of the sprite.
		/// </summary>
		/// <value>The rotation.</value>
		public virtual Angle Rotation {
			get;
			set;
		}

		/// <summary>
		/// Gets or sets the origin of sprite.
		/// </summary>
		/// <value>The origin.</value>
		public virtual Origin Origin {
			get;
			set;
		}

		/// <summary>
		/// Gets or sets the color of sprite.
		/// </summary>
		/// <value>The color.</value>
		public virtual Color Color {
			get;
			set;
		}

		/// <summary>
		/// Gets or sets the opacity (range: [0, 1], optiona, default is 1).
		/// </summary>
		/// <value>The opacity.</value>
		public virtual float Opacity {
			get;
			set;
		}

		/// <summary>
		/// Gets or sets the sorting value used for drawing order.
		/// </summary>
		/// <value>The sorting value.</value>
		public virtual int SortOrder {
			get;
			set;
		}

		/// <summary>
		/// Loads the sprite.
		/// </summary>
		public virtual void Load()
		{
		}

		/// <summary>
		/// Unloads the sprite.
		/// </summary>
		public virtual void Unload()
		{
		}

		/// <summary>
		/// Animation to translate position of sprite.
		/// </summary>
		/// <param name="translateFrom">Specifies the position to start.</param>
		/// <param name="translateTo">Specifies the position to stop.</param>
		/// <param name="delay">The wait time before starting animation, 0 if there is no delay time.</param>
		/// <param name="duration">The animation duration or time to translate from translateFrom to translateTo.</param>
		/// <param name="startAction">[optional]Fires when animation starts.</param>
		/// <param name="endAction">[optional]Fires when animation completes.</param>
		public void TranslateFrom (Vector2 translateFrom, 
			Vector2 translateTo, 
			TimeSpan delay, 
			TimeSpan duration, 
			Action startAction = null,
			Action endAction = null,
			IEasingFunction ease = null,
			bool loop = false)
		{
			// A null ease falls back to a cubic ease-out, so callers get the same curve whether or
			// not they pass one.
			_translateAnimation.EasingFunction = ease ?? new CubicEase(EasingMode.EaseOut);
			_translateAnimation.Loop = loop;
			_translateAnimation.Start(translateFrom, translateTo, delay, duration, endAction, startAction);
		}

		/// <summary>
		/// Animation to translate to a specified position.
		/// </summary>
		/// <param name="positionTo">Specifies the position to stop.</param>
		/// <param name="delay">The wait time before starting animation.</param>
		/// <param name="duration">The animation duration.</param>
		/// <param name="startAction">[optional]Fires when animation starts.</param>
		/// <param name="endAction">[optional]Fires when animation completes.</param>
		public void TranslateTo (Vector2 positionTo, 
			TimeSpan delay, 
			TimeSpan duration, 
			Action startAction = null,
			Action endAction = null,
			IEasingFunction ease = null,
			bool loop = false)
		{
			_translateAnimation.EasingFunction = ease ?? new CubicEase(EasingMode.EaseOut);
			_translateAnimation.Loop = loop;
			// Starts from the current Position, so calling this mid-animation continues smoothly
			// from wherever the sprite is now.
			_translateAnimation.Start(Position, positionTo, delay, duration, endAction, startAction);
		}

		/// <summary>
		/// Animates Translation, the offset added to Position, so Position itself stays free for
		/// its own animation.
		/// </summary>
		public void TranslateFromDelta (Vector2 fromDelta, 
			Vector2 toDelta, 
			TimeSpan delay, 
			TimeSpan duration, 
			Action startAction = null,
			Action endAction = null,
			IEasingFunction ease = null,
			bool loop = false)
		{
			// Sets the offset at once so the first frame already shows fromDelta, even while a
			// delay is pending.
			Translation = fromDelta;

			// Unlike the other animations, a null ease is passed straight through rather than
			// replaced by a cubic ease-out.
			_translateDeltaAnimation.EasingFunction = ease;
			_translateDeltaAnimation.Loop = loop;
			_translateDeltaAnimation.Start(fromDelta, toDelta, delay, duration, endAction, startAction);
		}

		/// <summary>
		/// Animation to scale the whole sprite.
		/// </summary>
		/// <param name="scaleFrom">Specifies the scale of the sprite to start.</param>
		/// <param name="scaleTo">Specifies the scale of the sprite to stop.</param>
		/// <param name="delay">The wait time before starting animation, 0 if there is no delay time.</param>
		/// <param name="duration">The animation duration or time to scale from scaleFrom to scaleTo.</param>
		/// <param name="startAction">[optional]Fires when animation starts.</param>
		/// <param name="endAction">[optional]Fires when animation completes.</param>
		public void ScaleFrom (Vector2 scaleFrom, 
			Vector2 scaleTo, 
			TimeSpan delay, 
			TimeSpan duration, 
			Action startAction = null,
			Action endAction = null,
			IEasingFunction ease = null,
			bool loop = false)
		{
			_scaleAnimation.EasingFunction = ease ?? new CubicEase(EasingMode.EaseOut);
			_scaleAnimation.Loop = loop;
			_scaleAnimation.Start(scaleFrom, scaleTo, delay, duration, endAction, startAction);
		}

		/// <summary>
		/// Animation to scale the whole sprite.
		/// </summary>
		/// <param name="scaleTo">Specifies the scale of the sprite to stop.</param>
		/// <param name="delay">The wait time before starting animation.</param>
		/// <param name="duration">The animation duration.</param>
		/// <param name="startAction">[optional]Fires when animation starts.</param>
		/// <param name="endAction">[optional]Fires when animation completes.</param>
		public void ScaleTo (Vector2 scaleTo, 
			TimeSpan delay, 
			TimeSpan duration,
			Action startAction = null,
			Action endAction = null,
			IEasingFunction ease = null,
			bool loop = false)
		{
			_scaleAnimation.EasingFunction = ease ?? new CubicEase(EasingMode.EaseOut);
			_scaleAnimation.Loop = loop;
			// Starts from the current Scale, so an interrupted scale continues from its present
			// value.
			_scaleAnimation.Start(Scale, scaleTo, delay, duration, endAction, startAction);
		}


		/// <summary>
		/// Animation to fade the sprite.
		/// </summary>
		/// <param name="fadeFrom">Fade from.</param>
		/// <param name="fadeTo">Fade to.</param>
		/// <param name="delay">Delay.</param>
		/// <param name="duration">Duration.</param>
		/// <param name="startAction">[optional]Fires when animation starts.</param>
		/// <param name="endAction">[optional]Fires when animation completes.</param>
		public void FadeFrom (float fadeFrom, 
			float fadeTo, 
			TimeSpan delay, 
			TimeSpan duration, 
			Action startAction = null,
			Action endAction = null,
			IEasingFunction ease = null,
			bool loop = false)
		{
			_opacityAnimation.EasingFunction = ease ?? new CubicEase(EasingMode.EaseOut);
			_opacityAnimation.Loop = loop;
			_opacityAnimation.Start(fadeFrom, fadeTo, delay, duration, endAction, startAction);
		}

		/// <summary>
		/// Animation to fade the sprite.
		/// </summary>
		/// <param name="fadeTo">Fade to.</param>
		/// <param name="delay">Delay.</param>
		/// <param name="duration">Duration.</param>
		/// <param name="startAction">[optional]Fires when animation starts.</param>
		/// <param name="endAction">[optional]Fires when animation completes.</param>
		public void FadeTo (float fadeTo, 
			TimeSpan delay, 
			TimeSpan duration,
			Action startAction = null,
			Action endAction = null,
			IEasingFunction ease = null,
			bool loop = false)
		{
			_opacityAnimation.EasingFunction = ease ?? new CubicEase(EasingMode.EaseOut);
			_opacityAnimation.Loop = loop;
			// Starts from the current Opacity; the range [0, 1] is not enforced here, so callers
			// must keep fadeTo in range.
			_opacityAnimation.Start(Opacity, fadeTo, delay, duration, endAction, startAction);
		}

		/// <summary>
		/// Animation to rotate the sprite.
		/// </summary>
		/// <param name="rotateFrom">Rotate from.</param>
		/// <param name="rotateTo">Rotate to.</param>
		/// <param name="delay">Delay.</param>
		/// <param name="duration">Duration.</param>
		/// <param name="startAction">[optional]Fires when animation starts.</param>
		/// <param name="endAction">[optional]Fires when animation completes.</param>
		public void RotateFrom (Angle rotateFrom, 
			Angle rotateTo, 
			TimeSpan delay, 
			TimeSpan duration, 
			Action startAction = null,
			Action endAction = null,
			IEasingFunction ease = null,
			bool loop = false)
		{
			_rotationAnimation.EasingFunction = ease ?? new CubicEase(EasingMode.EaseOut);
			_rotationAnimation.Loop = loop;
			// Angles are animated as plain radians, so rotating from 350 to 10 degrees turns the
			// long way through 180 degrees rather than 20 degrees.
			_rotationAnimation.Start(rotateFrom.Radians, rotateTo.Radians, delay, duration, endAction, startAction);
		}

		/// <summary>
		/// Animation to rotate the sprite.
		/// </summary>
		/// <param name="rotateTo">Rotate to.</param>
		/// <param name="delay">Delay.</param>
		/// <param name="duration">Duration.</param>
		/// <param name="startAction">[optional]Fires when animation starts.</param>
		/// <param name="endAction">[optional]Fires when animation completes.</param>
		public void RotateTo (Angle rotateTo, 
			TimeSpan delay, 
			TimeSpan duration, 
			Action startAction = null,
			Action endAction = null,
			IEasingFunction ease = null,
			bool loop = false)
		{
			_rotationAnimation.EasingFunction = ease ?? new CubicEase(EasingMode.EaseOut);
			_rotationAnimation.Loop = loop;
			_rotationAnimation.Start(Rotation.Radians, rotateTo.Radians, delay, duration, endAction, startAction);
		}

		/// <summary>
		/// Stops all five animations; each property keeps the last value written to it rather than
		/// jumping to its target.
		/// </summary>
		public virtual void StopAnimation()
		{
			_translateAnimation.Stop();
			_scaleAnimation.Stop();
			_opacityAnimation.Stop();
			_rotationAnimation.Stop();
			_translateDeltaAnimation.Stop();
		}

		private Vector2Animation _translateAnimation = new Vector2Animation(new CubicEase(EasingMode.EaseOut));
		private Vector2Animation _scaleAnimation = new Vector2Animation(new CubicEase(EasingMode.EaseOut));
		private FloatAnimation _opacityAnimation = new FloatAnimation(new CubicEase(EasingMode.EaseOut));
		private FloatAnimation _rotationAnimation = new FloatAnimation(new CubicEase(EasingMode.EaseOut));
		private readonly Vector2Animation _translateDeltaAnimation = new Vector2Animation(new CubicEase(EasingMode.EaseOut));

		/// <summary>
		/// Applies each running animation to its property before calling Update, so subclass logic
		/// sees this frame's animated values.
		/// </summary>
		internal void InternalUpdate(GameTime gameTime)
		{
			if (_translateAnimation.IsRunning) {
				_translateAnimation.Update(gameTime);
				// Overwrites Position every frame while running, so any value set directly during
				// the animation is lost on the next update.
				Position = _translateAnimation.Value;
			}

			if (_scaleAnimation.IsRunning) {
				_scaleAnimation.Update(gameTime);
				Scale = _scaleAnimation.Value;
			}

			if (_opacityAnimation.IsRunning) {
				_opacityAnimation.Update(gameTime);
				Opacity = _opacityAnimation.Value;
			}

			if (_rotationAnimation.IsRunning) {
				_rotationAnimation.Update(gameTime);
				Rotation = Angle.FromRadians(_rotationAnimation.Value);
			}

			if (_translateDeltaAnimation.IsRunning) {
				_translateDeltaAnimation.Update(gameTime);
				Translation = _translateDeltaAnimation.Value;
			}

			Update(gameTime);
		}

		/// <summary>
		/// Only the owning batch calls this, after its own visibility and sort-order checks.
		/// </summary>
		internal void InternalDraw(DrawContext context, GameTime gameTime)
		{
			Draw(context, gameTime);
		}

		protected abstract void Draw(DrawContext context, GameTime gameTime);

		protected virtual void Update(GameTime gameTime)
		{
		}
	}
}
