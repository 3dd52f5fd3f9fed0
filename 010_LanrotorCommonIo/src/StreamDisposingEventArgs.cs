/*
 * Event data carrying only the stream, with no extra fields.
 */
namespace Lanrotor.Common.Io
{
    public sealed class StreamDisposingEventArgs : StreamEventArgs
    {
        internal StreamDisposingEventArgs(Stream stream)
            : base(stream)
        { }
    }
}
