namespace NorreTo.Game
{
	public enum NavigationMode
	{
		/// <summary>
		/// Members take implicit values from zero, so their order must not change.
		/// </summary>
		Forward,
		Back,

		/// <summary>
		/// A fresh navigation to a new scene: the same value as Forward.
		/// </summary>
		New = Forward
	}
}
