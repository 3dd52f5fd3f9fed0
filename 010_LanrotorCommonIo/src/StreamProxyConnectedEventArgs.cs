/*
 * Event data carrying only a StreamProxy, passed to the base class.
 */
namespace Lanrotor.Common.Io
{
    public sealed class StreamProxyConnectedEventArgs : StreamProxyEventArgs
    {
        internal StreamProxyConnectedEventArgs(StreamProxy proxy)
            : base(proxy)
        { }
    }
}
