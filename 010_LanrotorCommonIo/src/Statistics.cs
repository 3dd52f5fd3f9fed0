/*
 * Plain mutable counters for bytes, completed and pending writes and receives; no locking is done
 * in this class.
 */
namespace Lanrotor.Common.Io
{
    internal sealed class Statistics
    {
        public long BytesWritten { get; set; }

        public long BytesReceived { get; set; }

        public long WriteCount { get; set; }

        public long ReceiveCount { get; set; }

        public long PendingWriteCount { get; set; }

        public long PendingReceiveCount { get; set; }
    }
}
