using System.Collections.Generic;

namespace NorreTo.Library
{
    /// <summary>
    /// A cache type that maintains dictionary references in least-recently-used (LRU) eviction order.
    /// </summary>
    /// <typeparam name="TKey">The unique key type that identifies a value.</typeparam>
    /// <typeparam name="TValue">The value type.</typeparam>
    internal sealed class LeastRecentlyUsedCache<TKey, TValue>
    {
        /// <summary>
        /// The dictionary gives the lookup and the list keeps order: the head is the most recently
        /// used and the tail the least.
        /// </summary>
        private readonly Dictionary<TKey, LinkedListNode<CacheEntry>> _dictionary;
        private readonly LinkedList<CacheEntry> _list;

        public readonly int Capacity;

        public LeastRecentlyUsedCache(int capacity)
        {
            this.Capacity = capacity;

            // A capacity of zero or less causes a NullReferenceException on the first Add, since
            // the empty list has no tail to reuse.
            _dictionary = new Dictionary<TKey, LinkedListNode<CacheEntry>>(capacity);
            _list = new LinkedList<CacheEntry>();
        }

        private struct CacheEntry
        {
            public TKey Key;
            public TValue Value;
        }

        /// <summary>
        /// Gets the number of items in the cache.
        /// </summary>
        public int Count
        {
            get { return _dictionary.Count; }
        }

        /// <summary>
        /// Adds an item to the cache.
        /// </summary>
        /// <param name="key">The unique key of the value being added.</param>
        /// <param name="value">The value for the key.</param>
        public void Add(TKey key, TValue value)
        {
            // create the cache entry object.
            CacheEntry entry = new CacheEntry()
            {
                Key = key,
                Value = value
            };

            LinkedListNode<CacheEntry> node;

            // if the capacity is already met, recycle the existing least-recently-used node.
            if (this.Count >= this.Capacity)
            {
                // re-use the tail of our list, as this will usurp the oldest (least-recently-used).
                node = _list.Last;

                // remove the old (least-recently-used) node.
                _dictionary.Remove(node.Value.Key);
                _list.RemoveLast();

                // restore the modified node back into the list, as the newest (most-recently-used).
                node.Value = entry;
                // The evicted node is reused rather than newly allocated, so a full cache
                // allocates no nodes on Add.
                _list.AddFirst(node);
            }
            else
            {
                // allocate a new node to insert into the list.
                node = _list.AddFirst(entry);
            }

            // add this to the dictionary cache.
            _dictionary.Add(key, node);
        }
        
        /// <summary>
        /// Attempts to get the value of a key within the cache.
        /// </summary>
        /// <param name="key">The unique key of the value being requested.</param>
        /// <param name="value">The returned output cached value if the method returns true.</param>
        /// <returns>True if the cache has the specifed key, otherwise false.</returns>
        public bool TryGetValue(TKey key, out TValue value)
        {
            LinkedListNode<CacheEntry> node;

            // Only a successful lookup refreshes recency; a miss changes nothing.
            if (_dictionary.TryGetValue(key, out node))
            {
                // mark this key as most-recently used.
                this.MoveToHead(node);

                value = node.Value.Value;
                return true;
            }

            value = default(TValue);
            return false;
        }

        /// <summary>
        /// Move the specified node to the head of our list.
        /// </summary>
        /// <param name="node">The node to move.</param>
        private void MoveToHead(LinkedListNode<CacheEntry> node)
        {
            // move argument node to the head of the list (most-recently-used).
            _list.Remove(node);
            _list.AddFirst(node);
        }

        /// <summary>
        /// Returns pairs from most to least recently used; changing the cache while enumerating
        /// makes the list throw.
        /// </summary>
        public IEnumerable<KeyValuePair<TKey, TValue>> Items()
        {
            foreach (CacheEntry entry in _list)
                yield return new KeyValuePair<TKey, TValue>(entry.Key, entry.Value);
        }
    }
}
