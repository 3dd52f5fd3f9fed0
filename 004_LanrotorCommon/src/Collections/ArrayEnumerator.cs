/*
 * Steps forward through an array, exposing its members only through explicit IEnumerator
 * implementations. The position starts at -1, and MoveNext pre-increments it before comparing with
 * the length. Reading Current before the first MoveNext, or after MoveNext returns false, indexes
 * outside the array. Reset returns the position to -1.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using Lanrotor.Common.Validation;

namespace Lanrotor.Common.Collections
{
    public sealed class ArrayEnumerator<T> : IEnumerator<T>
    {
        #region Declarations
        private readonly T[] _buffer;
        private readonly long _length;
        private long _current;
        #endregion

        #region CTor

        public ArrayEnumerator(T[] buffer)
        {
            Contract.ArgumentNotNull(buffer, nameof(buffer));
            _current = -1;
            _buffer = buffer;
            _length = buffer != null ? buffer.Length : 0;
        }

        #region IDisposable

        void Dispose(bool disposing)
        {
        }

        #endregion
        #endregion

        #region IEnumerator<T>

        T IEnumerator<T>.Current => _buffer[_current];

        public void Dispose()
        {
            GC.SuppressFinalize(this);
            Dispose(true);
        }

        #endregion

        #region IEnumerator
        object IEnumerator.Current => _buffer[_current];

        /// <summary>
        /// For a 2-element array, the calls return true, true, then false.
        /// </summary>
        bool IEnumerator.MoveNext() => (++_current) < _length;

        void IEnumerator.Reset() => _current = -1;
        #endregion
    }
}
