/*
 * Declares a key-value cache contract with get, insert, remove, clear and pair enumeration.
 */
using System.Collections.Generic;

namespace Util {
	public interface ICache<K, V> : IEnumerable<KeyValuePair<K, V>> {
		V Get(K k);
		bool Insert(K k, V v);
		V Remove(K k);
		void Clear();
	}
}
