using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace NorreTo.Game
{
	/// <summary>
	/// Runs named, frame-counted animations from shared pools; each name can have only one running
	/// storyboard, and a new one replaces the old.
	/// </summary>
	public static class StoryboardManager
	{
		const int AssertThreshold = 2000;

		/// <summary>
		/// Initial number of stored storyboard objects, we only use a maximum of 1K.
		/// </summary>
		private const int InitialExpectedStoryboards = 1000;

		/// <summary>
		/// The expected number of Vector atoryboards in use at any one time.
		/// </summary>
		private const int ExpectedVectorStoryboardCount = 20;

		/// <summary>
		/// The expected number of float storyboards in use at any one time.
		/// </summary>
		private const int ExpectedFloatStoryboardCount = 150;

		/// <summary>
		/// The expected number of color storyboards in use at any one time.
		/// </summary>
		private const int ExpectedColorStoryboardCount = 20;

		/// <summary>
		/// The expected number of storyboards in use at any one time.
		/// </summary>
		private const int ExpectedStoryboardCount = 170;

		/// <summary>
		/// The expected time of one frame in milliseconds. This is used to calculate
		/// the number of frames from timespans.
		/// </summary>
		public static int ExpectedFrameTimeInMilliseconds = 0;

		/// <summary>
		/// The current tick count for all running storyboards.
		/// </summary>
        public static UInt64 CurrentTickCount = 0;
		
		/// <summary>
		/// A list of currently active storyboards.
		/// </summary>
		static private List<IStoryboard> activeStoryboards = new List<IStoryboard>(ExpectedStoryboardCount);
		
		/// <summary>
		/// A copy of the active storyboards used while updating.
		/// </summary>
		static private IStoryboard[] storyboardUpdateCache = new IStoryboard[InitialExpectedStoryboards];

		/// <summary>
		/// Pooling the Vector storyboards.
		/// </summary>
		static private TrackingObjectPool<VectorStoryboard> vectorStoryboardPool = new TrackingObjectPool<VectorStoryboard>(ExpectedVectorStoryboardCount, true);

		/// <summary>
		/// Pooling the Float storyboards.
		/// </summary>
		static private TrackingObjectPool<FloatStoryboard> floatStoryboardPool = new TrackingObjectPool<FloatStoryboard>(ExpectedFloatStoryboardCount, true);

		/// <summary>
		/// Pooling the Color storyboards.
		/// </summary>
		static private TrackingObjectPool<ColorStoryboard> colorStoryboardPool = new TrackingObjectPool<ColorStoryboard>(ExpectedColorStoryboardCount, true);

		/// <summary>
		/// Maps storyboard names to storyboard objects.
		/// </summary>
		static private Dictionary<string, IStoryboard> storyboardNameMap = new Dictionary<string, IStoryboard>();

        private static readonly Object syncObject = new Object();

        /// <summary>
        /// Play a floating point storyboard animation with callback functions.
        /// </summary>
        /// <param name="unique_id">A unique identify that allows duplicate running storyboard to be stopped/replaced.</param>
        /// <param name="callback_function">The function called to animate. This reports back the interplation value.</param>
        /// <param name="on_complete_action">The function called on completion or interruption.</param>
        /// <param name="state_object">State object passed back when calling the callback functions.</param>
        /// <param name="delay">Amount of time to delay before starting.</param>
        /// <param name="on_begin_action">A call back function when the animation actually begins.</param>
        /// <param name="animations">The set of animations to interpolate.</param>
        public static void Play(string unique_id, Action<float, object> callback_function, Action<Object> on_complete_action, Object state_object, TimeSpan delay, Action<Object> on_begin_action, params FloatAnimations[] animations)
        {
            lock (syncObject)
            {
                FloatStoryboard f_sb = floatStoryboardPool.Allocate();
                f_sb.Initialize(unique_id, callback_function, false, on_complete_action, state_object, animations);
                f_sb.OnBeginFunction = on_begin_action;
                f_sb.Begin(delay);
                // Adding a storyboard stops any running one with the same name, which fires that
                // one's completion callback.
                Add(f_sb);
            }
		}

        /// <summary>
        /// Play a color storyboard animation with callback functions.
        /// </summary>
        /// <param name="unique_id">A unique identify that allows duplicate running storyboard to be stopped/replaced.</param>
        /// <param name="callback_function">The function called to animate. This reports back the interplation value.</param>
        /// <param name="on_complete_action">The function called on completion or interruption.</param>
        /// <param name="state_object">State object passed back when calling the callback functions.</param>
        /// <param name="delay">Amount of time to delay before starting.</param>
        /// <param name="on_begin_action">A call back function when the animation actually begins.</param>
        /// <param name="animations">The set of animations to interpolate.</param>
        public static void Play(string unique_id, Action<Microsoft.Xna.Framework.Color, object> callback_function, Action<Object> on_complete_action, Object state_object, TimeSpan delay, Action<Object> on_begin_action, params ColorAnimations[] animations)
        {
            lock (syncObject)
            {
                ColorStoryboard c_sb = colorStoryboardPool.Allocate();
                c_sb.Initialize(unique_id, callback_function, false, on_complete_action, state_object, animations);
                c_sb.OnBeginFunction = on_begin_action;
                c_sb.Begin(delay);
                Add(c_sb);
            }
        }

        /// <summary>
        /// Play a Vector storyboard animation with callback functions.
        /// </summary>
        /// <param name="unique_id">A unique identify that allows duplicate running storyboard to be stopped/replaced.</param>
        /// <param name="callback_function">The function called to animate. This reports back the interplation value.</param>
        /// <param name="on_complete_action">The function called on completion or interruption.</param>
        /// <param name="state_object">State object passed back when calling the callback functions.</param>
        /// <param name="delay">Amount of time to delay before starting.</param>
        /// <param name="on_begin_action">A call back function when the animation actually begins.</param>
        /// <param name="animations">The set of animations to interpolate.</param>
        public static void Play(string unique_id, Action<Microsoft.Xna.Framework.Vector2, object> callback_function, Action<Object> on_complete_action, Object state_object, TimeSpan delay, Action<Object> on_begin_action, params VectorAnimations[] animations)
        {
            lock (syncObject)
            {
                VectorStoryboard v_sb = vectorStoryboardPool.Allocate();
                v_sb.Initialize(unique_id, callback_function, false, on_complete_action, state_object, animations);
                v_sb.OnBeginFunction = on_begin_action;
                v_sb.Begin(delay);
                Add(v_sb);
            }
		}

		/// <summary>
		/// Play a floating point storyboard animation with callback functions (runs forever).
		/// </summary>
		/// <param name="unique_id">A unique identify that allows duplicate running storyboard to be stopped.</param>
		/// <param name="callback_function">The function called to animate. This reports back the interplation value.</param>
		/// <param name="state_object">State object passed back when calling the callback functions.</param>
		/// <param name="delay">Amount of time to delay before starting.</param>
		/// <param name="animations">The set of animations to interpolate.</param>
		public static void PlayForever(string unique_id, Action<float, object> callback_function, Object state_object, TimeSpan delay, params FloatAnimations[] animations)
		{
            lock (syncObject)
            {
                FloatStoryboard f_sb = floatStoryboardPool.Allocate();
                // Looping storyboards take no completion callback and run until stopped by name or
                // reset.
                f_sb.Initialize(unique_id, callback_function, true, null, state_object, animations);
                f_sb.Begin(delay);
                Add(f_sb);
            }
		}

		/// <summary>
		/// Play a color storyboard animation with callback functions (runs forever).
		/// </summary>
		/// <param name="unique_id">A unique identify that allows duplicate running storyboard to be stopped.</param>
		/// <param name="callback_function">The function called to animate. This reports back the interplation value.</param>
		/// <param name="state_object">State object passed back when calling the callback functions.</param>
		/// <param name="delay">Amount of time to delay before starting.</param>
		/// <param name="animations">The set of animations to interpolate.</param>
		public static void PlayForever(string unique_id, Action<Microsoft.Xna.Framework.Color, object> callback_function, Object state_object, TimeSpan delay, params ColorAnimations[] animations)
		{
            lock (syncObject)
            {
                ColorStoryboard c_sb = colorStoryboardPool.Allocate();
                c_sb.Initialize(unique_id, callback_function, true, null, state_object, animations);
                c_sb.Begin(delay);
                Add(c_sb);
            }
		}

		/// <summary>
		/// Play a Vector storyboard animation with callback functions (runs forever).
		/// </summary>
		/// <param name="unique_id">A unique identify that allows duplicate running storyboard to be stopped.</param>
		/// <param name="callback_function">The function called to animate. This reports back the interplation value.</param>
		/// <param name="state_object">State object passed back when calling the callback functions.</param>
		/// <param name="delay">Amount of time to delay before starting.</param>
		/// <param name="animations">The set of animations to interpolate.</param>
		public static void PlayForever(string unique_id, Action<Microsoft.Xna.Framework.Vector2, object> callback_function, Object state_object, TimeSpan delay, params VectorAnimations[] animations)
		{
            lock (syncObject)
            {
                VectorStoryboard v_sb = vectorStoryboardPool.Allocate();
                v_sb.Initialize(unique_id, callback_function, true, null, state_object, animations);
                v_sb.Begin(delay);
                Add(v_sb);
            }
		}

		/// <summary>
		/// Stops all running storyboards.
		/// </summary>
		public static void ResetEverything()
		{
            lock (syncObject)
            {
                for (int i = activeStoryboards.Count - 1; i >= 0; i--)
                {
                    // Iterates backwards because End removes each storyboard from this list as it
                    // goes.
                    activeStoryboards[i].End(false);
                }
                // Completion callbacks are not fired, so callers waiting on them are not told.
                activeStoryboards.Clear();
                storyboardNameMap.Clear();
            }
		}

		/// <summary>
		/// Stop a storyboard animation with a given unique name.
		/// </summary>
		/// <param name="unique_id">The storyboard to stop.</param>
		/// <param name="fire_on_complete">Whether to fire the on complete function.</param>
		public static void Stop(string unique_id, bool fire_on_complete = true)
		{
            lock (syncObject)
            {
                // Unknown names are ignored, so stopping an animation that already finished does
                // nothing.
                if (storyboardNameMap.ContainsKey(unique_id))
                {
                    storyboardNameMap[unique_id].End(fire_on_complete);
                }
            }
		}

		/// <summary>
		/// Check to see if a storyboard animation is running.
		/// </summary>
		/// <returns><c>true</c>, if running <c>false</c> otherwise.</returns>
		/// <param name="unique_id">The storyboard unique id.</param>
		public static bool IsRunning(string unique_id)
		{
			// Read without the lock, so a call from another thread can race with Add and Remove.
			return storyboardNameMap.ContainsKey(unique_id) && storyboardNameMap[unique_id].CurrentlyRunning;
		}

		/// <summary>
		/// Add a storyboard to the active list.
		/// </summary>
		/// <remarks>
		/// If you plan on replacing storyboards of the same type, ensure each unique_name is unique.
		/// </remarks>
		/// <param name="story_board">The storyboard to add.</param>
		static private void Add(IStoryboard story_board)
		{
            lock (syncObject)
            {
                // Stop on the name given and replace it with this Storyboard.
                Stop(story_board.Name);
                activeStoryboards.Add(story_board);
                storyboardNameMap.Add(story_board.Name, story_board);
            }
		}

		/// <summary>
		/// Remove the specified storyboard.
		/// </summary>
		/// <param name="story_board">The storyboard to remove.</param>
		static internal void Remove(IStoryboard story_board)
		{
            lock (syncObject)
            {
                // List removal is linear in the number of active storyboards.
                activeStoryboards.Remove(story_board);
                storyboardNameMap.Remove(story_board.Name);
                FreeStoryboard(story_board);
            }
		}

		/// <summary>
		/// Returns a storyboard back to its free pool.
		/// </summary>
		/// <param name="story_board">The storyboard to free.</param>
		static private void FreeStoryboard(IStoryboard story_board)
		{
            lock (syncObject)
            {
                if (story_board is ColorStoryboard)
                {
                    colorStoryboardPool.Free((ColorStoryboard)story_board);
                }
                else if (story_board is FloatStoryboard)
                {
                    floatStoryboardPool.Free((FloatStoryboard)story_board);
                }
                else
                {
                    // Anything other than a colour or float storyboard is treated as a vector
                    // storyboard.
                    var vsb = story_board as VectorStoryboard;
                    vectorStoryboardPool.Free(vsb);
                }
            }
		}

        /// <summary>
        /// Main update function for storyboard manager.
        /// </summary>
        /// <param name="current_frame">Current frame count.</param>
        public static void Update(UInt64 current_frame)
        {
            // Ticks are whatever frame numbers the caller passes; storyboard timing assumes one
            // call per frame.
            CurrentTickCount = current_frame;

            int storyboard_count;
            lock (syncObject)
            {
                storyboard_count = activeStoryboards.Count;

                // Do a copy of the storyboards we're running to allow it to add/remove while running.
                if (storyboard_count > storyboardUpdateCache.Length)
                {
					// Grows to fit and never shrinks, so the copy does not allocate every frame.
					storyboardUpdateCache = new IStoryboard [storyboard_count];
                }
                activeStoryboards.CopyTo(storyboardUpdateCache);
            }

            // Runs outside the lock on the copy, so callbacks may start or stop storyboards
            // without changing this loop's list.
            for (int i = 0; i < storyboard_count; i++)
            {
				// Skips storyboards stopped earlier in this same loop by another storyboard's
				// callback.
				if (storyboardUpdateCache [i].CurrentlyRunning) {
					storyboardUpdateCache [i].Update ();
				}
            }
		}

		/// <summary>
		/// Return the number of frames for a given duration. Note this relies on your
		/// specifying the expected frame time at startup.
		/// </summary>
		/// <param name="duration">The duration to calculate.</param>
		/// <returns>The number of frames.</returns>
		static public uint GetNumberFramesForDuration(TimeSpan duration)
		{
			// Truncates: at 16 ms per frame, 1000 ms gives 62 frames rather than 62.5.
			return (uint)(duration.TotalMilliseconds / ExpectedFrameTimeInMilliseconds);
		}
	}
}
