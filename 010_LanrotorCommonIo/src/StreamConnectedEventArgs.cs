/*
 * Event data for a stream connection, pairing the stream with the connected address as text.
 */
namespace Lanrotor.Common.Io
{
    public sealed class StreamConnectedEventArgs : StreamEventArgs
    {
        internal StreamConnectedEventArgs(Stream stream, string addressAsString)
            : base(stream)
        {
            this.AddressAsString = addressAsString;
        }

        public string AddressAsString { get; }
    }
}
