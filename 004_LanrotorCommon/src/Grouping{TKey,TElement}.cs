/*
 * Holds a key and an array of elements as an IGrouping, built by the Grouping.Create factory. The
 * key and elements are fixed at construction, and each enumeration walks the same stored array.
 */
namespace Lanrotor.Common
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using Lanrotor.Common.Collections;
    using Lanrotor.Common.Extensions;
    using Lanrotor.Common.Validation;

    public sealed class Grouping<TKey, TElement> : IGrouping<TKey, TElement>
    {
        private readonly TKey _key;

        private readonly TElement[] _elements;


        internal Grouping(TKey key, IEnumerable<TElement> elements)
        {
            Contract.ArgumentNotNull(elements, nameof(elements));

            // A null key is rejected here, so Key never yields null.
            if (key == null)
            {
                throw new ArgumentNullException(nameof(key));
            }

            _key = key;
            _elements = elements.AsArray();            
        }


        /// <summary>
        /// Key can be read only through an IGrouping reference.
        /// </summary>
        TKey IGrouping<TKey, TElement>.Key
        {
            get { return _key; }
        }


        IEnumerator<TElement> IEnumerable<TElement>.GetEnumerator()
        {
            return new ArrayEnumerator<TElement>(_elements);
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return new ArrayEnumerator<TElement>(_elements);
        }
    }
}
