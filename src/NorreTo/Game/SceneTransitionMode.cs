namespace NorreTo.Game
{
	public enum SceneTransitionMode
	{
		/// <summary>
		/// Members take implicit values from zero, so their order must not change.
		/// </summary>
		Forward,
		Back,

		/// <summary>
		/// A transition to a scene: the same value as Forward.
		/// </summary>
		To = Forward
	}
}
