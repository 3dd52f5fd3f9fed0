using System.Collections.Generic;

namespace Lanrotor.Common.Threading {
    /// <summary>
    /// Carries items from any number of sending threads to one receiving thread in order. Items
    /// are written into chunks; a receive takes the whole chain of filled chunks at once, and the
    /// receiver hands the chunks back through Recycle for reuse.
    /// </summary>
    public sealed class ThreadPipe<T> {
        private readonly object _sync = new object();
        private readonly int _chunkSize;
        private ThreadPipeChunk<T> _head;
        private ThreadPipeChunk<T> _tail;
        private ThreadPipeChunk<T> _free;

        /// <param name="chunkSize">The number of items a chunk holds.</param>
        /// <param name="n">The number of chunks allocated up front.</param>
        public ThreadPipe(int chunkSize, int n) {
            _chunkSize = chunkSize;

            for (var i = 0; i < n; ++i) {
                var chunk = new ThreadPipeChunk<T>(chunkSize);
                chunk._next = _free;
                _free = chunk;
            }
        }

        public bool HasElements {
            get {
                lock (_sync) {
                    return _head != null;
                }
            }
        }

        public void Send(T item) {
            lock (_sync) {
                if (_tail == null || _tail._length == _chunkSize) {
                    var chunk = _free;
                    if (chunk != null)
                        _free = chunk._next;
                    else
                        chunk = new ThreadPipeChunk<T>(_chunkSize);

                    chunk._next = null;
                    chunk._length = 0;

                    if (_tail == null)
                        _head = chunk;
                    else
                        _tail._next = chunk;

                    _tail = chunk;
                }

                _tail._buffer[_tail._length] = item;
                _tail._length += 1;
            }
        }

        /// <summary>
        /// Takes every item sent so far, as the chain of chunks from head to tail. Returns false,
        /// with both set to null, when nothing was sent.
        /// </summary>
        public bool ReceiveOrDefault(out ThreadPipeChunk<T> head, out ThreadPipeChunk<T> tail) {
            lock (_sync) {
                head = _head;
                tail = _tail;
                _head = null;
                _tail = null;
            }

            return head != null;
        }

        /// <summary>
        /// Returns one iteration over every item sent so far; disposing it recycles the chunks.
        /// </summary>
        public IEnumerable<T> Receive() {
            return new ThreadPipeChunkIterator<T>(this);
        }

        /// <summary>
        /// Gives a chain taken by ReceiveOrDefault back to the pipe for reuse.
        /// </summary>
        public void Recycle(ThreadPipeChunk<T> head, ThreadPipeChunk<T> tail) {
            for (var chunk = head; chunk != null; chunk = chunk._next) {
                System.Array.Clear(chunk._buffer, 0, chunk._length);
                chunk._length = 0;
            }

            lock (_sync) {
                tail._next = _free;
                _free = head;
            }
        }
    }
}
