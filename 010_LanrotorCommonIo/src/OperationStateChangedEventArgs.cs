/*
 * Event data for an operation state change, carrying the new state, a message and an optional
 * source object that callers read back by type.
 */
using System;

namespace Lanrotor.Common.Io
{
    public sealed class OperationStateChangedEventArgs : EventArgs
    {
        private readonly object _source;

        public static OperationStateChangedEventArgs Create(OperationState state)
        {
            // Without a source, HasEventSource is false and Message is the empty string.
            return new OperationStateChangedEventArgs(state, null, string.Empty);
        }

        public static OperationStateChangedEventArgs Create<T>(OperationState state, T eventSource)
        {
            return new OperationStateChangedEventArgs(state, eventSource, string.Empty);
        }

        public static OperationStateChangedEventArgs Create<T>(OperationState state, T eventSource, string message)
        {
            return new OperationStateChangedEventArgs(state, eventSource, message);
        }

        public OperationState State { get; }

        public string Message { get; }

        public bool HasEventSource { get { return _source != null; } }

        public bool HasEventSourceOfType<T>()
        {
            // The is test is also false for null, so this returns false whenever no source was
            // given.
            return _source != null && _source is T;
        }

        public T GetEventSource<T>()
        {
            try
            {
                return (T)_source;
            }
            catch (InvalidCastException ex)
            {
                // Rewraps a failed cast with both type names, e.g. a string source read as int
                // reports System.Int32 and System.String; a null source is reported as object.
                var thisType = _source != null ? _source.GetType() : typeof(object);
                var asType = typeof(T);
                throw new InvalidCastException(string.Format("The EventSource is not of type {0}, but type {1}", asType, thisType), ex);
            }
        }

        private OperationStateChangedEventArgs(OperationState state, object source, string message)
        {
            this.State = state;
            this.Message = message;
            _source = source;
        }
    }
}
