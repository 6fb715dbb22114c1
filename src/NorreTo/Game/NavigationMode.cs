namespace NorreTo.Game
{
	public enum NavigationMode
	{
		/// <summary>
		/// Members take implicit values from zero, so their order must not change.
		/// </summary>
		Forward,
		Back
	}
}
