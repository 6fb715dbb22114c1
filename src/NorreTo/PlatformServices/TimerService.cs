/*
 * Creates a periodic timer with a callback. Disposing the returned handle is how it is released.
 */
using System;

namespace NorreTo.PlatformServices
{
	public delegate void TimerServiceCallback();

	public interface ITimerService
	{
		IDisposable CreatePeriodicTimer(TimeSpan period, TimerServiceCallback callback);
	}
}
