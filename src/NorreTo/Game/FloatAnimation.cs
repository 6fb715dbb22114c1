using System;
using Microsoft.Xna.Framework;

namespace NorreTo.Game
{
	/// <summary>
	/// A time-based tween of a value, driven by <see cref="Update(GameTime)"/>: after the delay it
	/// eases from the start value to the end value over the duration. Unlike the frame-counted
	/// storyboards, its length does not depend on the frame rate.
	/// </summary>
	public abstract class ValueAnimation<T>
	{
		protected ValueAnimation()
			: this(null)
		{
		}

		/// <summary>
		/// A null easing function means linear progress.
		/// </summary>
		protected ValueAnimation(IEasingFunction easingFunction)
		{
			EasingFunction = easingFunction;
		}

		/// <summary>
		/// The curve of the progress; null means linear.
		/// </summary>
		public IEasingFunction EasingFunction { get; set; }

		/// <summary>
		/// When set, the animation starts over from the start value each time it reaches the end,
		/// and runs until stopped; the completed action is not called.
		/// </summary>
		public bool Loop { get; set; }

		/// <summary>
		/// True from Start (including the delay) until the end is reached or Stop is called.
		/// </summary>
		public bool IsRunning
		{
			get { return _isRunning; }
		}

		/// <summary>
		/// The current value; the start value during the delay.
		/// </summary>
		public T Value
		{
			get { return _value; }
		}

		/// <summary>
		/// Starts (or restarts) the animation. The time counts from the next Update.
		/// </summary>
		/// <param name="from">The value at the start.</param>
		/// <param name="to">The value at the end.</param>
		/// <param name="beginTime">The wait before the value starts to change.</param>
		/// <param name="duration">The time from the start value to the end value.</param>
		/// <param name="completedAction">Called once when the end value is reached.</param>
		/// <param name="startedAction">Called once when the delay has passed and the value starts to change.</param>
		public void Start(T from, T to, TimeSpan beginTime, TimeSpan duration, Action completedAction = null, Action startedAction = null)
		{
			_from = from;
			_to = to;
			_beginTime = beginTime;
			_duration = duration;
			_completedAction = completedAction;
			_startedAction = startedAction;
			_elapsed = TimeSpan.Zero;
			_hasStarted = false;
			_value = from;
			_isRunning = true;
		}

		/// <summary>
		/// Stops the animation where it is; the value stays and no action is called.
		/// </summary>
		public void Stop()
		{
			_isRunning = false;
			_completedAction = null;
			_startedAction = null;
		}

		/// <summary>
		/// Advances the animation by the frame's elapsed time.
		/// </summary>
		public void Update(GameTime gameTime)
		{
			if (!_isRunning)
			{
				return;
			}

			_elapsed += gameTime.ElapsedGameTime;
			if (_elapsed < _beginTime)
			{
				return;
			}

			if (!_hasStarted)
			{
				_hasStarted = true;
				Action started = _startedAction;
				started?.Invoke();
				// The started action may have stopped or restarted this animation.
				if (!_isRunning || _hasStarted == false)
				{
					return;
				}
			}

			TimeSpan active = _elapsed - _beginTime;
			if (active >= _duration)
			{
				if (Loop && _duration > TimeSpan.Zero)
				{
					// Starts over, keeping the time past the end so the loop does not drift.
					long ticks = active.Ticks % _duration.Ticks;
					_elapsed = _beginTime + TimeSpan.FromTicks(ticks);
					_value = Interpolate(_from, _to, Ease((float)((double)ticks / _duration.Ticks)));
					return;
				}

				_value = _to;
				_isRunning = false;
				Action completed = _completedAction;
				_completedAction = null;
				_startedAction = null;
				completed?.Invoke();
				return;
			}

			float progress = (float)((double)active.Ticks / _duration.Ticks);
			_value = Interpolate(_from, _to, Ease(progress));
		}

		private float Ease(float progress)
		{
			IEasingFunction easingFunction = EasingFunction;
			return easingFunction != null ? easingFunction.Ease(progress) : progress;
		}

		/// <summary>
		/// The value at an eased progress (0 gives from, 1 gives to; eases may overshoot).
		/// </summary>
		protected abstract T Interpolate(T from, T to, float amount);

		private T _from;
		private T _to;
		private T _value;
		private TimeSpan _beginTime;
		private TimeSpan _duration;
		private TimeSpan _elapsed;
		private bool _isRunning;
		private bool _hasStarted;
		private Action _completedAction;
		private Action _startedAction;
	}

	/// <summary>
	/// A time-based tween of a float.
	/// </summary>
	public sealed class FloatAnimation : ValueAnimation<float>
	{
		public FloatAnimation()
		{
		}

		public FloatAnimation(IEasingFunction easingFunction)
			: base(easingFunction)
		{
		}

		protected override float Interpolate(float from, float to, float amount)
		{
			return from + (to - from) * amount;
		}
	}
}
