/*
 * Maps keys to values up to a capacity: a dictionary finds each key's node in a linked list kept
 * in order of use, so lookup, promotion and eviction take constant time. TryGetValue and Set both
 * move the touched entry to the front, and Set evicts from the back.
 */
using System.Collections.Generic;

namespace Utility
{
    /// <summary>
    /// Keeps at most capacity entries; past it, Set drops the entry used least recently.
    /// </summary>
    public class LeastRecentlyUsedCache<TKey, TValue>
    {
        private readonly int m_capacity;
        private readonly Dictionary<TKey, LinkedListNode<KeyValuePair<TKey, TValue>>> m_entries = new Dictionary<TKey, LinkedListNode<KeyValuePair<TKey, TValue>>>();
        // Most recently used first.
        private readonly LinkedList<KeyValuePair<TKey, TValue>> m_order = new LinkedList<KeyValuePair<TKey, TValue>>();

        public LeastRecentlyUsedCache(int capacity)
        {
            m_capacity = capacity;
        }

        public bool TryGetValue(TKey key, out TValue value)
        {
            LinkedListNode<KeyValuePair<TKey, TValue>> node;
            if (!m_entries.TryGetValue(key, out node))
            {
                value = default(TValue);
                return false;
            }
            // A hit moves the entry to the front, so reads count as use, not only writes.
            m_order.Remove(node);
            m_order.AddFirst(node);
            value = node.Value.Value;
            return true;
        }

        public void Set(TKey key, TValue value)
        {
            LinkedListNode<KeyValuePair<TKey, TValue>> node;
            if (m_entries.TryGetValue(key, out node))
            {
                m_order.Remove(node);
            }
            else if (m_entries.Count >= m_capacity)
            {
                // Eviction happens only for a new key when full; e.g. at capacity 2 holding A and
                // B with A read last, setting C drops B.
                m_entries.Remove(m_order.Last.Value.Key);
                m_order.RemoveLast();
            }
            m_entries[key] = m_order.AddFirst(new KeyValuePair<TKey, TValue>(key, value));
        }
    }
}
