/*
 * List view selection: none or single.
 */
namespace NorreTo.Game.Controls
{
	public enum ListViewSelectionMode
	{
		None,
		Single
	}
}
