/*
 * Yields exactly one value through IEnumerator<T>. Create returns it boxed as the interface, so
 * the MoveNext state lives in that box: the first call returns true and later calls false until
 * Reset. Current returns the value whatever the position.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Lanrotor.Common.Collections
{
    public struct SingleEnumerator
    {
        public static IEnumerator<T> Create<T>(T value)
        {
            return new SingleEnumerator<T>(value);
        }
    }

    public struct SingleEnumerator<T> : IEnumerator<T>
    {
        private readonly T _value;
        private bool _isPointingToValue;

        public SingleEnumerator(T value)
        {
            this._value = value;
            this._isPointingToValue = true;
        }

        object IEnumerator.Current => this._value;

        bool IEnumerator.MoveNext()
        {
            if(this._isPointingToValue)
            {
                this._isPointingToValue = false;
                return true;
            }
            return false;
        }

        void IEnumerator.Reset()
        {
            this._isPointingToValue = true;
        }

        T IEnumerator<T>.Current => this._value;

        public void Dispose()
        {
            GC.SuppressFinalize(this);
        }
    }
}
