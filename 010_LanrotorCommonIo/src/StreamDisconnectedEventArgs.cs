/*
 * Event data for a stream disconnection, pairing the stream with an address string supplied by
 * whoever raises it.
 */
namespace Lanrotor.Common.Io
{
    public sealed class StreamDisconnectedEventArgs : StreamEventArgs
    {
        internal StreamDisconnectedEventArgs(Stream stream, string addressAsString)
            : base(stream)
        {
            this.AddressAsString = addressAsString;
        }

        public string AddressAsString { get; }
    }
}
