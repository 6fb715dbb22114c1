using System;
using System.Collections.Generic;
using System.Linq;

using NorreTo.Diagnostics;

namespace NorreTo.Game
{
    /// <summary>
    /// Tracked object pool that sets the <see cref="ITrackingPoolable.IsAllocatedFromPool"/> property.
    /// </summary>
    public sealed class TrackingObjectPool<T> : IObjectPool<T> where T : ITrackingPoolable<T>, new()
    {
        /// <summary>
        /// Each object's IsAllocatedFromPool flag lets Free refuse an object that is already free.
        /// No lock is taken here, so concurrent calls need outside synchronization.
        /// </summary>
        private int allocatedCount;
        private readonly Stack<T> freePool;
        private readonly bool autoExpand;

        /// <summary>
        /// Initializes a new instance.
        /// </summary>
        /// <param name="initial_reservation">Initial reservation of free objects in the pool.</param>
        /// <param name="auto_expand">true if the pool automatically expands to service new allocation requests, false otherwise.</param>
        public TrackingObjectPool(int initial_reservation, bool auto_expand)
        {
            // Capacity matches the reservation so filling it does not grow the stack.
            freePool = new Stack<T>(initial_reservation);

            /* Initialize free reservation with objects placed within IsAllocatedFromPool state set to false (indicating they are free). */
            for (int n = 0; n < initial_reservation; n++)
            {
                var o = new T();
                o.IsAllocatedFromPool = false;
                freePool.Push(o);
            }

            autoExpand = auto_expand;

            allocatedCount = 0;
        }

        /// <summary>
        /// Initializes a new instance. Defaults to auto-expand and no initial reservation.
        /// </summary>
        public TrackingObjectPool()
            : this(0, true)
        { }

        /// <summary>
        /// The number of free objects.
        /// </summary>
        public int FreeCount
        {
            get { return freePool.Count; }
        }

        /// <summary>
        /// The number of allocated objects.
        /// </summary>
        public int AllocatedCount
        {
            get { return allocatedCount; }
        }

        /// <summary>
        /// The total number of objects.
        /// </summary>
        public int TotalCount
        {
            // Counts only objects the pool has handed out or holds; for example 4 allocated and 6
            // free give 10.
            get { return freePool.Count + allocatedCount; }
        }

        /// <summary>
        /// Determines if the pool automatically expands (allocates more objects) without any upper bounds when exhausted, or else throws an exception.
        /// </summary>
        public bool IsAutoExpanding
        {
            get { return autoExpand; }
        }

        /// <summary>
        /// Allocates an object from the pool.
        /// </summary>
        /// <returns>An object from the pool.</returns>
        /// <exception cref="ObjectPoolExhaustedException">Occurs when allocating from an empty pool that is not automatically expanding.</exception>
        public T Allocate()
        {
            if (freePool.Count > 0)
            {
                var item = freePool.Pop();

                item.IsAllocatedFromPool = true;

                allocatedCount++;
                
                return item;
            }
            else
            {
                if (autoExpand)
                {
                    // Auto-expanded objects join the free stack only when freed, so the pool grows
                    // to the largest number ever allocated at once.
                    var item = new T();

                    item.IsAllocatedFromPool = true;

                    allocatedCount++;
                    
                    return item;
                }
                else
                {
                    throw new ObjectPoolExhaustedException();
                }
            }
        }

        /// <summary>
        /// Free an object back to the pool for reuse.
        /// </summary>
        /// <param name="obj">Object to free.</param>
        /// <exception cref="ObjectPoolBadFreeException">Occurs when attempting to free an object back to the pool more than once.</exception>
        public void Free(T obj)
        {
            // A second Free of the same object finds the flag already false and throws before any
            // count changes.
            if (false == obj.IsAllocatedFromPool)
            {
                throw new ObjectPoolBadFreeException();
            }

            obj.IsAllocatedFromPool = false;

            allocatedCount--;

            freePool.Push(obj);
        }

        /// <summary>
        /// Returns a string that represents the current object.
        /// </summary>
        /// <returns>A string that represents the current object.</returns>
        public override string ToString()
        {
            // For example "Allocated 4/10".
            return string.Format("Allocated {0}/{1}", allocatedCount.ToString(), TotalCount.ToString());
        }
    }
}
