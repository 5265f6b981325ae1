/*
 * Caches entries up to m_cacheSize and evicts the least recently used. m_nodes orders entries from
 * most recent at the front to least recent at the back. m_caches maps each key to its list node,
 * so lookups, moves and removals need no search. Get and TryGetValue move a hit to the front,
 * Insert adds new keys at the front, and Walk then trims from the back.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Util
{
    public class LRUCache<K, V> : ICache<K, V>
    {
        /// <summary>
        /// For reference types the WeakReference is the node's only link to the value. Once no
        /// other code holds the value, a collection can clear Target, and readers then get null for
        /// a key that is still cached.
        /// </summary>
        private class CacheNode
        {
            public CacheNode(K k, V v)
            {
                key = k;
                object box = v;
                valueRef = new WeakReference(box);
                // Nothing else holds a boxed value type, so the node keeps it alive.
                if(typeof(V).IsValueType)
                    valueBox = box;
            }
            public K key;
            public WeakReference valueRef;
            public object valueBox;
        }

        private LinkedList<CacheNode> m_nodes = new LinkedList<CacheNode>();
        private Dictionary<K, LinkedListNode<CacheNode>> m_caches = new Dictionary<K, LinkedListNode<CacheNode>>();
        /// <summary>
        /// With a capacity of zero or less, Walk evicts every entry as soon as it is inserted,
        /// including the new one.
        /// </summary>
        private int m_cacheSize = 1024;
        public readonly Param2Actions<object, V> popObjListener = new Param2Actions<object, V>();

        public LRUCache()
        {
        }

        public LRUCache(int cacheSize)
        {
            m_cacheSize = cacheSize;
        }

        public V Get(K k)
        {
            LinkedListNode<CacheNode> node;
            if(m_caches.TryGetValue(k, out node))
            {
                // A hit is unlinked and relinked at the front, making it the most recent entry.
                m_nodes.Remove(node);
                m_nodes.AddFirst(node);
                return (V)node.Value.valueRef.Target;
            }
            return default(V);
        }

        public bool TryGetValue(K k, out V v)
        {
            LinkedListNode<CacheNode> node;
            if(m_caches.TryGetValue(k, out node))
            {
                m_nodes.Remove(node);
                m_nodes.AddFirst(node);
                v = (V)node.Value.valueRef.Target;
                return true;
            }
            v = default(V);
            return false;
        }

        public bool ContainsKey(K k)
        {
            return m_caches.ContainsKey(k);
        }

        public bool Insert(K k, V v)
        {
            // For an existing key, Insert returns false and leaves both the stored value and its
            // recency unchanged.
            if(!m_caches.ContainsKey(k))
            {
                CacheNode node = new CacheNode(k, v);
                LinkedListNode<CacheNode> cache = m_nodes.AddFirst(node);
                m_caches.Add(k, cache);
                Walk();
                return true;
            }
            return false;
        }

        public V Remove(K k)
        {
            LinkedListNode<CacheNode> node;
            if(m_caches.TryGetValue(k, out node))
            {
                m_nodes.Remove(node);
                m_caches.Remove(k);
                // Remove and Clear do not fire popObjListener; only eviction in Walk does.
                return (V)node.Value.valueRef.Target;
            }
            return default(V);
        }

        public void Clear()
        {
            m_caches.Clear();
            m_nodes.Clear();
        }

        private void Walk()
        {
            // Example with capacity 2: inserting a, b and c gives the order c, b, a; the count of
            // 3 is over the limit, so a is evicted and reported to popObjListener with this cache
            // as sender.
            while(m_caches.Count > m_cacheSize)
            {
                CacheNode node = m_nodes.Last.Value;
                m_nodes.RemoveLast();
                m_caches.Remove(node.key);
                popObjListener.Fire(this, (V)node.valueRef.Target);
            }
        }

        public IEnumerator<KeyValuePair<K, V>> GetEnumerator()
        {
            // Enumeration follows the dictionary's order, not recency, and moves no entries.
            return new Enumerator(m_caches.GetEnumerator());
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public class Enumerator : IEnumerator<KeyValuePair<K, V>>
        {
            private readonly IEnumerator<KeyValuePair<K, LinkedListNode<CacheNode>>> m_wrapped;

            public Enumerator(IEnumerator de)
            {
                // The dictionary's enumerator arrives boxed and implements the generic interface,
                // so this cast holds for m_caches.GetEnumerator().
                m_wrapped = (IEnumerator<KeyValuePair<K, LinkedListNode<CacheNode>>>)de;
            }

            #region IEnumerator<KeyValuePair<K,V>> 成员

            public KeyValuePair<K, V> Current
            {
                get {
                    var node = m_wrapped.Current;
                    return new KeyValuePair<K, V>(node.Key, (V)node.Value.Value.valueRef.Target);
                }
            }

            #endregion

            #region IEnumerator 成员

            public bool MoveNext()
            {
                return m_wrapped.MoveNext();
            }

            public void Reset()
            {
                m_wrapped.Reset();
            }

            public void Dispose()
            {
                // Dispose only resets the wrapped enumerator.
                Reset();
            }

            #endregion

            #region IEnumerator 成员

            object IEnumerator.Current
            {
                get { return Current; }
            }

            #endregion
        }
    }
}
