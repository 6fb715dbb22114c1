namespace NorreTo.PlatformServices
{
	/// <summary>
	/// Holds the platform services the game sets up at start (GameMain) for the code that uses them.
	/// </summary>
	public sealed class ServiceRegistry
	{
		public static readonly ServiceRegistry Default = new ServiceRegistry();

		public IApplicationIdentityService ApplicationIdentity { get; set; }
		public IDispatcherService Dispatcher { get; set; }
		public ISettingsService LocalSettings { get; set; }
		public IRandomSequenceService RandomSequence { get; set; }
		public ITimerService TimerService { get; set; }
	}
}
