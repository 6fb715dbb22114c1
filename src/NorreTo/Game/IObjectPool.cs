namespace NorreTo.Game
{
	/// <summary>
	/// Allocated and free objects together should make up the total count.
	/// </summary>
	public interface IObjectPool<T>
	{
		// Immediately allocate an object from the pool
		T Allocate();
		
		// Free the object
		void Free (T obj);
		
		// Count of free objects
		int FreeCount { get; }
		
		// Count of allocated objects
		int AllocatedCount { get; }
		
		// Total count of the pool
		int TotalCount { get; }
	}
}
