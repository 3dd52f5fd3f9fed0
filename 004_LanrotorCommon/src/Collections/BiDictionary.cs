/*
 * Keeps a one-to-one map between TFirst and TSecond values, so a lookup works from either side.
 * Each instance owns a forward Dictionary and is linked to a partner instance whose dictionary
 * holds the same pairs with the sides swapped. Every change through either object updates both
 * dictionaries, and Reverse hands out the partner. The partner's own _reverse points back, so
 * Reverse.Reverse is the original object.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

using Lanrotor.Common.Extensions;
using Lanrotor.Common.Validation;

using Contract = Lanrotor.Common.Validation.Contract;

namespace Lanrotor.Common.Collections
{
    public sealed class BiDictionary<TFirst, TSecond> : IDictionary<TFirst, TSecond>
    {
        #region Declarations

        /// <summary>
        /// Forward side: key to value. Each pair here should also be in _reverse._map with its
        /// sides swapped, and every mutating member below writes to both.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1051:DoNotDeclareVisibleInstanceFields", Justification = "MemberOfDoubleDictionary")]
        private readonly Dictionary<TFirst, TSecond> _map;

        /// <summary>
        /// The partner object, whose _map is the inverse of this one. Members reach into
        /// _reverse._map directly because a private field is visible across instances of the same
        /// generic class.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1051:DoNotDeclareVisibleInstanceFields", Justification = "MemberOfDoubleDictionary")]
        private readonly BiDictionary<TSecond, TFirst> _reverse;

        #endregion

        #region CTor

        public BiDictionary()
        {
            _map = new Dictionary<TFirst, TSecond>();
            // The private constructor links the partner back to this without building its own
            // partner, which stops the two constructors from creating instances without end.
            _reverse = new BiDictionary<TSecond, TFirst>(this);
        }

        /// <summary>
        /// comparer decides key equality on the forward side, and reverseComparer does the same for
        /// values on the reverse side. Both are checked before either dictionary exists.
        /// </summary>
        public BiDictionary(IEqualityComparer<TFirst> comparer, IEqualityComparer<TSecond> reverseComparer)
        {
            Contract.ArgumentNotNull(comparer, nameof(comparer));
            Contract.ArgumentNotNull(reverseComparer, nameof(reverseComparer));

            _map = new Dictionary<TFirst, TSecond>(comparer);
            _reverse = new BiDictionary<TSecond, TFirst>(this, reverseComparer);
        }

        #endregion

        #region Properties
        public int Count => _map.Count;

        /// <summary>
        /// Exposed only as IDictionary. Writes through it run on the partner object, so they also
        /// keep this side in sync.
        /// </summary>
        public IDictionary<TSecond, TFirst> Reverse => _reverse;

        #endregion

        #region Methods

        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "1", Justification = "MemberOfDoubleDictionary")]
        public void Clear()
        {
            _map.Clear();
            // The partner is cleared through its field rather than its Clear method, which would
            // clear this side a second time.
            _reverse._map.Clear();
        }

        private BiDictionary(BiDictionary<TSecond, TFirst> reverse)
        {
            _map = new Dictionary<TFirst, TSecond>();
            _reverse = reverse;
        }

        private BiDictionary(BiDictionary<TSecond, TFirst> reverse, IEqualityComparer<TFirst> comparer)
        {
            _map = new Dictionary<TFirst, TSecond>(comparer);
            _reverse = reverse;
        }

        /// <summary>
        /// Gives access to Dictionary's explicit ICollection&lt;KeyValuePair&gt; members (Add,
        /// Remove, Contains), which the explicit interface methods below forward to.
        /// </summary>
        private ICollection<KeyValuePair<TFirst, TSecond>> Collection => _map;
        #endregion

        #region IDictionary<TFirst, TSecond>

        /// <summary>
        /// A key that already exists makes _map.Add throw before the reverse side is touched.
        /// </summary>
        public void Add(TFirst key, TSecond value)
        {
            _map.Add(key, value);
            _reverse._map.Add(value, key);
        }

        public bool ContainsKey(TFirst key) => _map.ContainsKey(key);

        public ICollection<TFirst> Keys => _map.Keys;

        public ICollection<TSecond> Values => _map.Values;

        /// <summary>
        /// The value has to be fetched first because it is the key needed to remove the mirrored
        /// entry from the reverse map.
        /// </summary>
        public bool Remove(TFirst key)
        {
            TSecond value = default(TSecond);
            if (!_map.TryGetValue(key, out value)) return false;

            _map.Remove(key);
            _reverse._map.Remove(value);
            
            return true;
        }

        public bool TryGetValue(TFirst key, out TSecond value) => _map.TryGetValue(key, out value);

        public TSecond this[TFirst key]
        {
            get
            {
                return _map[key];
            }
            set
            {
                // The old pairing of this key is removed from both sides, and then any pair that
                // already holds value is removed too. For example, with {1→a, 2→b}, setting
                // this[1] = b first drops 1→a, then drops 2→b, and leaves only {1→b}, so the
                // mapping stays one-to-one.
                TSecond oldValue = default(TSecond);
                if (_map.TryGetValue(key, out oldValue))
                {
                    _reverse.Remove(oldValue);
                }

                _reverse.Remove(value);
                _map[key] = value;
                _reverse._map[value] = key;
            }
        }
        #endregion



        #region ICollection<KeyValuePair<TFirst, TSecond>>

        void ICollection<KeyValuePair<TFirst, TSecond>>.Add(KeyValuePair<TFirst, TSecond> item)
        {
            Collection.Add(item);
            _reverse.Collection.Add(item.Reverse());
        }

        void ICollection<KeyValuePair<TFirst, TSecond>>.Clear()
        {
            Collection.Clear();
            _reverse.Collection.Clear();
        }

        /// <summary>
        /// Checks only the forward side. Dictionary's collection Contains needs both the key and
        /// the value to match.
        /// </summary>
        bool ICollection<KeyValuePair<TFirst, TSecond>>.Contains(KeyValuePair<TFirst, TSecond> item) => Collection.Contains(item);

        void ICollection<KeyValuePair<TFirst, TSecond>>.CopyTo(KeyValuePair<TFirst, TSecond>[] array, int arrayIndex) => Collection.CopyTo(array, arrayIndex);

        int ICollection<KeyValuePair<TFirst, TSecond>>.Count => Collection.Count;

        bool ICollection<KeyValuePair<TFirst, TSecond>>.IsReadOnly => Collection.IsReadOnly;

        bool ICollection<KeyValuePair<TFirst, TSecond>>.Remove(KeyValuePair<TFirst, TSecond> item)
        {
            // The result reports only the forward removal.
            var result = Collection.Remove(item);
            _reverse.Collection.Remove(item.Reverse());

            return result;
        }
        #endregion



        #region IEnumerable<KeyValuePair<TFirst, TSecond>>

        /// <summary>
        /// Enumerates the forward pairs only, so the reverse side is never visited twice.
        /// </summary>
        IEnumerator<KeyValuePair<TFirst, TSecond>> IEnumerable<KeyValuePair<TFirst, TSecond>>.GetEnumerator() => _map.GetEnumerator();

        #endregion

        #region IEnumerable

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => _map.GetEnumerator();
        #endregion
    }
}
