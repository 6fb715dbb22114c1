/*
 * Orders items by integer priority, highest first, and keeps first-in-first-out order among equal
 * priorities. Each priority has its own Queue in a dictionary, created on first use and kept
 * afterwards, and _count tracks the items across all of them. _topPriority is an upper bound on
 * the highest non-empty priority: Enqueue raises it, and Dequeue lowers it one step at a time
 * until it finds items.
 */
using System.Collections.Generic;

namespace MatchSolitaire.Model
{
    public class SimplePriorityQueue<T>
    {
        private Dictionary<int, Queue<T>> _queues;
        private int _topPriority;
        private int _count;

        public SimplePriorityQueue()
        {
            _queues = new Dictionary<int, Queue<T>>();
            _topPriority = 0;
        }

        public int Count
        {
            get { return _count; }
        }

        internal int QueueCount
        {
            get { return _queues.Count; }
        }

        /// <summary>
        /// Empties the buckets but keeps them, so QueueCount stays the same and later Enqueue calls
        /// reuse them.
        /// </summary>
        public void Clear()
        {
            foreach (var queuePair in _queues)
            {
                queuePair.Value.Clear();
            }
            _count = 0;
            _topPriority = 0;
        }

        /// <summary>
        /// Drops every item above maxPriority and sets _topPriority to the highest remaining bucket
        /// key, empty or not, or to 0 when no such key is above 0. E.g. with buckets 2, 5 and 9,
        /// Truncate(6) clears 9 and sets the top to 5.
        /// </summary>
        public void Truncate(int maxPriority)
        {
            int lowerPriority = 0;
            foreach (var queuePair in _queues)
            {
                if (queuePair.Key > maxPriority)
                {
                    _count -= queuePair.Value.Count;
                    queuePair.Value.Clear();
                }
                else if (queuePair.Key > lowerPriority)
                {
                    lowerPriority = queuePair.Key;
                }
            }
            _topPriority = lowerPriority;
        }

        public void Enqueue(T item, int priority)
        {
            Queue<T> priorityQueue;
            if (!(_queues.TryGetValue(priority, out priorityQueue)))
            {
                priorityQueue = new Queue<T>();
                _queues[priority] = priorityQueue;
            }
            priorityQueue.Enqueue(item);
            _count++;
            
            if (priority > _topPriority)
            {
                _topPriority = priority;
            }
        }

        /// <summary>
        /// Callers must check Count first: the scan stops at priority 0, and if no bucket from the
        /// top down to 0 holds items, the final Dequeue runs on a missing or empty bucket and
        /// throws. E.g. with the top at 5 and items only at 3, it looks at 5, 4 and 3 and leaves
        /// _topPriority at 3.
        /// </summary>
        public T Dequeue()
        {
            Queue<T> topPriorityQueue = null;
            _queues.TryGetValue(_topPriority, out topPriorityQueue);
            while (topPriorityQueue == null || topPriorityQueue.Count == 0)
            {
                if (_topPriority <= 0)
                {
                    break;
                }
                _topPriority--;
                _queues.TryGetValue(_topPriority, out topPriorityQueue);
            }

            _count--;
            return topPriorityQueue.Dequeue();
        }
    }
}
