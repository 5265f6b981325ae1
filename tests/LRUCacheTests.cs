/*
 * Tests LRUCache through ICache with a capacity of 2. The entry used least recently is evicted and
 * reported to popObjListener, and enumeration yields the remaining key-value pairs. Remove and
 * Clear empty the cache.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Xunit;

namespace Util.Tests
{
    public class LRUCacheTests
    {
        [Fact]
        public void EvictsLeastRecentlyUsed()
        {
            object va = new object(), vb = new object(), vc = new object();
            ICache<string, object> cache = new LRUCache<string, object>(2);
            var popped = new List<object>();
            ((LRUCache<string, object>)cache).popObjListener.Add((sender, v) => popped.Add(v));

            cache.Insert("a", va);
            cache.Insert("b", vb);
            // Reading a makes b the least recently used entry, so inserting c evicts b and passes
            // its value to the listener.
            Assert.Same(va, cache.Get("a"));
            cache.Insert("c", vc);

            Assert.Equal(new[] { vb }, popped);
            Assert.Null(cache.Get("b"));
            var pairs = new Dictionary<string, object>();
            foreach (var kv in cache)
                pairs.Add(kv.Key, kv.Value);
            Assert.Equal(new Dictionary<string, object> { { "a", va }, { "c", vc } }, pairs);
            var plain = new ArrayList();
            foreach (object kv in (IEnumerable)cache)
                plain.Add(kv);
            // The non-generic enumerator must yield the same pairs in the same order as the
            // generic one.
            Assert.Equal(pairs.Cast<object>(), plain.ToArray());

            Assert.Same(va, cache.Remove("a"));
            Assert.Null(cache.Get("a"));
            cache.Clear();
            Assert.False(cache.Any());
            // GC.KeepAlive keeps vc reachable up to this call, so its collection cannot affect the
            // assertions above.
            GC.KeepAlive(vc);
        }

        [Fact]
        public void ValueTypeEntryOutlivesCollection()
        {
            var cache = new LRUCache<string, int>(2);
            cache.Insert("a", 42);
            // A full collection followed by finalizers must not drop the int entry, so Get still
            // returns 42.
            GC.Collect();
            GC.WaitForPendingFinalizers();
            Assert.Equal(42, cache.Get("a"));
        }
    }
}
