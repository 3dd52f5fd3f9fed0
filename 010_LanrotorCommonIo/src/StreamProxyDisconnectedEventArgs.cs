/*
 * Disconnect event data for a StreamProxy, creatable only inside this assembly.
 */
namespace Lanrotor.Common.Io
{
    public sealed class StreamProxyDisconnectedEventArgs : StreamProxyEventArgs
    {
        internal StreamProxyDisconnectedEventArgs(StreamProxy proxy) : base(proxy)
        {
        }
    }
}
