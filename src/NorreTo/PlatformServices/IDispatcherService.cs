/*
 * Runs an action on the dispatcher thread.
 */
using System;

namespace NorreTo.PlatformServices
{
	public interface IDispatcherService
	{
		void ExecuteOnDispatcherThread(Action action);
	}
}
