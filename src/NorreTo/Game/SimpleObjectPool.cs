using System;
using System.Collections.Generic;
using System.Linq;

namespace NorreTo.Game
{
    /// <summary>
    /// Object pool service for more optimized object allocation.
    /// </summary>
    public sealed class SimpleObjectPool<T> : IObjectPool<T> where T : class, new()
    {
        private int allocatedCount;
        private readonly Stack<T> freePool;
        private readonly bool autoExpand;
        /// <summary>
        /// Guards freePool and allocatedCount inside Allocate and Free; the count properties read
        /// without it and can be momentarily out of date.
        /// </summary>
        private object locker;

        /// <summary>
        /// Initializes a new instance.
        /// </summary>
        /// <param name="initial_reservation">Initial reservation of free objects in the pool.</param>
        /// <param name="auto_expand">true if the pool automatically expands to service new allocation requests, false otherwise.</param>
        public SimpleObjectPool(int initial_reservation, bool auto_expand)
        {
            locker = new object();

            freePool = new Stack<T>(initial_reservation);

            for (int n = 0; n < initial_reservation; n++)
            {
                // Objects are never reset, here or on reuse; Allocate returns them in the state
                // they were freed in.
                freePool.Push(new T());
            }

            autoExpand = auto_expand;

            allocatedCount = 0;
        }

        /// <summary>
        /// Initializes a new instance. Defaults to auto-expand and no initial reservation.
        /// </summary>
        public SimpleObjectPool() : this(0, true) { }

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
            lock (locker)
            {
                if (freePool.Count > 0)
                {
                    var item = freePool.Pop();

                    allocatedCount++;

                    return item;
                }
                else
                {
                    if (autoExpand)
                    {
                        var item = new T();

                        allocatedCount++;

                        return item;
                    }
                    else
                    {
                        throw new ObjectPoolExhaustedException();
                    }
                }
            }
        }

        /// <summary>
        /// Free an object back to the pool for reuse.
        /// </summary>
        /// <param name="obj">Object to free.</param>
        public void Free(T obj)
        {
            lock (locker)
            {
                // The object is not checked: freeing it twice pushes it twice, so two later
                // Allocate calls can return the same object, and allocatedCount can drop below
                // zero. A null is pushed and later returned as is.
                allocatedCount--;

                freePool.Push(obj);
            }
        }

        /// <summary>
        /// Returns a string that represents the current object.
        /// </summary>
        /// <returns>A string that represents the current object.</returns>
        public override string ToString()
        {
            return string.Format("Allocated {0}/{1}", allocatedCount.ToString(), TotalCount.ToString());
        }
    }

    /// <summary>
    /// Exception thrown when allocating from empty object pool that doesn't auto-expand.
    /// </summary>
    public class ObjectPoolExhaustedException : Exception
    {
        /// <summary>
        /// Thrown by Allocate of either pool when the free stack is empty and auto-expansion is
        /// off.
        /// </summary>
        public ObjectPoolExhaustedException() { }
    }

    /// <summary>
    /// Exception thrown when an object is freed back to the pool more than once.
    /// </summary>
    public class ObjectPoolBadFreeException : Exception
    {
        /// <summary>
        /// In the code here, only TrackingObjectPool.Free throws this.
        /// </summary>
        public ObjectPoolBadFreeException() { }
    }
}
