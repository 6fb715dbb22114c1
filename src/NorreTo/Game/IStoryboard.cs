/*
 * Storyboard contract: Begin after a delay, call Update to advance, and End, optionally firing
 * completion.
 */
using System;

namespace NorreTo.Game
{
	internal interface IStoryboard
	{
		bool CurrentlyRunning { get; }
        bool CurrentlyAllocated { get; set; }
		string Name { get; }
		
		void Update();

		void Begin(TimeSpan delay);
		void End(bool fire_on_complete = true);
	}
}
