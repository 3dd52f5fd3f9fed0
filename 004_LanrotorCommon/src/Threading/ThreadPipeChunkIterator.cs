/*
 * Drains the chain of chunks that one ThreadPipe receive returns, yielding each buffered element
 * once, in chunk order, and clearing each slot as it is read. Disposing hands the whole chain back
 * to the pipe.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Lanrotor.Common.Threading {
    internal sealed class ThreadPipeChunkIterator<T> : IEnumerator<T>, IEnumerable<T> {
        private readonly ThreadPipe<T> _pipe;
        private readonly ThreadPipeChunk<T> _head;
        private readonly ThreadPipeChunk<T> _tail;
        private ThreadPipeChunk<T> _current;
        private bool _disposed;

        private int _index;

        internal ThreadPipeChunkIterator(ThreadPipe<T> pipe) {
            _pipe = pipe;
            // The chain is taken once, at construction; a null head means there is nothing to
            // read.
            _pipe.ReceiveOrDefault(out _head, out _tail);
            _current = _head;

            _index = -1;
        }

        ~ThreadPipeChunkIterator() {
            Dispose(false);
        }

        /// <summary>
        /// Each read clears the slot to default, so reading the same position twice returns default
        /// the second time.
        /// </summary>
        private T Current {
            get {
                var value = _current._buffer[_index];
                _current._buffer[_index] = default(T);
                return value;
            }
        }

        private void Dispose(bool disposing) {
            if(!_disposed) {
                _disposed = true;

                // _disposed makes recycling happen at most once, and only when a chain was
                // received; the finalizer reaches this path if Dispose is never called.
                if(_head != null) {
                    _pipe.Recycle(_head, _tail);
                }
            }
        }

        T IEnumerator<T>.Current {
            get {
                return Current;
            }
        }

        public void Dispose() {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        object IEnumerator.Current {
            get {
                return Current;
            }
        }

        bool IEnumerator.MoveNext() {
            if(_head == null) {
                return false;
            }

            _index += 1;

            // With _length 3, the call after index 2 moves to the next chunk at index 0; a null
            // next chunk ends the iteration.
            if(_index == _current._length) {
                _index = 0;
                _current = _current._next;
            }

            return _current != null && _index < _current._length;
        }

        void IEnumerator.Reset() {
            throw new InvalidOperationException("The ThreadPipeChunkIterator cannot be reset, since only one iteration is allowed.");
        }

        IEnumerator<T> IEnumerable<T>.GetEnumerator() {
            return this;
        }

        IEnumerator IEnumerable.GetEnumerator() {
            return this;
        }
    }
}
