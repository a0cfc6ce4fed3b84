/*
 * A Dictionary whose new indexer returns default(V) for a missing key instead of throwing, but
 * only when called through a SafeDictionary reference; setting adds or replaces.
 */
using System.Collections.Generic;

namespace POEMate
{
    public class SafeDictionary<K, V> : Dictionary<K, V>
    {
        public SafeDictionary()
        {
        }

        public SafeDictionary(IDictionary<K, V> dictionary) : base(dictionary)
        {
        }

        public new V this[K key]
        {
            get
            {
                V value;
                return TryGetValue(key, out value) ? value : default(V);
            }
            set
            {
                base[key] = value;
            }
        }
    }
}
