namespace Lanrotor.Common.Threading {
    /// <summary>
    /// One fixed-size block of a ThreadPipe. Received chunks form a singly linked list through
    /// _next; the first _length slots of _buffer hold items.
    /// </summary>
    public sealed class ThreadPipeChunk<T> {
        internal readonly T[] _buffer;
        internal int _length;
        internal ThreadPipeChunk<T> _next;

        internal ThreadPipeChunk(int size) {
            _buffer = new T[size];
        }
    }
}
