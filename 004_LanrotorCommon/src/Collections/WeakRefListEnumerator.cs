/*
 * Enumerates the live targets of a list of weak references and skips entries whose target has been
 * collected; Reset and Dispose both restart it at the first entry.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Lanrotor.Common.Collections
{
    /// <summary>
    /// Represents a custom <see cref="WeakRefList{T}"/> enumerator.
    /// </summary>
    internal sealed class WeakRefListEnumerator<T> : IEnumerator<T> where T : class
    {
        private readonly List<WeakReference<T>> _source;
        private T _current;
        private int _cursor;

        public WeakRefListEnumerator(List<WeakReference<T>> source)
        {
            _source = source;
        }

        private void Discard()
        {
            _current = null;
            _cursor = 0;
        }

        T IEnumerator<T>.Current
        {
            get
            {
                return _current;
            }
        }

        void IDisposable.Dispose()
        {
            Discard();
        }

        object IEnumerator.Current
        {
            get
            {
                return _current;
            }
        }

        bool IEnumerator.MoveNext()
        {
            // The list is shared with its owner, so removing entries there during enumeration
            // shifts the entries still unread.
            while (_cursor < _source.Count)
            {
                // Holding the target in _current keeps it from being collected until the next
                // step.
                _current = _source[_cursor].Target;
                ++_cursor;

                if (_current != null)
                {
                    return true;
                }
            }

            return false;
        }

        void IEnumerator.Reset()
        {
            Discard();
        }
    }
}
