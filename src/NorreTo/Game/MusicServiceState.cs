/*
 * Music playback states, including the in-between Stopping.
 */
namespace NorreTo.Game
{
	public enum MusicServiceState
	{
		Stopped,
		Playing,
		Paused,
		Stopping
	}
}
