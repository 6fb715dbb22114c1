/*
 * Marks whether an object was allocated from a pool.
 */
namespace NorreTo.Game
{
	public interface ITrackingPoolable<T>
	{
		bool IsAllocatedFromPool { get; set; }
	}
}
