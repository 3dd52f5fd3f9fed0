using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Lanrotor.Common.Types
{
    /// <summary>
    /// MetaData values by name (ordinal); setting a name that is present replaces its value, and
    /// reading an absent name throws KeyNotFoundException.
    /// </summary>
    public class MetaDataDictionary : IMetaDataDictionary
    {
        private readonly Dictionary<string, Variant> _entries = new Dictionary<string, Variant>();

        public MetaDataDictionary()
        {
        }

        /// <summary>
        /// A later entry with the same name replaces an earlier one.
        /// </summary>
        public MetaDataDictionary(MetaData[] entries)
        {
            foreach (var entry in entries)
            {
                _entries[entry.Name] = entry.Value;
            }
        }

        public int Count => _entries.Count;

        public Variant this[string p]
        {
            get { return _entries[p]; }
            set { _entries[p] = value; }
        }

        public bool Contains(string key)
        {
            return _entries.ContainsKey(key);
        }

        public bool TryGet(string key, out Variant value)
        {
            return _entries.TryGetValue(key, out value);
        }

        public IEnumerator<MetaData> GetEnumerator()
        {
            return _entries.Select(entry => new MetaData(entry.Key, entry.Value)).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
