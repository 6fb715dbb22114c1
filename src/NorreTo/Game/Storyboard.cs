using System;
using Microsoft.Xna.Framework;

namespace NorreTo.Game
{
	/// <summary>
	/// Storyboard Base Class.
	/// </summary>
	internal abstract class Storyboard<T, U> : IStoryboard where T : IStoryboardAnimation
	{
		/// <summary>
		/// Update this storyboard.
		/// </summary>
		public virtual void Update()
		{
			ulong tick;

			// When looping, the tick wraps within the storyboard length: with base 100, 30 frames
			// and current 135, the tick is 105.
			if (RepeatForever && StoryboardManager.CurrentTickCount + randomPlayOffset >= baseTickCount)
				tick = ((StoryboardManager.CurrentTickCount - baseTickCount + randomPlayOffset) % frameCount) + baseTickCount;
			else
				tick = StoryboardManager.CurrentTickCount + randomPlayOffset;

			lock (lockObject) {
				// Loop through until we find one that should be animating.
				for (int i = 0; i < currentAnimationsCount; i++) {
					T animation = currentAnimations [i];

					// EndTick equals the next animation's StartTick, so on a shared tick the
					// earlier animation wins because of the break.
					if (tick >= animation.StartTick && tick <= animation.EndTick) {
						if (!animating) {
							animating = true;
							if (OnBeginFunction != null)
								OnBeginFunction (StateObject);
						}

						// Reaches 1 at StartTick + NumberTicks - 1; an animation with one tick
						// divides by zero, and zero ticks underflows.
						float amount = (float)(tick - animation.StartTick) / (float)(animation.NumberTicks - 1);
						callbackFunction (Interpolate (animation, amount), StateObject);

						// Ends once the tick reaches the storyboard's last frame; looping
						// storyboards never end here and need Stop.
						if (((tick - baseTickCount) == frameCount - 1) && (!RepeatForever))
							End(true);
						break;
					}
				}
			}
		}

		public object StateObject {
			get;
			set;
		}

		public bool CurrentlyRunning {
			get;
			protected set;
		}

		/// <summary>
		/// A callback function to be called on completion.
		/// </summary>
		public System.Action<object> OnCompleteFunction {
			get;
			set;
		}

		/// <summary>
		/// A callback function to be called on animation begin.
		/// </summary>
		public System.Action<object> OnBeginFunction {
			get;
			set;
		}

		public string Name {
			get;
			private set;
		}

		/// <summary>
		/// Whether to repeat this animation forever.
		/// </summary>
		public bool RepeatForever {
			get;
			set;
		}

		/// <summary>
		/// Is this animation is allocated from a pool.
		/// </summary>
		public bool CurrentlyAllocated {
			get;
			set;
		}

		/// <summary>
		/// Initialize the Storyboard object.
		/// </summary>
		/// <param name="unique_name">A unique name for this storyboard object. This allows you to play multiple storyboards
		/// to update unique values. The storyboard manager looks out for duplicates in the unique_name
		/// and stops current storyboards if that duplicates exists. This means you only need unique names for any
		/// storyboars you want to run concurrently and not stop each other.</param>
		/// <param name="callback_function">The callback function that is called.</param>
		/// <param name="repeat_forever">Does this storyboard animation repeat forever.</param>
		/// <param name="on_complete_action">The function that is called on completion.</param>
		/// <param name="state_object">The state that is returned when calling the storyboard object callbacks.</param>
		/// <param name="animations">The animations for this storyboard object.</param>
		public void Initialize(string unique_name, System.Action<U, object> callback_function, bool repeat_forever, System.Action<object> on_complete_action, object state_object, params T[] animations)
		{
			// Pooled storyboards are reused, so every field a previous run set is reassigned here.
			Name = unique_name;
			OnCompleteFunction = on_complete_action;
			OnBeginFunction = null;
			StateObject = state_object;
			RepeatForever = repeat_forever;
			callbackFunction = callback_function;
			CurrentlyRunning = true;
			animating = false;
			// Throws when more than MaximumAnimations animations are passed, since the array has a
			// fixed size.
			animations.CopyTo(currentAnimations, 0);
			currentAnimationsCount = animations.Length;
		}

		/// <summary>
		/// Begin this storyboard animation after a specified delay.
		/// </summary>
		/// <param name="delay">The amount of time to delay before starting.</param>
		public void Begin(TimeSpan delay)
		{
			CurrentlyRunning = true;

			// The delay is converted to frames and added to the current tick, so nothing matches
			// until that many frames have passed.
			baseTickCount = StoryboardManager.CurrentTickCount + StoryboardManager.GetNumberFramesForDuration(delay);

			ResetAnimations(baseTickCount);

			randomPlayOffset = 0;
		}

		/// <summary>
		/// End this storyboard.
		/// </summary>
		/// <param name="fire_on_complete">Whether this function should fire the OnCompleteFunction.</param>
		public void End(bool fire_on_complete = true)
		{
			CurrentlyRunning = false;

			if (fire_on_complete && OnCompleteFunction != null)
				OnCompleteFunction(StateObject);

			// Cleared so a pooled storyboard does not keep the previous caller's callback alive.
			callbackFunction = null;

			// Removes this storyboard from the name map and returns it to its pool, so it must not
			// be used after End.
			StoryboardManager.Remove(this);
		}

		/// <summary>
		/// Interpolate between animations.
		/// </summary>
		/// <param name="t">The storyboard animation object to interpolate.</param>
		/// <param name="amount">The amount to interpolate from 0..1. (0 is the start value, and 1 is the end value)</param>
		/// <returns>The interpolated value.</returns>
		public abstract U Interpolate (T t, float amount);

		/// <summary>
		/// Reset animations based on last tick count updated. Used when a storyboard repeats forever or
		/// when we are floating concurrent storyboards so we can calibrate it at the is start point.
		/// </summary>
		/// <param name="base_tick_count">The new base tick count.</param>
		protected virtual void ResetAnimations(ulong base_tick_count)
		{
			// Lays the animations end to end: lengths 10 and 20 from tick 100 give ranges 100-110
			// and 110-130, with frameCount 30.
			frameCount = 0;
			ulong tick_count = base_tick_count;

			lock (lockObject) {
				animating = false;
				for (int i = 0; i < currentAnimationsCount; i++) {
					T animation = currentAnimations [i];

					frameCount += animation.NumberTicks;
					animation.StartTick = tick_count;
					animation.EndTick = tick_count + animation.NumberTicks;
					tick_count += animation.NumberTicks;
					// The animations are structs, so the modified copy must be written back or the
					// new ticks are lost.
					currentAnimations [i] = animation;
				}
			}
		}

		/// <summary>
		/// Gets the singleton Random object used by all Storyboard objects.
		/// </summary>
		public static System.Random Random {
			get { return localRandom; }
		}

		private object lockObject = new object ();

		protected System.Action<U, object> callbackFunction;

		/// <summary>
		/// When frameCount is 0, the looping modulo in Update throws.
		/// </summary>
		protected uint frameCount;

		protected ulong baseTickCount;

		/// <summary>
		/// For storyboards that repeat forever this value is used to offset different instances of storyboards at different starting values.
		/// </summary>
		protected uint randomPlayOffset;

		protected int currentAnimationsCount;

		// I've found that with the usage of this class on Windows Phone, NO (!) storyboard has more than 50 animations.
		// This is the expectation going forwards, if for any reason that changes.. simple increase this number.
		private const int MaximumAnimations = 50;

		protected T[] currentAnimations = new T[MaximumAnimations];

		private static System.Random localRandom = new System.Random();

		private bool animating;
	}

}
